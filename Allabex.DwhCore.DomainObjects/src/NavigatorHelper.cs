/*
 * Loads the navigator tree and creates, renames and deletes its folders through SQL. GetTree runs
 * the command given as the first argument into m_rows and fills m_nodeHandlers with a handler name
 * for each NodeType, read from the DEFAULT_NODE_METHOD_SMART property. BuildTree then walks the
 * rows from those with no LINK_SELF, and CreateLeaf turns each row into a leaf. Each folder method
 * builds one exec of navigator_manage from its arguments, passing text through ToSqlString and ids
 * through ToSqlNumber. Every folder method logs and rethrows any failure, and returns null on
 * success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Allabex.DwhCore.Data;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects
{
    /// <summary>
    /// Менеджер навигатора.
    /// </summary>
    public class NavigatorHelper
    {

        /// <summary>
        /// Caches handler names per NodeType for the life of the instance. A type is queried only
        /// the first time GetTree finds it missing, so later calls reuse the cached names.
        /// </summary>
        private Dictionary<NodeType, string> m_nodeHandlers = new Dictionary<NodeType, string>(50);

        /// <summary>
        /// Holds the rows of the last GetTree query, which BuildTree reads.
        /// </summary>
        private DataTable m_rows;

        #region ReceiveData

        /// <summary>
        /// Получить структуру навигатора
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public ITreeStruct<ILeaf> GetTree(CommandArguments arguments)
        {
            // Checked before any query runs: there must be at least one argument, the text of the
            // navigator query.
            if (arguments.Arguments == null || arguments.Arguments.Length == 0)
            {
                Loggers.Main.Error("Не инициализирована команда получения навигатора.");
                throw new Exception("Не инициализирована команда получения навигатора.");
            }

            string cmdGetNavigator = (string)arguments.Arguments[0];
            Loggers.Main.InfoFormat("Получение навигатора [{0}]", cmdGetNavigator);

            try
            {
                m_rows = QueryHelper.ExecuteDataTable(arguments.ConnectionString, arguments.CommandTimeout,
                    cmdGetNavigator);
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка при получении навигатора.", ex);
                throw;
            }

            // A null table yields an empty TreeStructure and skips loading the handlers.
            if (m_rows == null)
            {
                Loggers.Main.Debug("При выборке навигатора ничего не получено, возвращаем пустую структуру.");
                return new TreeStructure();
            }

            // после получения структуры навигатора
            // необходимо получить метод обработки каждого узла
            foreach (NodeType nt in Enum.GetValues(typeof(NodeType)))
            {
                // Every enum value is loaded here, so the handler lookup in CreateLeaf always
                // finds its key. A property value that is not a string is stored as null.
                if (!m_nodeHandlers.ContainsKey(nt))
                {
                    object obj = QueryHelper.GetUserObjectPropertyValue(arguments.ConnectionString,
                        arguments.CommandTimeout, nt.ToString(), "DEFAULT_NODE_METHOD_SMART");
                    m_nodeHandlers.Add(nt, (obj as string));
                }
            }

            ITreeStruct<ILeaf> navigator = new TreeStructure();
            navigator.Items = new List<ILeaf>();
            // Roots are the rows whose LINK_SELF is null.
            BuildTree(navigator.Items, "LINK_SELF is null");
            return navigator;
        }

        private void BuildTree(ICollection<ILeaf> Items, string filter)
        {
            DataRow[] rows = m_rows.Select(filter);
            ILeaf node;
            foreach (DataRow dataRow in rows)
            {
                node = CreateLeaf(dataRow);
                // Children are loaded only for rows whose IS_FOLD is "1" after trimming. Rows
                // under a parent without that flag never appear in the tree.
                if ((dataRow)["IS_FOLD"].ToString().Trim() == "1") // <=> Узел содержит под-узлы.
                {
                    BuildTree(node.Items,
                        string.Format("LINK_SELF = '{0}'", dataRow["LINK"]));
                }
                // A node is added after its subtree is built, and siblings keep the order returned
                // by Select.
                Items.Add(node);
            }
        }

        private ILeaf CreateLeaf(DataRow row)
        {
            Leaf result = new Leaf();
            result.Link = row["LINK"].ToString();
            result.Text = row["NAME"].ToString();
            result.Image = row["IMAGE_N"].ToString().ToLower();
            result.SelectedImage = row["IMAGE_NEXP"].ToString().ToLower();
            result.ParentCode = row["LINK_SELF"].ToString();
            result.Code = row["OBJ_CODE"].ToString();
            // The node type text decides which cached handler becomes the plugin name. An unknown
            // type falls back to NODE_NONE and uses that type's handler.
            result.NodeType = SetNodeType(row["NODE_TYPE"].ToString());
            result.PluginName = m_nodeHandlers[result.NodeType];
            return result;
        }

        private static NodeType SetNodeType(string nodeType)
        {
            try
            {
                // Upper-casing lets the parse accept any case, so "node_none" parses as NODE_NONE.
                // Text that matches no member is logged and mapped to NODE_NONE.
                return (NodeType)Enum.Parse(typeof(NodeType), nodeType.ToUpper());
            }
            catch (Exception ex)
            {
                Loggers.Main.Error(string.Format("Ошибка при создании узла, некорректный тип [{0}]",
                    nodeType), ex);
                return NodeType.NODE_NONE;
            }
        }

        #endregion

        #region ManageData

        /// <summary>
        /// Создать папку навигатора.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public ITreeStruct<ILeaf> CreateFolder(CommandArguments arguments)
        {
            // Exactly one argument is required, the folder name. Any other count is logged and
            // thrown.
            if (arguments.Arguments == null || arguments.Arguments.Length != 1)
            {
                Loggers.Main.Error("Не инициализирована команда создания узла навигатора.");
                throw new Exception("Не инициализирована команда создания узла навигатора.");
            }

            // The name goes into a quoted literal with its apostrophes doubled.
            string cmdCreateNavigatorFolder = string.Format(
                "exec [dbo].[navigator_manage] @cMode = 'create_folder', @cName ='{0}'"
                , ToSqlString(arguments[0]));
            Loggers.Main.InfoFormat("Создание узла навигатора [{0}]",
                cmdCreateNavigatorFolder);

            try
            {
                QueryHelper.ExecuteNonQuery(arguments.ConnectionString, arguments.CommandTimeout,
                    cmdCreateNavigatorFolder);
            }
            catch (SqlException ex)
            {
                // Both catch blocks log the same message and rethrow the original exception
                // unchanged.
                Loggers.Main.Error("Ошибка при создании узла навигатора", ex);
                throw;
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка при создании узла навигатора", ex);
                throw;
            }
            // Returns null on success, and the tree is not reloaded here.
            return null;
        }

        /// <summary>
        /// Создать подпапку навигатора.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public ITreeStruct<ILeaf> CreateSubFolder(CommandArguments arguments)
        {
            // Two arguments are required: the parent node id, then the new folder's name.
            if (arguments.Arguments == null || arguments.Arguments.Length != 2)
            {
                Loggers.Main.Error("Не инициализирована команда создания подузла навигатора.");
                throw new Exception("Не инициализирована команда создания подузла навигатора.");
            }

            // The id is checked as an integer before the SQL is built, so a non-numeric id throws
            // ArgumentException without touching the database.
            string cmdCreateNavigatorSubFolder = string.Format(
                "exec [dbo].[navigator_manage] @cMode = 'create_subfolder', @nLinkNode = {0}, @cName ='{1}'"
                , ToSqlNumber(arguments[0]), ToSqlString(arguments[1]));
            Loggers.Main.InfoFormat("Создание подузла навигатора [{0}]",
                cmdCreateNavigatorSubFolder);

            try
            {
                QueryHelper.ExecuteNonQuery(arguments.ConnectionString, arguments.CommandTimeout,
                    cmdCreateNavigatorSubFolder);
            }
            catch (SqlException ex)
            {
                Loggers.Main.Error("Ошибка при создании подузла навигатора", ex);
                throw;
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка при создании подузла навигатора", ex);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Удалить папку навигтора.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public ITreeStruct<ILeaf> DeleteFolder(CommandArguments arguments)
        {
            // One argument is required, the id of the node to delete.
            if (arguments.Arguments == null || arguments.Arguments.Length != 1)
            {
                Loggers.Main.Error("Не инициализирована команда у узла навигатора.");
                throw new Exception("Не инициализирована команда создания узла навигатора.");
            }

            string cmdDeleteNavigatorFolder = string.Format(
                "exec [dbo].[navigator_manage] @cMode = 'delete_node', @nLinkNode = {0}"
                , ToSqlNumber(arguments[0]));
            Loggers.Main.InfoFormat("Удаление узла навигатора [{0}]", cmdDeleteNavigatorFolder);

            try
            {
                QueryHelper.ExecuteNonQuery(arguments.ConnectionString, arguments.CommandTimeout,
                    cmdDeleteNavigatorFolder);
            }
            catch (SqlException ex)
            {
                Loggers.Main.Error("Ошибка при удалении узла навигатора", ex);
                throw;
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка при удалении узла навигатора", ex);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Переименовать папку навигатора.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public ITreeStruct<ILeaf> RenameFolder(CommandArguments arguments)
        {
            // Two arguments are required, in the order name then node id. This is the reverse of
            // the order CreateSubFolder takes.
            if (arguments.Arguments == null || arguments.Arguments.Length != 2)
            {
                Loggers.Main.Error("Не инициализирована команда у узла навигатора.");
                throw new Exception("Не инициализирована команда создания узла навигатора.");
            }

            string cmdUpdateNavigatorFolder = string.Format(
                "exec [dbo].[navigator_manage] @cMode = 'rename_node', @cName = '{0}', @nLinkNode = {1}"
                , ToSqlString(arguments[0]), ToSqlNumber(arguments[1]));
            Loggers.Main.InfoFormat("Переименование узла навигатора [{0}]", cmdUpdateNavigatorFolder);

            try
            {
                QueryHelper.ExecuteNonQuery(arguments.ConnectionString, arguments.CommandTimeout,
                    cmdUpdateNavigatorFolder);
            }
            catch (SqlException ex)
            {
                Loggers.Main.Error("Ошибка при переименовании узла навигатора", ex);
                throw;
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка при переименовании узла навигатора", ex);
                throw;
            }
            return null;
        }

        private static string ToSqlString(object value)
        {
            // A null value becomes an empty string, and each apostrophe is doubled, so it's
            // becomes it''s.
            return Convert.ToString(value).Replace("'", "''");
        }

        private static string ToSqlNumber(object value)
        {
            long number;
            // NumberStyles.Integer allows surrounding spaces and a leading sign, so " 42" gives
            // 42. Input such as "4.2", an empty string, or a value outside the long range throws
            // instead.
            if (!long.TryParse(Convert.ToString(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                throw new ArgumentException("Некорректный идентификатор узла навигатора.");
            }
            // Reformatting with the invariant culture leaves only digits and an optional minus
            // sign, so "+7" becomes 7.
            return number.ToString(CultureInfo.InvariantCulture);
        }

        #endregion ManageData
    }
}
