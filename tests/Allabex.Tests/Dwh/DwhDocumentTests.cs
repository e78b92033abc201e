/*
 * Calls the server-side document, list, dictionary, cache and grid helpers directly against the
 * demo database, using Dwh.Args to build their CommandArguments. The document tests read a schema
 * and a document, then build the save script the same way the client does, through Script, so the
 * control and save helpers receive the create and insert statements they expect. Two tests check
 * Document.SQLScriptsInsert on its own: one checks the exact statement text for each column type,
 * and the other checks that values still parse in SQL under a culture that uses a decimal comma.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using Allabex.DwhCore.Data;
using Allabex.DwhCore.Exceptions;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.Utils;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>Document schema, documents, lists, dictionaries, GUIDs and grid settings against the stand-in.</summary>
	[Collection("Sql")]
	public class DwhDocumentTests
	{
		readonly SqlFixture sql;
		public DwhDocumentTests(SqlFixture sql) { this.sql = sql; }

		DocumentSchema Schema() => new DocumentSchemaHelper().GetDocumentSchema(sql.Args("DOC_ORDER"));

		/// <summary>The save script as the client's DocumentController.PrepareSqlScripts builds it.</summary>
		static string Script(DocumentSchema schema, Document doc)
		{
			// Schema tables are keyed by position as strings, "0", "1" and so on. Each one takes
			// the name of the document table at the same position, so for the tables Table, DOC
			// and ITEMS, key "1" becomes DOC before the create script is read.
			for (int i = 0; i < doc.Data.Tables.Count; i++)
				schema.TableSchemaCollection[i.ToString()].TableName = doc.Data.Tables[i].TableName;
			// The create script comes first, so the temporary tables exist before the inserts run.
			var script = new StringBuilder(schema.TableSchemaCollection.SqlScriptCreate);
			foreach (string insert in doc.SQLScriptsInsert) script.AppendLine(insert);
			return script.ToString();
		}

		[Fact]
		public void DocumentSchemaHasListControlsPropertiesAndColumnTypes()
		{
			DocumentSchema schema = Schema();
			Assert.Equal("Заявка", schema.Title);
			Assert.Equal("CloseDocumentPlugin", schema.CloseCode);
			Assert.Equal("Номер", schema.ListColumnNames["NUM"]);
			Assert.Equal(new[] { "DOC", "ITEMS" }, schema.DataDescriptor.TableDescriptors.Select(t => t.Name));
			Assert.Equal(4, schema.ListGridSettings.Columns.Length);
			// Key "1" is the second schema table, the document head with its four typed columns.
			TableSchema doc = schema.TableSchemaCollection["1"];
			Assert.Equal(new[] { "Int", "VarChar(20)", "DateTime", "Decimal(18,2)" }, new[] { doc["link"], doc["num"], doc["ddate"], doc["amount"] });
			// An object code with no schema returns too few tables and raises
			// IncorrectSqlResultException.
			Assert.Equal("Датасет со схемой документа не содержит необходимого количества таблиц",
				Assert.Throws<IncorrectSqlResultException>(() => new DocumentSchemaHelper().GetDocumentSchema(sql.Args("NO_SUCH"))).Message);
		}

		[Fact]
		public void SchemaControlTypesAttributesAndDictionaryFields()
		{
			DocumentSchema schema = Schema();
			var c = schema.ControlSchemas;
			// Controls map to their types by code; IMG_LOGO maps to Unknown, and HIDDEN does not
			// appear in the map at all.
			Assert.Equal(new[] { ControlType.GroupBox, ControlType.TextBox, ControlType.DateTimeEdit, ControlType.ComboBox, ControlType.NumericEdit, ControlType.TextBox,
				ControlType.Label, ControlType.Grid, ControlType.GridColumn, ControlType.Unknown },
				new[] { "GRP_MAIN", "NUM", "DDATE", "CLIENT", "AMOUNT", "NOTE", "LBL_HINT", "ITEMS", "gcQTY", "IMG_LOGO" }.Select(k => c[k].Type).ToArray());
			Assert.False(c.ContainsKey("HIDDEN"));
			Assert.Equal(new[] { "20", "10", "20" }, new[] { "maxlength", "left", "top" }.Select(k => c["NUM"].Attributes[k]));
			Assert.Equal(new[] { "bold", "top" }, new[] { "font-weight", "vertical-align" }.Select(k => c["NUM"].LabelAttributes[k]));
			Assert.Equal("200", c["CLIENT"].Attributes["width"]);
			// The CLIENT combo box maps the dictionary's LINK and NAME fields to the head's
			// CLIENT_LINK and CLIENT columns.
			DataCoordinates key = c["CLIENT"].DictionaryFieldsMap["LINK"].Single(), name = c["CLIENT"].DictionaryFieldsMap["NAME"].Single();
			Assert.Equal("DOC.CLIENT_LINK DOC.CLIENT", key.TableName + "." + key.ColumnName + " " + name.TableName + "." + name.ColumnName);
			Assert.Equal("QTY", schema.ControlCoordinates["gcQTY"].ColumnName);
		}

		[Fact]
		public void DocumentIsReadCheckedSavedAndReadBack()
		{
			DocumentSchema schema = Schema();
			// Link -1 returns the document's three tables with their columns, so new rows can be
			// added below.
			Document doc = new DocumentHelper().GetDocument(sql.Args(-1, "DOC_ORDER"));
			Assert.Equal(new[] { "Table", "DOC", "ITEMS" }, doc.Data.Tables.Cast<DataTable>().Select(t => t.TableName));
			DataRow head = doc.Data.Tables["DOC"].NewRow();
			head["NUM"] = "З-100";
			head["DDATE"] = new DateTime(2024, 5, 6);
			head["CLIENT_LINK"] = 1;
			head["AMOUNT"] = 100m;
			doc.Data.Tables["DOC"].Rows.Add(head);
			// The first two item columns are left null, and the name carries single quotes, which
			// the insert script has to double.
			doc.Data.Tables["ITEMS"].Rows.Add(null, null, "Клей 'Момент'", 3, 33.17m);

			Document.ControlResult check = new DocumentHelper().ControlDocument(sql.Args("DOC_ORDER", Script(schema, doc)));
			Assert.Equal(Document.ControlState.Passed, check.State);
			// The control and save helpers take the object code and the whole script; the save
			// result carries the new link and HTML that mentions the number.
			Document.SaveResult saved = new DocumentHelper().SaveDocument(sql.Args("DOC_ORDER", Script(schema, doc)));
			Assert.Contains("З-100", saved.HtmlCode);

			Document back = new DocumentHelper().GetDocument(sql.Args(saved.Link, "DOC_ORDER"));
			Assert.Equal(new DateTime(2024, 5, 6), back.Data.Tables["DOC"].Rows[0]["DDATE"]);
			Assert.Equal(100m, back.Data.Tables["DOC"].Rows[0]["AMOUNT"]);
			Assert.Equal("Клей 'Момент'", back.Data.Tables["ITEMS"].Rows[0]["NAME"]);
			Assert.Contains(saved.Link, new DocumentListHelper().GetDocumentList(sql.Args("DOC_ORDER", null)).Documents.Rows.Cast<DataRow>().Select(r => (int)r["LINK"]));

			// Clearing NUM on the saved document makes the check Blocking, and the result names
			// that document's link.
			back.Data.Tables["DOC"].Rows[0]["NUM"] = DBNull.Value;
			check = new DocumentHelper().ControlDocument(sql.Args("DOC_ORDER", Script(schema, back)));
			Assert.Equal(Document.ControlState.Blocking, check.State);
			Assert.Equal(saved.Link, check.Link);
			Assert.Contains("не является документом", Assert.Throws<SqlException>(() => new DocumentHelper().GetDocument(sql.Args(1, "NO_SUCH"))).Message);
		}

		[Fact]
		public void SqlScriptsInsertWritesEachTypeAndSkipsNoSyncAndDeletedRows()
		{
			var data = new DataSet();
			DataTable aliases = data.Tables.Add("Table");
			aliases.Columns.Add("calias");
			aliases.Columns.Add("nosync");
			aliases.Rows.Add("DOC", "false");
			aliases.Rows.Add("LOG", "true");
			DataTable doc = data.Tables.Add("DOC");
			// There is one column per CLR type, named after the type, so the expected statement
			// shows how each type is written: quotes doubled, null as null, a decimal with two
			// places, bytes as hex (1 and 171 become 0x01AB) and a Guid in quotes.
			foreach (Type t in new[] { typeof(string), typeof(int), typeof(decimal), typeof(DateTime), typeof(byte[]), typeof(Guid) }) doc.Columns.Add(t.Name, t);
			doc.Rows.Add("O'Neil", null, 5m, new DateTime(1850, 2, 3), new byte[] { 1, 171 }, Guid.Empty);
			doc.Rows.Add("x", 1, 1.5m, null, null, Guid.Empty).AcceptChanges();
			// The row that was accepted and then deleted yields no statement. The LOG and alias
			// tables yield none either: LOG is marked nosync, and alias is not listed in Table.
			doc.Rows[1].Delete();
			data.Tables.Add("LOG").Columns.Add("X");
			data.Tables["LOG"].Rows.Add("skipped");
			data.Tables.Add("alias").Columns.Add("X");
			data.Tables["alias"].Rows.Add("skipped");

			Assert.Equal(new[] {
				"INSERT INTO #Table ([calias],[nosync]) values ('DOC','false')",
				"INSERT INTO #Table ([calias],[nosync]) values ('LOG','true')",
				"INSERT INTO #DOC ([String],[Int32],[Decimal],[DateTime],[Byte[]],[Guid]) values ('O''Neil',null,5.00,CONVERT(DATETIME, '19000203', 104),0x01AB,'00000000-0000-0000-0000-000000000000')"
			}, new Document { Data = data }.SQLScriptsInsert.Cast<string>());
		}

		[Fact]
		public void SqlScriptsInsertRunsBooleanAndFractionalValuesUnderACommaCulture()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			// Under ru-RU, 1.5 is written as 1,5, so the script is run through SQL to show that
			// the insert still yields true and 1.5; the culture is restored in the finally block.
			CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
			try
			{
				var data = new DataSet();
				DataTable t = data.Tables.Add("T");
				t.Columns.Add("B", typeof(bool));
				t.Columns.Add("F", typeof(double));
				t.Rows.Add(true, 1.5);
				string script = "CREATE TABLE #T ([b] Bit,[f] Float)\n" + new Document { Data = data }.SQLScriptsInsert[0] + "\nselect * from #T";
				Assert.Equal(new object[] { true, 1.5 }, QueryHelper.ExecuteDataSet(sql.ConnectionString, 30, script).Tables[0].Rows[0].ItemArray);
			}
			finally { CultureInfo.CurrentCulture = culture; }
		}

		[Fact]
		public void DocumentListClassificatorItemsAndDelete()
		{
			DocumentList list = new DocumentListHelper().GetDocumentList(sql.Args("DOC_ORDER", null));
			Assert.Contains("З-002", list.Documents.Rows.Cast<DataRow>().Select(r => r["NUM"]));
			DocumentList items = new DocumentListHelper().GetDocumentList(sql.Args("DICTIONARY_CLASSIFICATOR_ITEM-REGIONS-1", null));
			Assert.Equal(2, items.Count);
			Assert.Equal("3f2504e0-4f89-11d3-9a0c-0305e82c3301", items.Guid);

			// The delete statement is the object's DELETE_METHOD property, run for the serialized
			// link "2".
			new DocumentListHelper().DeleteDocumentList(sql.Args(ObjectSerializer.Serialize(new[] { "2" }).ToArray(), sql.Prop("DOC_ORDER", "DELETE_METHOD")));
			list = new DocumentListHelper().GetDocumentList(sql.Args("DOC_ORDER", null));
			Assert.DoesNotContain("З-002", list.Documents.Rows.Cast<DataRow>().Select(r => r["NUM"]));
			Assert.Contains("не является документом", Assert.Throws<SqlException>(() => new DocumentListHelper().GetDocumentList(sql.Args("NO_SUCH", null))).Message);
		}

		[Fact]
		public void DictionaryEntries()
		{
			DictionaryEntries clients = new DictionaryHelper().GetDictionaryEntries(sql.Args("DICT_CLIENTS"));
			Assert.Equal(2, clients.Count);
			Assert.Equal("ООО Ромашка", clients.Entries.Rows[0]["NAME"]);
			Assert.Contains("не найден", Assert.Throws<SqlException>(() => new DictionaryHelper().GetDictionaryEntries(sql.Args("DICT_NONE"))).Message);
		}

		[Fact]
		public void CacheGuids()
		{
			Assert.Equal("3f2504e0-4f89-11d3-9a0c-0305e82c3301", new CacheHelper().GetClassificatorGuid(sql.Args(1)));
			Assert.Equal("9b2d0f6a-1c3e-4b5a-8d7f-2e4c6a8b0d1f", new CacheHelper().GetDataSourceGuid(sql.Args(1)));
			// An unknown classificator returns an empty string rather than throwing.
			Assert.Equal("", new CacheHelper().GetClassificatorGuid(sql.Args(99)));
		}

		[Fact]
		public void GridSettingsAreSavedAsAProperty()
		{
			const string xml = "<g><c n=\"NAME\" o=\"1\" w=\"150\"/></g>";
			// The helper returns "OK" and stores the XML as the object's GRID_ITEMS property; when
			// the XML argument is missing, it throws IndexOutOfRangeException.
			Assert.Equal("OK", new GridHelper().SaveGridSettings(sql.Args("DOC_ORDER", "GRID_ITEMS", xml)));
			Assert.Equal(xml, sql.Prop("DOC_ORDER", "GRID_ITEMS"));
			Assert.Throws<IndexOutOfRangeException>(() => new GridHelper().SaveGridSettings(sql.Args("DOC_ORDER", "GRID_ITEMS")));
		}
	}
}
