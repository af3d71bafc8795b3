// Stand-in for the shop's SQL Server database (reached by clsProductsDAL through System.Data.SqlClient): a small TDS
// endpoint on 127.0.0.1. It answers PRELOGIN (no encryption), LOGIN7 (any user and password), SQL batches (with an
// empty DONE) and RPC calls of stored procedures by name, which run sql/<name>.sql on SqlEngine and come back as result
// sets, row counts and output parameters (a procedure with INSERT, UPDATE or DELETE statements sends the count of rows
// they changed, 0 included, as SQL Server does). Connection string: "Data Source=127.0.0.1,<port>;Initial Catalog=Shop;
// User ID=sa;Password=x;Encrypt=false". Written from the protocol's documentation (TDS 7.4).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// Serves each accepted TCP connection on its own background thread, reassembling packets into
    /// messages and answering each one by its type byte. Stored-procedure calls are parsed into
    /// named parameters, run through SqlEngine, and written back as column metadata, rows, DONE
    /// tokens, a return status and output parameters. Any exception while parsing or running a call
    /// becomes one error token. Stop only closes the listener, so connections already open keep
    /// their threads.
    /// </summary>
    public static class ShopDatabase
    {
        const int PacketSize = 4096;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        static TcpListener listener;

        /// <summary>Starts listening on 127.0.0.1 at the port (0: a free one) and returns the port.</summary>
        public static int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public static void Stop()
        {
            listener.Stop();
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        var reply = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                        // A transaction manager request gets only the plain DONE of the last
                        // branch, with no ENVCHANGE carrying a transaction descriptor, unlike SQL
                        // Server, which sends one when a transaction begins.
                        if (type == 0x12)
                            PreLogin(reply);
                        else if (type == 0x10)
                            Login(reply, message);
                        else if (type == 0x03)
                            Rpc(reply, new BinaryReader(new MemoryStream(message), Encoding.Unicode));
                        else
                            Done(reply, 0xFD, type == 0x06 ? 0x20 : 0, 0, 0);   // SQL batch, transaction request, attention
                        WriteMessage(stream, ((MemoryStream)reply.BaseStream).ToArray());
                    }
                }
                catch (Exception) { }   // the client went away
            }
        }

        static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                if (!ReadFully(stream, header))
                {
                    type = 0;
                    return null;
                }
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                ReadFully(stream, body);
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        static bool ReadFully(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            return true;
        }

        static void WriteMessage(Stream stream, byte[] data)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0x33, packetId++, 0 }, 0, 8);
                stream.Write(data, offset, length);
                offset += length;
            }
            while (offset < data.Length);
        }

        /// <summary>
        /// The same fixed reply goes to every client whatever options it sent, whereas SQL Server's
        /// answer follows the client's request.
        /// </summary>
        static void PreLogin(BinaryWriter w)
        {
            // Options VERSION, ENCRYPTION (2: not supported), INSTOPT, MARS (off): token, offset, length; then the data.
            w.Write(new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
                15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 });
        }

        static void Login(BinaryWriter w, byte[] login7)
        {
            int offset = BitConverter.ToUInt16(login7, 68), length = BitConverter.ToUInt16(login7, 70);
            string database = length > 0 ? Encoding.Unicode.GetString(login7, offset, length * 2) : "master";
            EnvChange(w, 1, BVarChar(database), BVarChar(""));
            EnvChange(w, 7, new[] { (byte)Collation.Length }.Concat(Collation).ToArray(), new byte[] { 0 });
            EnvChange(w, 2, BVarChar("us_english"), BVarChar(""));
            EnvChange(w, 4, BVarChar(PacketSize.ToString()), BVarChar(PacketSize.ToString()));
            byte[] name = BVarChar("Shop database stand-in");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + name.Length + 4));
            w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });   // interface T-SQL, TDS 7.4
            w.Write(name);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            Done(w, 0xFD, 0, 0, 0);
        }

        static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write(newValue);
            w.Write(oldValue);
        }

        static byte[] BVarChar(string s)
        {
            return new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();
        }

        static void Done(BinaryWriter w, byte token, int status, int curCmd, long count)
        {
            w.Write(token);
            w.Write((ushort)status);
            w.Write((ushort)curCmd);
            w.Write(count);
        }

        /// <summary>A parameter or column type: TDS type byte, length, precision and scale.</summary>
        class TdsType
        {
            public byte Type, Length, Precision, Scale;
            public ushort MaxLength;
        }

        class Parameter
        {
            public string Name;
            public bool Output;
            public TdsType Type;
            public object Value;
        }

        static void Rpc(BinaryWriter w, BinaryReader r)
        {
            string name = "";
            var parameters = new List<Parameter>();
            SqlResult result;
            try
            {
                r.BaseStream.Position = r.ReadUInt32();   // ALL_HEADERS
                name = new string(r.ReadChars(r.ReadUInt16()));
                r.ReadUInt16();   // option flags
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    var parameter = new Parameter { Name = new string(r.ReadChars(r.ReadByte())), Output = (r.ReadByte() & 0x01) != 0 };
                    parameter.Type = ReadTypeInfo(r);
                    parameter.Value = ReadValue(r, parameter.Type);
                    parameters.Add(parameter);
                }
                result = SqlEngine.RunProcedure(name, parameters.ToDictionary(p => p.Name, p => p.Value));
            }
            catch (Exception ex)
            {
                byte[] message = Encoding.Unicode.GetBytes(ex.Message), server = BVarChar("stub"), proc = BVarChar(name);
                w.Write((byte)0xAA);
                w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + server.Length + proc.Length + 4));
                w.Write(50000);
                w.Write(new byte[] { 1, 16 });   // state, class
                w.Write((ushort)(message.Length / 2));
                w.Write(message);
                w.Write(server);
                w.Write(proc);
                w.Write(1);
                Done(w, 0xFE, 0x02, 0xE0, 0);
                return;
            }
            foreach (DataTable table in result.Tables)
            {
                var types = table.Columns.Cast<DataColumn>().Select(c => ColumnType(c, table)).ToArray();
                w.Write((byte)0x81);
                w.Write((ushort)types.Length);
                for (int i = 0; i < types.Length; i++)
                {
                    w.Write(0);               // user type
                    // Every column is flagged nullable, whereas SQL Server flags only columns that
                    // allow nulls.
                    w.Write((ushort)0x0001);  // nullable
                    WriteTypeInfo(w, types[i]);
                    w.Write(BVarChar(table.Columns[i].ColumnName));
                }
                foreach (DataRow row in table.Rows)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < types.Length; i++)
                        WriteValue(w, types[i], row[i]);
                }
                Done(w, 0xFF, 0x11, 0xC1, table.Rows.Count);   // more, count; SELECT
            }
            if (SqlEngine.Changes(SqlEngine.Procedure(name)))
                Done(w, 0xFF, 0x11, 0xC5, result.RowsAffected);   // more, count; UPDATE
            w.Write((byte)0x79);
            // The return status is always 0, whereas SQL Server sends the value of the procedure's
            // RETURN statement.
            w.Write(0);   // return status
            for (int i = 0; i < parameters.Count; i++)
            {
                if (!parameters[i].Output)
                    continue;
                object value;
                if (!result.Outputs.TryGetValue(parameters[i].Name, out value))
                    value = parameters[i].Value;
                w.Write((byte)0xAC);
                w.Write((ushort)i);
                w.Write(BVarChar(parameters[i].Name));
                w.Write((byte)0x01);
                w.Write(0);
                w.Write((ushort)0x0001);
                WriteTypeInfo(w, parameters[i].Type);
                WriteValue(w, parameters[i].Type, value);
            }
            Done(w, 0xFE, 0, 0xE0, 0);
        }

        static TdsType ColumnType(DataColumn column, DataTable table)
        {
            Type t = column.DataType;
            if (t == typeof(bool))
                return new TdsType { Type = 0x68, Length = 1 };
            // tinyint and smallint columns go out as 4-byte int, and any type not matched here
            // goes out as nvarchar(max), whereas SQL Server keeps each column's own type and size.
            if (t == typeof(byte) || t == typeof(short) || t == typeof(int))
                return new TdsType { Type = 0x26, Length = 4 };
            if (t == typeof(long))
                return new TdsType { Type = 0x26, Length = 8 };
            if (t == typeof(float) || t == typeof(double))
                return new TdsType { Type = 0x6D, Length = 8 };
            if (t == typeof(DateTime))
                return new TdsType { Type = 0x6F, Length = 8 };
            if (t == typeof(decimal))
            {
                int scale = table.Rows.Cast<DataRow>().Where(r => r[column] != DBNull.Value)
                    .Select(r => (decimal.GetBits((decimal)r[column])[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max();
                // Precision is always 38 and the scale is the largest found among the column's
                // values, not the declared ones SQL Server would report.
                return new TdsType { Type = 0x6C, Length = 17, Precision = 38, Scale = (byte)scale };
            }
            return new TdsType { Type = 0xE7, MaxLength = 0xFFFF };   // nvarchar(max)
        }

        static TdsType ReadTypeInfo(BinaryReader r)
        {
            var type = new TdsType { Type = r.ReadByte() };
            switch (type.Type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F:   // intn, bitn, fltn, datetimn
                    type.Length = r.ReadByte();
                    break;
                case 0x6A: case 0x6C:                         // decimaln, numericn
                    type.Length = r.ReadByte();
                    type.Precision = r.ReadByte();
                    type.Scale = r.ReadByte();
                    break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF:   // nvarchar, nchar, varchar, char
                    type.MaxLength = r.ReadUInt16();
                    r.ReadBytes(5);                           // collation
                    break;
                default:
                    // Parameter types outside this list, such as uniqueidentifier, datetime2 or
                    // varbinary, end as an error token here, while SQL Server accepts them.
                    throw new NotSupportedException("TDS type 0x" + type.Type.ToString("X2"));
            }
            return type;
        }

        static void WriteTypeInfo(BinaryWriter w, TdsType type)
        {
            w.Write(type.Type);
            if (type.Type == 0xE7 || type.Type == 0xEF || type.Type == 0xA7 || type.Type == 0xAF)
            {
                w.Write(type.MaxLength);
                w.Write(Collation);
            }
            else
            {
                w.Write(type.Length);
                if (type.Type == 0x6A || type.Type == 0x6C)
                    w.Write(new[] { type.Precision, type.Scale });
            }
        }

        static object ReadValue(BinaryReader r, TdsType type)
        {
            bool unicode = type.Type == 0xE7 || type.Type == 0xEF;
            Encoding text = unicode ? Encoding.Unicode : Encoding.GetEncoding(1252);
            if (type.MaxLength == 0xFFFF)   // (n)varchar(max): chunks after the total length
            {
                if (r.ReadUInt64() == ulong.MaxValue)
                    return DBNull.Value;
                var data = new MemoryStream();
                for (uint chunk; (chunk = r.ReadUInt32()) != 0; )
                    data.Write(r.ReadBytes((int)chunk), 0, (int)chunk);
                return text.GetString(data.ToArray());
            }
            if (type.MaxLength > 0)
            {
                ushort length = r.ReadUInt16();
                return length == 0xFFFF ? (object)DBNull.Value : text.GetString(r.ReadBytes(length));
            }
            byte size = r.ReadByte();
            if (size == 0)
                return DBNull.Value;
            switch (type.Type)
            {
                case 0x68:
                    return r.ReadByte() != 0;
                case 0x6D:
                    return size == 4 ? r.ReadSingle() : r.ReadDouble();
                case 0x6F:
                    return size == 4 ? new DateTime(1900, 1, 1).AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16())
                        : new DateTime(1900, 1, 1).AddDays(r.ReadInt32()).AddMilliseconds(Math.Round(r.ReadUInt32() / 0.3));
                case 0x6A: case 0x6C:
                    bool positive = r.ReadByte() == 1;
                    byte[] magnitude = r.ReadBytes(size - 1).Concat(new byte[16]).Take(16).ToArray();
                    int[] data = Enumerable.Range(0, 4).Select(i => BitConverter.ToInt32(magnitude, i * 4)).ToArray();
                    return new SqlDecimal(type.Precision, type.Scale, positive, data).Value;
                default:
                    return size == 1 ? r.ReadByte() : size == 2 ? r.ReadInt16() : size == 4 ? r.ReadInt32() : (object)r.ReadInt64();
            }
        }

        static void WriteValue(BinaryWriter w, TdsType type, object value)
        {
            bool isNull = value == null || value == DBNull.Value;
            if (type.MaxLength > 0)
            {
                byte[] data = isNull ? null : (type.Type == 0xE7 || type.Type == 0xEF ? Encoding.Unicode : Encoding.GetEncoding(1252))
                    .GetBytes(Convert.ToString(value));
                if (type.MaxLength != 0xFFFF)
                    w.Write((ushort)(isNull ? 0xFFFF : data.Length));
                else
                {
                    w.Write(isNull ? ulong.MaxValue : (ulong)data.Length);
                    if (!isNull && data.Length > 0)
                        w.Write(data.Length);
                }
                if (!isNull)
                    w.Write(data);
                if (!isNull && type.MaxLength == 0xFFFF)
                    w.Write(0);   // PLP terminator
                return;
            }
            if (isNull)
            {
                w.Write((byte)0);
                return;
            }
            w.Write(type.Length);
            switch (type.Type)
            {
                case 0x68:
                    w.Write(Convert.ToBoolean(value));
                    break;
                case 0x6D:
                    if (type.Length == 4) w.Write(Convert.ToSingle(value)); else w.Write(Convert.ToDouble(value));
                    break;
                case 0x6F:
                    DateTime date = Convert.ToDateTime(value);
                    w.Write((int)(date.Date - new DateTime(1900, 1, 1)).TotalDays);
                    w.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                case 0x6A: case 0x6C:
                    SqlDecimal number = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(value)), type.Precision, type.Scale);
                    w.Write((byte)(number.IsPositive ? 1 : 0));
                    foreach (int part in number.Data.Take((type.Length - 1) / 4))
                        w.Write(part);
                    break;
                default:
                    long n = Convert.ToInt64(value);
                    if (type.Length == 1) w.Write((byte)n); else if (type.Length == 2) w.Write((short)n);
                    else if (type.Length == 4) w.Write((int)n); else w.Write(n);
                    break;
            }
        }
    }
}
