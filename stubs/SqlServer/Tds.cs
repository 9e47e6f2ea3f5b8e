// Stands in for Microsoft SQL Server: the server side of its wire protocol, TDS 7.4 ([MS-TDS]), as
// far as a client without encryption needs it: PRELOGIN (answered with encryption not supported),
// LOGIN7 with SQL Server authentication, SQL batches, RPC requests (sp_executesql with its
// parameters) and attention; answers are LOGINACK, ENVCHANGE (database, packet size, collation),
// COLMETADATA and ROW for int, tinyint, bit and nvarchar columns, INFO, ERROR, RETURNSTATUS and the
// DONE tokens. Messages are cut into packets of the size the client asked for in its login.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace TalreRix.SqlServer
{
    /// <summary>One TDS connection: reads whole messages, writes messages in packets.</summary>
    class TdsStream
    {
        public const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, Login7 = 16, PreLogin = 18;

        private readonly Stream _Stream;
        public int PacketSize = 4096;

        public TdsStream(Socket socket)
        {
            _Stream = new NetworkStream(socket, true);
        }

        /// <summary>The next message (its packets joined), or null when the client has gone.</summary>
        public byte[] Read(out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFully(header, 8))
                {
                    return null;
                }
                type = header[0];
                int length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                if (!ReadFully(body, body.Length))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
                // Only the end-of-message bit of the status byte is looked at, so a message with
                // the reset-connection bit (0x08) set gets no session reset in this stub, whereas
                // SQL Server resets the session's state before running such a message.
                if ((header[1] & 1) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
            {
                try
                {
                    n = _Stream.Read(buffer, read, count - read);
                }
                catch (IOException)
                {
                    return false;
                }
                if (n == 0)
                {
                    return false;
                }
            }
            return true;
        }

        public void Write(byte type, byte[] message)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(PacketSize - 8, message.Length - offset);
                bool last = offset + size == message.Length;
                var packet = new byte[size + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                // Header bytes 4 and 5, the SPID, stay zero in every packet this stub sends,
                // whereas SQL Server puts the connection's server process id there.
                packet[6] = packetId++;
                Buffer.BlockCopy(message, offset, packet, 8, size);
                _Stream.Write(packet, 0, packet.Length);
                offset += size;
            } while (offset < message.Length);
            _Stream.Flush();
        }

        public void Close()
        {
            _Stream.Close();
        }
    }

    /// <summary>The fields of a LOGIN7 message the stand-in uses.</summary>
    class Login7
    {
        public int PacketSize;
        public string UserName, Password, Database;

        public Login7(byte[] m)
        {
            PacketSize = BitConverter.ToInt32(m, 8);
            UserName = Text(m, 40);
            Database = Text(m, 68);
            // Each password byte is sent with its nibbles swapped and then XORed with 0xA5.
            int offset = BitConverter.ToUInt16(m, 44), length = BitConverter.ToUInt16(m, 46) * 2;
            var password = new byte[length];
            for (int i = 0; i < length; i++)
            {
                int b = m[offset + i] ^ 0xA5;
                password[i] = (byte)((b << 4) | (b >> 4));
            }
            Password = Encoding.Unicode.GetString(password);
        }

        private static string Text(byte[] m, int at)
        {
            return Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
        }
    }

    /// <summary>A request: its statement text and, for an RPC, its named parameter values.</summary>
    class Request
    {
        public string Text;
        public readonly Dictionary<string, object> Parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public bool IsRpc;

        public static Request Parse(byte type, byte[] m)
        {
            var request = new Request();
            var r = new BinaryReader(new MemoryStream(m), Encoding.Unicode);
            // ALL_HEADERS: its total length comes first.
            r.BaseStream.Position = r.ReadInt32();
            if (type == TdsStream.SqlBatch)
            {
                request.Text = new string(r.ReadChars((m.Length - (int)r.BaseStream.Position) / 2));
                return request;
            }
            request.IsRpc = true;
            ushort nameLength = r.ReadUInt16();
            // A procedure sent by id is recognized only when the id is 10 (sp_executesql); any
            // other id becomes "?" and ends in error 2812, while SQL Server also runs the other
            // procedures it accepts by id, such as sp_prepexec.
            string procedure = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : new string(r.ReadChars(nameLength));
            r.ReadUInt16();
            var values = new List<object>();
            while (r.BaseStream.Position < m.Length)
            {
                string name = new string(r.ReadChars(r.ReadByte()));
                // The parameter's status flags are skipped, so a parameter marked as output is
                // read like an input one; SQL Server would send its value back after the call.
                r.ReadByte();
                object value = ReadValue(r);
                values.Add(value);
                if (name.Length > 0)
                {
                    request.Parameters[name] = value;
                }
            }
            if (procedure != "sp_executesql" || values.Count == 0)
            {
                throw new ServerError(2812, String.Format("Could not find stored procedure '{0}'.", procedure));
            }
            request.Text = (string)values[0];
            return request;
        }

        /// <summary>Reads a TYPE_INFO and the value that follows it.</summary>
        private static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
                    bool text = type != 0xA5 && type != 0xAD, unicode = type == 0xE7 || type == 0xEF;
                    ushort max = r.ReadUInt16();
                    if (text)
                    {
                        r.ReadBytes(5);
                    }
                    byte[] data;
                    if (max == 0xFFFF)
                    {
                        // PLP: the total length, then chunks up to a zero-length one.
                        if (r.ReadUInt64() == ulong.MaxValue)
                        {
                            return null;
                        }
                        var all = new MemoryStream();
                        for (int chunk; (chunk = r.ReadInt32()) != 0; )
                        {
                            all.Write(r.ReadBytes(chunk), 0, chunk);
                        }
                        data = all.ToArray();
                    }
                    else
                    {
                        ushort length = r.ReadUInt16();
                        if (length == 0xFFFF)
                        {
                            return null;
                        }
                        data = r.ReadBytes(length);
                    }
                    return !text ? (object)data : unicode ? Encoding.Unicode.GetString(data) : Encoding.ASCII.GetString(data);
                case 0x63: case 0x23: case 0x22:
                    r.ReadInt32();
                    if (type != 0x22)
                    {
                        r.ReadBytes(5);
                    }
                    int size = r.ReadInt32();
                    if (size < 0)
                    {
                        return null;
                    }
                    byte[] bytes = r.ReadBytes(size);
                    return type == 0x63 ? Encoding.Unicode.GetString(bytes) : type == 0x23 ? (object)Encoding.ASCII.GetString(bytes) : bytes;
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: case 0x6E: case 0x6A: case 0x6C:
                    r.ReadByte();
                    if (type == 0x6A || type == 0x6C)
                    {
                        r.ReadBytes(2);
                    }
                    byte n = r.ReadByte();
                    byte[] v = r.ReadBytes(n);
                    if (n == 0)
                    {
                        return null;
                    }
                    if (type == 0x26)
                    {
                        return n == 1 ? v[0] : n == 2 ? BitConverter.ToInt16(v, 0) : n == 4 ? BitConverter.ToInt32(v, 0) : (object)BitConverter.ToInt64(v, 0);
                    }
                    return type == 0x68 ? (object)(v[0] != 0) : v;
                default:
                    throw new ServerError(8016, String.Format("The incoming RPC request has a parameter of a type (0x{0:X2}) this server does not take.", type));
            }
        }
    }

    /// <summary>Writes the tokens of a reply.</summary>
    class TokenWriter
    {
        // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, ignore case, kana and width, sort id 52.
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        public const ushort DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttention = 0x20;

        private readonly MemoryStream _Message = new MemoryStream();
        private readonly BinaryWriter _W;

        public TokenWriter()
        {
            _W = new BinaryWriter(_Message, Encoding.Unicode);
        }

        public byte[] ToArray()
        {
            return _Message.ToArray();
        }

        private void BVarChar(string s)
        {
            _W.Write((byte)s.Length);
            _W.Write(Encoding.Unicode.GetBytes(s));
        }

        /// <summary>Writes a token with a two-byte length: the body comes from write.</summary>
        private void Token(byte token, Action write)
        {
            _W.Write(token);
            long at = _Message.Position;
            _W.Write((ushort)0);
            write();
            long end = _Message.Position;
            _Message.Position = at;
            _W.Write((ushort)(end - at - 2));
            _Message.Position = end;
        }

        public void EnvChange(byte type, string value, string old)
        {
            Token(0xE3, () => { _W.Write(type); BVarChar(value); BVarChar(old); });
        }

        public void CollationChange()
        {
            Token(0xE3, () => { _W.Write((byte)7); _W.Write((byte)5); _W.Write(Collation); _W.Write((byte)0); });
        }

        public void LoginAck(string program, Version version)
        {
            Token(0xAD, () =>
            {
                _W.Write((byte)1);
                _W.Write(new byte[] { 0x74, 0, 0, 4 });
                BVarChar(program);
                _W.Write(new[] { (byte)version.Major, (byte)version.Minor, (byte)(version.Build >> 8), (byte)version.Build });
            });
        }

        /// <summary>An ERROR token (class above 10) or an INFO token.</summary>
        public void Message(int number, byte state, byte cls, string text, string server)
        {
            Token(cls > 10 ? (byte)0xAA : (byte)0xAB, () =>
            {
                _W.Write(number);
                _W.Write(state);
                _W.Write(cls);
                _W.Write((ushort)text.Length);
                _W.Write(Encoding.Unicode.GetBytes(text));
                BVarChar(server);
                // The procedure name is always empty and the line number always 1, whatever the
                // statement; SQL Server reports the procedure and line where the message arose.
                BVarChar(String.Empty);
                _W.Write(1);
            });
        }

        public void Done(byte token, ushort status, ushort command, long rows)
        {
            _W.Write(token);
            _W.Write(status);
            _W.Write(command);
            _W.Write(rows);
        }

        public void ReturnStatus(int value)
        {
            _W.Write((byte)0x79);
            _W.Write(value);
        }

        public void Table(Result result)
        {
            _W.Write((byte)0x81);
            _W.Write((ushort)result.Names.Length);
            for (int i = 0; i < result.Names.Length; i++)
            {
                // Every column is sent as nullable with user type 0, and every string column as
                // nvarchar of 8000 bytes with this one collation, whatever the query; SQL Server
                // sends each column's own nullability, length and collation.
                _W.Write(0);
                _W.Write((ushort)1);
                Type type = result.Types[i];
                if (type == typeof(string))
                {
                    _W.Write((byte)0xE7);
                    _W.Write((ushort)8000);
                    _W.Write(Collation);
                }
                else
                {
                    _W.Write(type == typeof(bool) ? (byte)0x68 : (byte)0x26);
                    _W.Write(type == typeof(int) ? (byte)4 : (byte)1);
                }
                BVarChar(result.Names[i]);
            }
            foreach (object[] row in result.Rows)
            {
                _W.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    object value = row[i];
                    if (result.Types[i] == typeof(string))
                    {
                        byte[] text = value == null ? null : Encoding.Unicode.GetBytes((string)value);
                        _W.Write(text == null ? (ushort)0xFFFF : (ushort)text.Length);
                        if (text != null)
                        {
                            _W.Write(text);
                        }
                    }
                    else if (value == null)
                    {
                        _W.Write((byte)0);
                    }
                    else if (value is int)
                    {
                        _W.Write((byte)4);
                        _W.Write((int)value);
                    }
                    else
                    {
                        _W.Write((byte)1);
                        _W.Write(value is bool ? ((bool)value ? (byte)1 : (byte)0) : (byte)value);
                    }
                }
            }
        }

        /// <summary>The answer to PRELOGIN: version, no encryption, no instance, thread id, no MARS.</summary>
        public static byte[] PreLoginReply(Version version)
        {
            var data = new byte[][]
            {
                new[] { (byte)version.Major, (byte)version.Minor, (byte)(version.Build >> 8), (byte)version.Build, (byte)0, (byte)0 },
                new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 }
            };
            var m = new MemoryStream();
            int offset = data.Length * 5 + 1;
            for (int i = 0; i < data.Length; i++)
            {
                m.Write(new[] { (byte)i, (byte)(offset >> 8), (byte)offset, (byte)0, (byte)data[i].Length }, 0, 5);
                offset += data[i].Length;
            }
            m.WriteByte(0xFF);
            foreach (byte[] d in data)
            {
                m.Write(d, 0, d.Length);
            }
            return m.ToArray();
        }
    }

    /// <summary>A result set: column names and types (string, int, byte, bool) and rows.</summary>
    class Result
    {
        public readonly string[] Names;
        public readonly Type[] Types;
        public readonly List<object[]> Rows = new List<object[]>();

        public Result(string[] names, params Type[] types)
        {
            Names = names;
            Types = types;
        }

        public Result Add(params object[] row)
        {
            Rows.Add(row);
            return this;
        }
    }

    /// <summary>A failed statement: SQL Server's error numbers and texts, in the order it sends them.</summary>
    class ServerError : Exception
    {
        public readonly List<KeyValuePair<int, string>> Errors = new List<KeyValuePair<int, string>>();
        public byte Class = 16;

        public ServerError(int number, string message) : base(message)
        {
            Errors.Add(new KeyValuePair<int, string>(number, message));
        }

        public ServerError Then(int number, string message)
        {
            Errors.Add(new KeyValuePair<int, string>(number, message));
            return this;
        }
    }
}
