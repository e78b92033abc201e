using System;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjectsManagers
{

    /// <summary>
    /// Контроллер получения списка роздания
    /// </summary>
    public class EntriesController
    {
        CommandArguments m_dictionaryCommandArguments;
        DictionaryEntries m_dictionaryEntries;
        DomainCommand<DictionaryEntries> m_dictionaryHelperCommand;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="dictionaryHelperCommand">Делегат получения списка</param>
        /// <param name="dictionaryCommandArguments">Аргументы метода получения справочника</param>
        public EntriesController(DomainCommand<DictionaryEntries> dictionaryHelperCommand, CommandArguments dictionaryCommandArguments)
        {
            // Either argument may be null here; nothing is checked until BuildDataModel runs, so a
            // missing command or arguments only fail at that call.
            m_dictionaryCommandArguments = dictionaryCommandArguments;
            m_dictionaryHelperCommand = dictionaryHelperCommand;
        }

        /// <summary>
        /// Сформированный списоок элементов справочника.
        /// </summary>
        public DictionaryEntries Entries
        {
            get { return m_dictionaryEntries; }
        }

        /// <summary>
        /// Конфигурирует контроллер элементов для возможности выполнения собственных методов
        /// </summary>
        /// <param name="domainCommand">Метод получения списка элементов</param>
        /// <param name="commandArguments">Аргументы вызова метода получения получения справочника</param>
        public void ConfigureListHelper(DomainCommand<DictionaryEntries> domainCommand, CommandArguments commandArguments)
        {
            // Replaces both the command and its arguments at once, so the next BuildDataModel uses
            // this pair. Entries keeps the old result until then.
            m_dictionaryHelperCommand = domainCommand;
            m_dictionaryCommandArguments = commandArguments;
        }

        /// <summary>
        /// Построение коллекции элементов справочника
        /// </summary>
        public void BuildDataModel()
        {
            // Both checks run before any proxy is created, so an incomplete configuration throws
            // without logging and without a server call.
            if (m_dictionaryHelperCommand == null)
                throw new Exception("Не инициализирован делегат получения справочника.");

            if (m_dictionaryCommandArguments == null)
                throw new Exception("Не инициализированы аргументы метода получения справочника.");

            DomainProxy<DictionaryEntries> proxy = new DomainProxy<DictionaryEntries>();
            Loggers.Main.Info("Получение справочных значений " + m_dictionaryCommandArguments);
            // Entries stays null until this succeeds. If ExecuteCommand throws, the previous value
            // is kept because the field is only assigned after the call returns.
            m_dictionaryEntries = proxy.ExecuteCommand(m_dictionaryHelperCommand, m_dictionaryCommandArguments);

        }
    }
}
