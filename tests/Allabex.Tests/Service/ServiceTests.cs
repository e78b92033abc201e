/*
 * Calls Service's web methods in-process as the site runs them: Authorize, Execute, SaveTemplate
 * and the licence helpers. Execute is reached through the helper of the same name, which packs
 * arguments and unpacks the ServiceResult. Failures come back in its error flag and exception
 * rather than being thrown.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using Allabex.DwhCore.Data;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.DomainObjects.ProjectClass;
using Allabex.DwhCore.Services;
using Allabex.DwhCore.Utils;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>
	/// Service.asmx's methods as the site runs them, against the SQL Server stand-in.
	/// </summary>
	[Collection("Sql")]
	public class ServiceTests
	{
		readonly SqlFixture sql;
		readonly Service service = new Service();
		public ServiceTests(SqlFixture sql) { this.sql = sql; }

		/// <summary>
		/// Arguments are serialized and then always compressed, or sent as null when there are
		/// none; the reply is decompressed only when zip is set, so the zip flag governs the
		/// reply's form alone.
		/// </summary>
		internal static ServiceResult Execute(Service service, string connectionString, Type type, string method, bool zip, params object[] args)
		{
			byte[] cargs = args.Length == 0 ? null : KSZipHandler.Compress(ObjectSerializer.Serialize(args).ToArray());
			byte[] reply = service.Execute(type.Assembly.FullName, type.FullName, method, connectionString, 30, "", zip, cargs);
			return (ServiceResult)ObjectSerializer.Deserialize(zip ? KSZipHandler.Decompress(reply) : reply, typeof(ServiceResult));
		}

		[Fact]
		public void AuthorizeChecksThePassword()
		{
			Assert.True(service.Authorize(sql.ConnectionString));
			var error = Assert.Throws<SqlException>(() => service.Authorize(sql.ConnectionString.Replace("Password=demo", "Password=wrong")));
			// 18456 is SQL Server's login-failure error number, so a wrong password throws instead
			// of returning false.
			Assert.Equal(18456, error.Number);
		}

		/// <summary>
		/// Built counts constructor calls, letting the test prove Execute rejects the type before
		/// creating it.
		/// </summary>
		public class NotACommand { public static int Built; public NotACommand() { Built++; } public void Run() { } }

		[Fact]
		public void ExecuteRunsTheHelper()
		{
			// Both reply forms, zipped and plain, must decode to the same project.
			foreach (bool zip in new[] { true, false })
			{
				var result = Execute(service, sql.ConnectionString, typeof(ProjectClassHelper), "GetProjectClass", zip);
				Assert.False(result.error);
				var project = (ProjectClass)result.result;
				Assert.Equal("Демонстрационный комплекс", project.Name);
				Assert.False(string.IsNullOrEmpty(project.Version));
				Assert.False(string.IsNullOrEmpty(project.NavigatorQuery));
				Assert.False(string.IsNullOrEmpty(project.MainMenuQuery));
				Assert.False(string.IsNullOrEmpty(project.StartUpMethod));
				Assert.False(string.IsNullOrEmpty(project.StartUpMethodWeb));
			}
			var unknown = Execute(service, sql.ConnectionString, typeof(ProjectClassHelper), "NoSuchMethod", true);
			Assert.True(unknown.error);
			Assert.NotNull(unknown.e);
			// An empty assembly name fails before anything is loaded, and the message mentions the
			// assembly name.
			var noAssembly = (ServiceResult)ObjectSerializer.Deserialize(service.Execute("", "x", "y", sql.ConnectionString, 30, "", false, null), typeof(ServiceResult));
			Assert.True(noAssembly.error);
			Assert.Contains("имя сборки", noAssembly.e.Message);
			// only command methods run: a type without one is not even constructed
			Assert.True(Execute(service, sql.ConnectionString, typeof(NotACommand), "Run", false).error);
			Assert.Equal(0, NotACommand.Built);
			// the helper's own exception comes back in the result
			var noSchema = Execute(service, sql.ConnectionString, typeof(DocumentSchemaHelper), "GetDocumentSchema", true, "NO_SUCH");
			Assert.True(noSchema.error);
			// The helper's message sits one level down, as the InnerException of the returned
			// exception.
			Assert.Equal("Датасет со схемой документа не содержит необходимого количества таблиц", noSchema.e.InnerException.Message);
		}

		[Fact]
		public void SaveTemplateStoresTheReport()
		{
			byte[] image = { 1, 2, 3, 4, 5 };
			// SaveTemplate writes the bytes to BIN_REPORTS under the file name; for report id
			// "999" it returns false rather than throwing.
			Assert.True(service.SaveTemplate(sql.ConnectionString, "1", "report.xls", image));
			using (var cn = new SqlConnection(sql.ConnectionString))
			{
				cn.Open();
				var cmd = new SqlCommand("SELECT DATA FROM BIN_REPORTS WHERE REPORT_NAME = @name", cn);
				cmd.Parameters.AddWithValue("@name", "report.xls");
				Assert.Equal(image, (byte[])cmd.ExecuteScalar());
			}
			Assert.False(service.SaveTemplate(sql.ConnectionString, "999", "report.xls", image));
		}

		[Fact]
		public void LicenceIsRefused()
		{
			// Against the demo database each licence call reports -1, in QueryResult.Result or in
			// the RET_CODE column; SetNewKey without its key argument ends in error.
			Assert.Equal(-1, ((QueryResult)Execute(service, sql.ConnectionString, typeof(ActivationHelper), "TestXpks", true).result).Result);
			Assert.Equal(-1, ((QueryResult)Execute(service, sql.ConnectionString, typeof(ActivationHelper), "SetNewKey", true, "AAAA-BBBB").result).Result);
			var info = (DataObject)Execute(service, sql.ConnectionString, typeof(ActivationHelper), "GetLicenseInfo", true, "ctx").result;
			Assert.Equal(-1, Convert.ToInt32(info.Data.Tables[0].Rows[0]["RET_CODE"]));
			Assert.True(Execute(service, sql.ConnectionString, typeof(ActivationHelper), "SetNewKey", true).error);
		}
	}
}
