/*
 * Fetches a document schema through the domain proxy and keeps it for later reads. A command and
 * its arguments come in through the constructor or ConfigureSchemaHelper, and the later call wins;
 * one of the two build methods must run before DocumentSchema holds anything. BuildDataModel also
 * lays over the schema the grid settings saved in local user file storage, keyed by the first
 * command argument. BuildDataModel2 only fetches the schema and leaves its grid settings as the
 * helper returned them.
 */
using System;
using Allabex.Core.Caching.Local;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjectsManagers
{
    /// <summary>
    /// Менеджер для работы схемой документа.
    /// </summary>
    public class SchemaController
    {
        /// <summary>
        /// Null until a build method runs; each build replaces it.
        /// </summary>
        private DocumentSchema m_documentSchema;
        private CommandArguments m_schemaCommandArguments;
        private DomainCommand<DocumentSchema> m_schemaHelperCommand;

        public SchemaController(DomainCommand<DocumentSchema> schemaHelperCommand, CommandArguments schemaCommandArguments)
        {
            m_schemaCommandArguments = schemaCommandArguments;
            m_schemaHelperCommand = schemaHelperCommand;
        }

        public DocumentSchema DocumentSchema
        {
            get { return m_documentSchema; }
        }

        public void ConfigureSchemaHelper(DomainCommand<DocumentSchema> domainCommand,
                                          CommandArguments commandArguments)
        {
            m_schemaHelperCommand = domainCommand;
            m_schemaCommandArguments = commandArguments;
        }

        public void BuildDataModel()
        {
            if (m_schemaHelperCommand == null)
                throw new Exception("Невозможно выполнить неинициализированную команду.");
            if (m_schemaCommandArguments == null)
                throw new Exception("Невозможно выполнить команду, аргументы не инициализированны.");

            var proxy = new DomainProxy<DocumentSchema>();
            Loggers.Main.Info("Получение схемы объекта " + m_schemaCommandArguments);
            m_documentSchema = proxy.ExecuteCommand(m_schemaHelperCommand, m_schemaCommandArguments);
            // The Arguments must be an object array with at least one element; its first element,
            // as a string, keys the saved grid settings.
            string key = ((object[]) (m_schemaCommandArguments.Arguments))[0].ToString();
            var storageService = new UserFileStorageService();
            try
            {
                var gridSettings = storageService.Get<GridSettings>(key);
                // If nothing is stored under the key, the schema keeps the grid settings it came
                // with.
                if (gridSettings != null)
                {
                    m_documentSchema.ListGridSettings = gridSettings;
                }
            }
            catch (Exception ex)
            {
                // A storage failure is wrapped and rethrown, so the whole build fails even though
                // the schema was already fetched and assigned.
                throw new Exception("Не удалось инициализировать грид настройками из локального хранилища", ex);
            }
        }

        public void BuildDataModel2()
        {
            if (m_schemaHelperCommand == null)
                throw new Exception("Невозможно выполнить неинициализированную команду.");
            if (m_schemaCommandArguments == null)
                throw new Exception("Невозможно выполнить команду, аргументы не инициализированны.");

            var proxy = new DomainProxy<DocumentSchema>();
            Loggers.Main.Info("Получение схемы объекта " + m_schemaCommandArguments);
            m_documentSchema = proxy.ExecuteCommand(m_schemaHelperCommand, m_schemaCommandArguments);
        }
    }
}
