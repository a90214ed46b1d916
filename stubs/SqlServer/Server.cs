// Stand-in for SQL Server, not SQL Server itself: it speaks just enough of its protocol (TDS) for Mono's SqlClient
// to log in and call a stored procedure, and answers each call with result sets made of what the call sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.SqlServer
{
    /// <summary>
    /// Stand-in for SQL Server: accepts any login; each stored-procedure call gets one row of its name and scalar
    /// parameters, then one result set per table-valued parameter with its rows
    /// </summary>
    public static class Server
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        /// <summary>
        /// Serves on 127.0.0.1 at the port given (1433 when none is) until stopped
        /// </summary>
        public static void Main(string[] Args)
        {
            int Port = Start(Args.Length > 0 ? int.Parse(Args[0]) : 1433);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + Port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on 127.0.0.1 at Port (0: a free one), serves each connection on its own thread, returns the port
        /// </summary>
        public static int Start(int Port)
        {
            TcpListener Listener = new TcpListener(IPAddress.Loopback, Port);
            Listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient Client = Listener.AcceptTcpClient();
                    new Thread(() => Serve(Client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)Listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Answers PRELOGIN, LOGIN7 and RPC messages until the client goes
        /// </summary>
        private static void Serve(TcpClient Client)
        {
            using (Client)
            using (NetworkStream Stream = Client.GetStream())
            {
                try
                {
                    for (byte[] Message; (Message = Receive(Stream)) != null;)
                    {
                        if (Message[0] == 0x12)
                            Send(Stream, new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF,
                                16, 0, 0, 0, 0, 0, 2, 0, 0 });
                        else
                            Send(Stream, Message[0] == 0x10 ? LoginAnswer() : Message[0] == 0x03 ? Answer(Message) : Done(0xFD, 0, 0));
                    }
                }
                catch (Exception Exception)
                {
                    if (!(Exception is IOException)) Console.Error.WriteLine(Exception);
                }
            }
        }

        /// <summary>
        /// One whole message: its type, then its packets' bodies; null when the client has gone
        /// </summary>
        private static byte[] Receive(Stream Stream)
        {
            MemoryStream Message = new MemoryStream();
            byte[] Header = new byte[8];
            do
            {
                if (!ReadFully(Stream, Header)) return null;
                if (Message.Length == 0) Message.WriteByte(Header[0]);
                byte[] Body = new byte[(Header[2] << 8 | Header[3]) - 8];
                if (!ReadFully(Stream, Body)) return null;
                Message.Write(Body, 0, Body.Length);
            } while ((Header[1] & 1) == 0);
            return Message.ToArray();
        }

        private static bool ReadFully(Stream Stream, byte[] Buffer)
        {
            for (int Read = 0, Got; Read < Buffer.Length; Read += Got)
                if ((Got = Stream.Read(Buffer, Read, Buffer.Length - Read)) == 0) return false;
            return true;
        }

        /// <summary>
        /// Sends Body as a tabular result in packets of at most 4096 bytes
        /// </summary>
        private static void Send(Stream Stream, byte[] Body)
        {
            for (int Offset = 0, Id = 1; ; Id++)
            {
                int Count = Math.Min(4088, Body.Length - Offset);
                bool Last = Offset + Count == Body.Length;
                Stream.Write(new byte[] { 4, (byte)(Last ? 1 : 0), (byte)((Count + 8) >> 8), (byte)(Count + 8), 0, 0, (byte)Id, 0 }, 0, 8);
                Stream.Write(Body, Offset, Count);
                Offset += Count;
                if (Last) return;
            }
        }

        /// <summary>
        /// The collation, the login's acknowledgement and DONE
        /// </summary>
        private static byte[] LoginAnswer()
        {
            MemoryStream Body = new MemoryStream();
            BinaryWriter Writer = new BinaryWriter(Body);
            Writer.Write((byte)0xE3);
            Writer.Write((ushort)8);
            Writer.Write((byte)7);
            Writer.Write((byte)5);
            Writer.Write(Collation);
            Writer.Write((byte)0);
            const string Program = "SQL Server stand-in";
            Writer.Write((byte)0xAD);
            Writer.Write((ushort)(10 + Program.Length * 2));
            Writer.Write((byte)1);
            Writer.Write(new byte[] { 0x74, 0, 0, 4 });
            WriteText(Writer, Program);
            Writer.Write(new byte[] { 16, 0, 0, 0 });
            Writer.Write(Done(0xFD, 0, 0));
            return Body.ToArray();
        }

        /// <summary>
        /// Reads one stored-procedure call (the message after its type byte) and answers it with its name and parameters
        /// </summary>
        private static byte[] Answer(byte[] Message)
        {
            BinaryReader Reader = new BinaryReader(new MemoryStream(Message, 1, Message.Length - 1));
            Reader.BaseStream.Position = Reader.ReadUInt32();
            List<string> Names = new List<string> { "Procedure" };
            List<string> Values = new List<string> { ReadText(Reader, Reader.ReadUInt16()) };
            List<List<string[]>> Tables = new List<List<string[]>>();
            Reader.ReadUInt16();
            while (Reader.BaseStream.Position < Reader.BaseStream.Length)
            {
                string Name = ReadText(Reader, Reader.ReadByte()).TrimStart('@');
                Reader.ReadByte();
                byte Type = Reader.ReadByte();
                if (Type == 0xF3)
                {
                    Tables.Add(ReadTable(Reader));
                    continue;
                }
                Names.Add(Name);
                Values.Add(ReadValue(Reader, Type, ReadTypeInfo(Reader, Type)));
            }
            MemoryStream Body = new MemoryStream();
            BinaryWriter Writer = new BinaryWriter(Body);
            WriteResultSet(Writer, Names, new List<string[]> { Values.ToArray() });
            foreach (List<string[]> Rows in Tables)
                WriteResultSet(Writer, new string[Rows[0].Length], Rows);
            Writer.Write((byte)0x79);
            Writer.Write(0);
            Writer.Write(Done(0xFE, 0, 0));
            return Body.ToArray();
        }

        /// <summary>
        /// A table-valued parameter's rows, from its type names on
        /// </summary>
        private static List<string[]> ReadTable(BinaryReader Reader)
        {
            for (int i = 0; i < 3; i++)
                ReadText(Reader, Reader.ReadByte());
            byte[] Types = new byte[Reader.ReadUInt16()];
            int[] Sizes = new int[Types.Length];
            for (int i = 0; i < Types.Length; i++)
            {
                Reader.ReadBytes(6);
                Types[i] = Reader.ReadByte();
                Sizes[i] = ReadTypeInfo(Reader, Types[i]);
                ReadText(Reader, Reader.ReadByte());
            }
            for (byte Token; (Token = Reader.ReadByte()) != 0;)
                Reader.ReadBytes(Reader.ReadUInt16() * (Token == 0x10 ? 3 : 2));
            List<string[]> Rows = new List<string[]>();
            while (Reader.ReadByte() == 1)
                Rows.Add(Types.Select((Type, i) => ReadValue(Reader, Type, Sizes[i])).ToArray());
            return Rows;
        }

        /// <summary>
        /// What follows a type's byte: an NVARCHAR's maximum length, else the length of INTN, FLTN and BITN or
        /// the scale of DATETIME2N
        /// </summary>
        private static int ReadTypeInfo(BinaryReader Reader, byte Type)
        {
            if (Type == 0xE7)
            {
                int Size = Reader.ReadUInt16();
                Reader.ReadBytes(5);
                return Size;
            }
            if (Array.IndexOf(new byte[] { 0x26, 0x6D, 0x68, 0x2A }, Type) < 0)
                throw new NotSupportedException("TDS type 0x" + Type.ToString("X2"));
            return Reader.ReadByte();
        }

        /// <summary>
        /// A value as text, null for NULL
        /// </summary>
        private static string ReadValue(BinaryReader Reader, byte Type, int Size)
        {
            if (Type == 0xE7 && Size == 0xFFFF)
            {
                if (Reader.ReadUInt64() == ulong.MaxValue) return null;
                MemoryStream Text = new MemoryStream();
                for (int Chunk; (Chunk = Reader.ReadInt32()) != 0;)
                    Text.Write(Reader.ReadBytes(Chunk), 0, Chunk);
                return Encoding.Unicode.GetString(Text.ToArray());
            }
            if (Type == 0xE7)
            {
                int Bytes = Reader.ReadUInt16();
                return Bytes == 0xFFFF ? null : Encoding.Unicode.GetString(Reader.ReadBytes(Bytes));
            }
            int Length = Reader.ReadByte();
            if (Length == 0) return null;
            switch (Type)
            {
                case 0x26:
                    return (Length == 1 ? Reader.ReadByte() : Length == 2 ? Reader.ReadInt16() : Length == 4 ? Reader.ReadInt32() : Reader.ReadInt64())
                        .ToString(CultureInfo.InvariantCulture);
                case 0x6D:
                    return (Length == 4 ? Reader.ReadSingle() : Reader.ReadDouble()).ToString(CultureInfo.InvariantCulture);
                case 0x68:
                    return Reader.ReadByte() == 0 ? "0" : "1";
                default:
                    long Time = 0;
                    foreach (byte Byte in Reader.ReadBytes(Length - 3).Reverse())
                        Time = Time << 8 | Byte;
                    byte[] Day = Reader.ReadBytes(3);
                    return new DateTime((Day[0] | Day[1] << 8 | Day[2] << 16) * TimeSpan.TicksPerDay + Time * (long)Math.Pow(10, 7 - Size))
                        .ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// A result set of NVARCHAR(4000) columns, closed by DONEINPROC
        /// </summary>
        private static void WriteResultSet(BinaryWriter Writer, IList<string> Names, List<string[]> Rows)
        {
            Writer.Write((byte)0x81);
            Writer.Write((ushort)Names.Count);
            foreach (string Name in Names)
            {
                Writer.Write(0);
                Writer.Write((ushort)1);
                Writer.Write((byte)0xE7);
                Writer.Write((ushort)8000);
                Writer.Write(Collation);
                WriteText(Writer, Name ?? string.Empty);
            }
            foreach (string[] Row in Rows)
            {
                Writer.Write((byte)0xD1);
                foreach (string Value in Row)
                {
                    byte[] Bytes = Value == null ? null : Encoding.Unicode.GetBytes(Value);
                    Writer.Write((ushort)(Bytes == null ? 0xFFFF : Bytes.Length));
                    if (Bytes != null) Writer.Write(Bytes);
                }
            }
            Writer.Write(Done(0xFF, 0x0011, Rows.Count));
        }

        private static byte[] Done(byte Token, ushort Status, long Count)
        {
            byte[] Bytes = new byte[13];
            Bytes[0] = Token;
            BitConverter.GetBytes(Status).CopyTo(Bytes, 1);
            BitConverter.GetBytes(Count).CopyTo(Bytes, 5);
            return Bytes;
        }

        /// <summary>
        /// UCS-2 text of Length characters
        /// </summary>
        private static string ReadText(BinaryReader Reader, int Length)
        {
            return Encoding.Unicode.GetString(Reader.ReadBytes(Length * 2));
        }

        /// <summary>
        /// B_VARCHAR: a character count, then UCS-2
        /// </summary>
        private static void WriteText(BinaryWriter Writer, string Text)
        {
            Writer.Write((byte)Text.Length);
            Writer.Write(Encoding.Unicode.GetBytes(Text));
        }
    }
}
