// Stand-in for Microsoft SQL Server, written for this project's tests and start script:
// the DWH procedures of the event journal (ELM_*), the system events actions, the user type,
// the object methods and the complex information. The licence answers among them stay refusals.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static SqlServerStandIn.Sql;

namespace SqlServerStandIn
{
	static class DwhJournal
	{
		/// <summary>Sends the result sets of a nested batch to the calling procedure's answer.</summary>
		class Into : ISink
		{
			public Call C;
			public void Rows(DataTable t) { C.Result(t); }
			public void Count(byte cmd, long n) { }
		}

		static void Register()
		{
			Db.Procedure("ELM_ADDEVENT", "@TYPE,@CATEGORY,@MESSAGE,@OBJECT,@ACTION", c =>
			{
				DataTable t = Db.Table("EVENTS");
				DataRow r = t.NewRow();
				r["TYPE"] = c.Int("@TYPE") ?? 0;
				r["EDATE"] = DateTime.Now;
				r["USERNAME"] = c.S.User;
				r["PCNAME"] = Environment.MachineName;
				foreach (string f in new[] { "CATEGORY", "MESSAGE", "OBJECT", "ACTION" }) r[f] = (object)c.Str("@" + f) ?? DBNull.Value;
				t.Rows.Add(r);
				c.Count = 1;
			});

			// A page of the events that pass the filters (row number first), and their count when @RECCOUNT = 1.
			Db.Procedure("ELM_SELECTEVENTS", "@RECCOUNT,@PAGENO,@RECINPAGE,@PERIODSTART,@PERIODEND,@EVENTTYPE,@CATEGORY,@PCNAME,@USERNAME,@MESSAGE,@OBJECT,@ACTION,@SORT_COLUMN,@SORT_ORDER,@WITHNOLOCK", c =>
			{
				DataTable t = Db.Table("EVENTS");
				List<DataRow> rows = Period(c).Where(r => (c.Int("@EVENTTYPE") ?? 0) <= 0 || Sql.Eq(r["TYPE"], c["@EVENTTYPE"])).ToList();
				foreach (string f in new[] { "CATEGORY", "PCNAME", "USERNAME", "MESSAGE", "OBJECT", "ACTION" })
				{
					string v = c.Str("@" + f);
					if (!string.IsNullOrEmpty(v)) rows = rows.Where(r => (Sql.Val(r[f]) as string ?? "").IndexOf(v, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
				}
				string sort = c.Str("@SORT_COLUMN") ?? "LINK";
				if (!t.Columns.Contains(sort)) throw new SqlError("Invalid column name '" + sort + "'.", 207);
				int dir = (c.Int("@SORT_ORDER") ?? 1) == 0 ? 1 : -1;
				rows = rows.OrderBy(r => r[sort], Comparer<object>.Create((a, b) => dir * (Sql.Val(a) == null ? (Sql.Val(b) == null ? 0 : -1) : Sql.Val(b) == null ? 1 : Sql.Cmp(a, b).Value))).ToList();
				int size = Math.Max(1, c.Int("@RECINPAGE") ?? 20), first = (Math.Max(1, c.Int("@PAGENO") ?? 1) - 1) * size;
				var res = new DataTable();
				res.Columns.Add("ROWNUM", typeof(int));
				foreach (DataColumn col in t.Columns) res.Columns.Add(col.ColumnName, col.DataType);
				for (int i = first; i < rows.Count && i < first + size; i++) res.Rows.Add(new object[] { i + 1 }.Concat(rows[i].ItemArray).ToArray());
				c.Result(res);
				if (c.Int("@RECCOUNT") == 1) c.Row("RECCOUNT", rows.Count);
			});

			Db.Procedure("ELM_SELECTCATEGORIES", "", c =>
			{
				var t = new DataTable();
				t.Columns.Add("CATEGORY");
				foreach (string s in Db.Rows(Db.Table("EVENTS")).Select(r => Sql.Val(r["CATEGORY"]) as string).Where(s => s != null).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(s => s)) t.Rows.Add(s);
				c.Result(t);
			});

			Db.Procedure("ELM_CLEAREVENTS", "@PERIODSTART,@PERIODEND", c =>
			{
				List<DataRow> rows = Period(c).ToList();
				foreach (DataRow r in rows) r.Delete();
				c.Count = rows.Count;
			});

			// System events: mode 5 lists the actions of a condition (all of them for an empty one).
			Db.Procedure("g_adm_sys_events", "@nMode,@nCondition", c =>
			{
				if (c.Int("@nMode") != 5) throw new SqlError("Режим " + c["@nMode"] + " не поддерживается.");
				string cond = c.Str("@nCondition");
				DataTable t = Db.Table("SYS_ACTIONS"), r = t.Clone();
				foreach (DataRow x in Db.Rows(t).Where(x => string.IsNullOrEmpty(cond) || Sql.Eq(x["CONDITION"], cond))) r.ImportRow(x);
				c.Result(r);
			});

			// The type of the logged-in user (UserTypeEnum), 0 when it has none.
			Db.Procedure("admin_get_user_type", "@nUserType", c =>
			{
				DataRow u = Db.Rows(Db.Table("USERS")).FirstOrDefault(r => Sql.Eq(r["NAME"], c.S.User));
				c["@nUserType"] = u == null ? 0 : Sql.Val(u["USER_TYPE"]) ?? 0;
			});

			Db.Procedure("OM_GetObjectMethodList", "", c =>
			{
				DataTable t = Db.Table("OBJECT_METHODS"), r = new DataTable();
				string[] cols = { "obj_code", "obj_method", "access", "descr", "sql_params" };
				foreach (string n in cols) r.Columns.Add(n, t.Columns[n].DataType);
				foreach (DataRow x in Db.Rows(t)) r.Rows.Add(cols.Select(n => x[n]).ToArray());
				c.Result(r);
			});

			// Runs the method's procedure with the parameters the client joined into @Parms (SQL literals).
			Db.Procedure("OM_ExecuteObjectMethod", "@ObjectName,@MethodName,@Parms", c =>
			{
				DataRow m = Db.Rows(Db.Table("OBJECT_METHODS")).FirstOrDefault(r => Sql.Eq(r["obj_code"], c["@ObjectName"]) && Sql.Eq(r["obj_method"], c["@MethodName"]));
				if (m == null) throw new SqlError("Метод " + c["@ObjectName"] + "." + c["@MethodName"] + " не зарегистрирован.");
				c.S.Run("exec " + m["proc"] + " " + c.Str("@Parms"), new Into { C = c });
			});

			// Complex information: its version, the organisation, and the complexes with their licence,
			// which is never there (the licence module refuses, see Procedures.cs).
			Db.TableFunction("verks", (s, a) =>
			{
				var t = new DataTable();
				t.Columns.Add("NAME");
				t.Columns.Add("VERSION");
				t.Rows.Add(Val("PROJECT", "TITLE"), Val("PROJECT", "VERSION"));
				return t;
			});
			Db.Procedure("admin_complex_user_po_info", "@cMode", c =>
			{
				if (!Eq(c["@cMode"], "get_info")) throw new SqlError("Режим " + c["@cMode"] + " не поддерживается.");
				c.Row("NAME,INN,ADDRESS", Val("ORG_INFO", "NAME"), Val("ORG_INFO", "INN"), Val("ORG_INFO", "ADDRESS"));
			});
			Db.Procedure("admin_complex_list", "@cMode", c =>
			{
				if (!Eq(c["@cMode"], "list_license")) throw new SqlError("Режим " + c["@cMode"] + " не поддерживается.");
				c.Row("NAME,VERSION,RET_CODE,LICENSE", Val("PROJECT", "TITLE"), Val("PROJECT", "VERSION"), -1, "Лицензия не найдена.");
			});
		}

		static object Val(string obj, string prop) { return Db.Func(null, "get_val", new object[] { obj, prop, 0 }); }

		/// <summary>A date argument: as the client's DateTime.ToString() on this machine wrote it, or in a SQL form.</summary>
		static DateTime? Date(Call c, string name)
		{
			DateTime d;
			string s = c[name] as string;
			if (s != null && DateTime.TryParse(s, out d)) return d;
			return (DateTime?)Sql.Conv(c[name], typeof(DateTime));
		}

		/// <summary>The events from @PERIODSTART to @PERIODEND (a date without time takes its whole day).</summary>
		static IEnumerable<DataRow> Period(Call c)
		{
			DateTime? a = Date(c, "@PERIODSTART"), b = Date(c, "@PERIODEND");
			if (b != null && b.Value.TimeOfDay == TimeSpan.Zero) b = b.Value.AddDays(1).AddTicks(-1);
			return Db.Rows(Db.Table("EVENTS")).Where(r => (a == null || Sql.Cmp(r["EDATE"], a) >= 0) && (b == null || Sql.Cmp(r["EDATE"], b) <= 0));
		}
	}
}
