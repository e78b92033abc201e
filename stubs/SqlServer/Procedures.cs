// Stand-in for Microsoft SQL Server, written for this project's tests and start script:
// the procedures and functions of the object properties, the report templates and the
// licence module. Another file adds more the same way: a class with a static Register()
// that calls Db.Procedure / Db.Function / Db.TableFunction (Program.Main calls every Register).
using System;
using System.Data;
using System.Linq;

namespace SqlServerStandIn
{
	static class Procedures
	{
		static void Register()
		{
			// Object properties: PROPS (OBJ, PROP, USERS, VALUE); a user's own row, else the common one (USERS 0 or NULL).
			Db.Function("get_val", (s, a) => GetVal(a[0], a[1], a[2]));
			Db.Function("neo_get_val", (s, a) => GetVal(a[0], a[1], a[2]));
			Db.Procedure("set_val", "@cObj,@cProp,@nUsers,@Value", c => SetVal(c["@cObj"], c["@cProp"], c["@nUsers"], c["@Value"]));
			Db.Procedure("neo_set_val", "@CodeObject,@CodeProperty,@Value,@USER", c => SetVal(c["@CodeObject"], c["@CodeProperty"], c["@USER"], c["@Value"]));

			// Report templates: a version must be in REPORT_VERSIONS; the bytes go to BIN_REPORTS under (VERID, REPORT_NAME).
			Db.Procedure("LOAD_BIN_REPORT", "@nVerId,@cReportName,@vData", c =>
			{
				int? ver = c.Int("@nVerId");
				string name = c.Str("@cReportName");
				if (ver == null || !Db.Rows(Db.Table("REPORT_VERSIONS")).Any(r => Convert.ToInt32(r["VERID"]) == ver))
					throw new SqlError("Версия отчёта " + ver + " не найдена.", 50000);
				DataTable t = Db.Table("BIN_REPORTS");
				DataRow row = Db.Rows(t).FirstOrDefault(r => Convert.ToInt32(r["VERID"]) == ver && Sql.Eq(r["REPORT_NAME"], name));
				if (row == null) { row = t.NewRow(); row["VERID"] = ver; row["REPORT_NAME"] = name; t.Rows.Add(row); }
				row["DATA"] = c["@vData"] ?? DBNull.Value;
				c.Count = 1;
			});

			// The licence module answers as a licence server that always refuses: there is no licence, no build,
			// no server signature, and every key is refused. Nothing in the data or the arguments changes that.
			Db.Procedure("xp_getbuildnumber01", "", c => c.Result(new DataTable { Columns = { { "buildnumber", typeof(string) } } }));
			Db.Procedure("xp_getnewhash", "", c => c.Result(new DataTable { Columns = { { "hash", typeof(string) } } }));
			Db.Procedure("xp_getlicenseinfo01", "@cContext_or_wpid", c => c.Row("RET_CODE,ID,TITLE", -1, 0, "Лицензия не найдена."));
			Db.Procedure("xp_setnewkey", "@cKey", c => c.Row("RET_CODE,ID,TITLE", -1, 0, "Ключ не принят: сервер лицензий отклоняет все ключи."));
		}

		static DataRow Prop(object obj, object prop, object user)
		{
			var rows = Db.Rows(Db.Table("PROPS")).Where(r => Sql.Eq(r["OBJ"], obj) && Sql.Eq(r["PROP"], prop)).ToList();
			return rows.FirstOrDefault(r => Sql.Val(r["USERS"]) == null ? user == null : Sql.Eq(r["USERS"], user));
		}

		static object GetVal(object obj, object prop, object user)
		{
			DataRow r = Prop(obj, prop, user) ?? Prop(obj, prop, 0) ?? Prop(obj, prop, null);
			return r == null ? null : Sql.Val(r["VALUE"]);
		}

		static void SetVal(object obj, object prop, object user, object value)
		{
			DataTable t = Db.Table("PROPS");
			DataRow r = Prop(obj, prop, user);
			if (r == null) { r = t.NewRow(); r["OBJ"] = obj; r["PROP"] = prop; r["USERS"] = user ?? DBNull.Value; t.Rows.Add(r); }
			r["VALUE"] = Sql.Conv(value, typeof(string)) ?? DBNull.Value;
		}
	}
}
