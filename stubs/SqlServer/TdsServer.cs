// A plain stand-in for SQL Server, not SQL Server itself: it speaks just the TDS that System.Data.SqlClient
// needs for DBConnect (login, then stored procedures with NVARCHAR parameters answered with result sets or an
// error) and runs the stored procedure X as the SQLite SQL of the file X.sql in its database folder.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public static class TdsServer
    {
        #region Members

        static SqliteConnection conn;
        static string sDbFolder;
        static readonly object objLock = new object();
        static readonly byte[] bytCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        #endregion

        /// <summary>
        /// Runs the stand-in until the process is stopped
        /// </summary>
        /// <param name="args">Port and database folder</param>
        public static void Main(string[] args)
        {
            Start(Convert.ToInt32(args[0]), args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Fills an in-memory database from schema.sql and serves each connection on 127.0.0.1 on its own thread
        /// </summary>
        /// <param name="iPort">Port to listen on</param>
        /// <param name="sFolder">Folder of schema.sql and the stored procedures</param>
        public static void Start(int iPort, string sFolder)
        {
            sDbFolder = sFolder;
            conn = new SqliteConnection("Data Source=:memory:");
            conn.Open();
            new SqliteCommand(File.ReadAllText(Path.Combine(sFolder, "schema.sql")), conn).ExecuteNonQuery();

            TcpListener listener = new TcpListener(IPAddress.Loopback, iPort);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Answers PRELOGIN, LOGIN7 and RPC requests until the client goes
        /// </summary>
        static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] bytRequest;
                    byte bType;
                    while ((bytRequest = ReadRequest(stream, out bType)) != null)
                    {
                        if (bType == 0x12)
                        {
                            // VERSION and ENCRYPTION (0x02, not supported)
                            Send(stream, new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02 });
                        }
                        else if (bType == 0x10)
                        {
                            Send(stream, Login());
                        }
                        else if (bType == 0x03)
                        {
                            Send(stream, Rpc(bytRequest));
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Reads one request, which may span packets; null when the client has closed
        /// </summary>
        static byte[] ReadRequest(Stream stream, out byte bType)
        {
            MemoryStream msRequest = new MemoryStream();
            byte[] bytHeader = new byte[8];
            bType = 0;
            do
            {
                if (stream.ReadAtLeast(bytHeader, 8, false) < 8)
                {
                    return null;
                }
                bType = bytHeader[0];
                byte[] bytBody = new byte[(bytHeader[2] << 8 | bytHeader[3]) - 8];
                stream.ReadExactly(bytBody);
                msRequest.Write(bytBody);
            }
            while ((bytHeader[1] & 0x01) == 0);

            return msRequest.ToArray();
        }

        /// <summary>
        /// Sends an answer in packets of at most 4096 bytes
        /// </summary>
        static void Send(Stream stream, byte[] bytData)
        {
            int iPos = 0;
            for (byte bId = 1; ; bId++)
            {
                int iLen = Math.Min(4088, bytData.Length - iPos);
                bool bLast = iPos + iLen == bytData.Length;
                byte[] bytPacket = new byte[iLen + 8];
                bytPacket[0] = 4;
                bytPacket[1] = (byte)(bLast ? 1 : 0);
                bytPacket[2] = (byte)((iLen + 8) >> 8);
                bytPacket[3] = (byte)(iLen + 8);
                bytPacket[6] = bId;
                Array.Copy(bytData, iPos, bytPacket, 8, iLen);
                stream.Write(bytPacket);
                iPos += iLen;
                if (bLast)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Answer to LOGIN7: collation, LOGINACK and DONE
        /// </summary>
        static byte[] Login()
        {
            string sProgName = "SQL Server stand-in";
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(bytCollation);
            w.Write((byte)0);

            w.Write((byte)0xAD);
            w.Write((ushort)(10 + sProgName.Length * 2));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteName(w, sProgName);
            w.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });

            WriteDone(w, 0xFD, 0, 0);
            return ms.ToArray();
        }

        /// <summary>
        /// Runs the stored procedure of an RPC request: its result sets, or an error
        /// </summary>
        static byte[] Rpc(byte[] bytRequest)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(bytRequest));
            r.BaseStream.Position = r.ReadInt32();
            string sSPName = Encoding.Unicode.GetString(r.ReadBytes(r.ReadUInt16() * 2));
            r.ReadUInt16();

            SqliteCommand cmd = new SqliteCommand("", conn);
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string sName = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadBytes(9);
                ushort iLen = r.ReadUInt16();
                cmd.Parameters.AddWithValue(sName, iLen == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(iLen)));
            }

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            string sFile = Path.Combine(sDbFolder, sSPName + ".sql");
            int iNumber = 2812;
            string sMessage = "Could not find stored procedure '" + sSPName + "'.";
            if (File.Exists(sFile))
            {
                lock (objLock)
                {
                    try
                    {
                        cmd.CommandText = File.ReadAllText(sFile);
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount > 0)
                                {
                                    WriteResult(w, reader);
                                }
                            }
                            while (reader.NextResult());
                        }
                        WriteDone(w, 0xFE, 0, 0);
                        return ms.ToArray();
                    }
                    catch (Exception ex)
                    {
                        ms.SetLength(0);
                        iNumber = 50000;
                        sMessage = ex.Message;
                    }
                }
            }

            w.Write((byte)0xAA);
            w.Write((ushort)(14 + sMessage.Length * 2 + sSPName.Length * 2));
            w.Write(iNumber);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)sMessage.Length);
            w.Write(Encoding.Unicode.GetBytes(sMessage));
            w.Write((byte)0);
            WriteName(w, sSPName);
            w.Write(1);
            WriteDone(w, 0xFE, 0x02, 0);
            return ms.ToArray();
        }

        /// <summary>
        /// Writes one result set, every column as NVARCHAR
        /// </summary>
        static void WriteResult(BinaryWriter w, SqliteDataReader reader)
        {
            w.Write((byte)0x81);
            w.Write((ushort)reader.FieldCount);
            for (int I = 0; I < reader.FieldCount; I++)
            {
                w.Write(0);
                w.Write((ushort)1);
                w.Write((byte)0xE7);
                w.Write((ushort)8000);
                w.Write(bytCollation);
                WriteName(w, reader.GetName(I));
            }

            long iRows = 0;
            for (; reader.Read(); iRows++)
            {
                w.Write((byte)0xD1);
                for (int I = 0; I < reader.FieldCount; I++)
                {
                    if (reader.IsDBNull(I))
                    {
                        w.Write((ushort)0xFFFF);
                    }
                    else
                    {
                        byte[] bytValue = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(I), CultureInfo.InvariantCulture));
                        w.Write((ushort)bytValue.Length);
                        w.Write(bytValue);
                    }
                }
            }
            WriteDone(w, 0xFF, 0x11, iRows);
        }

        /// <summary>
        /// Writes a name with its 1-byte length in characters
        /// </summary>
        static void WriteName(BinaryWriter w, string sName)
        {
            w.Write((byte)sName.Length);
            w.Write(Encoding.Unicode.GetBytes(sName));
        }

        /// <summary>
        /// Writes DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF)
        /// </summary>
        static void WriteDone(BinaryWriter w, byte bToken, ushort iStatus, long iRows)
        {
            w.Write(bToken);
            w.Write(iStatus);
            w.Write((ushort)0);
            w.Write(iRows);
        }
    }
}
