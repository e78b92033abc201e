/*
 * Builds a schema table shaped like the one a data reader reports, and checks the CREATE TABLE
 * text that TableSchema derives from it.
 */
using System.Data;
using Allabex.DwhCore.DomainObjects;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>
	/// 005's SQL text for the temporary tables a document is loaded into (the inserts: DwhDocumentTests).
	/// </summary>
	public class DomainObjectsScriptTests
	{
		[Fact]
		public void TableSchemaScriptsCreateTable()
		{
			var schema = new DataTable("T");
			schema.Columns.Add("ColumnName");
			schema.Columns.Add("ProviderType", typeof(int));
			schema.Columns.Add("ColumnSize", typeof(int));
			schema.Columns.Add("NumericPrecision", typeof(short));
			schema.Columns.Add("NumericScale", typeof(short));
			// In the worked example, VarChar with size int.MaxValue becomes VarChar(MAX). Decimal
			// uses precision and scale (18,2) instead of size 17, and Int gets no length. Column
			// names are lower-cased and bracketed, and the table name gets a # prefix.
			schema.Rows.Add("Name", (int)SqlDbType.VarChar, 50, 0, 0);
			schema.Rows.Add("Text", (int)SqlDbType.VarChar, int.MaxValue, 0, 0);
			schema.Rows.Add("Sum", (int)SqlDbType.Decimal, 17, 18, 2);
			schema.Rows.Add("Id", (int)SqlDbType.Int, 4, 10, 0);
			schema.Rows.Add("Title", (int)SqlDbType.NVarChar, 100, 0, 0);

			var table = new TableSchema(schema);

			Assert.Equal("CREATE TABLE #T ([name] VarChar(50),[text] VarChar(MAX),[sum] Decimal(18,2),[id] Int,[title] NVarChar(100))", table.SqlScriptCreate);
			// The indexer finds a column without regard to case and returns its SQL type text.
			Assert.Equal("Decimal(18,2)", table["SUM"]);
		}
	}
}
