/*
 * Adds two extension methods on SqlFixture, one that builds the CommandArguments a helper receives
 * and one that reads a stored object property, and then tests the navigator, main menu, toolbar
 * and context menu helpers with them. The navigator and main menu queries are not written here;
 * they are read from properties of NAVIGATOR_PK and passed as the first argument. The folder test
 * creates, renames and deletes its own folder, leaving the tree as it found it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Allabex.DwhCore.Data;
using Allabex.DwhCore.DomainObjects;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>
	/// Both members use the fixture's connection string and a 30 second timeout; Args leaves Code
	/// empty.
	/// </summary>
	static class Dwh
	{
		/// <summary>The arguments Service.Execute gives a helper.</summary>
		internal static CommandArguments Args(this SqlFixture sql, params object[] args) =>
			new CommandArguments { ConnectionString = sql.ConnectionString, CommandTimeout = 30, Arguments = args, Code = "" };

		/// <summary>
		/// Reads the named property of an object from the database; the tests use it to fetch
		/// stored queries and to check settings they have written.
		/// </summary>
		internal static string Prop(this SqlFixture sql, string obj, string prop) =>
			QueryHelper.GetUserObjectPropertyValue(sql.ConnectionString, 30, obj, prop);
	}

	/// <summary>Navigator, main menu, toolbar and context menu helpers against the stand-in's demo database.</summary>
	[Collection("Sql")]
	public class DwhNavigationTests
	{
		readonly SqlFixture sql;
		public DwhNavigationTests(SqlFixture sql) { this.sql = sql; }

		/// <summary>
		/// Runs the navigator query stored on NAVIGATOR_PK and returns the top-level nodes, each
		/// holding its children in Items.
		/// </summary>
		ILeaf[] Tree() => new NavigatorHelper().GetTree(sql.Args(sql.Prop("NAVIGATOR_PK", "INIT_OBJECT_METHOD_SMART"))).Items.ToArray();

		[Fact]
		public void NavigatorFoldersAreCreatedRenamedAndDeleted()
		{
			new NavigatorHelper().CreateFolder(sql.Args("Мои папки"));
			// The new folder is found by its text; from then on its link identifies it through the
			// subfolder, rename and delete steps.
			ILeaf mine = Tree().Single(l => l.Text == "Мои папки");
			new NavigatorHelper().CreateSubFolder(sql.Args(mine.Link, "Архив"));
			ILeaf sub = Tree().Single(l => l.Link == mine.Link).Items.Single();
			Assert.Equal(NodeType.NODE_FOLD_USER, sub.NodeType);
			new NavigatorHelper().RenameFolder(sql.Args("Архив 2024", sub.Link));
			Assert.Equal("Архив 2024", Tree().Single(l => l.Link == mine.Link).Items.Single().Text);
			new NavigatorHelper().DeleteFolder(sql.Args(mine.Link));
			Assert.DoesNotContain(Tree(), l => l.Link == mine.Link);

			// Without a name, CreateFolder throws a plain Exception, while deleting the link that
			// is already gone raises a SqlException with a not-found message.
			Assert.Equal("Не инициализирована команда создания узла навигатора.", Assert.Throws<Exception>(() => new NavigatorHelper().CreateFolder(sql.Args())).Message);
			Assert.Contains("не найден", Assert.Throws<SqlException>(() => new NavigatorHelper().DeleteFolder(sql.Args(mine.Link))).Message);
		}

		[Fact]
		public void NavigatorTreeNestsFoldersAndMapsNodeTypes()
		{
			ILeaf docs = Tree().Single(l => l.Code == "FOLD_DOCS");
			Assert.Equal(new[] { "FOLD_ORDERS", "DICT_CLIENTS" }, docs.Items.Select(l => l.Code));
			Assert.Empty(docs.Items[1].Items);
			ILeaf order = docs.Items[0].Items.Single();
			// A child's ParentCode holds its parent's Link.
			Assert.Equal(docs.Items[0].Link, order.ParentCode);
			Assert.Equal(NodeType.NODE_DOC_SYS, order.NodeType);
			Assert.Equal("DocumentListPlugin", order.PluginName);
			Assert.Equal("FolderPlugin", docs.PluginName);

			// The query is passed as text with an unknown node type, which maps to NODE_NONE
			// instead of throwing.
			ILeaf odd = new NavigatorHelper().GetTree(sql.Args("select LINK, NAME, IMAGE_N, IMAGE_NEXP, LINK_SELF, OBJ_CODE, 'node_xyz' NODE_TYPE, IS_FOLD from NAVIGATOR where LINK = 1")).Items.Single();
			Assert.Equal(NodeType.NODE_NONE, odd.NodeType);
		}

		[Fact]
		public void MainMenuComesFromTheStoredQuery()
		{
			var items = new MainMenuHelper().GetMenu(sql.Args(sql.Prop("NAVIGATOR_PK", "INIT_MENU_METHOD_SMART"))).Items;
			Assert.Equal(new[] { "MENU_FILE", "MENU_ABOUT" }, items.Select(i => i.Code));
			// With no query argument, GetMenu throws its own message.
			Assert.Equal("Не определена команда получения главного меню приложения.", Assert.Throws<Exception>(() => new MainMenuHelper().GetMenu(sql.Args())).Message);
		}

		[Fact]
		public void MainMenuTreeDropsSeparatorsAndSetsStylesAndMasks()
		{
			var items = new MainMenuHelper().GetMenu(sql.Args(sql.Prop("NAVIGATOR_PK", "INIT_MENU_METHOD_SMART"))).Items;
			ILeaf file = items[0];
			Assert.Equal(UINodeStyle.POPUP, file.NodeStyle);
			Assert.Equal(UINodeStyle.BUTTONTOOL, items[1].NodeStyle);
			Assert.Equal(new[] { "MENU_ELM", "MENU_EXIT" }, file.Items.Select(i => i.Code));
			// Masks are flag combinations; the exit item adds SHOW_RO to SHOW and RUN.
			Assert.Equal(AccessMask.SHOW | AccessMask.RUN, file.Items[0].Mask);
			Assert.Equal(AccessMask.SHOW | AccessMask.RUN | AccessMask.SHOW_RO, file.Items[1].Mask);
			Assert.Equal("ELMPlugin", file.Items[0].PluginName);
			Assert.Equal("journal", file.Items[0].Image);
		}

		[Fact]
		public void ToolbarHasButtonsAndTheirChildren()
		{
			var items = new ToolbarHelper().GetToolbar(sql.Args("DOC_ORDER", "1", "1")).Items;
			Assert.Equal(new[] { "SAVE", "PRINT" }, items.Select(i => i.Code));
			Assert.Equal(UINodeStyle.BUTTONTOOL, items[0].NodeStyle);
			Assert.Equal("Ctrl+S", items[0].HotKey);
			Assert.Equal(UINodeStyle.POPUP, items[1].NodeStyle);
			Assert.Equal("PrintReportPlugin", items[1].Items.Single().PluginName);
			// An unknown object yields an empty toolbar, while null arguments throw.
			Assert.Empty(new ToolbarHelper().GetToolbar(sql.Args("NO_SUCH", "1", "1")).Items);
			Assert.Equal("Ошибка получения панели инструментов, не заданы аргументы команды.", Assert.Throws<Exception>(() => new ToolbarHelper().GetToolbar(null)).Message);
		}

		[Fact]
		public void ContextMenuOfANode()
		{
			DataSet menu = new NavigatorContextMenuHelper().GetMenu(sql.Args("FOLD_ORDERS", "NODE_FOLD_SYS"));
			Assert.Equal("CREATE_SUBFOLDER", menu.Tables[0].Rows.Cast<DataRow>().Single()["button"]);
			// A system folder offers one button and a user folder offers two; a single argument
			// without the node type is rejected.
			Assert.Equal(2, new NavigatorContextMenuHelper().GetMenu(sql.Args("", "NODE_FOLD_USER")).Tables[0].Rows.Count);
			Assert.Equal("Некорректные параметры получения контекстного меню.", Assert.Throws<Exception>(() => new NavigatorContextMenuHelper().GetMenu(sql.Args("FOLD_ORDERS"))).Message);
		}
	}
}
