/*
 * Builds the application's main menu tree from one SQL query. GetMenu runs the command passed as
 * the first argument and keeps the result in m_rows. BuildMenu then walks those rows recursively,
 * starting from rows with no parent code and calling CreateItem for each row. Each item's node
 * style is chosen by whether it ended up with children. m_rows is instance state that each GetMenu
 * call replaces and that BuildMenu reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Allabex.DwhCore.Data;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects
{
    public class MainMenuHelper
    {
        private DataTable m_rows;

        public ITreeStruct<ILeaf> GetMenu(CommandArguments arguments)
        {
            // A missing or empty argument list is logged and thrown before any query runs.
            if (arguments.Arguments == null || arguments.Arguments.Length == 0)
            {
                Loggers.Main.Error("Ошибка при получении главного меню, не определена команда получения меню.");
                throw new Exception("Не определена команда получения главного меню приложения.");
            }

            string cmdGetMainMenu = (string)arguments.Arguments[0];
            Loggers.Main.InfoFormat("Получение главного меню [{0}]", cmdGetMainMenu);

            m_rows = QueryHelper.ExecuteDataTable(arguments.ConnectionString, arguments.CommandTimeout, cmdGetMainMenu);
            // A null table yields a new TreeStructure, and no Items list is assigned to it here.
            if (m_rows == null)
            {
                Loggers.Main.Debug("При выборке меню ничего не получено, возвращаем пустую структуру.");
                return new TreeStructure();
            }
            ITreeStruct<ILeaf> menu = new TreeStructure();
            menu.Items = new List<ILeaf>();
            BuildMenu(menu.Items, "[obj_parent_code] is NULL");
            return menu;
        }

        private void BuildMenu(ICollection<ILeaf> Items, string filter)
        {
            // Children are found by parent code, so the rows must form a tree. A code that appears
            // among its own ancestors would recurse without end.
            DataRow[] rows = m_rows.Select(filter);

            foreach (DataRow row in rows)
            {
                ILeaf item = CreateItem(row);
                if (item != null)
                {

                    Items.Add(item);
                    BuildMenu(item.Items, string.Format("[obj_parent_code] = '{0}'", item.Code));
                    // The style is set after the children are built and replaces the one
                    // CreateItem chose. Items without children become BUTTONTOOL, and items with
                    // children become POPUP.
                    if (item.Items.Count == 0)
                    {
                        item.NodeStyle = UINodeStyle.BUTTONTOOL;
                    }
                    else
                    {
                        item.NodeStyle = UINodeStyle.POPUP;
                    }
                }
            }
        }

        private static ILeaf CreateItem(DataRow row)
        {
            string title = row["title"].ToString();
            // Rows titled "-" are separators, and returning null drops them. Because BuildMenu
            // recurses only into non-null items, any rows under a separator are dropped too.
            if (String.Compare(title, "-") == 0) //Разделитель;
                return null;

            Leaf result = new Leaf();
            string code = row["OBJ_CODE"].ToString();
            string order = row["orders"].ToString();
            string style = row["style"].ToString();
            string visible = row["visible"].ToString();
            string execute = row["execute_smart"].ToString();
            string hotkey = row["hotkey"].ToString();
            string intoolbar = row["show_in_toolbar"].ToString();
            string parentCode = row["obj_parent_code"].ToString();
            string icon = row["icon"].ToString();
            result.Code = code;
            result.Image = icon;
            result.SelectedImage = icon;
            result.ParentCode = parentCode;
            result.PluginName = execute;
            result.HotKey = hotkey;
            result.NodeStyle = (style == "3") ?
                UINodeStyle.BUTTONTOOL :	// Кнопка
                UINodeStyle.BUTTON;			// Закладка

            if (title == "-")
                result.NodeStyle = UINodeStyle.SPLITTER;

            // A show_in_toolbar value of exactly "1" gives SHOW and RUN. Any other value,
            // including an empty one, also adds SHOW_RO.
            result.Mask = (intoolbar == "1") ?
                (AccessMask.SHOW | AccessMask.RUN) :
                (AccessMask.SHOW | AccessMask.RUN | AccessMask.SHOW_RO);

            result.Text = title;
            return result;
        }
    }
}
