/*
 * Runs QueryHelper's static calls against the SQL server that SqlFixture starts. The tests cover
 * batches with several result sets, DBNull scalars, the static BeforeExecuting hook, commands on a
 * connection the caller keeps open, transactional saving of a changed DataSet, and file storage.
 * The Sql collection shares one fixture and so one database, so rows written to ORDER_ITEMS and
 * FILES stay for later tests.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Allabex.DwhCore.Data;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>
	/// QueryHelper and its worker SqlHelper against the SQL Server stand-in.
	/// </summary>
	[Collection("Sql")]
	public class QueryHelperTests
	{
		readonly SqlFixture sql;
		public QueryHelperTests(SqlFixture sql) { this.sql = sql; }

		[Fact]
		public void DataSetOfABatchKeepsEveryResult()
		{
			// Two SELECTs in one batch give two tables, named Table and Table1 in batch order, the
			// default DataSet names.
			var ds = QueryHelper.ExecuteDataSet(sql.ConnectionString, 30, "select 1 as A, 'x' as B\nselect dbo.get_val('PROJECT','TITLE',0) as T");
			Assert.Equal(new[] { "Table", "Table1" }, new[] { ds.Tables[0].TableName, ds.Tables[1].TableName });
			Assert.Equal("x", ds.Tables[0].Rows[0]["B"]);
			Assert.Equal("Демонстрационный комплекс", ds.Tables[1].Rows[0]["T"]);
			// A lookup with no matching object yields DBNull.Value, not null, so callers must
			// compare against DBNull.
			Assert.Equal(DBNull.Value, QueryHelper.GetScalar(sql.ConnectionString, 30, "select dbo.get_val('NO_OBJECT','TITLE',0)"));
			Assert.Throws<SqlException>(() => QueryHelper.ExecuteDataSet(sql.ConnectionString, 30, "select * from NO_TABLE"));
		}

		[Fact]
		public void ReaderRefusedByTheEventHandlerGivesItsConnectionBack()
		{
			// Max Pool Size=1 leaves a single pooled connection: if the refused reader below kept
			// it, the next ExecuteDataReader would wait for it and fail after the 5-second Connect
			// Timeout.
			string single = sql.ConnectionString + ";Max Pool Size=1;Connect Timeout=5";
			EventHandler<BaseQueryEventArgs> refuse = (s, e) => { if (e.CommandText == "select 2 as B") throw new InvalidOperationException("отказ"); };
			QueryHelper.BeforeExecuting += refuse;
			try { Assert.Throws<InvalidOperationException>(() => QueryHelper.ExecuteDataReader(single, "select 2 as B")); }
			finally { QueryHelper.BeforeExecuting -= refuse; }
			using (var reader = QueryHelper.ExecuteDataReader(single, "select 1 as A"))
				Assert.True(reader.Read());
		}

		[Fact]
		public void OpenConnectionKeepsTempTables()
		{
			using (var cn = new SqlConnection(sql.ConnectionString))
			{
				cn.Open();
				// #t exists only within this session, so creating, filling and reading it across
				// calls proves each call runs on the given connection and leaves it open.
				QueryHelper.ExecuteNonQuery(cn, 30, "create table #t (N int)");
				Assert.Equal(1, QueryHelper.ExecuteNonQuery(cn, 30, "insert into #t (N) values (7)"));
				Assert.Equal(ConnectionState.Open, cn.State);
				Assert.Equal(7, QueryHelper.ExecuteDataSet(cn, 30, "select N from #t").Tables[0].Rows[0]["N"]);
			}
		}

		[Fact]
		public void ChangedRowsAreSavedInOrder()
		{
			var ds = QueryHelper.ExecuteDataSet(sql.ConnectionString, 30, "select LINK, DOC_LINK, NAME, QTY, PRICE from ORDER_ITEMS");
			var items = ds.Tables[0];
			items.TableName = "ORDER_ITEMS";
			// AcceptChanges marks the loaded rows unchanged, so the save sees just the one added
			// and the one modified row.
			ds.AcceptChanges();
			items.Rows.Add(DBNull.Value, 1, "Скрепки", 3, 9.5m);
			items.Rows[0]["QTY"] = 11;
			ds.ExtendedProperties["OrderForUpdate"] = "ORDER_ITEMS";
			QueryHelper.UpdateLineDataSetWithTran(ds, sql.ConnectionString);

			var saved = QueryHelper.ExecuteDataSet(sql.ConnectionString, 30, "select LINK, NAME, QTY from ORDER_ITEMS").Tables[0];
			Assert.Equal(11, saved.Select("LINK = " + items.Rows[0]["LINK"])[0]["QTY"]);
			var added = saved.Select("NAME = 'Скрепки'");
			Assert.Single(added);
			Assert.Equal(added[0]["LINK"], items.Rows[items.Rows.Count - 1]["LINK"]);

			items.Rows[items.Rows.Count - 1].Delete();
			// NO_TABLE fails after ORDER_ITEMS is listed, so the deletion of the added row must be
			// undone with it.
			ds.ExtendedProperties["OrderForUpdate"] = "ORDER_ITEMS;NO_TABLE";
			Assert.ThrowsAny<Exception>(() => QueryHelper.UpdateLineDataSetWithTran(ds, sql.ConnectionString));
			// the failing table rolls the whole transaction back
			Assert.Single(QueryHelper.ExecuteDataSet(sql.ConnectionString, 30, "select LINK from ORDER_ITEMS where NAME = 'Скрепки'").Tables[0].Rows);
		}

		[Fact]
		public void FilesAreStoredAndReplaced()
		{
			object link = DBNull.Value;
			// With link DBNull a new FILES row is inserted and its int key comes back through ref;
			// passing that key again replaces DATA and EXTENTION in the same row.
			QueryHelper.StoreFile("FILES", "DATA", ref link, new byte[] { 1, 2, 3 }, "txt", sql.ConnectionString, 30);
			Assert.IsType<int>(link);
			QueryHelper.StoreFile("FILES", "DATA", ref link, new byte[] { 9 }, "bin", sql.ConnectionString, 30);
			var row = QueryHelper.ExecuteDataSet(sql.ConnectionString, 30, "select DATA, EXTENTION from FILES where LINK = " + link).Tables[0].Rows[0];
			Assert.Equal(new byte[] { 9 }, row["DATA"]);
			Assert.Equal("bin", row["EXTENTION"]);
		}
	}
}
