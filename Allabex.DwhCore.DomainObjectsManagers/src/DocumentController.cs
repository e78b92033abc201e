/*
 * Takes one document through loading, control and saving, with each step run as a domain command
 * through DomainProxy. Callers first assign SchemaController and ToolbarController and register
 * commands with the Configure methods. BuildDataModel then builds the schema, loads the document
 * and builds the toolbar. SaveDocument and ControlDocument both turn the loaded document into one
 * SQL script through PrepareSqlScripts and send it with the schema's object code. They store the
 * server's answer in LastSaveResult or LastControlResult, and both need BuildDataModel to have
 * loaded the document first.
 */
namespace Allabex.DwhCore.DomainObjectsManagers
{
    using DomainObjects;
    using Logging;
    using System;
    using System.Collections.Generic;
    using System.Text;

	public class DocumentController
	{
        /// <summary>
        /// Set only by BuildDataModel and null until it has run.
        /// </summary>
        private Document m_document;
        private DomainCommand<Document.ControlResult> m_documentControlCommand;
        /// <summary>
        /// Rebuilt from scratch on every ControlDocument call rather than configured.
        /// </summary>
        private CommandArguments m_documentControlCommandArguments;
        private CommandArguments m_documentLoadCommandArguments;
		private DomainCommand<Document> m_documentLoadHelperCommand;
        private DomainCommand<Document.SaveResult> m_documentSaveCommand;
        /// <summary>
        /// Extra arguments that are appended after the object code and script on save; null after
        /// the one-parameter save configuration.
        /// </summary>
        private CommandArguments m_documentSaveCommandArguments;
        private Document.ControlResult m_lastControlResult;
        private Document.SaveResult m_lastSaveResult;
        private SchemaController m_schemaController;

		private ToolbarController m_toolbarController;

        public IDocumentUI DocUI
        {
            get;
            set;
        }

        public SchemaController SchemaController
        {
            get { return m_schemaController; }
            set { m_schemaController = value; }
        }

        public DocumentSchema DocumentSchema
        {
            get
            {
                if (m_schemaController == null)
                {
                    throw new Exception("Ошибка получения схемы документа, не инициализирован контроллер схемы.");
                }
                return m_schemaController.DocumentSchema;
            }
        }

        public Document Document
        {
            get { return m_document; }
        }

        public ITreeStruct<ILeaf> Toolbar
        {
            get
            {
                if (m_toolbarController == null)
                {
                    throw new Exception("Ошибка получения панели инструментов, не инициализирован контроллер панели инструментов.");
                }
                return m_toolbarController.Toolbar;
            }
        }

        public ToolbarController ToolbarController
        {
            get
            {
                return m_toolbarController;
            }
            set
            {
                m_toolbarController = value;
            }
        }

        /// <summary>
        /// Null until ControlDocument has run, and afterwards it holds the result of the most
        /// recent call.
        /// </summary>
        public Document.ControlResult LastControlResult
        {
            get
            {
                return m_lastControlResult;
            }
        }

        public Document.SaveResult LastSaveResult
        {
			get
			{
				return m_lastSaveResult;
			}
        }

		/// <summary>
		/// The command is stored before the arguments are checked, so a null commandArguments
		/// throws but leaves the new command in place.
		/// </summary>
		public void ConfigureDocumentLoadHelper(DomainCommand<Document> domainCommand, CommandArguments commandArguments)
		{
			if (domainCommand == null)
			{
				throw new Exception("Невозможно сконфигурировать контроллер документа, команда получения документа не инициализирована.");
			}
			m_documentLoadHelperCommand = domainCommand;
			if (commandArguments == null)
			{
				throw new Exception("Невозможно сконфигурировать контроллер документа, аргументы команды получения документа не инициализированы.");
			}
			m_documentLoadCommandArguments = commandArguments;
		}

        /// <summary>
        /// Runs schema, document, then toolbar, and each step must succeed. Unlike the list
        /// controllers, a missing toolbar controller throws here, but only after the document has
        /// already been loaded.
        /// </summary>
        public void BuildDataModel()
        {
			if (m_schemaController == null)
            {
                throw new Exception("Контроллер для получения схемы не инициализирован.");
            }
            this.SchemaController.BuildDataModel();

            if (m_documentLoadHelperCommand == null)
            {
				throw new Exception("Невозможно получить документ, не инициализирована команда получения документа.");
            }

            if (m_documentLoadCommandArguments == null)
            {
				throw new Exception("Невозможно получить документ, не инициализированы аргументы команды получения документа.");
            }

            // The arguments come from ConfigureDocumentLoadHelper, so their IsCaching flag and
            // Code decide whether the document can be served from the local cache.
            var proxy = new DomainProxy<Document>();

            Loggers.Main.Info("Получение документа" + m_documentLoadCommandArguments);

            m_document = proxy.ExecuteCommand(m_documentLoadHelperCommand, m_documentLoadCommandArguments);

            if (m_toolbarController == null)
            {
				throw new Exception("Невозможно получить панель инструментов, не инициализирован контроллер панели инструментов.");
            }
            this.ToolbarController.BuildDataModel();
        }

