/*
 * Drives the event journal, system event, registration, object method and activation helpers
 * through the shared SQL fixture, and checks the rows, flags and messages they return. Every call
 * takes its arguments from sql.Args. xUnit never runs two members of the Sql collection at the
 * same time, so the journal rows and settings that one test writes and then reads back are not
 * changed by another test in between.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Allabex.DwhCore.DomainObjects;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>Event journal, system events, user and version, object methods and complex information against the stand-in.</summary>
	[Collection("Sql")]
	public class DwhSystemTests
	{
		/// <summary>
		/// The fixture is shared by the whole Sql collection, and xUnit passes it in through the
		/// constructor.
		/// </summary>
		readonly SqlFixture sql;
		public DwhSystemTests(SqlFixture sql) { this.sql = sql; }

		[Fact]
		public void EventLogSelectsCategoriesClearsAndLogs()
		{
			var elm = new ELMHelper();
			Assert.Equal(true, elm.LogIn(sql.Args()));
			Assert.Equal(true, elm.LogOut(sql.Args()));
			// The two rows just written must head this page with the newest first, which puts the
			// logout before the login. The second table holds a count that must equal the number
			// of rows on the page.
			DataSet page = elm.SelectEvents(sql.Args(1, 1, 20, null, null, null, null, null, null, null, "SYSTEM", "Log", null, null));
			Assert.Equal(new[] { "Log out", "Log in" }, page.Tables[0].Rows.Cast<DataRow>().Select(r => r["ACTION"]).Take(2));
			Assert.Equal(page.Tables[0].Rows.Count, (int)page.Tables[1].Rows[0][0]);
			Assert.Contains("Комплекс\\Действия пользователей", elm.SelectCatalogs(sql.Args()).Tables[0].Rows.Cast<DataRow>().Select(r => r[0]));
			// Clearing the same range twice gives 2 and then 0, so Clear returns the number of
			// rows it removed, and a repeated call finds nothing left to remove.
			Assert.Equal(2, elm.Clear(sql.Args("20200201", "20200229")));
			Assert.Equal(0, elm.Clear(sql.Args("20200201", "20200229")));
			// Too few arguments raise ArgumentNullException, and its ParamName carries the message
			// text rather than a parameter name.
			Assert.Equal("Не передано достаточное число параметров", Assert.Throws<ArgumentNullException>(() => elm.SelectEvents(sql.Args(1, 1, 20))).ParamName);
		}

		[Fact]
		public void SystemEventsActionsConditionsAndLogin()
		{
			var h = new SysEventsHelper();
			Assert.Equal("Регистрация пользователя", h.GetActions(sql.Args("LOGIN")).Rows.Cast<DataRow>().Single()["TITLE"]);
			Assert.Equal(new DateTime(2024, 1, 1), h.GetConditions(sql.Args()).datebegin);
			ReportQueryConditions set = h.SetConditions(sql.Args("20240301", "20240331"));
			Assert.Equal(new DateTime(2024, 3, 31), set.dateend);
			Assert.Equal("LOGIN,LOGOUT", set.snames);
			Assert.Equal(true, h.LogIn(sql.Args()));
			// LogIn also stores today's date, in yyyyMMdd form, in the NASTR_RASH_DATE setting.
			Assert.Equal(DateTime.Today.ToString("yyyyMMdd"), sql.Prop("NASTR_RASH_DATE", "DATE_VALUE"));
			Assert.Equal(true, h.LogOut(sql.Args()));
			Assert.Equal("1", h.GetNastCaseValue(sql.Args("NASTR_RASH_CHANGE_DATE")));
			// An unknown setting name gives an empty string, not an exception.
			Assert.Equal("", h.GetNastCaseValue(sql.Args("NO_SUCH")));
		}

		[Fact]
		public void UserTypeAndClickOnceVersion()
		{
			var h = new RegHelper();
			Assert.Equal(4, h.GetUserType(sql.Args()).Result);
			Assert.Equal("1.0.0.5", h.GetDataBaseClickOnceVersion(sql.Args()));
			// A matching version gives an empty string. An older version gives a message that
			// names the required one. No version at all gives the install-update message.
			Assert.Equal("", h.VerifyDataBaseClickOnceVersion(sql.Args("1.0.0.5")));
			Assert.Contains("Требуется версия: 1.0.0.5", h.VerifyDataBaseClickOnceVersion(sql.Args("1.0.0.4")));
			Assert.StartsWith("Необходимо установить обновление клиента", h.VerifyDataBaseClickOnceVersion(sql.Args()));
		}

		[Fact]
		public void ObjectMethodsAreListedAndRun()
		{
			var h = new ObjectMethodsManagerHelper();
			DataRow method = h.GetObjectMethods(sql.Args()).Rows.Cast<DataRow>().Single(r => (string)r["obj_method"] == "List");
			Assert.Equal("cObjCode varchar(30),nLink int", method["sql_params"]);
			// The third argument is passed as a raw SQL argument list, in the shape that the
			// method's sql_params row describes.
			var result = (DataTable)h.ExecuteObjectMethod(sql.Args("DOC_ORDER", "List", "'DOC_ORDER', null"));
			Assert.Contains("З-001", result.Rows.Cast<DataRow>().Select(r => r["NUM"]));
			// An unknown method name is wrapped in a plain Exception with a fixed message, and the
			// SqlException is kept as InnerException.
			var error = Assert.Throws<Exception>(() => h.ExecuteObjectMethod(sql.Args("DOC_ORDER", "Nope", null)));
			Assert.Equal("Ошибка при выполнении метода объекта", error.Message);
			Assert.IsType<SqlException>(error.InnerException);
		}

		[Fact]
		public void ComplexInformationAndRefusedLicence()
		{
			var h = new ActivationHelper();
			Assert.Equal(-1, h.GetXpksVersion(sql.Args()).Result);
			Assert.Equal(-1, h.GetSignature(sql.Args()).Result);
			Assert.Equal("Демонстрационный комплекс", h.GetComplexVersion(sql.Args()).Data.Tables[0].Rows[0]["NAME"]);
			Assert.Equal("7700000000", h.GetOrgInfo(sql.Args()).Data.Tables[0].Rows[0]["INN"]);
			Assert.Equal(-1, h.GetComplexList(sql.Args()).Data.Tables[0].Rows[0]["RET_CODE"]);
			// Asking for licence information before the activation command exists throws a plain
			// Exception.
			Assert.Equal("Не инициализирована команда активации!", Assert.Throws<Exception>(() => h.GetLicenseInfo(sql.Args())).Message);
		}
	}
}
