// Stand-in for SQL Server, which can't run here: a small TDS front on 127.0.0.1:1433 that speaks only the part of
// TDS that System.Data.SqlClient uses for DB_MSSQL's calls. It hands each statement on to MariaDB at 127.0.0.1:3306
// as the user, with the password and database, that the client's login carries, in MariaDB's MSSQL mode (identifiers
// in brackets), and returns MariaDB's rows, counts and errors. MySQL's backtick quoting is refused, as SQL Server does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MySql.Data.MySqlClient;

namespace SqlServer
{
    class Program
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        NetworkStream stream;
        MySqlConnection mysql;

        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listens on 127.0.0.1:1433");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Program().Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Any other message type is read and dropped without a reply, whereas SQL Server answers
        /// each request it accepts; a client that sends such a message waits for a response that
        /// never comes.
        /// </summary>
        void Serve(TcpClient client)
        {
            try
            {
                stream = client.GetStream();
                while (true)
                {
                    byte[] message = Read(out byte type);
                    if (type == 0x12)
                        Send(new byte[] { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0,
                            0x04, 0, 34, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 });
                    else if (type == 0x10 && !Login(message))
                        break;
                    else if (type == 0x01)
                        Execute(Encoding.Unicode.GetString(message, BitConverter.ToInt32(message, 0),
                            message.Length - BitConverter.ToInt32(message, 0)), new List<MySqlParameter>(), false);
                    else if (type == 0x03)
                        Rpc(message);
                    else if (type == 0x06)
                        Send(Done(new BinaryWriter(new MemoryStream()), 0xFD, 0x0020, 0));
                }
            }
            catch (IOException)
            {
            }
            catch (Exception error)
            {
                Console.WriteLine(error);
            }
            mysql?.Dispose();
            client.Close();
        }

