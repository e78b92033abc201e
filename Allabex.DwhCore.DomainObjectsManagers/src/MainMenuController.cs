using System;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjectsManagers
{
    /// <summary>
    /// Контроллер получения главного меню
    /// </summary>
    public class MainMenuController
    {
        #region Fields
        ITreeStruct<ILeaf> m_mainMenu;
        CommandArguments m_mainMenuArguments;
        DomainCommand<ITreeStruct<ILeaf>> m_mainMenuHelperCommand;
        #endregion

        #region Properties
        /// <summary>
        /// Сформированное главное меню.
        /// </summary>
        public ITreeStruct<ILeaf> MainMenu
        {
            get { return m_mainMenu; }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Конфигурирует контроллер главного меню для возможности выполнения собственных методов при получении списка
        /// </summary>
        /// <param name="domainCommand">Метод получения главного меню</param>
        /// <param name="commandArguments">Аргументы вызова метода получения главного меню</param>
        public void ConfigureMainMenu(DomainCommand<ITreeStruct<ILeaf>> domainCommand, CommandArguments commandArguments)
        {
            m_mainMenuHelperCommand = domainCommand;
            m_mainMenuArguments = commandArguments;
        }

        /// <summary>
        /// Построение главного меню
        /// </summary>
        public void BuildDataModel()
        {
            if (m_mainMenuHelperCommand == null)
                throw new Exception("Невозможно выполнить неинициализированную команду.");

            if (m_mainMenuArguments == null)
                throw new Exception("Невозможно выполнить команду, аргументы не инициализированны.");

            DomainProxy<ITreeStruct<ILeaf>> proxy = new DomainProxy<ITreeStruct<ILeaf>>();
            Loggers.Main.Info("Получение главного меню " + m_mainMenuArguments);
            m_mainMenu = proxy.ExecuteCommand(m_mainMenuHelperCommand, m_mainMenuArguments);
        }
        #endregion
    }
}
