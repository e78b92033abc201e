using System;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjectsManagers
{
    /// <summary>
    /// Контроллер получения списка документов
    /// </summary>
    public class ListController
    {
        #region Fields
        DocumentList m_documentList;
        CommandArguments m_listCommandArguments;
        DomainCommand<DocumentList> m_listHelperCommand;

        string[] m_notDeleted;
        CommandArguments m_listDeleteCommandArguments;
        DomainCommand<string[]> m_listDeleteHelperCommand;
        #endregion

        #region Constructors
        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="listHelperCommand">Делегат получения списка</param>
        /// <param name="listArguments">Параметры командной строки</param>
        public ListController(DomainCommand<DocumentList> listHelperCommand, CommandArguments listArguments)
        {
            // The delete command is not set here. Delete throws until ConfigureListDeleteHelper
            // has been called.
            m_listCommandArguments = listArguments;
            m_listHelperCommand = listHelperCommand;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Сформированный список документов.
        /// </summary>
        public DocumentList DocumentList
        {
            get { return m_documentList; }
        }

        /// <summary>
        /// Документы, которые не удалось удалить (по этим документам найдены связи с другими объектами)
        /// </summary>
        public string[] NotDeleted
        {
            get { return m_notDeleted; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Конфигурирует контроллер списков для возможности выполнения собственных методов при получении списка
        /// </summary>
        /// <param name="domainCommand">Метод получения списка документов</param>
        /// <param name="commandArguments">Аргументы вызова метода получения списка</param>
        public void ConfigureListHelper(DomainCommand<DocumentList> domainCommand, CommandArguments commandArguments)
        {
            // Only the list-loading pair is replaced; the delete command and its arguments are
            // configured separately and do not change here.
            m_listHelperCommand = domainCommand;
            m_listCommandArguments = commandArguments;
        }

        /// <summary>
        /// Конфигурирует контроллер списков для возможности выполнения собственных методов при удалении списка
        /// </summary>
        /// <param name="domainCommand">Метод удаления списка документов</param>
        /// <param name="commandArguments">Аргументы вызова метода удаления списка</param>
        public void ConfigureListDeleteHelper(DomainCommand<string[]> domainCommand, CommandArguments commandArguments)
        {
            m_listDeleteHelperCommand = domainCommand;
            m_listDeleteCommandArguments = commandArguments;
        }

        /// <summary>
        /// Построение коллекции документов
        /// </summary>
        public void BuildDataModel()
        {
            // Both checks run before the proxy is created, so a half-configured controller throws
            // without logging or calling the server.
            if (m_listHelperCommand == null)
                throw new Exception("Невозможно выполнить неинициализированную команду.");

            if (m_listCommandArguments == null)
                throw new Exception("Невозможно выполнить команду, аргументы не инициализированны.");

            DomainProxy<DocumentList> proxy = new DomainProxy<DocumentList>();
            Loggers.Main.Info("Получение списка документов " + m_listCommandArguments);
            // DocumentList is assigned only after the call returns, so a failed load leaves the
            // previous list in place.
            m_documentList = proxy.ExecuteCommand(m_listHelperCommand, m_listCommandArguments);

        }

        /// <summary>
        /// Удаление списка документов
        /// </summary>
        public void Delete()
        {
            // The delete pair has no constructor parameter. This check is the only guard against
            // calling Delete before ConfigureListDeleteHelper.
            if (m_listDeleteHelperCommand == null)
                throw new Exception("Невозможно выполнить неинициализированную команду.");

            if (m_listDeleteCommandArguments == null)
                throw new Exception("Невозможно выполнить команду, аргументы не инициализированны.");

            DomainProxy<string[]> proxy = new DomainProxy<string[]>();
            Loggers.Main.Info("Удаление списка документов " + m_listDeleteCommandArguments);
            // The server returns the documents it refused to delete. NotDeleted stays null before
            // the first Delete and keeps its old value if this call throws.
            m_notDeleted = proxy.ExecuteCommand(m_listDeleteHelperCommand, m_listDeleteCommandArguments);

        }
        #endregion
    }
}
