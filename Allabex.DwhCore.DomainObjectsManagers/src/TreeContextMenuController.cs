/*
 * Fetches a context menu tree for a tree view through the domain proxy. ConfigureContextMenuHelper
 * must run first to set the command, and it also stores default arguments used by the
 * parameterless BuildMenuModel. Menu stays null until a fetch succeeds.
 */
using System;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjectsManagers
{
    public class TreeContextMenuController
    {
        private ITreeStruct<ILeaf> m_menu;
        private CommandArguments m_menuArguments;
        private DomainCommand<ITreeStruct<ILeaf>> m_menuHelperCommand;

        public ITreeStruct<ILeaf> Menu
        {
            get { return m_menu; }
        }


        public void BuildMenuModel(CommandArguments menuArguments)
        {
            if (m_menuHelperCommand == null)
            {
                // A missing command is logged as an error and then thrown, unlike a missing
                // argument set.
                Loggers.Main.Error("Пытались создать модель данных контекстного меню - команда не задана.");

                throw new Exception("Не задана команда работы с контекстным меню");
            }
            // With null arguments nothing is fetched and no error is raised, so Menu keeps its
            // previous value.
            if (m_menuHelperCommand != null && menuArguments != null)
            {
                var proxy = new DomainProxy<ITreeStruct<ILeaf>>();
                Loggers.Main.Info("Получение контекствного меню " + menuArguments);
                m_menu = proxy.ExecuteCommand(m_menuHelperCommand, menuArguments);
            }
        }

        public void BuildMenuModel()
        {
            BuildMenuModel(m_menuArguments);
        }


        public void ConfigureContextMenuHelper(DomainCommand<ITreeStruct<ILeaf>> domainCommand,
                                               CommandArguments commandArguments)
        {
            m_menuHelperCommand = domainCommand;
            m_menuArguments = commandArguments;
        }
    }
}
