/*
 * Works with a navigator tree: it loads and reloads it, creates, renames and deletes folders, and
 * keeps a copy buffer for paste. ConfigureTreeHelper must run first; it sets the load command and
 * arguments and creates the empty buffer that the copy, paste and filter methods use. The folder
 * methods each build their own navigator helper command and do not change Tree, so RefreshTree is
 * what brings the kept tree up to date afterwards. The owned context menu controller is created
 * with this object but is set up separately.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjectsManagers
{
    public class TreeController
    {
        /// <summary>
        /// Null until ConfigureTreeHelper runs, and calling it again throws away any copied leaves.
        /// </summary>
        private List<ILeaf> buffer;
        private ITreeStruct<ILeaf> m_tree;
        private CommandArguments m_treeArguments;
        private DomainCommand<ITreeStruct<ILeaf>> m_treeHelperCommand;
        private readonly TreeContextMenuController m_contextMenuController = new TreeContextMenuController();

        public TreeContextMenuController ContextMenuController
        {
            get { return m_contextMenuController; }
        }

        public ITreeStruct<ILeaf> Tree
        {
            get { return m_tree; }
        }

        public List<ILeaf> Buffer
        {
            get { return buffer; }
        }

        public void ConfigureTreeHelper(DomainCommand<ITreeStruct<ILeaf>> domainCommand, CommandArguments commandArguments)
        {
            m_treeHelperCommand = domainCommand;
            m_treeArguments = commandArguments;
            buffer = new List<ILeaf>(0);
        }

        /// <summary>
        /// Создание узла верхнего уровня в дереве
        /// </summary>
        public void CreateFolder(string folderName)
        {
            var proxy = new DomainProxy<ITreeStruct<ILeaf>>();
            var NavigatorCommand = new DomainCommand<ITreeStruct<ILeaf>>(new NavigatorHelper().CreateFolder);
            // Each folder operation uses the same fixed key with the caching flag off; only the
            // parameter array differs between them.
            var CommandArgs = CommandArgumentsBuilder.Create(new object[] {folderName}, "FAKE_ID", false);
            Loggers.Main.Info("Создание узла" + CommandArgs);
            proxy.ExecuteCommand(NavigatorCommand, CommandArgs);
        }

        /// <summary>
        /// Создание подузла
        /// </summary>
        public void CreateSubFolder(string folderName, string parentLink)
        {
            var proxy = new DomainProxy<ITreeStruct<ILeaf>>();
            var NavigatorCommand = new DomainCommand<ITreeStruct<ILeaf>>(new NavigatorHelper().CreateSubFolder);
            // The parameters go in as parent link and then name, while RenameFolder passes name
            // and then link, so the order must match what each helper expects.
            var CommandArgs = CommandArgumentsBuilder.Create(new object[] {parentLink, folderName}, "FAKE_ID", false);
            Loggers.Main.Info("Создание подузла" + CommandArgs);

            proxy.ExecuteCommand(NavigatorCommand, CommandArgs);
        }

        /// <summary>
        /// Переименование узла 
        /// </summary>
        public void RenameFolder(string folderName, string link)
        {
            var proxy = new DomainProxy<ITreeStruct<ILeaf>>();
            var NavigatorCommand = new DomainCommand<ITreeStruct<ILeaf>>(new NavigatorHelper().RenameFolder);
            var CommandArgs = CommandArgumentsBuilder.Create(new object[] {folderName, link}, "FAKE_ID", false);
            Loggers.Main.Info("Переименование подузла" + CommandArgs);

            proxy.ExecuteCommand(NavigatorCommand, CommandArgs);
        }

        /// <summary>
        /// Удаление узла
        /// </summary>
        public void DeleteFolder(string link)
        {
            var proxy = new DomainProxy<ITreeStruct<ILeaf>>();
            var NavigatorCommand = new DomainCommand<ITreeStruct<ILeaf>>(new NavigatorHelper().DeleteFolder);
            var CommandArgs = CommandArgumentsBuilder.Create(new object[] {link}, "FAKE_ID", false);
            Loggers.Main.Info("Удаление подузла" + CommandArgs);
            proxy.ExecuteCommand(NavigatorCommand, CommandArgs);
        }

        public void BuildDataModel()
        {
            if (m_treeHelperCommand == null)
                throw new Exception("Невозможно выполнить неинициализированную команду.");
            if (m_treeArguments == null)
                throw new Exception("Невозможно выполнить команду, аргументы не инициализированны.");

            var proxy = new DomainProxy<ITreeStruct<ILeaf>>();
            Loggers.Main.Info("Получение дерева " + m_treeArguments);
            m_tree = proxy.ExecuteCommand(m_treeHelperCommand, m_treeArguments);
        }

        /// <summary>
        /// Runs the stored command again without the null checks of BuildDataModel, so it relies on
        /// ConfigureTreeHelper having set both.
        /// </summary>
        public void RefreshTree()
        {
            var proxy = new DomainProxy<ITreeStruct<ILeaf>>();
            Loggers.Main.Info("Обновление дерева " + m_treeArguments);
            m_tree = proxy.ExecuteCommand(m_treeHelperCommand, m_treeArguments);
        }

        public void CopyNavigatorNode(ILeaf leaf)
        {
            // Leaves pile up across calls, and the same leaf can be added twice, until a paste
            // clears them.
            buffer.Add(leaf);
        }

        /// <summary>
        /// Shows one message box for each buffered leaf, naming it and the target leaf, and then
        /// empties the buffer.
        /// </summary>
        public void PasteNavigatorNode(ILeaf leaf)
        {
            foreach (var copiedLeaf in buffer)
            {
                System.Windows.Forms.MessageBox.Show(
                    string.Format("Вставка узла [{0}] в подкаталог [{1}]", copiedLeaf.Text, leaf.Text),
                    "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            buffer.Clear();
        }


        /// <summary>
        /// Hides only an item whose code, once trimmed and lowercased, is node_paste while the
        /// buffer is empty; for example " Node_Paste " with nothing copied gives false, and every
        /// other item gives true. The item's Code must not be null.
        /// </summary>
        public bool Filter(ILeaf item)
        {
            if (item.Code.Trim().ToLower() == "node_paste" && buffer.Count == 0)
                return false;
            else
                return true;
        }
    }
}
