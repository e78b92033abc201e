/*
 * Fetches a toolbar as a tree of leaves through the domain proxy and keeps it for reading. The
 * command and arguments come from the constructor or ConfigureToolbarHelper, with the later call
 * replacing both. Toolbar stays null until BuildDataModel succeeds, and each later call fetches
 * the toolbar again and replaces it.
 */
using System;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjectsManagers
{
    public class ToolbarController
    {
        private ITreeStruct<ILeaf> m_toolbar;
        private CommandArguments m_toolbarArguments;
        private DomainCommand<ITreeStruct<ILeaf>> m_toolbarHelperCommand;

        public ToolbarController(DomainCommand<ITreeStruct<ILeaf>> toolbarHelperCommand,
                                 CommandArguments toolbarArguments)
        {
            m_toolbarArguments = toolbarArguments;
            m_toolbarHelperCommand = toolbarHelperCommand;
        }

        public ITreeStruct<ILeaf> Toolbar
        {
            get { return m_toolbar; }
        }

        public void ConfigureToolbarHelper(DomainCommand<ITreeStruct<ILeaf>> domainCommand,
                                           CommandArguments commandArguments)
        {
            m_toolbarHelperCommand = domainCommand;
            m_toolbarArguments = commandArguments;
        }

        public void BuildDataModel()
        {
            // Both checks come before any proxy call, so a half-configured controller throws
            // without logging or fetching.
            if (m_toolbarHelperCommand == null)
                throw new Exception("Невозможно выполнить неинициализированную команду.");
            if (m_toolbarArguments == null)
                throw new Exception("Невозможно выполнить команду, аргументы не инициализированны.");

            var proxy = new DomainProxy<ITreeStruct<ILeaf>>();
            Loggers.Main.Info("Получение тулбара " + m_toolbarArguments);
            m_toolbar = proxy.ExecuteCommand(m_toolbarHelperCommand, m_toolbarArguments);
        }
    }
}
