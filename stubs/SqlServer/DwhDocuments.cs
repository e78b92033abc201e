// Stand-in for Microsoft SQL Server, written for this project's tests and start script:
// the DWH procedures and functions behind the domain helpers of 005 - navigator, toolbars and
// context menus, document schema, documents, their lists and deletion, dictionaries and the
// classificator and data source GUIDs. Each answers from the tables of the data file.
// A document object is described by its OBJECT_ALIASES property (the XML DocumentSchemaHelper
// reads): each alias <ca> is a table <tname> whose rows belong to the document by <key>; the alias
// keyed by LINK is the document's header.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using static SqlServerStandIn.Sql;

namespace SqlServerStandIn
{
	static class DwhDocuments
	{
		class Alias
		{
			public string Name, Key, Table;
		}

		static void Register()
		{
			// Navigator folders: a new one at the top or under a folder, rename, delete with its sub-nodes.
			Db.Procedure("navigator_manage", "@cMode,@cName,@nLinkNode", c =>
			{
				DataTable t = Db.Table("NAVIGATOR");
				string mode = c.Str("@cMode");
				DataRow node = null;
				if (!Eq(mode, "create_folder"))
				{
					node = Db.Rows(t).FirstOrDefault(r => Eq(r["LINK"], c["@nLinkNode"]));
					if (node == null) throw new SqlError("Узел навигатора " + c["@nLinkNode"] + " не найден.");
				}
				if (Eq(mode, "create_folder") || Eq(mode, "create_subfolder"))
				{
					if (string.IsNullOrWhiteSpace(c.Str("@cName"))) throw new SqlError("Не задано имя папки.");
					if (node != null && !Eq(node["IS_FOLD"], 1)) throw new SqlError("Узел навигатора " + node["LINK"] + " не является папкой.");
					DataRow r = t.NewRow();
					r["NAME"] = c.Str("@cName");
					r["IMAGE_N"] = "folder";
					r["IMAGE_NEXP"] = "folder_open";
					r["LINK_SELF"] = node == null ? DBNull.Value : node["LINK"];
					r["NODE_TYPE"] = "NODE_FOLD_USER";
					r["IS_FOLD"] = 1;
					t.Rows.Add(r);
				}
				else if (Eq(mode, "rename_node")) node["NAME"] = c.Str("@cName");
				else if (Eq(mode, "delete_node")) DeleteNode(t, node);
				else throw new SqlError("Неизвестный режим " + mode + ".");
				c.Count = 1;
			});

			// Toolbar (positional: object, visible, buttons visible) and context menu (a node type too):
			// the top buttons, then the buttons under them.
			Db.Procedure("GET_DOC_MENU", "@cObjCode,@nVisible,@nBVisible,@cObjNodeType", c =>
			{
				DataTable t = Db.Table("DOC_MENU");
				List<DataRow> rows = Db.Rows(t).Where(r => (Sql.Val(r["OBJ_CODE"]) == null || Eq(r["OBJ_CODE"], c["@cObjCode"]))
					&& (Sql.Val(r["NODE_TYPE"]) == null ? c["@cObjNodeType"] == null : Eq(r["NODE_TYPE"], c["@cObjNodeType"]))).ToList();
				const string cols = "button,title,execute_plugin,icon,HotKey,style";
				c.Result(Pick(t, rows.Where(r => Sql.Val(r["parent_button"]) == null), cols));
				c.Result(Pick(t, rows.Where(r => Sql.Val(r["parent_button"]) != null), cols + ",parent_button"));
			});

			// Document schema: list columns, controls, the data aliases, the object's properties; nothing for an unknown object.
			Db.Procedure("GET_OBJECT_FIELDS", "@cObj", c =>
			{
				object obj = c["@cObj"];
				List<Alias> al = Aliases(obj);
				if (al == null) return;
				DataTable t = Db.Table("LIST_COLUMNS");
				c.Result(Pick(t, Db.Rows(t).Where(r => Eq(r["OBJ"], obj)), "FIELD_DATA,TITLE"));
				t = Db.Table("CONTROLS");
				c.Result(Pick(t, Db.Rows(t).Where(r => Eq(r["OBJ"], obj)), "obj_code,title,asptype,field_alias,field_data,field_key,dictionary,class_name,attributes,label_attributes,dictionary_fields_list,dictionary_columns_list"));
				DataTable a = Names(al);
				a.Columns.Add("tname");
				for (int i = 0; i < al.Count; i++) a.Rows[i]["tname"] = al[i].Table;
				c.Result(a);
				t = Db.Table("PROPS");
				c.Result(Pick(t, Db.Rows(t).Where(r => Eq(r["OBJ"], obj) && (Sql.Val(r["USERS"]) == null || Eq(r["USERS"], 0))), "PROP,VALUE", "PROP_CODE,VALUE"));
			});

			// A document: its aliases, then one table per alias with the document's rows (@nLink=-1: none, the columns only).
			Db.Procedure("DOC_EDIT", "@nLink,@cObjCode", c =>
			{
				List<Alias> al = Doc(c["@cObjCode"]);
				c.Result(Names(al));
				foreach (Alias a in al) c.Result(Copy(Db.Table(a.Table), r => Eq(r[a.Key], c["@nLink"])));
			});

			// Check and save of the document that the client's script put into #<alias> tables.
			Db.Procedure("DOC_CONTROL", "@cObjCode", c =>
			{
				List<Alias> al = Doc(c["@cObjCode"]);
				DataRow h = Header(c, al);
				int state;
				string msg = Check(h, out state);
				c.Row("htmlCode", "<p>" + (msg ?? "Документ прошёл контроль.") + "</p>");
				c.Row("chk,link", state, Convert.ToInt32(Sql.Val(h["LINK"]) ?? -1));
			});
			Db.Procedure("SAVE_DOC", "@cObjCode", c =>
			{
				List<Alias> al = Doc(c["@cObjCode"]);
				DataRow h = Header(c, al);
				int state;
				string msg = Check(h, out state);
				if (state == 3) throw new SqlError("Документ не сохранён: " + msg);
				Alias head = al.First(a => Eq(a.Key, "LINK"));
				DataTable ht = Db.Table(head.Table);
				object link = Sql.Val(h["LINK"]);
				DataRow d = null;
				if (link != null && Convert.ToInt32(link) > 0)
				{
					d = Db.Rows(ht).FirstOrDefault(r => Eq(r["LINK"], link));
					if (d == null) throw new SqlError("Документ " + link + " не найден.");
				}
				if (d == null) { d = ht.NewRow(); ht.Rows.Add(d); }
				Fill(h, d);
				link = d["LINK"];
				foreach (Alias a in al.Where(a => a != head && c.S.Temp.Tables.Contains("#" + a.Name)))
				{
					DataTable t = Db.Table(a.Table);
					foreach (DataRow r in Db.Rows(t).Where(r => Eq(r[a.Key], link))) r.Delete();
					foreach (DataRow r in Db.Rows(c.S.Temp.Tables["#" + a.Name]))
					{
						DataRow n = t.NewRow();
						Fill(r, n);
						n[a.Key] = link;
						t.Rows.Add(n);
					}
				}
				c.Row("link", link);
				c.Row("htmlcode", "<p>Документ № " + d["NUM"] + " сохранён.</p>");
			});

			// Deletes the documents listed in #t_doc_links (the object's DELETE_METHOD runs it).
			Db.Procedure("DOC_DELETE", "@cObjCode", c =>
			{
				List<Alias> al = Doc(c["@cObjCode"]);
				if (!c.S.Temp.Tables.Contains("#t_doc_links")) throw new SqlError("Invalid object name '#t_doc_links'.", 208);
				List<object> links = Db.Rows(c.S.Temp.Tables["#t_doc_links"]).Select(r => Sql.Val(r["link"])).ToList();
				foreach (Alias a in al)
					foreach (DataRow r in Db.Rows(Db.Table(a.Table)).Where(r => links.Any(l => Eq(r[a.Key], l)))) r.Delete();
				c.Count = links.Count;
			});

			// A document object's documents, or a classificator's items (DICTIONARY_CLASSIFICATOR_ITEM-<code>-<link>).
			Db.Procedure("DOCUMENTLIST", "@cObjCode,@nLink", c =>
			{
				string obj = c.Str("@cObjCode") ?? "";
				if (obj.StartsWith("DICTIONARY_CLASSIFICATOR_ITEM", StringComparison.OrdinalIgnoreCase))
				{
					string[] p = obj.Split('-');
					c.Result(Copy(Db.Table("CLASSIFICATOR_ITEMS"), r => p.Length > 2 && Eq(r["CLS_LINK"], p[2])));
					return;
				}
				c.Result(Copy(Db.Table(Doc(obj).First(a => Eq(a.Key, "LINK")).Table), r => true));
			});

			// A dictionary's entries: its DICT_TABLE property names the table.
			Db.Procedure("SMART_DICTIONARY_UPDATE", "@cMode,@cObj,@nAccess", c =>
			{
				if (!Eq(c["@cMode"], "getdict")) throw new SqlError("Режим " + c["@cMode"] + " не поддерживается.");
				string table = Db.Func(c.S, "get_val", new[] { c["@cObj"], "DICT_TABLE", 0 }) as string;
				if (table == null) throw new SqlError("Справочник " + c["@cObj"] + " не найден.");
				c.Result(Copy(Db.Table(table), r => true));
			});

			Db.Function("GetClassificatorGUID", (s, a) => Guid("CLASSIFICATORS", a[0]));
			Db.Function("GetDataSourceGUID", (s, a) => Guid("DATA_SOURCES", a[0]));
		}

