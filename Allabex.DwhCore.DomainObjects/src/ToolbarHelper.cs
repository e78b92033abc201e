/*
 * Loads a document's toolbar with GET_DOC_MENU and turns its two result tables into a two-level
 * ILeaf tree. Table 0 gives the top-level buttons, and table 1 gives the items placed under them
 * by parent_button. GetToolbar stores the result in m_toolsDataSet and then calls
 * BuildFlatToolbarObject, which reads only that field, so the two must run in that order.
 */
using System;
using System.Data;
using Allabex.DwhCore.Data;

namespace Allabex.DwhCore.DomainObjects
{
    public class ToolbarHelper
    {
        /// <summary>
        /// Set by GetToolbar and read by BuildFlatToolbarObject; it holds the last loaded result.
        /// </summary>
        private DataSet m_toolsDataSet;

		public ITreeStruct<ILeaf> GetToolbar(CommandArguments arguments)
        {
            if (arguments==null)
            {
                throw new Exception("Ошибка получения панели инструментов, не заданы аргументы команды.");
            }

			// Arguments[0] to [2] are passed as three quoted positional values, with quotes
			// doubled. Convert.ToString keeps a null entry from throwing here.
			String query = string.Format("exec GET_DOC_MENU '{0}', '{1}', '{2}'", Convert.ToString(arguments.Arguments[0]).Replace("'", "''"), Convert.ToString(arguments.Arguments[1]).Replace("'", "''"), Convert.ToString(arguments.Arguments[2]).Replace("'", "''"));
            m_toolsDataSet = QueryHelper.ExecuteDataSet(arguments.ConnectionString, arguments.CommandTimeout, query);

            // Any result that does not have exactly two tables gives an empty tree, not an error.
            if (m_toolsDataSet == null || m_toolsDataSet.Tables.Count != 2)
            {
                return new TreeStructure();
            }
            return BuildFlatToolbarObject();
        }

        private ITreeStruct<ILeaf> BuildFlatToolbarObject()
        {
            ITreeStruct<ILeaf> topTreeStructure = new TreeStructure();

            foreach (DataRow row in m_toolsDataSet.Tables[0].Rows)
            {
                Leaf parentLeaf = new Leaf();
                parentLeaf.Code = row["button"].ToString();
                parentLeaf.ParentCode = String.Empty;
                parentLeaf.Text = row["title"].ToString();
                parentLeaf.PluginName = row["execute_plugin"].ToString();
                parentLeaf.Image = row["icon"].ToString();
                parentLeaf.HotKey = row["HotKey"].ToString();
                // Style 5 gives POPUP and style 0 gives BUTTONTOOL. Any other code keeps the
                // NodeStyle of a new Leaf, UINodeStyle.DEFAULT.
                if (row["style"].ToString().Trim() == "5")
                    parentLeaf.NodeStyle = UINodeStyle.POPUP;
                if (row["style"].ToString().Trim() == "0")
                    parentLeaf.NodeStyle = UINodeStyle.BUTTONTOOL;
                parentLeaf.Mask = AccessMask.TOOLBAR;
                topTreeStructure.Items.Add(parentLeaf);
            }

            foreach (DataRow row in m_toolsDataSet.Tables[1].Rows)
            {
                Leaf childLeaf = new Leaf();
                childLeaf.Code = row["button"].ToString();
                childLeaf.ParentCode = row["parent_button"].ToString();
                childLeaf.Text = row["title"].ToString();
                childLeaf.PluginName = row["execute_plugin"].ToString();
                childLeaf.Image = row["icon"].ToString();
                if (row["style"].ToString().Trim() == "5")
                    childLeaf.NodeStyle = UINodeStyle.POPUP;
                if (row["style"].ToString().Trim() == "0")
                    childLeaf.NodeStyle = UINodeStyle.BUTTONTOOL;
                childLeaf.Mask = AccessMask.DEFAULT;
                childLeaf.HotKey = row["HotKey"].ToString();
                Predicate<ILeaf> parentLeafFilter = new Predicate<ILeaf>((toolItem) =>
                {
                    return toolItem.Code == childLeaf.ParentCode;
                });
                // Only top-level items are searched, so nesting stops at two levels. With
                // duplicate codes the first match wins. A parent_button that matches no code makes
                // Find return null, and the Add below then throws NullReferenceException.
                ILeaf parentLeaf = topTreeStructure.Items.Find(parentLeafFilter);

                parentLeaf.Items.Add(childLeaf);
            }

            return topTreeStructure;
        }
    }
}
