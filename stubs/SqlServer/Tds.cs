// Stand-in for Microsoft SQL Server, written for this project's tests and start script:
// the TDS 7.4 protocol (MS-TDS) as far as System.Data.SqlClient needs it. PRELOGIN answered
// without encryption, LOGIN7 checked against the USERS table, SQL batches, RPC (sp_executesql
// and procedures by name), transaction manager requests; answers are tokens in packets of 4096.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
	/// <summary>A TDS type: its code (nullable forms only), length, precision, scale, collation.</summary>
	class Ty
	{
		public byte C, P, S;
		public int L, Kind;   // Kind: 1 fixed-length on the wire, 2 text/ntext/image, 3 date, 4 datetime2
		public byte[] Coll;
		// Cyrillic_General_CI_AS: LCID 0x0419, code page 1251 for varchar
		public static readonly byte[] Collation = { 0x19, 0x04, 0xD0, 0x00, 0x00 };

		public Ty(int c, int l) { C = (byte)c; L = l; }
		public bool Chars { get { return C == 0xA7 || C == 0xAF || C == 0xE7 || C == 0xEF; } }
		public bool Var { get { return Chars || C == 0xA5 || C == 0xAD; } }
		public bool Unicode { get { return C == 0xE7 || C == 0xEF; } }

		public Type Clr
		{
			get
			{
				switch (C)
				{
					case 0x26: return L == 8 ? typeof(long) : typeof(int);
					case 0x68: return typeof(bool);
					case 0x6D: return typeof(double);
					case 0x6F: return typeof(DateTime);
					case 0x24: return typeof(Guid);
					case 0x6A: case 0x6C: case 0x6E: return typeof(decimal);
					case 0xA5: case 0xAD: return typeof(byte[]);
					default: return typeof(string);
				}
			}
		}

		public static Encoding Enc(byte[] coll)
		{
			if (coll == null) coll = Collation;
			try { return Encoding.GetEncoding(coll[4] != 0 ? 1252 : new CultureInfo(coll[0] | coll[1] << 8 | (coll[2] & 0xF) << 16).TextInfo.ANSICodePage); }
			catch (Exception) { return Encoding.GetEncoding(1252); }
		}

		/// <summary>The type a result column goes out as: its "SqlType" extended property (e.g. varchar(100),
		/// decimal(18,2)) when it has one, else the column's CLR type, sized by its MaxLength or its values.</summary>
		public static Ty Of(DataColumn c)
		{
			var st = c.ExtendedProperties["SqlType"] as string;
			Ty ty = st == null ? null : Parse(st);
			if (ty != null) return ty;
			Type t = c.DataType;
			List<object> vals = Db.Rows(c.Table).Select(r => r[c]).Where(v => !(v is DBNull)).ToList();
			if (t == typeof(int) || t == typeof(short) || t == typeof(byte) || t == typeof(sbyte) || t == typeof(ushort)) return new Ty(0x26, 4);
			if (t == typeof(long) || t == typeof(uint) || t == typeof(ulong)) return new Ty(0x26, 8);
			if (t == typeof(bool)) return new Ty(0x68, 1);
			if (t == typeof(double) || t == typeof(float)) return new Ty(0x6D, 8);
			if (t == typeof(DateTime)) return new Ty(0x6F, 8);
			if (t == typeof(Guid)) return new Ty(0x24, 16);
			// A decimal column without a SqlType always declares precision 38, with the largest
			// scale found among its values. A SQL Server column reports its declared precision and
			// scale.
			if (t == typeof(decimal)) return new Ty(0x6A, 17) { P = 38, S = (byte)vals.Select(v => (decimal.GetBits((decimal)v)[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max() };
			if (t == typeof(byte[])) return new Ty(0xA5, c.MaxLength > 0 && c.MaxLength <= 8000 ? c.MaxLength : vals.Any(v => ((byte[])v).Length > 8000) ? 0xFFFF : 8000);
			int n = c.MaxLength > 0 && c.MaxLength <= 4000 ? c.MaxLength : vals.Any(v => Convert.ToString(v, CultureInfo.InvariantCulture).Length > 4000) ? -1 : 4000;
			return new Ty(0xE7, n < 0 ? 0xFFFF : n * 2) { Coll = Collation };
		}

		static Ty Parse(string st)
		{
			var m = System.Text.RegularExpressions.Regex.Match(st.ToLowerInvariant().Replace(" ", ""), @"^(\w+)(?:\((max|\d+)(?:,(\d+))?\))?$");
			if (!m.Success) return null;
			string n = m.Groups[1].Value, l = m.Groups[2].Value;
			int len = l == "max" ? -1 : l == "" ? 0 : int.Parse(l);
			Func<int, int, int> size = (dflt, unit) => len < 0 ? 0xFFFF : len == 0 ? dflt : len * unit;
			switch (n)
			{
				case "varchar": return new Ty(0xA7, size(8000, 1)) { Coll = Collation };
				case "char": return new Ty(0xAF, size(1, 1)) { Coll = Collation };
				case "nvarchar": return new Ty(0xE7, size(8000, 2)) { Coll = Collation };
				case "nchar": return new Ty(0xEF, size(2, 2)) { Coll = Collation };
				case "varbinary": return new Ty(0xA5, size(8000, 1));
				case "binary": return new Ty(0xAD, size(1, 1));
				case "decimal": case "numeric": return new Ty(0x6A, 17) { P = (byte)(len > 0 ? len : 18), S = (byte)(m.Groups[3].Value == "" ? 0 : int.Parse(m.Groups[3].Value)) };
				case "int": return new Ty(0x26, 4);
				case "bigint": return new Ty(0x26, 8);
				case "smallint": return new Ty(0x26, 2);
				case "tinyint": return new Ty(0x26, 1);
				case "bit": return new Ty(0x68, 1);
				case "float": return new Ty(0x6D, 8);
				case "datetime": return new Ty(0x6F, 8);
				case "uniqueidentifier": return new Ty(0x24, 16);
			}
			return null;
		}

		/// <summary>Reads a parameter's TYPE_INFO; fixed-length and legacy types become their nullable forms.</summary>
		public static Ty Read(BinaryReader r)
		{
			byte c = r.ReadByte();
			switch (c)
			{
				case 0x30: return new Ty(0x26, 1) { Kind = 1 };
				case 0x34: return new Ty(0x26, 2) { Kind = 1 };
				case 0x38: return new Ty(0x26, 4) { Kind = 1 };
				case 0x7F: return new Ty(0x26, 8) { Kind = 1 };
				case 0x32: return new Ty(0x68, 1) { Kind = 1 };
				case 0x3B: return new Ty(0x6D, 4) { Kind = 1 };
				case 0x3E: return new Ty(0x6D, 8) { Kind = 1 };
				case 0x3A: return new Ty(0x6F, 4) { Kind = 1 };
				case 0x3D: return new Ty(0x6F, 8) { Kind = 1 };
				case 0x7A: return new Ty(0x6E, 4) { Kind = 1 };
				case 0x3C: return new Ty(0x6E, 8) { Kind = 1 };
				case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24: return new Ty(c, r.ReadByte());
				case 0x6A: case 0x6C: return new Ty(c, r.ReadByte()) { P = r.ReadByte(), S = r.ReadByte() };
				case 0xA7: case 0xAF: case 0xE7: case 0xEF: return new Ty(c, r.ReadUInt16()) { Coll = r.ReadBytes(5) };
				case 0xA5: case 0xAD: return new Ty(c, r.ReadUInt16());
				case 0x23: case 0x63: r.ReadInt32(); return new Ty(c == 0x23 ? 0xA7 : 0xE7, 0xFFFF) { Kind = 2, Coll = r.ReadBytes(5) };
				case 0x22: r.ReadInt32(); return new Ty(0xA5, 0xFFFF) { Kind = 2 };
				case 0x28: return new Ty(0x6F, 8) { Kind = 3 };
				case 0x2A: return new Ty(0x6F, 8) { Kind = 4, S = r.ReadByte() };
			}
			throw new SqlError("Parameter type 0x" + c.ToString("X2") + " is not supported here.", 50000);
		}

		internal static readonly DateTime D1900 = new DateTime(1900, 1, 1);

		static DateTime Date3(BinaryReader r)
		{
			byte[] b = r.ReadBytes(3);
			return DateTime.MinValue.AddDays(b[0] | b[1] << 8 | b[2] << 16);
		}

		/// <summary>Reads a parameter value of this type; null for NULL.</summary>
		public object ReadValue(BinaryReader r)
		{
			int n;
			if (Kind == 2) { n = r.ReadInt32(); return n < 0 ? null : Decode(r.ReadBytes(n)); }
			if (Kind == 3) return r.ReadByte() == 0 ? null : (object)Date3(r);
			if (Kind == 4)
			{
				n = r.ReadByte();
				if (n == 0) return null;
				long ticks = 0;
				byte[] tb = r.ReadBytes(n - 3);
				for (int i = tb.Length - 1; i >= 0; i--) ticks = ticks * 256 + tb[i];
				for (int i = S; i < 7; i++) ticks *= 10;
				return Date3(r).AddTicks(ticks);
			}
			if (Var && L == 0xFFFF)
			{
				if (r.ReadUInt64() == ulong.MaxValue) return null;
				var ms = new MemoryStream();
				for (uint k; (k = r.ReadUInt32()) != 0;) ms.Write(r.ReadBytes((int)k), 0, (int)k);
				return Decode(ms.ToArray());
			}
			if (Var) { n = r.ReadUInt16(); return n == 0xFFFF ? null : Decode(r.ReadBytes(n)); }
			n = Kind == 1 ? L : r.ReadByte();
			if (n == 0) return null;
			switch (C)
			{
				case 0x26: return n == 1 ? r.ReadByte() : n == 2 ? r.ReadInt16() : n == 4 ? r.ReadInt32() : (object)r.ReadInt64();
				case 0x68: return r.ReadByte() != 0;
				case 0x6D: return n == 4 ? r.ReadSingle() : r.ReadDouble();
				case 0x6F: return n == 4 ? D1900.AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16()) : D1900.AddDays(r.ReadInt32()).AddMilliseconds(Math.Round(r.ReadUInt32() * 10 / 3.0));
				case 0x6E: return n == 4 ? r.ReadInt32() / 10000m : ((long)r.ReadInt32() << 32 | r.ReadUInt32()) / 10000m;
				case 0x24: return new Guid(r.ReadBytes(16));
				default:
					bool neg = r.ReadByte() == 0;
					var b = new byte[16];
					r.Read(b, 0, n - 1);
					if (BitConverter.ToInt32(b, 12) != 0) throw new SqlError("Arithmetic overflow error converting numeric to data type numeric.", 8115);
					return new decimal(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 8), neg, S);
			}
		}

		object Decode(byte[] b)
		{
			return C == 0xA5 || C == 0xAD ? b : (object)(Unicode ? Encoding.Unicode : Enc(Coll)).GetString(b);
		}
	}

	/// <summary>Builds a token stream.</summary>
	class W : BinaryWriter
	{
		public W() : base(new MemoryStream()) { }
		public byte[] Bytes { get { return ((MemoryStream)BaseStream).ToArray(); } }
		public void U(string s) { Write(Encoding.Unicode.GetBytes(s ?? "")); }
		public void B(string s) { Write((byte)(s ?? "").Length); U(s); }
		public void US(string s) { Write((ushort)(s ?? "").Length); U(s); }
		public void Done(byte token, int status, int cmd, long count) { Write(token); Write((ushort)status); Write((ushort)cmd); Write(count); }

		public void Error(SqlError e)
		{
			var m = new W();
			m.Write(e.Number);
			m.Write((byte)1);
			m.Write(e.Class);
			m.US(e.Message);
			m.B("STANDIN");
			m.B("");
			m.Write(1);
			Write((byte)(e.Class > 10 ? 0xAA : 0xAB));
			Write((ushort)m.Bytes.Length);
			Write(m.Bytes);
		}

		public void Env(byte type, byte[] now, byte[] was)
		{
			Write((byte)0xE3);
			Write((ushort)(3 + now.Length + was.Length));
			Write(type);
			Write((byte)now.Length);
			Write(now);
			Write((byte)was.Length);
			Write(was);
		}

		public void Env(byte type, string now, string was)
		{
			Write((byte)0xE3);
			Write((ushort)(3 + 2 * now.Length + 2 * was.Length));
			Write(type);
			B(now);
			B(was);
		}

		public void TypeInfo(Ty t)
		{
			Write(t.C);
			if (t.C == 0x6A || t.C == 0x6C) { Write((byte)t.L); Write(t.P); Write(t.S); }
			else if (t.Var) { Write((ushort)t.L); if (t.Chars) Write(t.Coll ?? Ty.Collation); }
			else Write((byte)t.L);
		}

		public void Value(Ty t, object v)
		{
			if (v is DBNull) v = null;
			if (t.Var)
			{
				byte[] b = v == null ? null : !t.Chars ? (v as byte[] ?? (byte[])Sql.Conv(v, typeof(byte[]))) : (t.Unicode ? Encoding.Unicode : Ty.Enc(t.Coll)).GetBytes((string)Sql.Conv(v, typeof(string)));
				if (t.L != 0xFFFF) { Write((ushort)(b == null ? 0xFFFF : b.Length)); if (b != null) Write(b); return; }
				if (b == null) { Write(ulong.MaxValue); return; }
				Write((ulong)b.Length);
				if (b.Length > 0) { Write(b.Length); Write(b); }
				Write(0);
				return;
			}
			if (v == null) { Write((byte)0); return; }
			Write((byte)t.L);
			switch (t.C)
			{
				case 0x26:
					long x = Convert.ToInt64(v);
					if (t.L == 1) Write((byte)x); else if (t.L == 2) Write((short)x); else if (t.L == 4) Write((int)x); else Write(x);
					break;
				case 0x68: Write((byte)(Convert.ToBoolean(v) ? 1 : 0)); break;
				case 0x6D: if (t.L == 4) Write(Convert.ToSingle(v)); else Write(Convert.ToDouble(v)); break;
				case 0x24: Write((v is Guid ? (Guid)v : new Guid(v.ToString())).ToByteArray()); break;
				case 0x6E:
					long money = (long)(Convert.ToDecimal(v) * 10000);
					if (t.L == 4) Write((int)money); else { Write((int)(money >> 32)); Write((uint)money); }
					break;
				case 0x6F:
					DateTime d = (DateTime)Sql.Conv(v, typeof(DateTime));
					if (t.L == 4) { Write((ushort)(d.Date - Ty.D1900).Days); Write((ushort)d.TimeOfDay.TotalMinutes); break; }
					int days = (d.Date - Ty.D1900).Days, ticks = (int)Math.Round(d.TimeOfDay.Ticks / 10000 * 0.3);
					if (ticks >= 25920000) { days++; ticks = 0; }
					Write(days);
					Write(ticks);
					break;
				default:
					decimal dv = Math.Round(Convert.ToDecimal(v), t.S);
					decimal u = Math.Abs(dv);
					for (int i = 0; i < t.S; i++) u *= 10;
					int[] bits = decimal.GetBits(decimal.Truncate(u));
					var mant = new byte[16];
					for (int i = 0; i < 3; i++) BitConverter.GetBytes(bits[i]).CopyTo(mant, i * 4);
					Write((byte)(dv < 0 ? 0 : 1));
					Write(mant, 0, t.L - 1);
					break;
			}
		}
	}

	/// <summary>Sends result sets and row counts as tokens (DONE in a batch, DONEINPROC in an RPC).</summary>
	class Out : ISink
	{
		readonly W w;
		readonly byte done;
		public Out(W w, bool rpc) { this.w = w; done = (byte)(rpc ? 0xFF : 0xFD); }

		public void Rows(DataTable t)
		{
			var m = new W();
			Ty[] ty = t.Columns.Cast<DataColumn>().Select(Ty.Of).ToArray();
			m.Write((byte)0x81);
			m.Write((ushort)ty.Length);
			for (int i = 0; i < ty.Length; i++)
			{
				DataColumn c = t.Columns[i];
				m.Write(0u);
				m.Write((ushort)((c.AllowDBNull ? 1 : 0) | 8 | (c.AutoIncrement ? 0x10 : 0)));
				m.TypeInfo(ty[i]);
				m.B(c.Caption);
			}
			List<DataRow> rows = Db.Rows(t);
			foreach (DataRow r in rows)
			{
				m.Write((byte)0xD1);
				for (int i = 0; i < ty.Length; i++) m.Value(ty[i], r[i]);
			}
			m.Done(done, 0x11, 0xC1, rows.Count);
			w.Write(m.Bytes);
		}

		public void Count(byte cmd, long n) { w.Done(done, 0x11, cmd, n); }
	}

	/// <summary>One client connection.</summary>
	class Conn
	{
		readonly TcpClient client;
		readonly NetworkStream ns;
		readonly Session s = new Session();
		long tran;

		public Conn(TcpClient c) { client = c; ns = c.GetStream(); }

		public void Serve()
		{
			try
			{
				byte type, status;
				for (byte[] msg; (msg = Read(out type, out status)) != null;)
				{
					var w = new W();
					if ((status & 0x08) != 0) { s.Temp = new DataSet(); if (s.InTran) Exec(w, 0xFD, () => { Db.Data.RejectChanges(); s.InTran = false; }); }
					switch (type)
					{
						case 0x12: Prelogin(w); break;
						case 0x10: if (!Login(msg, w)) { Send(w.Bytes); return; } break;
						case 0x01:
							Exec(w, 0xFD, () =>
							{
								s.Vars.Clear();
								int h = BitConverter.ToInt32(msg, 0);
								s.Run(Encoding.Unicode.GetString(msg, h, msg.Length - h), new Out(w, false));
								w.Done(0xFD, 0, 0, 0);
							});
							break;
						case 0x03: Rpc(msg, w); break;
						case 0x0E: Tm(msg, w); break;
						// An attention is answered with a DONE carrying the attention bit. Each
						// request runs to its end before the next message is read, so nothing is
						// cancelled, unlike SQL Server, which stops the running request.
						case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
						default: w.Error(new SqlError("Packet type " + type + " is not supported here.")); w.Done(0xFD, 2, 0, 0); break;
					}
					Send(w.Bytes);
				}
			}
			catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
			catch (Exception e) { Console.Error.WriteLine(e); }
			finally
			{
				if (s.HoldsGate) { Db.Data.RejectChanges(); s.InTran = s.HoldsGate = false; Db.Gate.Release(); }
				client.Close();
			}
		}

		byte[] Read(out byte type, out byte status)
		{
			var ms = new MemoryStream();
			type = status = 0;
			while (true)
			{
				byte[] h = ReadN(8);
				if (h == null) return null;
				type = h[0];
				status |= h[1];
				byte[] b = ReadN((h[2] << 8 | h[3]) - 8);
				if (b == null) return null;
				ms.Write(b, 0, b.Length);
				if ((h[1] & 1) != 0) return ms.ToArray();
			}
		}

		byte[] ReadN(int n)
		{
			var b = new byte[n];
			for (int o = 0, k; o < n; o += k)
				if ((k = ns.Read(b, o, n - o)) <= 0) return null;
			return b;
		}

		void Send(byte[] data)
		{
			// Responses always go out in packets of at most 4096 bytes with SPID 51 in the header,
			// even when LOGIN7 asked for another size and the ENVCHANGE echoed it back. SQL Server
			// uses the negotiated packet size and the session's own id.
			const int max = 4096 - 8;
			byte id = 1;
			for (int o = 0; ; o += max)
			{
				int n = Math.Min(max, data.Length - o);
				bool last = o + n >= data.Length;
				ns.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 51, id++, 0 }, 0, 8);
				ns.Write(data, o, n);
				if (last) break;
			}
		}

		/// <summary>Runs a request holding the database gate; a failure becomes an ERROR token and a DONE with the error bit.
		/// Outside a transaction the changes are kept (AcceptChanges) and the gate let go at the end of the request.</summary>
		void Exec(W w, byte doneToken, Action body)
		{
			try
			{
				if (!s.HoldsGate)
				{
					// One gate serializes every request of every connection, and waiting ends in
					// error 1222 after 30 seconds. SQL Server locks rows, pages or tables and by
					// default (LOCK_TIMEOUT -1) waits without limit.
					if (!Db.Gate.Wait(30000)) throw new SqlError("Lock request time out period exceeded.", 1222);
					s.HoldsGate = true;
				}
				try { body(); }
				finally
				{
					if (!s.InTran) { Db.Data.AcceptChanges(); s.HoldsGate = false; Db.Gate.Release(); }
				}
			}
			catch (Exception e)
			{
				w.Error(e as SqlError ?? new SqlError(e.Message));
				w.Done(doneToken, 2, 0, 0);
			}
		}

		void Prelogin(W w)
		{
			// VERSION 14.0, ENCRYPTION not supported, INSTOPT 0, MARS off
			var opts = new[] { new byte[] { 14, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
			byte[] tokens = { 0, 1, 2, 4 };
			int off = opts.Length * 5 + 1;
			for (int i = 0; i < opts.Length; i++)
			{
				w.Write(new byte[] { tokens[i], (byte)(off >> 8), (byte)off, 0, (byte)opts[i].Length });
				off += opts[i].Length;
			}
			w.Write((byte)0xFF);
			foreach (byte[] o in opts) w.Write(o);
		}

		bool Login(byte[] m, W w)
		{
			Func<int, int> u16 = o => m[o] | m[o + 1] << 8;
			Func<int, string> str = o => Encoding.Unicode.GetString(m, u16(o), u16(o + 2) * 2);
			string user = str(40), db = str(68);
			var pw = new byte[u16(46) * 2];
			for (int i = 0; i < pw.Length; i++)
			{
				int b = m[u16(44) + i] ^ 0xA5;
				pw[i] = (byte)(b << 4 | b >> 4);
			}
			bool ok;
			// read without the gate, so a login does not wait for another connection's transaction
			try { ok = Db.Login(user, Encoding.Unicode.GetString(pw)); }
			catch (Exception) { ok = false; }
			if (!ok)
			{
				w.Error(new SqlError("Login failed for user '" + user + "'.", 18456, 14));
				w.Done(0xFD, 2, 0, 0);
				return false;
			}
			s.User = user;
			// An empty database name in LOGIN7 falls back to DWH here, and any other name is taken
			// as sent without checking that it exists. SQL Server opens the login's default
			// database and rejects a database it does not have.
			s.Database = db == "" ? "DWH" : db;
			w.Env(1, s.Database, "master");
			w.Env(7, Ty.Collation, new byte[0]);
			var a = new W();
			a.Write((byte)1);
			a.Write(new byte[] { 0x74, 0, 0, 4 });
			a.B("SQL Server stand-in");
			a.Write(new byte[] { 14, 0, 0, 0 });
			w.Write((byte)0xAD);
			w.Write((ushort)a.Bytes.Length);
			w.Write(a.Bytes);
			w.Env(4, BitConverter.ToInt32(m, 8).ToString(), "4096");
			w.Done(0xFD, 0, 0, 0);
			return true;
		}

		void Rpc(byte[] msg, W w)
		{
			var calls = new List<KeyValuePair<string, List<Arg>>>();
			try
			{
				var r = new BinaryReader(new MemoryStream(msg));
				r.ReadBytes(r.ReadInt32() - 4);
				while (r.BaseStream.Position < msg.Length)
				{
					int nl = r.ReadUInt16();
					// A procedure sent by id is recognized only as sp_executesql (id 10). Every
					// other id, such as those for sp_prepare or the cursor procedures, becomes the
					// name "?", which the real server would run as that procedure.
					string name = nl == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(nl * 2));
					r.ReadUInt16();
					var ps = new List<Arg>();
					while (r.BaseStream.Position < msg.Length)
					{
						byte b = msg[r.BaseStream.Position];
						if (b == 0x80 || b == 0xFE || b == 0xFF) { r.ReadByte(); break; }
						var a = new Arg { Name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)) };
						if (a.Name == "") a.Name = null;
						a.Out = (r.ReadByte() & 1) != 0;
						var ty = Ty.Read(r);
						a.Tag = ty;
						a.Value = ty.ReadValue(r);
						ps.Add(a);
					}
					calls.Add(new KeyValuePair<string, List<Arg>>(name.Split('.').Last().Trim('[', ']'), ps));
				}
			}
			catch (Exception e)
			{
				w.Error(e as SqlError ?? new SqlError("Bad RPC request: " + e.Message));
				w.Done(0xFE, 2, 0, 0);
				return;
			}
			for (int i = 0; i < calls.Count; i++)
			{
				string name = calls[i].Key;
				List<Arg> ps = calls[i].Value;
				int more = i < calls.Count - 1 ? 1 : 0;
				Exec(w, 0xFE, () =>
				{
					var o = new Out(w, true);
					int ret = 0;
					if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
					{
						s.Vars.Clear();
						foreach (Arg a in ps.Skip(2)) s.Vars[a.Name] = new Var { T = ((Ty)a.Tag).Clr, V = a.Value };
						s.Run((string)ps[0].Value, o);
						foreach (Arg a in ps.Skip(2)) if (a.Out) a.Value = s.Vars[a.Name].V;
					}
					else
					{
						Call c = Db.Exec(s, name, ps, o);
						ret = c.Return;
						foreach (Arg a in ps) if (a.Out) a.Value = c[a.Key];
					}
					w.Write((byte)0x79);
					w.Write(ret);
					for (int k = 0; k < ps.Count; k++)
					{
						if (!ps[k].Out) continue;
						w.Write((byte)0xAC);
						w.Write((ushort)k);
						w.B(ps[k].Name);
						w.Write((byte)1);
						w.Write(0u);
						w.Write((ushort)1);
						w.TypeInfo((Ty)ps[k].Tag);
						w.Value((Ty)ps[k].Tag, ps[k].Value);
					}
					w.Done(0xFE, more, 0xE0, 0);
				});
			}
		}

		/// <summary>Transaction manager request: begin (5), commit (7), rollback (8), save (9, ignored).</summary>
		void Tm(byte[] msg, W w)
		{
			Exec(w, 0xFD, () =>
			{
				var r = new BinaryReader(new MemoryStream(msg));
				r.ReadBytes(r.ReadInt32() - 4);
				int type = r.ReadUInt16();
				if (type == 5)
				{
					if (s.InTran) throw new SqlError("A transaction is already open on this connection.", 50000);
					s.InTran = true;
					w.Env(8, BitConverter.GetBytes(tran = ++Db.TranId), new byte[0]);
				}
				else if (type == 7 || type == 8)
				{
					if (!s.InTran) throw new SqlError("The " + (type == 7 ? "COMMIT" : "ROLLBACK") + " TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
					if (type == 7) Db.Data.AcceptChanges(); else Db.Data.RejectChanges();
					w.Env((byte)(type == 7 ? 9 : 10), new byte[0], BitConverter.GetBytes(tran));
					r.ReadBytes(r.ReadByte() * 2);
					if (r.BaseStream.Position < msg.Length && (r.ReadByte() & 1) != 0) w.Env(8, BitConverter.GetBytes(tran = ++Db.TranId), new byte[0]);
					else s.InTran = false;
				}
				else if (type != 9) throw new SqlError("Transaction manager request " + type + " is not supported here.");
				w.Done(0xFD, 0, 0, 0);
			});
		}
	}
}
