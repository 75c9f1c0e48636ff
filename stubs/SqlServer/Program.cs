// Stands in for Microsoft SQL Server: a console program that speaks TDS 7.4 on 127.0.0.1 without
// encryption, so that System.Data.SqlClient logs in (any user and password), and hands the batches and
// procedure calls it receives to SQLite through Engine.
// Start: mono SqlServer.exe PORT [DATABASE_FILE]   (PORT 0 takes a free one; no file keeps the data in memory)
// Connection string: Data Source=127.0.0.1,PORT;Initial Catalog=WSS;User ID=sa;Password=sa
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
    /// <summary>
    /// Accepts each connection on its own background thread, where TdsSession reads one TDS message
    /// at a time, answers pre-login, login, SQL batches, RPCs and attention, and writes the
    /// Engine's result sets back through TokenWriter, with TdsReader taking RPC parameters apart.
    /// Unlike SQL Server, each request's Engine work runs under a lock on the one Engine that all
    /// sessions share, so requests from different connections never overlap.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono SqlServer.exe PORT [DATABASE_FILE]");
                return 2;
            }
            var engine = new Engine(args.Length > 1 ? args[1] : ":memory:");
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SqlServer ready on 127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port);
            Console.Out.Flush();
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client, engine).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>One client connection: reads TDS messages and answers them.</summary>
    class TdsSession
    {
        const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly Engine engine;
        int packetSize = 4096;

        public TdsSession(TcpClient client, Engine engine)
        {
            this.client = client;
            this.engine = engine;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] msg;
                while ((msg = ReadMessage(out type)) != null)
                {
                    switch (type)
                    {
                        case 0x12: Send(PreLoginReply()); break;
                        case 0x10: Send(LoginReply(msg)); break;
                        case 0x01: Send(Execute(false, msg)); break;
                        case 0x03: Send(Execute(true, msg)); break;
                        case 0x06: var w = new TokenWriter(); w.Done(Done, 0x20, 0, 0); Send(w); break;
                        default:
                            var e = new TokenWriter();
                            e.Error(40000, "Request type " + type + " is not supported by the stand-in.");
                            e.Done(Done, 0x02, 0, 0);
                            Send(e);
                            break;
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally { client.Close(); }
        }

        byte[] ReadExact(int count)
        {
            var buf = new byte[count];
            for (int got = 0; got < count;)
            {
                int n = stream.Read(buf, got, count - got);
                if (n <= 0) return null;
                got += n;
            }
            return buf;
        }

        byte[] ReadMessage(out byte type)
        {
            var ms = new MemoryStream();
            type = 0;
            while (true)
            {
                var head = ReadExact(8);
                if (head == null) return null;
                type = head[0];
                var body = ReadExact(((head[2] << 8) | head[3]) - 8);
                if (body == null) return null;
                ms.Write(body, 0, body.Length);
                if ((head[1] & 0x01) != 0) return ms.ToArray();
            }
        }

        void Send(TokenWriter w)
        {
            var data = w.ToArray();
            int max = packetSize - 8, id = 1, pos = 0;
            do
            {
                int n = Math.Min(max, data.Length - pos);
                bool last = pos + n >= data.Length;
                var packet = new byte[n + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = (byte)id++;
                Buffer.BlockCopy(data, pos, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                pos += n;
            } while (pos < data.Length);
            stream.Flush();
        }

        static TokenWriter PreLoginReply()
        {
            // VERSION, ENCRYPTION (2 = not supported, so nothing is encrypted), INSTOPT, THREADID, MARS
            var w = new TokenWriter();
            byte[][] data = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = data.Length * 5 + 1;
            for (int i = 0; i < data.Length; i++)
            {
                w.Byte((byte)i);
                w.Byte((byte)(offset >> 8)); w.Byte((byte)offset);
                w.Byte((byte)(data[i].Length >> 8)); w.Byte((byte)data[i].Length);
                offset += data[i].Length;
            }
            w.Byte(0xFF);
            foreach (var d in data) w.Bytes(d);
            return w;
        }

        TokenWriter LoginReply(byte[] msg)
        {
            int requested = BitConverter.ToInt32(msg, 8);
            int size = requested < 512 || requested > 32767 ? 4096 : requested;
            // The database name is only echoed back in the ENVCHANGE token, and no catalog is
            // checked or switched, whereas SQL Server refuses a login to a database that does not
            // exist.
            string database = Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, 68), BitConverter.ToUInt16(msg, 70) * 2);
            if (database.Length == 0) database = "master";
            var w = new TokenWriter();
            w.EnvChange(1, Encoding.Unicode.GetBytes(database), true);
            w.EnvChange(7, TokenWriter.Collation, false);
            var login = new TokenWriter();
            login.Byte(1);
            login.Bytes(new byte[] { 0x74, 0, 0, 0x04 });
            login.BVarChar("Microsoft SQL Server");
            login.Bytes(new byte[] { 11, 0, 0x0C, 0x38 });
            w.Byte(0xAD);
            w.UShort(login.Length);
            w.Bytes(login.ToArray());
            w.EnvChange(4, Encoding.Unicode.GetBytes(size.ToString()), true, Encoding.Unicode.GetBytes(packetSize.ToString()));
            w.Done(Done, 0, 0, 0);
            packetSize = size;
            return w;
        }

        /// <summary>A SQL batch (text) or an RPC (procedure name or sp_executesql with parameters).</summary>
        TokenWriter Execute(bool rpc, byte[] msg)
        {
            var w = new TokenWriter();
            var r = new TdsReader(msg, BitConverter.ToInt32(msg, 0));
            byte done = rpc ? DoneInProc : Done;
            try
            {
                List<ResultSet> results;
                lock (engine)
                {
                    if (!rpc)
                    {
                        results = engine.Batch(Encoding.Unicode.GetString(msg, r.Pos, msg.Length - r.Pos), new Dictionary<string, object>());
                    }
                    else
                    {
                        string name = r.ProcName();
                        r.UShort();
                        var args = new List<KeyValuePair<string, object>>();
                        while (r.Pos < msg.Length && msg[r.Pos] != 0x80 && msg[r.Pos] != 0xFF)
                        {
                            string pname = r.BVarChar();
                            // The parameter status byte is dropped, so output parameters are never
                            // sent back as SQL Server sends them.
                            r.Byte();
                            args.Add(new KeyValuePair<string, object>(pname, r.TypedValue()));
                        }
                        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                        {
                            var pars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                            // The second argument, the parameter declarations, is skipped and
                            // values are bound by name only, where SQL Server parses those
                            // declarations to type the parameters.
                            for (int i = 2; i < args.Count; i++) pars[args[i].Key] = args[i].Value;
                            results = engine.Batch((string)args[0].Value, pars);
                        }
                        else
                        {
                            results = engine.Call(name, args);
                        }
                    }
                }
                foreach (var rs in results)
                {
                    if (rs.Names == null) continue;
                    w.Rows(rs);
                    w.Done(done, 0x11, 0xC1, rs.Rows.Count);
                }
                int affected = results.Count > 0 ? results[results.Count - 1].RecordsAffected : -1;
                if (rpc)
                {
                    // Every RPC reports return status 0 whatever ran, unlike SQL Server, which
                    // returns the procedure's own return value.
                    w.Byte(0x79);
                    w.Int(0);
                    done = DoneProc;
                }
                w.Done(done, (ushort)(affected >= 0 ? 0x10 : 0), 0, Math.Max(affected, 0));
            }
            catch (Exception ex)
            {
                var sqlError = ex as SqlError;
                w = new TokenWriter();
                w.Error(sqlError != null ? sqlError.Number : 50000, ex.Message);
                w.Done(rpc ? DoneProc : Done, 0x02, 0, 0);
            }
            return w;
        }
    }

    /// <summary>Builds the bytes of a TDS reply.</summary>
    class TokenWriter
    {
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        readonly MemoryStream ms = new MemoryStream();
        public int Length => (int)ms.Length;
        public byte[] ToArray() => ms.ToArray();
        public void Byte(byte b) => ms.WriteByte(b);
        public void Bytes(byte[] b) => ms.Write(b, 0, b.Length);
        public void UShort(int v) => Bytes(BitConverter.GetBytes((ushort)v));
        public void Int(int v) => Bytes(BitConverter.GetBytes(v));
        public void Long(long v) => Bytes(BitConverter.GetBytes(v));

        public void BVarChar(string s)
        {
            Byte((byte)s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void USVarChar(string s)
        {
            UShort(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void EnvChange(byte type, byte[] value, bool chars, byte[] old = null)
        {
            old = old ?? new byte[0];
            Byte(0xE3);
            UShort(3 + value.Length + old.Length);
            Byte(type);
            Byte((byte)(chars ? value.Length / 2 : value.Length));
            Bytes(value);
            Byte((byte)(chars ? old.Length / 2 : old.Length));
            Bytes(old);
        }

        public void Done(byte token, ushort status, ushort command, long count)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Long(count);
        }

        public void Error(int number, string message)
        {
            var e = new TokenWriter();
            e.Int(number);
            e.Byte(1);
            e.Byte(16);
            e.USVarChar(message.Length > 4000 ? message.Substring(0, 4000) : message);
            e.BVarChar("SqlServer");
            e.BVarChar("");
            e.Int(1);
            Byte(0xAA);
            UShort(e.Length);
            Bytes(e.ToArray());
        }

        public void Rows(ResultSet rs)
        {
            Byte(0x81);
            UShort(rs.Names.Length);
            for (int i = 0; i < rs.Names.Length; i++)
            {
                Int(0);
                // Every column is declared nullable, and each text or binary column goes out as
                // nvarchar(max) or varbinary(max) whatever the engine held, unlike SQL Server,
                // which reports each column's declared type and nullability.
                UShort(0x01 | 0x08);
                switch (rs.Kinds[i])
                {
                    case ColumnKind.Int: Byte(0x26); Byte(4); break;
                    case ColumnKind.BigInt: Byte(0x26); Byte(8); break;
                    case ColumnKind.Bit: Byte(0x68); Byte(1); break;
                    case ColumnKind.Float: Byte(0x6D); Byte(8); break;
                    case ColumnKind.DateTime: Byte(0x6F); Byte(8); break;
                    case ColumnKind.Binary: Byte(0xA5); UShort(0xFFFF); break;
                    default: Byte(0xE7); UShort(0xFFFF); Bytes(Collation); break;
                }
                BVarChar(rs.Names[i]);
            }
            foreach (var row in rs.Rows)
            {
                Byte(0xD1);
                for (int i = 0; i < row.Length; i++) Value(rs.Kinds[i], row[i]);
            }
        }

        void Value(ColumnKind kind, object v)
        {
            bool isNull = v == null || v is DBNull;
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            switch (kind)
            {
                case ColumnKind.Int:
                case ColumnKind.BigInt:
                case ColumnKind.Bit:
                case ColumnKind.Float:
                case ColumnKind.DateTime:
                    if (isNull) { Byte(0); return; }
                    break;
                default:
                    if (isNull) { Long(-1); return; }
                    var data = kind == ColumnKind.Binary ? (byte[])v : Encoding.Unicode.GetBytes(Convert.ToString(v, inv));
                    Long(data.Length);
                    if (data.Length > 0) { Int(data.Length); Bytes(data); }
                    Int(0);
                    return;
            }
            switch (kind)
            {
                case ColumnKind.Int: Byte(4); Int(Convert.ToInt32(v, inv)); break;
                case ColumnKind.BigInt: Byte(8); Long(Convert.ToInt64(v, inv)); break;
                case ColumnKind.Bit: Byte(1); Byte((byte)(Convert.ToBoolean(v, inv) ? 1 : 0)); break;
                case ColumnKind.Float: Byte(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v, inv))); break;
                default:
                    var d = v is DateTime ? (DateTime)v : DateTime.Parse(Convert.ToString(v, inv), inv);
                    Byte(8);
                    Int((d.Date - new DateTime(1900, 1, 1)).Days);
                    Int((int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
            }
        }
    }

    /// <summary>Reads the parts of an RPC request.</summary>
    class TdsReader
    {
        readonly byte[] b;
        public int Pos;

        public TdsReader(byte[] data, int pos)
        {
            b = data;
            Pos = pos;
        }

        public byte Byte() => b[Pos++];
        public ushort UShort() { Pos += 2; return BitConverter.ToUInt16(b, Pos - 2); }
        public int Int() { Pos += 4; return BitConverter.ToInt32(b, Pos - 4); }
        public long Long() { Pos += 8; return BitConverter.ToInt64(b, Pos - 8); }
        byte[] Take(int n) { var r = new byte[n]; Buffer.BlockCopy(b, Pos, r, 0, n); Pos += n; return r; }
        string Chars(int n) => Encoding.Unicode.GetString(Take(n * 2));
        public string BVarChar() => Chars(Byte());

        public string ProcName()
        {
            int n = UShort();
            if (n != 0xFFFF) return Chars(n);
            int id = UShort();
            // Of the procedure ids a client may send in place of a name, only 10 is taken; SQL
            // Server accepts the others too, such as those for prepared statements.
            if (id == 10) return "sp_executesql";
            throw new SqlError(2812, "Procedure id " + id + " is not supported by the stand-in.");
        }

        byte[] Plp()
        {
            if ((ulong)Long() == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (int n = Int(); n != 0; n = Int()) ms.Write(Take(n), 0, n);
            return ms.ToArray();
        }

        /// <summary>TYPE_INFO followed by the value, for the types SqlClient sends as parameters.</summary>
        public object TypedValue()
        {
            byte type = Byte();
            int len;
            switch (type)
            {
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    int max = UShort();
                    bool text = type != 0xA5 && type != 0xAD;
                    // The collation is skipped and varchar data is read as ISO-8859-1 (code page
                    // 28591), not by the collation's code page as SQL Server does.
                    if (text) Pos += 5;
                    byte[] data;
                    if (max == 0xFFFF) data = Plp();
                    else { len = UShort(); data = len == 0xFFFF ? null : Take(len); }
                    if (data == null) return DBNull.Value;
                    if (!text) return data;
                    return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(28591).GetString(data);
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: case 0x6E:
                    Byte();
                    len = Byte();
                    if (len == 0) return DBNull.Value;
                    if (type == 0x24) return new Guid(Take(16)).ToString();
                    if (type == 0x68) return Byte() != 0;
                    if (type == 0x6D) return len == 4 ? (double)BitConverter.ToSingle(Take(4), 0) : BitConverter.ToDouble(Take(8), 0);
                    if (type == 0x6E) return len == 4 ? Int() / 10000m : (((long)Int() << 32) | (uint)Int()) / 10000m;
                    if (type == 0x6F)
                    {
                        if (len == 4) return new DateTime(1900, 1, 1).AddDays(UShort()).AddMinutes(UShort());
                        return new DateTime(1900, 1, 1).AddDays(Int()).AddMilliseconds(Math.Round((uint)Int() / 0.3));
                    }
                    return len == 1 ? Byte() : len == 2 ? (short)UShort() : len == 4 ? Int() : (object)Long();
                case 0x6A: case 0x6C:
                    Pos += 2;
                    int scale = Byte();
                    len = Byte();
                    if (len == 0) return DBNull.Value;
                    bool positive = Byte() == 1;
                    var mag = new byte[16];
                    Buffer.BlockCopy(Take(len - 1), 0, mag, 0, len - 1);
                    return new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), !positive, (byte)scale);
                default:
                    throw new SqlError(8016, "Parameter type 0x" + type.ToString("X2") + " is not supported by the stand-in.");
            }
        }
    }
}