        /// <summary>
        /// Clears any stored save arguments, so a save then sends only the object code and the
        /// script.
        /// </summary>
        public void ConfigureDocumentSaveHelper(DomainCommand<Document.SaveResult> domainCommand)
        {
            m_documentSaveCommand = domainCommand;
            m_documentSaveCommandArguments = null;
        }

        /// <summary>
        /// The command is not checked here; if it is null, DomainProxy.ExecuteCommand throws when
        /// the save runs.
        /// </summary>
        public void ConfigureDocumentSaveHelper(DomainCommand<Document.SaveResult> domainCommand, CommandArguments commandArguments)
        {
            m_documentSaveCommand = domainCommand;
			m_documentSaveCommandArguments = commandArguments;
        }

        public void ConfigureDocumentControlHelper(DomainCommand<Document.ControlResult> domainCommand)
        {
            if (domainCommand == null)
            {
                throw new Exception("Невозможно сконфигурировать контроллер документа, команда контроля документа не инициализирована.");
            }
            m_documentControlCommand = domainCommand;
        }

        /// <summary>
        /// Always builds fresh non-caching arguments, so save results are never read from or
        /// written to the cache. The argument order is ObjectCode, then the script, then any
        /// configured extra arguments.
        /// </summary>
        public void SaveDocument()
        {
            var proxy = new DomainProxy<Document.SaveResult>();
            String sqlScript = this.PrepareSqlScripts();
            CommandArguments commandArguments = CommandArgumentsBuilder.Create(false);

            var customListArg = new List<object>();
            customListArg.Add(DocumentSchema.ObjectCode);
            customListArg.Add(sqlScript);


            if (m_documentSaveCommandArguments != null)
                customListArg.AddRange((object[])m_documentSaveCommandArguments.Arguments);

            commandArguments.Arguments = customListArg.ToArray();

            Loggers.Main.Info("Сохранение документа" + commandArguments);

            this.m_lastSaveResult = proxy.ExecuteCommand(m_documentSaveCommand, commandArguments);
        }

        /// <summary>
        /// The schema's table collection is keyed by position as a string, so document table 0
        /// renames entry "0", table 1 renames entry "1", and so on. The renaming happens before
        /// SqlScriptCreate is read. The result is the create script followed by each insert script
        /// on its own line.
        /// </summary>
        private String PrepareSqlScripts()
        {
            for (int tableIndex = 0; tableIndex < m_document.Data.Tables.Count; tableIndex++)
            {
                this.SchemaController.DocumentSchema.TableSchemaCollection[tableIndex.ToString()].TableName = m_document.Data.Tables[tableIndex].TableName;
            }

            // The create script comes first, ahead of every insert statement.
            var sqlScript = new StringBuilder(this.SchemaController.DocumentSchema.TableSchemaCollection.SqlScriptCreate);

            foreach (var currentSqlScriptsInsert in m_document.SQLScriptsInsert)
            {
                sqlScript.AppendLine(currentSqlScriptsInsert);
            }

            return sqlScript.ToString();
        }
        
        /// <summary>
        /// Sends the arguments ObjectCode and script, with Code also set to ObjectCode. Caching is
        /// off, so every control call reaches the command.
        /// </summary>
        public void ControlDocument()
        {
            var proxy = new DomainProxy<Document.ControlResult>();
            String sqlScript = this.PrepareSqlScripts();

            this.m_documentControlCommandArguments = CommandArgumentsBuilder.Create(false);
            this.m_documentControlCommandArguments.Code = DocumentSchema.ObjectCode;
            this.m_documentControlCommandArguments.Arguments = new object[] { DocumentSchema.ObjectCode, sqlScript };

            Loggers.Main.Info("Контроль документа " + this.m_documentControlCommandArguments);

            this.m_lastControlResult = proxy.ExecuteCommand(m_documentControlCommand, this.m_documentControlCommandArguments);
        }
	}
}