		static object Guid(string table, object link)
		{
			return Db.Rows(Db.Table(table)).Where(r => Eq(r["LINK"], link)).Select(r => Sql.Val(r["GUID"])).FirstOrDefault();
		}

		static void DeleteNode(DataTable t, DataRow node)
		{
			foreach (DataRow r in Db.Rows(t).Where(r => Eq(r["LINK_SELF"], node["LINK"]))) DeleteNode(t, r);
			node.Delete();
		}

		/// <summary>The columns of a table (named as given in names, else as in cols) with the given rows.</summary>
		static DataTable Pick(DataTable src, IEnumerable<DataRow> rows, string cols, string names = null)
		{
			var t = new DataTable();
			string[] cs = cols.Split(','), ns = (names ?? cols).Split(',');
			for (int i = 0; i < cs.Length; i++)
			{
				DataColumn sc = src.Columns[cs[i]], c = t.Columns.Add(ns[i], sc.DataType);
				foreach (object k in sc.ExtendedProperties.Keys) c.ExtendedProperties[k] = sc.ExtendedProperties[k];
			}
			foreach (DataRow r in rows) t.Rows.Add(cs.Select(n => r[n]).ToArray());
			return t;
		}

		/// <summary>A table's rows that match, with its columns, types and sizes.</summary>
		static DataTable Copy(DataTable src, Func<DataRow, bool> f)
		{
			DataTable t = src.Clone();
			foreach (DataRow r in Db.Rows(src).Where(f)) t.ImportRow(r);
			return t;
		}

