// Stand-in for the SQL Server that holds the invmark database, which can't be had here.
// Usage: TdsServer port schema.sql data.sql ... (listens on 127.0.0.1; port 1433 when not given)
// It does enough of TDS 7.4 for a SqlClient: PRELOGIN (encryption not supported), LOGIN7
// (accepted), SQL batches and RPC sp_executesql calls. Each statement runs on an in-memory SQLite
// database made from the script files, with its @parameters bound, and the real rows go back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

static class TdsServer
{
    static SqliteConnection db;

    static void Main(string[] args)
    {
        db = new SqliteConnection("Data Source=:memory:");
        db.Open();
        for (int i = 1; i < args.Length; i++)
            using (var cmd = new SqliteCommand(File.ReadAllText(args[i]), db))
                cmd.ExecuteNonQuery();
        var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 1433);
        listener.Start();
        Console.WriteLine("listening on " + listener.LocalEndpoint);
        while (true)
        {
            TcpClient c = listener.AcceptTcpClient();
            new Thread(() => Serve(c)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        try
        {
            using (client)
            {
                Stream s = client.GetStream();
                while (true)
                {
                    byte type;
                    byte[] msg = ReadMessage(s, out type);
                    if (msg == null) return;
                    var reply = new MemoryStream();
                    // Any other packet type, such as a transaction manager request, or an RPC for
                    // a procedure other than sp_executesql, throws here, and Serve then closes the
                    // connection; SQL Server serves such requests.
                    if (type == 0x12) PreLogin(reply);
                    else if (type == 0x10) Login(reply);
                    else if (type == 0x01) Batch(reply, msg);
                    else if (type == 0x03) Rpc(reply, msg);
                    else if (type == 0x06) Done(reply, 0xFD, 0x20, 0);
                    else throw new InvalidDataException("packet type " + type);
                    WriteMessage(s, reply.ToArray());
                }
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e);
        }
    }

    // a message is one or more packets: 8-byte header (type, status, big-endian length, ...)
    static byte[] ReadMessage(Stream s, out byte type)
    {
        var msg = new MemoryStream();
        type = 0;
        while (true)
        {
            byte[] h = ReadExactly(s, 8);
            if (h == null) return null;
            type = h[0];
            int length = (h[2] << 8) | h[3];
            msg.Write(ReadExactly(s, length - 8), 0, length - 8);
            if ((h[1] & 1) != 0) return msg.ToArray();
        }
    }

    static byte[] ReadExactly(Stream s, int n)
    {
        byte[] b = new byte[n];
        for (int got = 0; got < n;)
        {
            int l = s.Read(b, got, n - got);
            if (l == 0) return null;
            got += l;
        }
        return b;
    }

    static void WriteMessage(Stream s, byte[] data)
    {
        int off = 0, id = 1;
        do
        {
            int n = Math.Min(4088, data.Length - off);
            bool last = off + n == data.Length;
            s.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x33, (byte)id++, 0 }, 0, 8);
            s.Write(data, off, n);
            off += n;
        } while (off < data.Length);
        s.Flush();
    }

    static void U16(Stream o, int v) { o.WriteByte((byte)v); o.WriteByte((byte)(v >> 8)); }
    static void U32(Stream o, long v) { for (int i = 0; i < 4; i++) o.WriteByte((byte)(v >> (8 * i))); }
    static void U64(Stream o, long v) { for (int i = 0; i < 8; i++) o.WriteByte((byte)(v >> (8 * i))); }
    static void Bytes(Stream o, byte[] b) { o.Write(b, 0, b.Length); }
    static void BVarChar(Stream o, string t) { o.WriteByte((byte)t.Length); Bytes(o, Encoding.Unicode.GetBytes(t)); }
    static void UsVarChar(Stream o, string t) { U16(o, t.Length); Bytes(o, Encoding.Unicode.GetBytes(t)); }
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    // a token with a 2-byte length before its body
    static void Token(Stream o, byte token, Action<Stream> body)
    {
        var b = new MemoryStream();
        body(b);
        o.WriteByte(token);
        U16(o, (int)b.Length);
        Bytes(o, b.ToArray());
    }

    static void Done(Stream o, byte token, int status, long rows)
    {
        o.WriteByte(token);
        U16(o, status);
        U16(o, 0xC1);
        U64(o, rows);
    }

    static void PreLogin(Stream o)
    {
        // options VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS, then the data
        byte[] data = { 11, 0, 0, 0, 0, 0, /* encryption */ 2, /* instopt */ 0, /* threadid */ 0, 0, 0, 0, /* mars */ 0 };
        int[][] options = { new[] { 0, 0, 6 }, new[] { 1, 6, 1 }, new[] { 2, 7, 1 }, new[] { 3, 8, 4 }, new[] { 4, 12, 1 } };
        int head = options.Length * 5 + 1;
        foreach (int[] op in options)
        {
            o.WriteByte((byte)op[0]);
            o.WriteByte((byte)((head + op[1]) >> 8));
            o.WriteByte((byte)(head + op[1]));
            o.WriteByte(0);
            o.WriteByte((byte)op[2]);
        }
        o.WriteByte(0xFF);
        Bytes(o, data);
    }

    static void Login(Stream o)
    {
        // The LOGIN7 packet is never read: any credentials pass, and the database and packet size
        // reported are always invmark and 4096, where SQL Server checks the login and uses the
        // database the client named.
        Token(o, 0xE3, b => { b.WriteByte(1); BVarChar(b, "invmark"); BVarChar(b, "master"); });
        Token(o, 0xE3, b => { b.WriteByte(7); b.WriteByte(5); Bytes(b, Collation); b.WriteByte(0); });
        Token(o, 0xAD, b =>
        {
            b.WriteByte(1);
            Bytes(b, new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(b, "TdsServer");
            Bytes(b, new byte[] { 11, 0, 0, 0 });
        });
        Token(o, 0xE3, b => { b.WriteByte(4); BVarChar(b, "4096"); BVarChar(b, "4096"); });
        Done(o, 0xFD, 0, 0);
    }

    // ALL_HEADERS: its total length first, then the headers
    static int SkipHeaders(byte[] m) => BitConverter.ToInt32(m, 0);

    static void Batch(Stream o, byte[] m)
    {
        int off = SkipHeaders(m);
        Execute(o, Encoding.Unicode.GetString(m, off, m.Length - off), new Dictionary<string, object>(), false);
    }

    static void Rpc(Stream o, byte[] m)
    {
        int off = SkipHeaders(m);
        if (BitConverter.ToUInt16(m, off) == 0xFFFF)
        {
            if (BitConverter.ToUInt16(m, off + 2) != 10) throw new InvalidDataException("only sp_executesql is served");
            off += 4;
        }
        else
        {
            int n = BitConverter.ToUInt16(m, off);
            string name = Encoding.Unicode.GetString(m, off + 2, n * 2);
            if (!name.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("only sp_executesql is served: " + name);
            off += 2 + n * 2;
        }
        off += 2;
        var values = new List<KeyValuePair<string, object>>();
        while (off < m.Length)
        {
            int nameLength = m[off];
            string name = Encoding.Unicode.GetString(m, off + 1, nameLength * 2);
            off += 1 + nameLength * 2 + 1;
            values.Add(new KeyValuePair<string, object>(name, ReadValue(m, ref off)));
        }
        var parameters = new Dictionary<string, object>();
        // The declaration string in values[1] is skipped, so declared types and OUTPUT parameters
        // have no effect and no output values come back, unlike sp_executesql on SQL Server.
        for (int i = 2; i < values.Count; i++)
            parameters[values[i].Key] = values[i].Value;
        Execute(o, (string)values[0].Value, parameters, true);
    }

    // TYPE_INFO and the value of an RPC parameter
    static object ReadValue(byte[] m, ref int off)
    {
        byte type = m[off++];
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D:
                {
                    off++;
                    int len = m[off++];
                    long v = 0;
                    for (int i = len - 1; i >= 0; i--) v = (v << 8) | m[off + i];
                    off += len;
                    if (len == 0) return DBNull.Value;
                    if (type == 0x6D) return len == 4 ? BitConverter.ToSingle(BitConverter.GetBytes((int)v), 0) : BitConverter.Int64BitsToDouble(v);
                    return len == 4 ? (int)v : len == 2 ? (short)v : v;
                }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                {
                    int max = BitConverter.ToUInt16(m, off);
                    off += 2 + 5;
                    Encoding enc = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Default;
                    if (max == 0xFFFF)
                    {
                        long total = BitConverter.ToInt64(m, off);
                        off += 8;
                        if (total == -1) return DBNull.Value;
                        var plp = new MemoryStream();
                        for (int chunk; (chunk = BitConverter.ToInt32(m, off)) != 0; off += 4 + chunk)
                            plp.Write(m, off + 4, chunk);
                        off += 4;
                        return enc.GetString(plp.ToArray());
                    }
                    int len = BitConverter.ToUInt16(m, off);
                    off += 2;
                    if (len == 0xFFFF) return DBNull.Value;
                    string t = enc.GetString(m, off, len);
                    off += len;
                    return t;
                }
            default:
                throw new InvalidDataException("parameter type " + type);
        }
    }

    static void Execute(Stream o, string sql, Dictionary<string, object> parameters, bool rpc)
    {
        lock (db)
        {
            try
            {
                using (var cmd = new SqliteCommand(sql, db))
                {
                    foreach (var p in parameters)
                        cmd.Parameters.AddWithValue(p.Key, p.Value);
                    using (SqliteDataReader r = cmd.ExecuteReader())
                    {
                        long rows = r.FieldCount > 0 ? Rows(o, r) : r.RecordsAffected;
                        Done(o, rpc ? (byte)0xFF : (byte)0xFD, 0x10 | (rpc ? 1 : 0), rows);
                    }
                }
            }
            catch (SqliteException e)
            {
                Token(o, 0xAA, b =>
                {
                    U32(b, 50000); b.WriteByte(1); b.WriteByte(16);
                    UsVarChar(b, e.Message); BVarChar(b, "TdsServer"); BVarChar(b, ""); U32(b, 1);
                });
                Done(o, rpc ? (byte)0xFF : (byte)0xFD, 0x02 | (rpc ? 1 : 0), 0);
            }
        }
        if (rpc)
        {
            o.WriteByte(0x79);
            U32(o, 0);
            Done(o, 0xFE, 0, 0);
        }
    }

    // COLMETADATA, then a ROW for each row: integers as INTN(8), reals as FLTN(8), the rest as NVARCHAR
    static long Rows(Stream o, SqliteDataReader r)
    {
        int n = r.FieldCount;
        var kinds = new Type[n];
        o.WriteByte(0x81);
        U16(o, n);
        for (int i = 0; i < n; i++)
        {
            kinds[i] = r.GetFieldType(i);
            U32(o, 0);
            U16(o, 0x09);
            if (kinds[i] == typeof(long) || kinds[i] == typeof(int)) { o.WriteByte(0x26); o.WriteByte(8); }
            else if (kinds[i] == typeof(double)) { o.WriteByte(0x6D); o.WriteByte(8); }
            else { o.WriteByte(0xE7); U16(o, 8000); Bytes(o, Collation); }
            BVarChar(o, r.GetName(i));
        }
        long rows = 0;
        while (r.Read())
        {
            rows++;
            o.WriteByte(0xD1);
            for (int i = 0; i < n; i++)
            {
                object v = r.GetValue(i);
                bool isNull = v == null || v is DBNull;
                if (kinds[i] == typeof(long) || kinds[i] == typeof(int))
                {
                    o.WriteByte((byte)(isNull ? 0 : 8));
                    if (!isNull) U64(o, Convert.ToInt64(v));
                }
                else if (kinds[i] == typeof(double))
                {
                    o.WriteByte((byte)(isNull ? 0 : 8));
                    if (!isNull) U64(o, BitConverter.DoubleToInt64Bits(Convert.ToDouble(v)));
                }
                else if (isNull) U16(o, 0xFFFF);
                else
                {
                    byte[] t = Encoding.Unicode.GetBytes(Convert.ToString(v));
                    U16(o, t.Length);
                    Bytes(o, t);
                }
            }
        }
        return rows;
    }
}
