// Stand-in for SQL Server: speaks TDS as System.Data.SqlClient does, on 127.0.0.1, and runs the procedures of a
// T-SQL file on one in-memory SQLite database. Any login is accepted; requests are RPC calls of procedures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class TdsServer
    {
        const byte GuidType = 0x24, IntType = 0x26, DateTimeType = 0x6F, NVarCharType = 0xE7;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);

        SqliteConnection _database = new SqliteConnection("Data Source=:memory:");
        Dictionary<string, string> _procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        TcpListener _listener;

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        /// <summary>
        /// Runs the file's CREATE TABLE batches, keeps its procedures, and listens on the port (0: a free one).
        /// </summary>
        public TdsServer(string sqlFile, int port)
        {
            _database.Open();
            new SqliteCommand("PRAGMA foreign_keys = ON", _database).ExecuteNonQuery();
            foreach (string batch in Regex.Split(File.ReadAllText(sqlFile), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                Match procedure = Regex.Match(batch, @"CREATE\s+PROCEDURE\s+(\w+).*?\bAS\b(.*)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                if (procedure.Success)
                    _procedures[procedure.Groups[1].Value] = procedure.Groups[2].Value;
                else
                    new SqliteCommand(batch, _database).ExecuteNonQuery();
            }

            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(accept) { IsBackground = true }.Start();
        }

        void accept()
        {
            while (true)
            {
                TcpClient client = _listener.AcceptTcpClient();
                new Thread(() => serve(client)) { IsBackground = true }.Start();
            }
        }

        void serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = receive(stream, out type);
                        // Only pre-login, login and RPC messages are answered; any other type,
                        // such as a plain SQL batch, gets no reply and the client keeps waiting,
                        // where SQL Server would answer it.
                        if (type == 0x12)
                            send(stream, new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 });
                        else if (type == 0x10)
                            send(stream, loginAck());
                        else if (type == 0x03)
                            send(stream, call(message));
                    }
                }
                catch (IOException)
                {
                    // the client closed the connection
                }
            }
        }

        static byte[] receive(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(payload);
                message.Write(payload);
            } while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        static void send(Stream stream, byte[] message)
        {
            int offset = 0;
            do
            {
                int length = Math.Min(4088, message.Length - offset);
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + length == message.Length ? 1 : 0);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = 1;
                Array.Copy(message, offset, packet, 8, length);
                stream.Write(packet);
                offset += length;
            } while (offset < message.Length);
        }

        static byte[] loginAck()
        {
            var token = new MemoryStream();
            var writer = new BinaryWriter(token);
            byte[] name = Encoding.Unicode.GetBytes("SqlServer");
            writer.Write((byte)0xAD);
            writer.Write((ushort)(10 + name.Length));
            writer.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04, (byte)(name.Length / 2) });
            writer.Write(name);
            writer.Write(new byte[] { 16, 0, 0, 0 });
            writer.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
            writer.Write(Collation);
            writer.Write((byte)0);
            done(writer, 0xFD, 0, 0);
            return token.ToArray();
        }

        static void done(BinaryWriter writer, byte token, ushort status, long rows)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write((ushort)0);
            writer.Write(rows);
        }

        /// <summary>
        /// Runs one RPC request: the named procedure's body with every parameter bound by name. A parameter sent as default
        /// (a null value) stays unbound: the procedures declare no defaults, so the call fails, as SQL Server's does (201).
        /// </summary>
        byte[] call(byte[] message)
        {
            var reader = new BinaryReader(new MemoryStream(message));
            reader.ReadBytes(reader.ReadInt32() - 4);
            string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16() * 2));
            reader.ReadUInt16();
            var parameters = new List<SqliteParameter>();
            while (reader.BaseStream.Position < message.Length)
            {
                string parameter = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                byte status = reader.ReadByte();
                object value = readValue(reader);
                if ((status & 0x02) == 0)
                    parameters.Add(new SqliteParameter(parameter, value ?? DBNull.Value));
            }

            var response = new MemoryStream();
            var writer = new BinaryWriter(response);
            // Requests from all connections run one at a time on the single in-memory database,
            // unlike SQL Server, which runs them side by side.
            lock (_database)
            {
                string body;
                if (!_procedures.TryGetValue(name, out body))
                {
                    error(writer, 2812, "Could not find stored procedure '" + name + "'.");
                    return response.ToArray();
                }

                try
                {
                    using (var command = new SqliteCommand(body, _database))
                    {
                        command.Parameters.AddRange(parameters);
                        using (SqliteDataReader rows = command.ExecuteReader())
                            writeRows(writer, rows);
                    }
                }
                catch (SqliteException exception)
                {
                    response.SetLength(0);
                    int code = exception.SqliteExtendedErrorCode;
                    // Only primary key and unique violations (sent as 2627) and foreign key
                    // violations (547) get SQL Server's numbers; any other SQLite failure goes out
                    // under SQLite's own code, not the number SQL Server would give.
                    error(writer, code == 1555 || code == 2067 ? 2627 : code == 787 ? 547 : exception.SqliteErrorCode, exception.Message);
                }
                catch (InvalidOperationException exception)
                {
                    response.SetLength(0);
                    error(writer, 201, exception.Message);
                }
            }
            return response.ToArray();
        }

        static object readValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            if (type == NVarCharType)
            {
                ushort maxLength = reader.ReadUInt16();
                reader.ReadBytes(5);
                if (maxLength == 0xFFFF)
                {
                    if (reader.ReadUInt64() == ulong.MaxValue)
                        return null;
                    var text = new MemoryStream();
                    for (int chunk; (chunk = reader.ReadInt32()) > 0; )
                        text.Write(reader.ReadBytes(chunk));
                    return Encoding.Unicode.GetString(text.ToArray());
                }
                ushort length = reader.ReadUInt16();
                return length == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
            }

            reader.ReadByte();
            byte[] value = reader.ReadBytes(reader.ReadByte());
            if (value.Length == 0)
                return null;
            if (type == GuidType)
                return new Guid(value);
            if (type == IntType)
                return BitConverter.ToInt32(value);
            if (type == DateTimeType)
                return Epoch.AddDays(BitConverter.ToInt32(value)).AddTicks(BitConverter.ToUInt32(value, 4) * 100000L / 3);
            // Any other parameter type throws an IOException, which serve treats as a closed
            // connection, so the client gets no error message; SQL Server accepts many more types.
            throw new IOException("Unsupported TDS type " + type);
        }

        static void writeRows(BinaryWriter writer, SqliteDataReader rows)
        {
            long count = 0;
            if (rows.FieldCount > 0)
            {
                var types = new byte[rows.FieldCount];
                writer.Write((byte)0x81);
                writer.Write((ushort)rows.FieldCount);
                for (int i = 0; i < types.Length; i++)
                {
                    switch (rows.GetDataTypeName(i).ToLowerInvariant())
                    {
                        case "uniqueidentifier": types[i] = GuidType; break;
                        case "int": types[i] = IntType; break;
                        case "datetime": types[i] = DateTimeType; break;
                        // Any other declared column type is sent as nvarchar text, where SQL
                        // Server sends the column's own type.
                        default: types[i] = NVarCharType; break;
                    }
                    writer.Write(0);
                    writer.Write((ushort)1);
                    writer.Write(types[i]);
                    if (types[i] == NVarCharType)
                    {
                        writer.Write((ushort)8000);
                        writer.Write(Collation);
                    }
                    else
                        writer.Write((byte)(types[i] == GuidType ? 16 : types[i] == IntType ? 4 : 8));
                    string name = rows.GetName(i);
                    writer.Write((byte)name.Length);
                    writer.Write(Encoding.Unicode.GetBytes(name));
                }

                for (; rows.Read(); count++)
                {
                    writer.Write((byte)0xD1);
                    for (int i = 0; i < types.Length; i++)
                    {
                        if (rows.IsDBNull(i))
                            writer.Write(types[i] == NVarCharType ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
                        else if (types[i] == GuidType)
                        {
                            writer.Write((byte)16);
                            writer.Write(rows.GetGuid(i).ToByteArray());
                        }
                        else if (types[i] == IntType)
                        {
                            writer.Write((byte)4);
                            writer.Write(rows.GetInt32(i));
                        }
                        else if (types[i] == DateTimeType)
                        {
                            DateTime time = rows.GetDateTime(i);
                            writer.Write((byte)8);
                            writer.Write((time.Date - Epoch).Days);
                            writer.Write((uint)Math.Round(time.TimeOfDay.Ticks * 3 / 100000.0));
                        }
                        else
                        {
                            byte[] text = Encoding.Unicode.GetBytes(rows.GetString(i));
                            writer.Write((ushort)text.Length);
                            writer.Write(text);
                        }
                    }
                }
            }
            done(writer, 0xFE, 0x10, count);
        }

        static void error(BinaryWriter writer, int number, string message)
        {
            byte[] text = Encoding.Unicode.GetBytes(message);
            writer.Write((byte)0xAA);
            writer.Write((ushort)(14 + text.Length));
            writer.Write(number);
            writer.Write((byte)1);
            writer.Write((byte)16);
            writer.Write((ushort)message.Length);
            writer.Write(text);
            writer.Write((short)0);
            writer.Write(0);
            done(writer, 0xFE, 0x02, 0);
        }
    }
}
