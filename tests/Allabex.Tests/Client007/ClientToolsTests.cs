/*
 * Exercises the event log presenter, the object methods manager and the per-user grid settings
 * store once per mode, calling ClientModes.Use at the top of each pass so that both passes run the
 * same assertions against the same database. Each pass leaves the data as it found it: the event
 * log pass cleans what it logged, and the grid pass restores the stored settings in a finally
 * block.
 */
using System;
using System.Data;
using System.Linq;
using Allabex.Core.Caching.Local;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.DomainObjectsManagers;
using Allabex.DwhCore.DomainObjectsManagers.ELMPresenter;
using Allabex.DwhCore.DomainObjectsManagers.ObjectMethodsManager;
using Xunit;
using static Allabex.Tests.ClientModes;
using Methods = Allabex.DwhCore.DomainObjectsManagers.ObjectMethodsManager.ObjectMethodsManager;

namespace Allabex.Tests
{
	/// <summary>
	/// The event log presenter, the object methods manager and the profile storage, in both modes.
	/// </summary>
	[Collection("Site")]
	public class ClientToolsTests
	{
		readonly SiteFixture site;
		public ClientToolsTests(SiteFixture site) { this.site = site; }

		class ParamProvider : IObjectMethodParamProvider
		{
			/// <summary>
			/// Answers "nLink" with 1 and every other name with "DOC_ORDER"; the expected array
			/// below shows that the List method asks for some other name first and for nLink
			/// second.
			/// </summary>
			public object GetParamVal(string parName) { return parName == "nLink" ? (object)1 : "DOC_ORDER"; }
		}

		[Fact]
		public void EventLogPagesFiltersAndCleans()
		{
			foreach (bool direct in Both)
			{
				Use(site, direct);
				var elm = new ELMPresenter();
				// Until categories are refreshed and a first page is fetched, both the page count
				// and paging forward throw.
				Assert.Throws<ApplicationException>(() => elm.PagesAvailable);
				Assert.Throws<ApplicationException>(() => elm.GetNextEvents(2));
				// Each successful log-in writes one event, so today's user-action category then
				// holds two; with a page size of one, that gives the two pages asserted below.
				for (int i = 0; i < 2; i++)
					Assert.Equal(true, new DomainProxy<object>().ExecuteCommand(new ELMHelper().LogIn, Args()));
				elm.RefreshCategories();
				Assert.Contains(@"Комплекс\Действия пользователей", elm.Categories.Rows.Cast<DataRow>().Select(r => r[0]));

				elm.Periodstart = elm.Periodend = DateTime.Today;
				elm.Category = "действия пользователей";
				elm.SortColumn = "LINK";
				elm.GetFirstEvents(1);
				Assert.Equal(2, elm.PagesAvailable);
				Assert.Equal("Сообщение", elm.Events.Columns[9].Caption);
				object last = elm.Events.Rows[0]["LINK"];
				elm.GetNextEvents(2);
				// The second page starts at a smaller LINK than the first, so sorting on LINK runs
				// in descending order.
				Assert.True(Convert.ToInt32(elm.Events.Rows[0]["LINK"]) < Convert.ToInt32(last));

				// Removes the two events in today's range; afterwards an empty result still
				// reports one page.
				Assert.Equal(2, elm.CleanEvents(DateTime.Today, DateTime.Today));
				elm.GetFirstEvents(1);
				Assert.Equal(0, elm.Events.Rows.Count);
				Assert.Equal(1, elm.PagesAvailable);
			}
			// The parameterless overload removes whatever the passes left, at least three entries,
			// and a repeat call finds nothing more to remove.
			Assert.True((int)new ELMPresenter().CleanEvents() >= 3);
			Assert.Equal(0, new ELMPresenter().CleanEvents());
		}

		[Fact]
		public void ObjectMethodsPermissionDescriptionParamsAndExec()
		{
			foreach (bool direct in Both)
			{
				Use(site, direct);
				// The table is loaded again on each pass, after the mode has been switched; an
				// unknown method then reports permission -1.
				Methods.InitMethodsTable();
				Assert.Equal(1, Methods.GetMethodPermission("METHOD#DOC_ORDER.List"));
				Assert.Equal(-1, Methods.GetMethodPermission("DOC_ORDER", "Nope"));
				Assert.Equal("Список заявок", Methods.GetMethodDescription("METHOD#DOC_ORDER.List"));
				object[] pars = Methods.GetMethodParams("DOC_ORDER", "List", new ParamProvider());
				Assert.Equal(new object[] { "DOC_ORDER", 1 }, pars);
				Assert.Equal(2, ((DataTable)Methods.ExecMethod("DOC_ORDER", "List", pars)).Rows.Count);
				Assert.Equal(2, ((DataTable)Methods.ExecMethod("DOC_ORDER", "Orders", pars)).Rows.Count);
				Assert.Null(Methods.GetMethodParams("ELM", "Categories", null));
				Assert.NotEmpty(((DataTable)Methods.ExecMethod("ELM", "Categories")).Rows);
				// Passing one argument to a two-parameter method fails with a message that names
				// both counts.
				Assert.Equal("Количество заданных параметров (1) не соответствует вызываемой операции (2)",
					Assert.ThrowsAny<Exception>(() => Methods.ExecMethod("DOC_ORDER", "List", "DOC_ORDER")).Message);
			}
		}

		[Fact]
		public void GridSettingsStoredAndOverlaidOnTheSchema()
		{
			var storage = new UserFileStorageService();
			foreach (bool direct in Both)
			{
				Use(site, direct);
				var server = Schema("DOC_ORDER");
				// BuildDataModel2 yields the schema's own four columns, while BuildDataModel below
				// returns the stored widths, 50 and 70.
				server.BuildDataModel2();
				Assert.Equal(4, server.DocumentSchema.ListGridSettings.Columns.Length);
				try
				{
					storage.Set(new GridSettings { Columns = new[] { new gC { n = "NUM", o = 1, w = 50 }, new gC { n = "AMOUNT", o = 2, w = 70 } } }, "DOC_ORDER");
					Assert.Equal(new[] { "NUM", "AMOUNT" }, storage.Get<GridSettings>("DOC_ORDER").Columns.Select(c => c.n));
					var schema = Schema("DOC_ORDER");
					schema.BuildDataModel();
					Assert.Equal(new ushort[] { 50, 70 }, schema.DocumentSchema.ListGridSettings.Columns.Select(c => c.w));
					Assert.Equal("Не инициализирован объект, добавляемый в кэш.", Assert.ThrowsAny<Exception>(() => storage.Set<GridSettings>(null, "DOC_ORDER")).Message);
				}
				finally { storage.Set(server.DocumentSchema.ListGridSettings, "DOC_ORDER"); }
			}
		}
	}
}