        byte[] Read(out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(body);
                message.Write(body);
            }
            while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        void Send(byte[] data)
        {
            int offset = 0;
            byte id = 1;
            do
            {
                int size = Math.Min(4088, data.Length - offset);
                byte[] packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + size == data.Length ? 0x01 : 0x00);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = id++;
                Array.Copy(data, offset, packet, 8, size);
                stream.Write(packet);
                offset += size;
            }
            while (offset < data.Length);
        }

        static string Field(byte[] login, int at)
        {
            return Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, at), 2 * BitConverter.ToUInt16(login, at + 2));
        }

        bool Login(byte[] login)
        {
            byte[] password = new byte[2 * BitConverter.ToUInt16(login, 46)];
            Array.Copy(login, BitConverter.ToUInt16(login, 44), password, 0, password.Length);
            for (int i = 0; i < password.Length; i++)
            {
                int b = password[i] ^ 0xA5;
                password[i] = (byte)(b >> 4 | b << 4);
            }
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder
            {
                Server = "127.0.0.1",
                Port = 3306,
                UserID = Field(login, 40),
                Password = Encoding.Unicode.GetString(password),
                Database = Field(login, 68)
            };
            BinaryWriter w = new BinaryWriter(new MemoryStream());
            try
            {
                mysql = new MySqlConnection(builder.ConnectionString);
                mysql.Open();
                new MySqlCommand("SET sql_mode = CONCAT(@@sql_mode, ',MSSQL')", mysql).ExecuteNonQuery();
            }
            catch (MySqlException error)
            {
                Send(Error(w, error.Number, error.Message));
                return false;
            }
            w.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
            w.Write(Collation);
            w.Write((byte)0);
            string name = "SQL Server stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + 2 * name.Length));
            w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
            BVarchar(w, name);
            w.Write(new byte[] { 15, 0, 0, 0 });
            Send(Done(w, 0xFD, 0, 0));
            return true;
        }

        void Rpc(byte[] message)
        {
            // The procedure that the request names is skipped and never read. The first parameter
            // is always run as the statement, whereas SQL Server runs the procedure that was asked
            // for.
            int at = BitConverter.ToInt32(message, 0) + 6;
            string statement = null;
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            while (at < message.Length)
            {
                string name = Encoding.Unicode.GetString(message, at + 1, 2 * message[at]);
                at += 2 + 2 * message[at];
                byte type = message[at++];
                object value;
                if (type == 0xE7)
                {
                    int length = BitConverter.ToUInt16(message, at + 7);
                    at += 9;
                    value = length == 0xFFFF ? null : Encoding.Unicode.GetString(message, at, length);
                    at += length == 0xFFFF ? 0 : length;
                }
                else
                {
                    int length = message[at + 1];
                    at += 2;
                    // Only 4- or 8-byte integers and floats get a value here, besides Unicode
                    // text. Every other parameter type is passed on as null, whereas SQL Server
                    // reads each of its parameter types.
                    value = (type, length) switch
                    {
                        (0x26, 4) => (object)BitConverter.ToInt32(message, at),
                        (0x26, 8) => BitConverter.ToInt64(message, at),
                        (0x6D, 4) => BitConverter.ToSingle(message, at),
                        (0x6D, 8) => BitConverter.ToDouble(message, at),
                        _ => null
                    };
                    at += length;
                }
                if (statement == null)
                    statement = (string)value;
                else if (name != "")
                    parameters.Add(new MySqlParameter(name, value));
            }
            Execute(statement, parameters, true);
        }

        void Execute(string statement, List<MySqlParameter> parameters, bool rpc)
        {
            BinaryWriter w = new BinaryWriter(new MemoryStream());
            // A backtick anywhere is refused, even inside a quoted string literal, where SQL
            // Server would accept it.
            if (statement.Contains('`'))
            {
                Send(Error(w, 102, "Incorrect syntax near '`'."));
                return;
            }
            try
            {
                using MySqlCommand command = new MySqlCommand(statement, mysql);
                command.Parameters.AddRange(parameters.ToArray());
                using MySqlDataReader reader = command.ExecuteReader();
                if (reader.FieldCount > 0)
                {
                    w.Write((byte)0x81);
                    w.Write((ushort)reader.FieldCount);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        w.Write(new byte[] { 0, 0, 0, 0, 0x01, 0x00, 0xE7, 0x40, 0x1F });
                        w.Write(Collation);
                        BVarchar(w, reader.GetName(i));
                    }
                }
                long rows = 0;
                while (reader.Read())
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (reader.IsDBNull(i))
                        {
                            w.Write((ushort)0xFFFF);
                            continue;
                        }
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                        w.Write((ushort)text.Length);
                        w.Write(text);
                    }
                    rows++;
                }
                reader.Close();
                Done(w, 0xFD, rpc ? 0x0011 : 0x0010, reader.FieldCount > 0 ? rows : reader.RecordsAffected);
                if (rpc)
                {
                    w.Write((byte)0x79);
                    w.Write(0);
                    Done(w, 0xFE, 0, 0);
                }
            }
            catch (MySqlException error)
            {
                w.BaseStream.SetLength(0);
                Error(w, error.Number, error.Message);
            }
            Send(((MemoryStream)w.BaseStream).ToArray());
        }

        static byte[] Error(BinaryWriter w, int number, string message)
        {
            string server = "127.0.0.1";
            w.Write((byte)0xAA);
            w.Write((ushort)(14 + 2 * message.Length + 2 * server.Length));
            w.Write(number);
            w.Write((byte)1);
            // Every error goes out with the same state and class, whereas these vary by error on
            // SQL Server.
            w.Write((byte)16);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            BVarchar(w, server);
            BVarchar(w, "");
            w.Write(0);
            return Done(w, 0xFD, 0x0002, 0);
        }

        static byte[] Done(BinaryWriter w, byte token, int status, long count)
        {
            w.Write(token);
            w.Write((ushort)status);
            w.Write((ushort)0);
            w.Write(count);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static void BVarchar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
