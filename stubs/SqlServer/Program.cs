// Stand-in for Microsoft SQL Server, written for this project's tests and start script.
// It speaks as much TDS as System.Data.SqlClient needs (Tds.cs), runs the few T-SQL forms the
// project sends (Sql.cs) over an in-memory DataSet loaded from a DataSet XML file, and answers
// the project's stored procedures and functions from C# handlers (Procedures.cs and the like).
//   mono SqlServer.exe [port (default 14330, 0 = any free one)] [data file (default data.xml beside the exe)]
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace SqlServerStandIn
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
			string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml");
			Db.Load(file);
			// Every class with a static Register() method adds its procedures and functions.
			foreach (Type t in typeof(Program).Assembly.GetTypes())
				t.GetMethod("Register", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(null, null);
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}, data {1}", ((IPEndPoint)listener.LocalEndpoint).Port, file);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => new Conn(client).Serve()) { IsBackground = true }.Start();
			}
		}
	}

	/// <summary>A procedure: its parameter names in order (for positional arguments) and its body.</summary>
	public class Proc
	{
		public string[] Params;
		public Action<Call> Body;
	}

	/// <summary>One argument of an exec or RPC call.</summary>
	public class Arg
	{
		public string Name, Key, Var;
		public object Value, Tag;
		public bool Out;
	}

	/// <summary>What a procedure handler gets: its arguments by name, and where its answers go.</summary>
	public class Call
	{
		public Session S;
		public string Name;
		public Dictionary<string, object> Args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		public List<DataTable> Results = new List<DataTable>();
		public int Return;
		public long Count = -1;

		/// <summary>An argument's value (null when absent or NULL); setting it sets an output parameter.</summary>
		public object this[string name]
		{
			get { object v; return Args.TryGetValue(name, out v) ? v : null; }
			set { Args[name] = value; }
		}
		public string Str(string name) { return (string)Sql.Conv(this[name], typeof(string)); }
		public int? Int(string name) { return (int?)Sql.Conv(this[name], typeof(int)); }
		public void Result(DataTable t) { Results.Add(t); }

		/// <summary>Adds a one-row result set; columns are named by the comma list and typed by the values.</summary>
		public DataTable Row(string columns, params object[] values)
		{
			var t = new DataTable();
			string[] names = columns.Split(',');
			for (int i = 0; i < names.Length; i++)
				t.Columns.Add(names[i].Trim(), values[i] == null ? typeof(string) : values[i].GetType());
			t.Rows.Add(values.Select(v => v ?? DBNull.Value).ToArray());
			Results.Add(t);
			return t;
		}
	}

	/// <summary>The database: tables, procedures and functions. Only touched while Gate is held.</summary>
	public static class Db
	{
		public static DataSet Data;
		public static readonly SemaphoreSlim Gate = new SemaphoreSlim(1, 1);
		public static long TranId;
		static readonly Dictionary<string, Proc> Procs = new Dictionary<string, Proc>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Func<Session, object[], object>> Funcs = new Dictionary<string, Func<Session, object[], object>>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Func<Session, object[], DataTable>> TableFuncs = new Dictionary<string, Func<Session, object[], DataTable>>(StringComparer.OrdinalIgnoreCase);
		// master..syscomments is always empty: no extended procedure module is registered here.
		static readonly DataTable SysComments = new DataTable("syscomments") { Columns = { { "id", typeof(int) }, { "text", typeof(string) } } };

		public static void Load(string file)
		{
			Data = new DataSet();
			Data.ReadXml(file, XmlReadMode.ReadSchema);
			foreach (DataTable t in Data.Tables)
			{
				DataColumn link = t.Columns["LINK"];
				if (link == null || (link.DataType != typeof(int) && link.DataType != typeof(long))) continue;
				link.AutoIncrement = true;
				link.AutoIncrementStep = 1;
				link.AutoIncrementSeed = Rows(t).Select(r => Convert.ToInt64(r[link])).DefaultIfEmpty(0).Max() + 1;
			}
			Data.AcceptChanges();
		}

		/// <summary>Registers a procedure; parameters is a comma list of its names in order ("@a,@b").</summary>
		public static void Procedure(string name, string parameters, Action<Call> body)
		{
			Procs[name] = new Proc { Params = parameters.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray(), Body = body };
		}
		public static void Function(string name, Func<Session, object[], object> f) { Funcs[name] = f; }
		public static void TableFunction(string name, Func<Session, object[], DataTable> f) { TableFuncs[name] = f; }

		/// <summary>A table of the database by name (schema and database prefixes already dropped).</summary>
		public static DataTable Table(string name)
		{
			if (string.Equals(name, "syscomments", StringComparison.OrdinalIgnoreCase)) return SysComments;
			if (!Data.Tables.Contains(name)) throw new SqlError("Invalid object name '" + name + "'.", 208);
			return Data.Tables[name];
		}

		/// <summary>The rows of a table that are not deleted.</summary>
		public static List<DataRow> Rows(DataTable t)
		{
			return t.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).ToList();
		}

		public static bool Login(string user, string password)
		{
			return Rows(Table("USERS")).Any(r => string.Equals(r["NAME"] as string, user, StringComparison.OrdinalIgnoreCase) && (r["PASSWORD"] as string ?? "") == password);
		}

		/// <summary>Runs a procedure: binds positional arguments to its parameter names, sends its answers to o.</summary>
		public static Call Exec(Session s, string name, List<Arg> args, ISink o)
		{
			Proc p;
			if (!Procs.TryGetValue(name, out p)) throw new SqlError("Could not find stored procedure '" + name + "'.", 2812);
			var c = new Call { S = s, Name = name };
			for (int i = 0; i < args.Count; i++)
			{
				args[i].Key = args[i].Name ?? (i < p.Params.Length ? p.Params[i] : "@" + (i + 1));
				c.Args[args[i].Key] = args[i].Value;
			}
			p.Body(c);
			foreach (DataTable t in c.Results) o.Rows(t);
			if (c.Count >= 0) o.Count(0xE0, c.Count);
			return c;
		}

		public static object Func(Session s, string name, object[] args)
		{
			Func<Session, object[], object> f;
			if (!Funcs.TryGetValue(name, out f)) throw new SqlError("'" + name + "' is not a recognized built-in function name.", 195, 15);
			return f(s, args);
		}

		public static DataTable TableFunc(Session s, string name, object[] args)
		{
			Func<Session, object[], DataTable> f;
			if (!TableFuncs.TryGetValue(name, out f)) throw new SqlError("Invalid object name '" + name + "'.", 208);
			return f(s, args);
		}
	}
}
