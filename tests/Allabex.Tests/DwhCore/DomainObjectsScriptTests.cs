using System;
using System.Data;
using Allabex.DwhCore.DomainObjects;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>
	/// 005's SQL text for the temporary tables a document is loaded into.
	/// </summary>
	public class DomainObjectsScriptTests
	{
		[Fact]
		public void DocumentScriptsInsertsOfRowsToSync()
		{
			var ds = new DataSet();
			DataTable settings = ds.Tables.Add("Table");
			settings.Columns.Add("calias");
			settings.Columns.Add("nosync");
			settings.Rows.Add("Skip", "True");
			ds.Tables.Add("Skip").Columns.Add("x");
			ds.Tables["Skip"].Rows.Add("never");
			ds.Tables.Add("alias").Columns.Add("x");
			ds.Tables["alias"].Rows.Add("never");
			DataTable t = ds.Tables.Add("T");
			t.Columns.Add("id", typeof(int));
			t.Columns.Add("name", typeof(string));
			t.Columns.Add("sum", typeof(decimal));
			t.Columns.Add("d", typeof(DateTime));
			t.Columns.Add("bin", typeof(byte[]));
			t.Columns.Add("note", typeof(string));
			t.Rows.Add(1, "gone", 1m, DateTime.Today, null, null);
			t.AcceptChanges();
			t.Rows[0].Delete();
			t.Rows.Add(5, "O'Neil", 12m, new DateTime(2020, 3, 4), new byte[] { 0x0A, 0xFF }, null);

			var scripts = new Document { Data = ds }.SQLScriptsInsert;

			Assert.Equal(2, scripts.Count);
			Assert.Equal("INSERT INTO #Table ([calias],[nosync]) values ('Skip','True')", scripts[0]);
			Assert.Equal("INSERT INTO #T ([id],[name],[sum],[d],[bin],[note]) values "
				+ "(5,'O''Neil',12.00,CONVERT(DATETIME, '20200304', 104),0x0AFF,null)", scripts[1]);
		}

		[Fact]
		public void TableSchemaScriptsCreateTable()
		{
			var schema = new DataTable("T");
			schema.Columns.Add("ColumnName");
			schema.Columns.Add("ProviderType", typeof(int));
			schema.Columns.Add("ColumnSize", typeof(int));
			schema.Columns.Add("NumericPrecision", typeof(short));
			schema.Columns.Add("NumericScale", typeof(short));
			schema.Rows.Add("Name", (int)SqlDbType.VarChar, 50, 0, 0);
			schema.Rows.Add("Text", (int)SqlDbType.VarChar, int.MaxValue, 0, 0);
			schema.Rows.Add("Sum", (int)SqlDbType.Decimal, 17, 18, 2);
			schema.Rows.Add("Id", (int)SqlDbType.Int, 4, 10, 0);

			var table = new TableSchema(schema);

			Assert.Equal("CREATE TABLE #T ([name] VarChar(50),[text] VarChar(MAX),[sum] Decimal(18,2),[id] Int)", table.SqlScriptCreate);
			Assert.Equal("Decimal(18,2)", table["SUM"]);
		}
	}
}
