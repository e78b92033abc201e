// Stand-in for Microsoft SQL Server, written for this project's tests and start script:
// the T-SQL it runs, and only that. A statement is parsed and run in one pass; a part that
// is skipped (the other branch of an if) or evaluated once per row (where, select lists,
// update sets) is parsed with run = false, or parsed again from its remembered position.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
	public class SqlError : Exception
	{
		public int Number;
		public byte Class;
		public SqlError(string message, int number = 50000, byte cls = 16) : base(message) { Number = number; Class = cls; }
	}

	/// <summary>Where statements send their result sets and row counts.</summary>
	public interface ISink
	{
		void Rows(DataTable t);
		void Count(byte cmd, long n);
	}

	public class Var
	{
		public Type T;
		public int L;
		public object V;
	}

	/// <summary>A connection's state: login, temp tables (#t), the batch's variables, its transaction.</summary>
	public class Session
	{
		public string User, Database;
		public DataSet Temp = new DataSet();
		public Dictionary<string, Var> Vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
		public bool InTran, HoldsGate;
		public void Run(string sql, ISink o) { new Sql(this, sql, o).Run(); }
	}

	class Tok
	{
		public char K;   // i identifier, v @variable, s string, n number, x binary, o operator, e end
		public string S;
		public object V;
		public bool Q;   // [quoted] identifier, never a keyword
	}

	public class Sql
	{
		static readonly HashSet<string> Kw = new HashSet<string>(("select from where and or not is null exists if else exec execute declare insert into values " +
			"update set delete create table as output out top order by group begin end return union like in between case when then join on").Split(' '), StringComparer.OrdinalIgnoreCase);
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		readonly List<Tok> t;
		readonly Session s;
		readonly ISink o;
		int p;
		bool run = true, sawAgg;
		DataRow cur;
		List<DataRow> grp;

		public Sql(Session s, string sql, ISink o) { this.s = s; this.o = o; t = Lex(sql); }

		Tok T { get { return t[p]; } }
		Tok N { get { return t[Math.Min(p + 1, t.Count - 1)]; } }
		bool Is(string w) { return T.K == 'i' && !T.Q && string.Equals(T.S, w, StringComparison.OrdinalIgnoreCase); }
		bool IsOp(string w) { return T.K == 'o' && T.S == w; }
		bool Eat(string w) { if (Is(w) || IsOp(w)) { p++; return true; } return false; }
		void Need(string w) { if (!Eat(w)) throw Syntax(); }
		bool Word { get { return T.K == 'i' && (T.Q || !Kw.Contains(T.S)); } }
		bool Assigning { get { return N.K == 'o' && N.S == "="; } }
		SqlError Syntax() { return new SqlError("Incorrect syntax near '" + (T.K == 'e' ? "end of batch" : T.S) + "'.", 102, 15); }
		void Dry() { bool r = run; run = false; Expr(); run = r; }

		static List<Tok> Lex(string q)
		{
			var r = new List<Tok>();
			Func<int, char> at = k => k < q.Length ? q[k] : '\0';
			for (int i = 0; i < q.Length;)
			{
				char c = q[i];
				int st = i;
				if (char.IsWhiteSpace(c)) i++;
				else if (c == '-' && at(i + 1) == '-') { while (i < q.Length && q[i] != '\n') i++; }
				else if (c == '/' && at(i + 1) == '*') { int e = q.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? q.Length : e + 2; }
				else if (c == '\'' || (c == 'N' || c == 'n') && at(i + 1) == '\'')
				{
					var sb = new StringBuilder();
					for (i += c == '\'' ? 1 : 2; ; i++)
					{
						if (i >= q.Length) throw new SqlError("Unclosed quotation mark after the character string '" + sb + "'.", 105, 15);
						if (q[i] == '\'') { if (at(i + 1) != '\'') break; i++; }
						sb.Append(q[i]);
					}
					i++;
					r.Add(new Tok { K = 's', S = sb.ToString(), V = sb.ToString() });
				}
				else if (c == '[' || c == '"')
				{
					// The first closing bracket ends the name in this stub, so ]] is not read as a
					// literal ], unlike SQL Server.
					int e = q.IndexOf(c == '[' ? ']' : '"', i + 1);
					if (e < 0) throw new SqlError("Unclosed quoted identifier.", 105, 15);
					r.Add(new Tok { K = 'i', S = q.Substring(i + 1, e - i - 1), Q = true });
					i = e + 1;
				}
				else if (c == '0' && (at(i + 1) == 'x' || at(i + 1) == 'X'))
				{
					for (i += 2; Uri.IsHexDigit(at(i)); i++) { }
					string h = q.Substring(st + 2, i - st - 2);
					if (h.Length % 2 == 1) h = "0" + h;
					r.Add(new Tok { K = 'x', S = q.Substring(st, i - st), V = Enumerable.Range(0, h.Length / 2).Select(k => Convert.ToByte(h.Substring(k * 2, 2), 16)).ToArray() });
				}
				else if (char.IsDigit(c) || c == '.' && char.IsDigit(at(i + 1)))
				{
					while (char.IsDigit(at(i)) || at(i) == '.') i++;
					bool exp = at(i) == 'e' || at(i) == 'E';
					if (exp) { i++; if (at(i) == '+' || at(i) == '-') i++; while (char.IsDigit(at(i))) i++; }
					string n = q.Substring(st, i - st);
					long l;
					// Example: 2147483648 is past the int range and becomes a long in this stub,
					// unlike SQL Server, which types such a literal as numeric.
					object v = exp ? double.Parse(n, Inv) : n.Contains(".") ? (object)decimal.Parse(n, Inv) : !long.TryParse(n, out l) ? decimal.Parse(n, Inv) : l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
					r.Add(new Tok { K = 'n', S = n, V = v });
				}
				else if (c == '@' || c == '#' || c == '_' || char.IsLetter(c))
				{
					while (i < q.Length && (char.IsLetterOrDigit(q[i]) || "@#_$".IndexOf(q[i]) >= 0)) i++;
					r.Add(new Tok { K = c == '@' ? 'v' : 'i', S = q.Substring(st, i - st) });
				}
				else
				{
					string two = i + 1 < q.Length ? q.Substring(i, 2) : "";
					string op = two == "<>" || two == "!=" || two == "<=" || two == ">=" ? two : c.ToString();
					i += op.Length;
					r.Add(new Tok { K = 'o', S = op });
				}
			}
			r.Add(new Tok { K = 'e', S = "" });
			return r;
		}

		public void Run()
		{
			for (bool first = true; T.K != 'e'; first = false)
				if (!Eat(";")) Stmt(first);
		}

		void Stmt(bool first)
		{
			if (Eat("select")) { DataTable r = Select(); if (run && r != null) o.Rows(r); }
			else if (Eat("exec") || Eat("execute")) Exec();
			else if (Eat("declare")) Declare();
			else if (Eat("if"))
			{
				bool r0 = run, b = Yes(Expr());
				run = r0 && b;
				Stmt(false);
				run = r0;
				if (Eat("else")) { run = r0 && !b; Stmt(false); run = r0; }
			}
			else if (Eat("insert")) Insert();
			else if (Eat("update")) Update();
			else if (Eat("delete")) Delete();
			else if (Eat("create")) Create();
			else if (first && Word) Exec();   // a procedure name first in a batch needs no exec
			else throw Syntax();
		}

		void Declare()
		{
			do
			{
				if (T.K != 'v') throw Syntax();
				string name = t[p++].S;
				Eat("as");
				int len;
				string text;
				Type ty = TypeName(out len, out text);
				object v = Eat("=") ? Expr() : null;
				// A variable is declared only when its branch runs, and declaring it again
				// overwrites it. SQL Server, by contrast, declares a variable even inside an if
				// branch that is skipped, and rejects a second declare of the same name.
				if (run) s.Vars[name] = new Var { T = ty, L = len, V = Conv(v, ty, len) };
			} while (Eat(","));
		}

		object GetVar(string name)
		{
			Var v;
			if (!s.Vars.TryGetValue(name, out v)) throw new SqlError("Must declare the scalar variable \"" + name + "\".", 137, 15);
			return v.V;
		}

		void Assign(string name, object value)
		{
			GetVar(name);
			Var v = s.Vars[name];
			v.V = Conv(value, v.T, v.L);
		}

		void Exec()
		{
			string rc = null;
			if (T.K == 'v' && Assigning) { rc = T.S; p += 2; }
			string name = Name();
			var args = new List<Arg>();
			if (T.K != 'e' && !IsOp(";") && (Word || T.K != 'i' || Is("null")))
				do
				{
					var a = new Arg();
					if (T.K == 'v' && Assigning) { a.Name = T.S; p += 2; }
					if (T.K == 'v') { a.Var = T.S; a.Value = run ? GetVar(T.S) : null; p++; }
					else if (Word) a.Value = t[p++].S;
					else a.Value = Unary();
					a.Out = Eat("output") || Eat("out");
					args.Add(a);
				} while (Eat(","));
			if (!run) return;
			Call c = Db.Exec(s, name, args, o);
			foreach (Arg a in args)
				if (a.Out && a.Var != null) Assign(a.Var, c[a.Key]);
			if (rc != null) Assign(rc, c.Return);
		}

		/// <summary>select [top n] items [from table|function(args) [alias]] [where condition]</summary>
		DataTable Select()
		{
			DataRow sc = cur;
			List<DataRow> sg = grp;
			bool sa = sawAgg, r0 = run;
			grp = null;
			int top = -1;
			if (Eat("top")) top = Convert.ToInt32(Primary());
			int lp = p;
			var names = new List<string>();
			var refs = new List<string>();
			run = false;
			sawAgg = false;
			Items(names, refs, null);
			bool agg = sawAgg;
			run = r0;
			DataTable src = null;
			if (Eat("from"))
			{
				string n = Name();
				if (IsOp("(")) { object[] a = Args(); src = run ? Db.TableFunc(s, n, a) : null; }
				else src = run ? Table(n) : null;
				if (Eat("as") || Word) p++;
			}
			int wp = Where();
			int end = p;
			DataTable res = null;
			if (run)
			{
				var m = (src == null ? new List<DataRow> { null } : Db.Rows(src)).Where(r => Match(r, wp)).ToList();
				var rows = new List<List<object>>();
				if (agg) { grp = m; cur = m.FirstOrDefault(); p = lp; rows.Add(Items(null, null, src)); }
				else foreach (DataRow r in m)
					{
						if (top >= 0 && rows.Count >= top) break;
						cur = r;
						p = lp;
						rows.Add(Items(null, null, src));
					}
				if (names.Any(n => n != null))
				{
					res = new DataTable();
					int k = 0;
					for (int i = 0; i < names.Count; i++)
					{
						if (names[i] == null) continue;
						var cols = names[i] == "*" ? src.Columns.Cast<DataColumn>().ToList() : new List<DataColumn> { refs[i] != null && src != null ? src.Columns[refs[i]] : null };
						foreach (DataColumn sc0 in cols)
						{
							string name = names[i] == "*" ? sc0.ColumnName : names[i];
							Type ty = sc0 != null ? sc0.DataType : rows.Select(r => r[k]).Where(v => v != null).Select(v => v.GetType()).FirstOrDefault() ?? typeof(string);
							// DataTable columns need distinct non-empty names, so an unnamed or
							// repeated column becomes Column plus its index, with the real name
							// kept in Caption. SQL Server returns the empty or repeated name
							// itself.
							var c = new DataColumn(res.Columns.Contains(name) || name == "" ? "Column" + k : name, ty) { Caption = name };
							if (sc0 != null) { c.MaxLength = sc0.MaxLength; foreach (object key in sc0.ExtendedProperties.Keys) c.ExtendedProperties[key] = sc0.ExtendedProperties[key]; }
							res.Columns.Add(c);
							k++;
						}
					}
					foreach (List<object> r in rows) res.Rows.Add(r.Select(v => v ?? DBNull.Value).ToArray());
				}
			}
			p = end;
			cur = sc;
			grp = sg;
			sawAgg = sa;
			return res;
		}

		/// <summary>The select list: @v = expr, [alias] = expr, expr [as] alias, *. On the dry pass it collects names.</summary>
		List<object> Items(List<string> names, List<string> refs, DataTable src)
		{
			var vals = new List<object>();
			do
			{
				if (Eat("*"))
				{
					names?.Add("*");
					refs?.Add(null);
					if (run) vals.AddRange(src.Columns.Cast<DataColumn>().Select(c => Val(cur[c])));
					continue;
				}
				if (T.K == 'v' && Assigning)
				{
					string vn = T.S;
					p += 2;
					object v = Expr();
					if (run) Assign(vn, v);
					names?.Add(null);
					refs?.Add(null);
					continue;
				}
				string alias = null;
				if ((T.K == 'i' || T.K == 's') && Assigning) { alias = T.S; p += 2; }
				int st = p;
				object x = Expr();
				string bare = p - st == 1 && t[st].K == 'i' ? t[st].S : p - st == 3 && t[st].K == 'i' && t[st + 1].S == "." && t[st + 2].K == 'i' ? t[st + 2].S : null;
				if (Eat("as") || Word || T.K == 's') alias = t[p++].S;
				names?.Add(alias ?? bare ?? "");
				refs?.Add(bare);
				vals.Add(x);
			} while (Eat(","));
			return vals;
		}

		/// <summary>[where condition], parsed dry; gives the condition's position for Match, -1 when there is none.</summary>
		int Where()
		{
			if (!Eat("where")) return -1;
			int wp = p;
			Dry();
			return wp;
		}

		bool Match(DataRow r, int wp)
		{
			if (wp < 0) return true;
			cur = r;
			p = wp;
			return Yes(Expr());
		}

		DataTable Table(string name)
		{
			if (!name.StartsWith("#")) return Db.Table(name);
			if (!s.Temp.Tables.Contains(name)) throw new SqlError("Invalid object name '" + name + "'.", 208);
			return s.Temp.Tables[name];
		}

		void Insert()
		{
			Eat("into");
			string tn = Name();
			DataTable tb = run ? Table(tn) : null;
			var cols = new List<string>();
			if (Eat("(")) { do cols.Add(Name()); while (Eat(",")); Need(")"); }
			var rows = new List<List<object>>();
			if (Eat("values"))
				do
				{
					Need("(");
					var v = new List<object>();
					do v.Add(Expr()); while (Eat(","));
					Need(")");
					rows.Add(v);
				} while (Eat(","));
			else if (Eat("select")) { DataTable r = Select(); if (run) rows.AddRange(r.Rows.Cast<DataRow>().Select(x => x.ItemArray.Select(Val).ToList())); }
			else throw Syntax();
			if (!run) return;
			if (cols.Count == 0) cols = tb.Columns.Cast<DataColumn>().Where(c => !c.AutoIncrement).Select(c => c.ColumnName).ToList();
			foreach (List<object> v in rows)
			{
				if (v.Count != cols.Count) throw new SqlError("The number of values in the INSERT statement does not match the number of columns.", 110, 15);
				DataRow row = tb.NewRow();
				for (int i = 0; i < cols.Count; i++) SetCol(row, cols[i], v[i]);
				tb.Rows.Add(row);
			}
			o.Count(0xC3, rows.Count);
		}

		static void SetCol(DataRow row, string col, object v)
		{
			DataColumn c = row.Table.Columns[col];
			if (c == null) throw new SqlError("Invalid column name '" + col + "'.", 207);
			row[c] = Conv(v, c.DataType) ?? DBNull.Value;
		}

		void Update()
		{
			string tn = Name();
			DataTable tb = run ? Table(tn) : null;
			Need("set");
			int sp = p;
			do { Name(); Need("="); Dry(); } while (Eat(","));
			int wp = Where();
			int end = p;
			if (run)
			{
				DataRow sc = cur;
				int n = 0;
				foreach (DataRow r in Db.Rows(tb).Where(r => Match(r, wp)).ToList())
				{
					cur = r;
					p = sp;
					var sets = new List<KeyValuePair<string, object>>();
					do { string c = Name(); Need("="); sets.Add(new KeyValuePair<string, object>(c, Expr())); } while (Eat(","));
					foreach (var kv in sets) SetCol(r, kv.Key, kv.Value);
					n++;
				}
				cur = sc;
				o.Count(0xC5, n);
			}
			p = end;
		}

		void Delete()
		{
			Eat("from");
			string tn = Name();
			DataTable tb = run ? Table(tn) : null;
			int wp = Where();
			int end = p;
			if (run)
			{
				DataRow sc = cur;
				List<DataRow> m = Db.Rows(tb).Where(r => Match(r, wp)).ToList();
				foreach (DataRow r in m) r.Delete();
				cur = sc;
				o.Count(0xC4, m.Count);
			}
			p = end;
		}

		/// <summary>create table #t (column type [identity(..)] [not null] ..., [constraint ...])</summary>
		void Create()
		{
			Need("table");
			string name = Name();
			// Only # temp tables can be created in this stub; SQL Server creates permanent tables
			// too when the login has permission.
			if (!name.StartsWith("#")) throw new SqlError("CREATE TABLE permission denied in database '" + s.Database + "'.", 262, 14);
			var tb = new DataTable(name);
			Need("(");
			do
			{
				DataColumn c = null;
				if (!Is("constraint") && !Is("primary") && !Is("unique"))
				{
					string cn = Name();
					int len;
					string text;
					c = new DataColumn(cn, TypeName(out len, out text));
					c.ExtendedProperties["SqlType"] = text;
					if (c.DataType == typeof(string) && len > 0) c.MaxLength = len;
					tb.Columns.Add(c);
				}
				// Everything after a column's type is skipped except identity and not null.
				// Defaults, checks, primary key and unique constraints are never enforced here,
				// unlike SQL Server. Identity always starts at 1, whatever seed it is given.
				for (int d = 0; d > 0 || !IsOp(",") && !IsOp(")"); p++)
				{
					if (T.K == 'e') throw Syntax();
					if (IsOp("(")) d++;
					else if (IsOp(")")) d--;
					else if (c != null && d == 0 && Is("identity")) { c.AutoIncrement = true; c.AutoIncrementSeed = 1; }
					else if (c != null && d == 0 && Is("null") && t[p - 1].S.Equals("not", StringComparison.OrdinalIgnoreCase)) c.AllowDBNull = false;
				}
			} while (Eat(","));
			Need(")");
			if (!run) return;
			if (s.Temp.Tables.Contains(name)) throw new SqlError("There is already an object named '" + name + "' in the database.", 2714);
			s.Temp.Tables.Add(tb);
		}

		/// <summary>A type name with its (length[, scale]); gives the CLR type that holds it.</summary>
		Type TypeName(out int len, out string text)
		{
			string n = Name().ToLowerInvariant();
			len = 0;
			text = n;
			if (Eat("("))
			{
				if (Eat("max")) { len = -1; text += "(max)"; }
				else
				{
					len = Convert.ToInt32(Primary());
					text += "(" + len;
					if (Eat(",")) text += "," + Convert.ToInt32(Primary());
					text += ")";
				}
				Need(")");
			}
			switch (n)
			{
				// smallint and tinyint values are held as int with no range check. SQL Server
				// raises an overflow outside -32768..32767 and 0..255.
				case "int": case "integer": case "smallint": case "tinyint": return typeof(int);
				case "bigint": return typeof(long);
				case "bit": return typeof(bool);
				// The precision and scale are dropped, so values are not rounded to the declared
				// scale, unlike SQL Server. For example, 1.239 stays 1.239 in a decimal(10,2)
				// here.
				case "decimal": case "numeric": case "money": case "smallmoney": len = 0; return typeof(decimal);
				case "float": case "real": len = 0; return typeof(double);
				// date keeps the time of day here, unlike SQL Server, where date holds no time.
				case "datetime": case "smalldatetime": case "date": case "datetime2": len = 0; return typeof(DateTime);
				case "varbinary": case "binary": case "image": return typeof(byte[]);
				case "uniqueidentifier": return typeof(Guid);
				// char(n) and nchar(n) values are not padded with spaces to n, unlike SQL Server.
				case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname": case "xml": case "sql_variant": return typeof(string);
			}
			throw new SqlError("Column, parameter, or variable: cannot find data type " + n + ".", 2715);
		}

		/// <summary>A dotted name (db.schema.name, master..name, [a].[b]); gives its last part.</summary>
		string Name()
		{
			if (T.K != 'i') throw Syntax();
			string n = t[p++].S;
			while (IsOp("."))
			{
				p++;
				if (IsOp(".")) continue;
				if (T.K != 'i') throw Syntax();
				n = t[p++].S;
			}
			return n;
		}

		object[] Args()
		{
			Need("(");
			var a = new List<object>();
			if (!Eat(")")) { do a.Add(Expr()); while (Eat(",")); Need(")"); }
			return a.ToArray();
		}

		object Expr()
		{
			object a = AndX();
			while (Eat("or")) { object b = AndX(); a = Yes(a) || Yes(b) ? true : No(a) && No(b) ? (object)false : null; }
			return a;
		}

		object AndX()
		{
			object a = NotX();
			while (Eat("and")) { object b = NotX(); a = No(a) || No(b) ? false : Yes(a) && Yes(b) ? (object)true : null; }
			return a;
		}

		object NotX()
		{
			if (!Eat("not")) return Pred();
			object a = NotX();
			return a is bool ? (object)!(bool)a : null;
		}

		object Pred()
		{
			if (Eat("exists"))
			{
				Need("(");
				Need("select");
				DataTable r = Select();
				Need(")");
				return run ? (object)(r != null && r.Rows.Count > 0) : null;
			}
			object a = Add();
			if (Eat("is")) { bool neg = Eat("not"); Need("null"); return run ? (object)((a == null) != neg) : null; }
			if (T.K != 'o' || !new[] { "=", "<>", "!=", "<", ">", "<=", ">=" }.Contains(T.S)) return a;
			string op = t[p++].S;
			object b = Add();
			int? c = run ? Cmp(a, b) : null;
			if (c == null) return null;
			switch (op)
			{
				case "=": return c == 0;
				case "<": return c < 0;
				case ">": return c > 0;
				case "<=": return c <= 0;
				case ">=": return c >= 0;
				default: return c != 0;
			}
		}

		object Add()
		{
			object a = Mul();
			while (IsOp("+") || IsOp("-")) { char op = t[p++].S[0]; object b = Mul(); a = run ? Arith(a, b, op) : null; }
			return a;
		}

		object Mul()
		{
			object a = Unary();
			while (IsOp("*") || IsOp("/") || IsOp("%")) { char op = t[p++].S[0]; object b = Unary(); a = run ? Arith(a, b, op) : null; }
			return a;
		}

		object Unary()
		{
			if (Eat("-")) { object v = Unary(); return run ? Arith(0, v, '-') : null; }
			if (Eat("+")) return Unary();
			return Primary();
		}

		object Primary()
		{
			Tok k = T;
			if (k.K == 'n' || k.K == 's' || k.K == 'x') { p++; return k.V; }
			if (k.K == 'v') { p++; return run ? GetVar(k.S) : null; }
			if (Eat("("))
			{
				object v;
				if (Eat("select")) { DataTable r = Select(); v = run && r != null && r.Rows.Count > 0 ? Val(r.Rows[0][0]) : null; }
				else v = Expr();
				Need(")");
				return v;
			}
			if (Eat("null")) return null;
			if (!Word) throw Syntax();
			string n = Name();
			if (IsOp("(")) return Function(n.ToLowerInvariant());
			if (!run) return null;
			if (cur == null || !cur.Table.Columns.Contains(n)) throw new SqlError("Invalid column name '" + n + "'.", 207);
			return Val(cur[n]);
		}

		object Function(string fn)
		{
			if (fn == "convert" || fn == "cast")
			{
				Need("(");
				int len;
				string text;
				object v = null, style = null;
				Type ty;
				if (fn == "cast") { v = Expr(); Need("as"); ty = TypeName(out len, out text); }
				else { ty = TypeName(out len, out text); Need(","); v = Expr(); if (Eat(",")) style = Expr(); }
				Need(")");
				return run ? Conv(v, ty, len, style == null ? -1 : Convert.ToInt32(style)) : null;
			}
			if (fn == "max" || fn == "min" || fn == "sum" || fn == "count")
			{
				sawAgg = true;
				Need("(");
				bool star = Eat("*");
				int ap = p;
				if (!star) Dry();
				int ae = p;
				Need(")");
				if (!run) return null;
				DataRow sc = cur;
				object acc = null;
				int n = 0;
				foreach (DataRow r in grp ?? new List<DataRow> { cur })
				{
					object v = 1;
					if (!star) { cur = r; p = ap; v = Expr(); }
					if (v == null) continue;
					n++;
					if (fn == "sum") acc = acc == null ? v : Arith(acc, v, '+');
					else if (acc == null || fn == "max" && Cmp(v, acc) > 0 || fn == "min" && Cmp(v, acc) < 0) acc = v;
				}
				cur = sc;
				p = ae + 1;
				return fn == "count" ? n : acc;
			}
			object[] a = Args();
			if (!run) return null;
			switch (fn)
			{
				case "getdate": return DateTime.Now;
				// SQL Server returns the id of an object that exists; this stub never does.
				case "object_id": return null;   // no object is registered under an id here
				case "isnull": return a[0] ?? a[1];
				case "lower": return a[0] == null ? null : Conv(a[0], typeof(string)).ToString().ToLowerInvariant();
				case "upper": return a[0] == null ? null : Conv(a[0], typeof(string)).ToString().ToUpperInvariant();
				case "ltrim": return a[0] == null ? null : Conv(a[0], typeof(string)).ToString().TrimStart(' ');
				case "rtrim": return a[0] == null ? null : Conv(a[0], typeof(string)).ToString().TrimEnd(' ');
			}
			return Db.Func(s, fn, a);
		}

		public static object Val(object v) { return v is DBNull ? null : v; }
		public static bool Eq(object a, object b) { return Cmp(a, b) == 0; }
		static bool Yes(object v) { return v is bool && (bool)v; }
		static bool No(object v) { return v is bool && !(bool)v; }

		static object Arith(object a, object b, char op)
		{
			if (a == null || b == null) return null;
			if (op == '+' && a is string && b is string) return (string)a + (string)b;
			if (a is string) a = Conv(a, b.GetType());
			if (b is string) b = Conv(b, a.GetType());
			if (a is DateTime) return ((DateTime)a).AddDays(Convert.ToDouble(b) * (op == '-' ? -1 : 1));
			if ((op == '/' || op == '%') && Convert.ToDecimal(b) == 0) throw new SqlError("Divide by zero error encountered.", 8134);
			if (a is double || b is double)
			{
				double x = Convert.ToDouble(a), y = Convert.ToDouble(b);
				return op == '+' ? x + y : op == '-' ? x - y : op == '*' ? x * y : op == '/' ? x / y : x % y;
			}
			if (a is decimal || b is decimal)
			{
				decimal x = Convert.ToDecimal(a), y = Convert.ToDecimal(b);
				return op == '+' ? x + y : op == '-' ? x - y : op == '*' ? x * y : op == '/' ? x / y : x % y;
			}
			long i = Convert.ToInt64(a), j = Convert.ToInt64(b);
			long r = op == '+' ? i + j : op == '-' ? i - j : op == '*' ? i * j : op == '/' ? i / j : i % j;
			// An int result past the int range wraps in this stub. SQL Server raises an arithmetic
			// overflow error instead.
			return a is long || b is long ? (object)r : (int)r;
		}

		/// <summary>Compares as SQL Server does under a case-insensitive collation; null when either side is NULL.</summary>
		public static int? Cmp(object a, object b)
		{
			a = Val(a);
			b = Val(b);
			if (a == null || b == null) return null;
			if (a is string && !(b is string)) a = Conv(a, b.GetType());
			else if (b is string && !(a is string)) b = Conv(b, a.GetType());
			if (a is string) return string.Compare(((string)a).TrimEnd(' '), ((string)b).TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
			if (a is DateTime || b is DateTime) return Convert.ToDateTime(a).CompareTo(Convert.ToDateTime(b));
			// Binary values give only 0 or 1 here, so < and > never order them. SQL Server
			// compares them byte by byte.
			if (a is byte[] || b is byte[]) return a is byte[] && b is byte[] && ((byte[])a).SequenceEqual((byte[])b) ? 0 : 1;
			// Guids are ordered by their text here, not by SQL Server's uniqueidentifier byte
			// order.
			if (a is Guid || b is Guid) return a.ToString().CompareTo(b.ToString());
			if (a is double || b is double) return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
			return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
		}

		static readonly string[] DateForms = { "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff", "dd.MM.yyyy", "dd.MM.yyyy HH:mm:ss" };

		/// <summary>convert(type, value[, style]): the conversions the project asks for (dates as 112, 104, 120...).</summary>
		public static object Conv(object v, Type ty, int len = 0, int style = -1)
		{
			if (v == null || v is DBNull) return null;
			if (ty == null || ty == typeof(object) || ty != typeof(string) && ty.IsInstanceOfType(v)) return v;
			try
			{
				if (ty == typeof(string))
				{
					string r = v is DateTime ? ((DateTime)v).ToString(style == 112 ? "yyyyMMdd" : style == 104 ? "dd.MM.yyyy" : style == 103 ? "dd/MM/yyyy" : style == 108 ? "HH:mm:ss"
						: style == 120 ? "yyyy-MM-dd HH:mm:ss" : style == 23 ? "yyyy-MM-dd" : style == 126 ? "yyyy-MM-ddTHH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss.fff", Inv)
						: v is bool ? ((bool)v ? "1" : "0") : v is byte[] ? Encoding.UTF8.GetString((byte[])v) : Convert.ToString(v, Inv);
					return len > 0 && r.Length > len ? r.Substring(0, len) : r;
				}
				// Text always becomes UTF-8 bytes in this stub. SQL Server uses the code page for
				// varchar and UTF-16 for nvarchar, so N'a' gives 0x6100 there.
				if (ty == typeof(byte[])) return Encoding.UTF8.GetBytes(Convert.ToString(v, Inv));
				string sv = (v as string)?.Trim();
				if (ty == typeof(DateTime))
				{
					DateTime d;
					return sv == null ? Convert.ToDateTime(v, Inv) : DateTime.TryParseExact(sv, DateForms, Inv, DateTimeStyles.None, out d) ? d : DateTime.Parse(sv, Inv);
				}
				// Any string other than 1 or true gives false here. In SQL Server, '2' converts to
				// 1 and a non-numeric string such as 'abc' fails to convert.
				if (ty == typeof(bool)) return sv != null ? sv == "1" || sv.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToDecimal(v) != 0;
				if (ty == typeof(Guid)) return new Guid(sv ?? v.ToString());
				if (v is bool) v = (bool)v ? 1 : 0;
				if (sv != null && (ty == typeof(int) || ty == typeof(long))) return Convert.ChangeType(long.Parse(sv, Inv), ty);
				return Convert.ChangeType(sv ?? v, ty, Inv);
			}
			catch (Exception e) when (!(e is SqlError))
			{
				throw new SqlError("Conversion failed when converting the value '" + v + "' to data type " + ty.Name + ".", 245);
			}
		}
	}
}
