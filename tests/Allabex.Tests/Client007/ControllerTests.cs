/*
 * Drives the client controllers for documents, lists, toolbars, menus, the navigator, dictionaries
 * and grid settings, and repeats each test once per mode after ClientModes.Use. Each controller is
 * built from a helper method and its arguments, and some also need schema or toolbar controllers
 * attached before BuildDataModel succeeds; the tests check the message raised while such a piece
 * is missing. Each pass undoes its writes by deleting the saved document and the created folder,
 * so the second pass sees the same counts as the first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Allabex.DwhCore.Data;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.DomainObjects.ProjectClass;
using Allabex.DwhCore.DomainObjectsManagers;
using Allabex.DwhCore.Utils;
using Xunit;
using static Allabex.Tests.ClientModes;

namespace Allabex.Tests
{
	/// <summary>
	/// 007's controllers as a client uses them, building their models from the stand-in's demo data
	/// in direct mode and through the site's web service.
	/// </summary>
	[Collection("Site")]
	public class ControllerTests
	{
		readonly SiteFixture site;
		public ControllerTests(SiteFixture site) { this.site = site; }

		/// <summary>
		/// Projects leaves to their codes, so a menu or toolbar level compares as a plain string
		/// sequence.
		/// </summary>
		static IEnumerable<string> Codes(IEnumerable<ILeaf> items) { return items.Select(l => l.Code); }

		/// <summary>
		/// Runs the action, requires it to throw, and returns the message for comparison with the
		/// expected text.
		/// </summary>
		static string Error(Action action) { return Assert.ThrowsAny<Exception>(action).Message; }

		[Fact]
		public void DocumentListDocumentAndToolbar()
		{
			foreach (bool direct in Both)
			{
				Use(site, direct);
				// The arguments are the object code followed by two integers; the server-side
				// toolbar test passes the same two values as strings.
				var toolbar = new ToolbarController(new ToolbarHelper().GetToolbar, Args("DOC_ORDER", 1, 1));
				toolbar.BuildDataModel();
				Assert.Equal(new[] { "SAVE", "PRINT" }, Codes(toolbar.Toolbar.Items));
				Assert.Equal("PRINT_ORDER", toolbar.Toolbar.Items[1].Items.Single().Code);

				var list = new DocumentListController { ListController = new ListController(new DocumentListHelper().GetDocumentList, Args("DOC_ORDER", null)), SchemaController = Schema("DOC_ORDER") };
				list.BuildDataModel();
				Assert.Equal(2, list.Count);
				Assert.Equal("Номер", list.Entries.Columns["NUM"].Caption);
				Assert.Equal("MARKED_FOR_DELETION", list.Entries.Columns["NOTE"].Caption);
				Assert.Equal("Заявка", list.Schema.Title);

				var doc = new DocumentController { SchemaController = Schema("DOC_ORDER") };
				doc.ConfigureDocumentLoadHelper(new DocumentHelper().GetDocument, Args(1, "DOC_ORDER"));
				// BuildDataModel needs a toolbar controller as well as the schema and the load
				// helper, so it fails until one is attached on the next line.
				Assert.Equal("Невозможно получить панель инструментов, не инициализирован контроллер панели инструментов.", Error(doc.BuildDataModel));
				doc.ToolbarController = toolbar;
				doc.BuildDataModel();
				DataRow head = doc.Document.Data.Tables["DOC"].Rows[0];
				Assert.Equal("З-001", head["NUM"]);
				Assert.Equal("Бумага", doc.Document.Data.Tables["ITEMS"].Rows[0]["NAME"]);
				doc.ConfigureDocumentControlHelper(new DocumentHelper().ControlDocument);
				doc.ControlDocument();
				Assert.Equal(Document.ControlState.Passed, doc.LastControlResult.State);

				// Setting LINK to 0 makes the save insert a new document, which raises the list
				// count from two to three; the null amount lowers the control result from Passed
				// to Informational.
				head["LINK"] = 0;
				head["NUM"] = "З-Т";
				head["AMOUNT"] = DBNull.Value;
				doc.ControlDocument();
				Assert.Equal(Document.ControlState.Informational, doc.LastControlResult.State);
				doc.ConfigureDocumentSaveHelper(new DocumentHelper().SaveDocument);
				doc.SaveDocument();
				Assert.Contains("З-Т", doc.LastSaveResult.HtmlCode);
				list.BuildDataModel();
				Assert.Equal(3, list.Count);

				// The delete arguments are the serialized array holding the saved link and the
				// statement that deletes it; afterwards the list is back to two, which the next
				// pass expects.
				list.ListController.ConfigureListDeleteHelper(new DocumentListHelper().DeleteDocumentList,
					Args(ObjectSerializer.Serialize(new[] { doc.LastSaveResult.Link.ToString() }).ToArray(), "exec DOC_DELETE @cObjCode='DOC_ORDER'"));
				list.ListController.Delete();
				list.BuildDataModel();
				Assert.Equal(2, list.Count);
				Assert.Equal("Контроллер схемы документа не инициализирован.", Error(new DocumentListController { ListController = list.ListController }.BuildDataModel));
			}
		}

		[Fact]
		public void NavigatorMenusAndDictionary()
		{
			foreach (bool direct in Both)
			{
				Use(site, direct);
				// The project class supplies the query texts that the main menu and navigator
				// helpers run, and it is read again for each mode.
				ProjectClass project = ProjectClassController.GetProjectClass();
				var menu = new MainMenuController();
				menu.ConfigureMainMenu(new MainMenuHelper().GetMenu, Args(project.MainMenuQuery));
				menu.BuildDataModel();
				Assert.Equal(new[] { "MENU_FILE", "MENU_ABOUT" }, Codes(menu.MainMenu.Items));
				Assert.Equal(new[] { "MENU_ELM", "MENU_EXIT" }, Codes(menu.MainMenu.Items[0].Items));
				Assert.Equal("Ctrl+J", menu.MainMenu.Items[0].Items[0].HotKey);

				var tree = new TreeController();
				// Building before ConfigureTreeHelper has set a command fails with the
				// uninitialized-command message.
				Assert.Equal("Невозможно выполнить неинициализированную команду.", Error(tree.BuildDataModel));
				tree.ConfigureTreeHelper(new NavigatorHelper().GetTree, Args(project.NavigatorQuery));
				tree.BuildDataModel();
				Assert.Equal(new[] { "FOLD_ORDERS", "DICT_CLIENTS" }, Codes(tree.Tree.Items.Single().Items));
				Assert.Equal("DocumentListPlugin", tree.Tree.Items[0].Items[0].Items[0].PluginName);

				tree.CreateFolder("Папка");
				// Folder edits are not visible in Tree until RefreshTree reloads it, which is why
				// a refresh follows each group of edits.
				tree.RefreshTree();
				ILeaf folder = tree.Tree.Items.Single(l => l.Text == "Папка");
				tree.CreateSubFolder("Вложенная", folder.Link);
				tree.RenameFolder("Переименованная", folder.Link);
				tree.RefreshTree();
				folder = tree.Tree.Items.Single(l => l.Link == folder.Link);
				Assert.Equal("Переименованная", folder.Text);
				var paste = new Leaf { Code = " Node_Paste " };
				// Filter reports the paste entry as unavailable until a node has been copied with
				// CopyNavigatorNode.
				Assert.False(tree.Filter(paste));
				tree.CopyNavigatorNode(folder.Items.Single());
				Assert.True(tree.Filter(paste));
				// Deleting the renamed folder leaves a single root item again, as at the start of
				// the pass.
				tree.DeleteFolder(folder.Link);
				tree.RefreshTree();
				Assert.Single(tree.Tree.Items);

				var context = tree.ContextMenuController;
				Assert.Equal("Не задана команда работы с контекстным меню", Error(() => context.BuildMenuModel(Args("", "NODE_FOLD_USER"))));
				// ClientCommands.ContextMenu is public, so the site can run it in service mode;
				// the arguments are null here because BuildMenuModel supplies them.
				context.ConfigureContextMenuHelper(new ClientCommands().ContextMenu, null);
				context.BuildMenuModel(Args("", "NODE_FOLD_USER"));
				Assert.Equal(new[] { "RENAME_FOLDER", "DELETE_FOLDER" }, Codes(context.Menu.Items));

				var dictionary = new DictionaryController { EntriesController = new EntriesController(new DictionaryHelper().GetDictionaryEntries, Args("DICT_CLIENTS")) };
				Assert.Equal("Контроллер для получения схемы справочника не инициализирован.", Error(dictionary.BuildDataModel));
				dictionary.SchemaController = Schema("DICT_CLIENTS");
				dictionary.BuildDataModel();
				Assert.Equal(2, dictionary.Count);
				Assert.Equal("ООО Ромашка", dictionary.Entries.Rows[0]["NAME"]);
				Assert.Equal("Наименование", dictionary.Entries.Columns["NAME"].Caption);
			}
		}

		[Fact]
		public void ProjectUserTypeVersionAndGridSettings()
		{
			foreach (bool direct in Both)
			{
				Use(site, direct);
				Assert.Equal("1.0.0", ProjectClassController.GetProjectClass().Version);
				// Resetting the user type first shows that GetUserType itself sets ADMIN, rather
				// than a value left over from the previous pass.
				ConnectionStrings.UserType = UserTypeEnum.NONE;
				RegController.GetUserType();
				Assert.Equal(UserTypeEnum.ADMIN, ConnectionStrings.UserType);
				Assert.Contains("Требуется версия: 1.0.0.5", RegController.VerifyDataBaseClickOnceVersion());

				// The XML embeds the mode, True or False, so each pass reads back its own write
				// and not the value stored by the previous pass.
				new GridController().SaveGridSettings("DOC_ORDER", "GRID_TEST", "<g mode='" + direct + "'/>");
				Assert.Equal("<g mode='" + direct + "'/>", QueryHelper.GetUserObjectPropertyValue(site.ConnectionString, 30, "DOC_ORDER", "GRID_TEST"));
			}
		}
	}
}