		/// <summary>The aliases of a document object from its OBJECT_ALIASES property; null when it has none.</summary>
		static List<Alias> Aliases(object obj)
		{
			var xml = Db.Func(null, "get_val", new[] { obj, "OBJECT_ALIASES", 0 }) as string;
			if (xml == null) return null;
			return XElement.Parse(xml).Elements("r").OrderBy(r => (int?)r.Attribute("order") ?? 0)
				.Select(r => new Alias { Name = (string)r.Element("ca"), Key = (string)r.Element("key"), Table = (string)r.Element("tname") }).ToList();
		}

		static List<Alias> Doc(object obj)
		{
			List<Alias> al = Aliases(obj);
			if (al == null || !al.Any(a => Eq(a.Key, "LINK"))) throw new SqlError("Объект " + obj + " не является документом.");
			return al;
		}

		static DataTable Names(List<Alias> al)
		{
			var t = new DataTable();
			t.Columns.Add("calias").ExtendedProperties["SqlType"] = "varchar(30)";
			foreach (Alias a in al) t.Rows.Add(a.Name);
			return t;
		}

		static DataRow Header(Call c, List<Alias> al)
		{
			string name = "#" + al.First(a => Eq(a.Key, "LINK")).Name;
			if (!c.S.Temp.Tables.Contains(name)) throw new SqlError("Invalid object name '" + name + "'.", 208);
			DataRow h = Db.Rows(c.S.Temp.Tables[name]).FirstOrDefault();
			if (h == null) throw new SqlError("В " + name + " нет документа.");
			return h;
		}

		/// <summary>The document's check: 1 passed, 2 informational (no amount), 3 blocking (no number).</summary>
		static string Check(DataRow h, out int state)
		{
			Func<string, object> v = n => h.Table.Columns.Contains(n) ? Sql.Val(h[n]) : null;
			state = string.IsNullOrWhiteSpace(v("NUM") as string) ? 3 : v("AMOUNT") == null || Convert.ToDecimal(v("AMOUNT")) <= 0 ? 2 : 1;
			return state == 3 ? "не указан номер документа." : state == 2 ? "не указана сумма документа." : null;
		}

		/// <summary>Copies a temp table row into a row of the database, by column name, all but the identity.</summary>
		static void Fill(DataRow src, DataRow dst)
		{
			foreach (DataColumn c in src.Table.Columns)
			{
				DataColumn d = dst.Table.Columns[c.ColumnName];
				if (d != null && !d.AutoIncrement) dst[d] = Sql.Conv(src[c], d.DataType) ?? DBNull.Value;
			}
		}
	}
}
