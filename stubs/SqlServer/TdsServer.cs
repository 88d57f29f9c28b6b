// SQL Server stand-in (not SQL Server): the TDS front. Accepts connections on 127.0.0.1, one
// thread each; answers PRELOGIN (no encryption), LOGIN7 (the login's catalog is the database),
// SQL batches, RPCs (sp_executesql and procedures by name) and ATTENTION; hands the SQL to the
// Engine and sends each request's results whole.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public sealed class TdsServer
    {
        readonly Engine engine;
        readonly TcpListener listener;
        int nextSpid = 51;

        public TdsServer(Engine engine, int port)
        {
            this.engine = engine;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public void Serve()
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var connection = new TdsConnection(engine, client, Interlocked.Increment(ref nextSpid));
                new Thread(connection.Serve) { IsBackground = true }.Start();
            }
        }
    }

    sealed class TdsConnection
    {
        const byte SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12, Reply = 0x04;
        const byte StatusEom = 0x01, StatusResetConnection = 0x08, StatusResetSkipTran = 0x10;

        readonly Engine engine;
        readonly TcpClient client;
        readonly Stream stream;
        readonly int spid;
        int packetSize = 4096;
        string loginCatalog;
        Session session;

        public TdsConnection(Engine engine, TcpClient client, int spid)
        {
            this.engine = engine; this.client = client; this.spid = spid;
            stream = client.GetStream();
        }

        public void Serve()
        {
            try
            {
                while (true)
                {
                    if (!ReadMessage(out byte type, out byte status, out byte[] body)) break;
                    // A reset only replaces the Session with a fresh one on the login catalog; SQL
                    // Server also rolls back open work and discards the connection's temporary
                    // objects and SET options.
                    if ((status & (StatusResetConnection | StatusResetSkipTran)) != 0 && session != null)
                        session = new Session { Catalog = loginCatalog };
                    var reply = new TdsOut();
                    try
                    {
                        switch (type)
                        {
                            case PreLogin: reply.Raw(PreLoginReply()); break;
                            case Login7: Login(body, reply); break;
                            case SqlBatch: Batch(body, reply); break;
                            case Rpc: RemoteCall(body, reply); break;
                            // ATTENTION is only acknowledged here; each request is answered whole
                            // before the next message is read, so there is never a running request
                            // to cancel, unlike SQL Server, which stops the request in progress.
                            case Attention: reply.Done(0xFD, TdsOut.DoneAttn, 0, 0); break;
                            default: throw new SqlError(8009, "The stand-in does not handle TDS message type 0x" + type.ToString("X2") + ".");
                        }
                    }
                    catch (Exception e) when (!(e is IOException || e is SocketException || e is ObjectDisposedException))
                    {
                        // A request the stand-in cannot decode or answer fails alone, as an error.
                        if (!(e is SqlError)) Console.Error.WriteLine(e);
                        reply = new TdsOut();
                        reply.Error(e as SqlError ?? new SqlError(50000, "SQL Server stand-in: " + e.Message));
                        reply.Done(0xFD, TdsOut.DoneError, 0, 0);
                    }
                    Send(reply.ToArray());
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            finally { client.Close(); }
        }

        /// <summary>Reads the packets of one message; false when the client has gone.</summary>
        bool ReadMessage(out byte type, out byte status, out byte[] body)
        {
            type = 0; status = 0; body = null;
            var ms = new MemoryStream();
            var header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadExactly(header, 8)) return false;
                if (first) { type = header[0]; status = header[1]; first = false; }
                int length = header[2] << 8 | header[3];
                var data = new byte[Math.Max(0, length - 8)];
                if (!ReadExactly(data, data.Length)) return false;
                ms.Write(data, 0, data.Length);
                if ((header[1] & StatusEom) != 0) break;
            }
            body = ms.ToArray();
            return true;
        }

        bool ReadExactly(byte[] buffer, int count)
        {
            for (int got = 0; got < count;)
            {
                int n = stream.Read(buffer, got, count - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }

        /// <summary>Sends one reply message in packets of the negotiated size.</summary>
        void Send(byte[] data)
        {
            int chunk = packetSize - 8, id = 1, offset = 0;
            var packets = new MemoryStream();
            do
            {
                int n = Math.Min(chunk, data.Length - offset);
                bool last = offset + n >= data.Length;
                int length = n + 8;
                packets.Write(new byte[] { Reply, (byte)(last ? StatusEom : 0), (byte)(length >> 8), (byte)length, (byte)(spid >> 8), (byte)spid, (byte)id++, 0 });
                packets.Write(data, offset, n);
                offset += n;
            } while (offset < data.Length);
            var all = packets.ToArray();
            stream.Write(all, 0, all.Length);
            stream.Flush();
        }

        /// <summary>PRELOGIN reply: VERSION, ENCRYPTION = not supported, INSTOPT, THREADID, MARS off.</summary>
        static byte[] PreLoginReply()
        {
            byte[][] values = { new byte[] { 16, 0, 0x10, 0x00, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = values.Length * 5 + 1;
            var o = new TdsOut();
            for (int i = 0; i < values.Length; i++)
            {
                o.U8(i); o.U8(offset >> 8); o.U8(offset); o.U8(values[i].Length >> 8); o.U8(values[i].Length);
                offset += values[i].Length;
            }
            o.U8(0xFF);
            foreach (var v in values) o.Raw(v);
            return o.ToArray();
        }

        /// <summary>
        /// No user name or password is read or checked; any login is accepted if its catalog can be
        /// prepared, whereas SQL Server rejects bad credentials.
        /// </summary>
        void Login(byte[] body, TdsOut reply)
        {
            var tdsVersion = new[] { body[7], body[6], body[5], body[4] };
            int requested = BitConverter.ToInt32(body, 8);
            if (requested >= 512 && requested <= 32767) packetSize = requested;
            int ibDatabase = BitConverter.ToUInt16(body, 68), cchDatabase = BitConverter.ToUInt16(body, 70);
            string catalog = new TdsIn(body, ibDatabase).Chars(cchDatabase);
            loginCatalog = catalog.Length == 0 ? "master" : catalog;
            session = new Session { Catalog = loginCatalog };
            try { engine.Prepare(loginCatalog); }
            catch (SqlError e)
            {
                reply.Error(e);
                reply.Done(0xFD, TdsOut.DoneError, 0, 0);
                return;
            }
            reply.EnvChange(1, loginCatalog, "master");
            reply.EnvCollation();
            reply.EnvChange(2, "us_english", "");
            reply.LoginAck(tdsVersion);
            reply.EnvChange(4, packetSize.ToString(), "4096");
            reply.Done(0xFD, 0, 0, 0);
        }

        void Batch(byte[] body, TdsOut reply)
        {
            var input = new TdsIn(body);
            input.SkipAllHeaders();
            string sql = input.Rest();
            Execution exec;
            try { exec = engine.Execute(session, sql, new List<Parameter>()); }
            catch (SqlError e) { exec = new Execution { Error = e }; }
            Results(exec, reply, 0xFD);
            if (exec.Error != null) reply.Done(0xFD, TdsOut.DoneError, 0, 0);
            else reply.Done(0xFD, 0, 0, 0);
        }

        void RemoteCall(byte[] body, TdsOut reply)
        {
            var input = new TdsIn(body);
            input.SkipAllHeaders();
            int nameLength = input.U16();
            string procedure = nameLength == 0xFFFF ? "#" + input.U16() : input.Chars(nameLength);
            input.U16();                                                    // option flags
            var parameters = new List<(string Name, byte Status, object Value)>();
            while (!input.AtEnd)
            {
                string name = input.BVarChar();
                byte status = input.U8();
                parameters.Add((name.TrimStart('@'), status, input.TypeAndValue()));
                if (!input.AtEnd && (body[input.Pos] == 0x80 || body[input.Pos] == 0xFF || body[input.Pos] == 0xFE)) break;
            }

            Execution exec;
            try
            {
                if (procedure == "#10" || string.Equals(procedure.Trim('[', ']'), "sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    string sql = parameters.Count > 0 ? parameters[0].Value as string : null;
                    string declaration = parameters.Count > 1 ? parameters[1].Value as string : null;
                    var values = new List<Parameter>();
                    for (int i = 2; i < parameters.Count; i++)
                    {
                        if (values.Exists(v => string.Equals(v.Name, parameters[i].Name, StringComparison.OrdinalIgnoreCase)))
                            throw new SqlError(134, "The variable name '@" + parameters[i].Name + "' has already been declared. Variable names must be unique within a query batch or stored procedure.") { Class = 15 };
                        if ((parameters[i].Status & 0x02) != 0)             // sent as "default": the caller's null
                            throw new SqlError(8178, "The parameterized query '(" + declaration + ")" + sql + "' expects the parameter '@" + parameters[i].Name + "', which was not supplied.") { State = 1 };
                        values.Add(new Parameter { Name = parameters[i].Name, Value = parameters[i].Value });
                    }
                    exec = engine.Execute(session, sql ?? "", values);
                }
                else
                {
                    var values = new List<Parameter>();
                    foreach (var p in parameters)
                        if ((p.Status & 0x02) == 0) values.Add(new Parameter { Name = p.Name, Value = p.Value });
                    exec = engine.ExecuteProcedure(session, procedure, values);
                }
            }
            catch (SqlError e) { exec = new Execution { Error = e }; }

            Results(exec, reply, 0xFF);
            reply.ReturnStatus(exec.ReturnStatus ?? (exec.Error != null ? -6 : 0));
            reply.Done(0xFE, exec.Error != null ? TdsOut.DoneError : (ushort)0, 0, 0);
        }

        /// <summary>The tokens of each result: a SELECT's rows, then a DONE that counts them (as
        /// SQL Server does; SqlClient leaves SELECT counts out of RecordsAffected), or a DONE with
        /// the rows an INSERT/UPDATE/DELETE touched; then the error, if any.</summary>
        static void Results(Execution exec, TdsOut reply, byte doneToken)
        {
            // Row counts of INSERT, UPDATE and DELETE all go out under the INSERT command code,
            // while SQL Server sends the code of the statement that ran.
            foreach (var result in exec.Results)
            {
                if (result is Rows rows)
                {
                    if (rows.Columns.Count > 0) reply.Rows(rows);
                    reply.Done(doneToken, TdsOut.DoneMore | TdsOut.DoneCount, TdsOut.CmdSelect, rows.Values.Count);
                }
                else if (result is RowCount count)
                    reply.Done(doneToken, TdsOut.DoneMore | TdsOut.DoneCount, TdsOut.CmdInsert, count.Count);
            }
            if (exec.Error != null) reply.Error(exec.Error);
        }
    }
}
