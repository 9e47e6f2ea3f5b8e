// Stands in for Microsoft SQL Server (a default instance, version 15.0) for the backup agent and its
// GUI, which reach it with Mono's System.Data.SqlClient: a TDS server on 127.0.0.1 and the
// addresses of the machine's name (port 1433 unless --port says otherwise), recorded at its start
// as the default instance MSSQLSERVER in the registry, as SQL Server's setup does, that logs in
// SQL Server logins (the sysadmin login of its arguments and those CREATE LOGIN adds), runs the
// statements of Statements.cs and BACKUP/RESTORE through the client's virtual device, and keeps
// its databases as files in the data folder of its arguments.
//   mono TalreRix.SqlServer.exe --data <folder> --login <name> --password <password> [--port <port>] [--log yes]
// With --log yes it writes each statement and each error it answers to its standard output.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;

namespace TalreRix.SqlServer
{
    static class Program
    {
        public static readonly Version Version = new Version(15, 0, 2000);
        public static bool Log;

        static int Main(string[] args)
        {
            var options = new Dictionary<string, string> { { "--port", "1433" } };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }
            if (!options.ContainsKey("--data") || !options.ContainsKey("--login") || !options.ContainsKey("--password"))
            {
                Console.Error.WriteLine("usage: TalreRix.SqlServer.exe --data <folder> --login <name> --password <password> [--port <port>] [--log yes]");
                return 2;
            }
            Log = options.ContainsKey("--log");
            var catalog = new Catalog(options["--data"], options["--login"], options["--password"]);
            var listener = new TcpListener(IPAddress.Loopback, Int32.Parse(options["--port"]));
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The default instance is named by the machine's name: it is reached on the addresses
            // that name resolves to as well.
            foreach (IPAddress address in Dns.GetHostAddresses(Environment.MachineName))
            {
                if (address.Equals(IPAddress.Loopback))
                {
                    continue;
                }
                var other = new TcpListener(address, port);
                try
                {
                    other.Start();
                }
                catch (SocketException e)
                {
                    Console.Error.WriteLine("not listening on {0}: {1}", address, e.Message);
                    continue;
                }
                new Thread(() => Accept(other, catalog)) { IsBackground = true }.Start();
            }
            // As SQL Server's setup does on install: the default instance in the machine's registry.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server"))
            {
                key.SetValue("InstalledInstances", new[] { "MSSQLSERVER" }, RegistryValueKind.MultiString);
            }
            Console.WriteLine("SQL Server stand-in on 127.0.0.1,{0} and {1},{0}, data folder {2}", port, Environment.MachineName, catalog.Folder);
            Accept(listener, catalog);
            return 0;
        }

        private static void Accept(TcpListener listener, Catalog catalog)
        {
            while (true)
            {
                Socket socket = listener.AcceptSocket();
                new Thread(() => new Session(socket, catalog).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>One client connection: pre-login, login, then its requests one after another.</summary>
    class Session
    {
        private readonly TdsStream _Tds;
        private readonly Catalog _Catalog;
        private Login _Login;

        public Session(Socket socket, Catalog catalog)
        {
            _Tds = new TdsStream(socket);
            _Catalog = catalog;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message = _Tds.Read(out type);
                if (message != null && type == TdsStream.PreLogin)
                {
                    _Tds.Write(TdsStream.Reply, TokenWriter.PreLoginReply(Program.Version));
                    message = _Tds.Read(out type);
                }
                if (message == null || type != TdsStream.Login7 || !LogIn(new Login7(message)))
                {
                    return;
                }
                while ((message = _Tds.Read(out type)) != null)
                {
                    var w = new TokenWriter();
                    if (type == TdsStream.Attention)
                    {
                        w.Done(0xFD, TokenWriter.DoneAttention, 0, 0);
                    }
                    else
                    {
                        Execute(type, message, w);
                    }
                    _Tds.Write(TdsStream.Reply, w.ToArray());
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("connection ended: {0}", e.Message);
            }
            finally
            {
                _Tds.Close();
            }
        }

        private bool LogIn(Login7 login)
        {
            var w = new TokenWriter();
            Login found = _Catalog.FindLogin(login.UserName);
            string database = String.IsNullOrEmpty(login.Database) ? "master" : login.Database;
            bool known = found != null && !found.Windows && found.Password == login.Password;
            if (!known || _Catalog.Find(database) == null)
            {
                if (known)
                {
                    w.Message(4060, 1, 11, String.Format("Cannot open database \"{0}\" requested by the login. The login failed.", database), Environment.MachineName);
                }
                w.Message(18456, 1, 14, String.Format("Login failed for user '{0}'.", login.UserName), Environment.MachineName);
                w.Done(0xFD, TokenWriter.DoneError, 0, 0);
                _Tds.Write(TdsStream.Reply, w.ToArray());
                return false;
            }
            _Login = found;
            w.EnvChange(1, database, "master");
            w.CollationChange();
            w.Message(5701, 2, 0, String.Format("Changed database context to '{0}'.", database), Environment.MachineName);
            w.EnvChange(4, login.PacketSize.ToString(), "4096");
            w.LoginAck("Microsoft SQL Server", Program.Version);
            w.Done(0xFD, 0, 0, 0);
            _Tds.Write(TdsStream.Reply, w.ToArray());
            _Tds.PacketSize = login.PacketSize;
            return true;
        }

        private void Execute(byte type, byte[] message, TokenWriter w)
        {
            bool rpc = type == TdsStream.Rpc;
            byte inner = rpc ? (byte)0xFF : (byte)0xFD;
            try
            {
                var call = new Call(Request.Parse(type, message), _Login, _Catalog);
                if (Program.Log)
                {
                    Console.WriteLine("{0}: {1}", _Login.Name, System.Text.RegularExpressions.Regex.Replace(call.Request.Text, @"\s+", " ").Trim());
                }
                Statements.Run(call);
                foreach (KeyValuePair<int, string> info in call.Infos)
                {
                    w.Message(info.Key, 1, 0, info.Value, Environment.MachineName);
                }
                foreach (Result result in call.Results)
                {
                    w.Table(result);
                    w.Done(inner, TokenWriter.DoneCount | TokenWriter.DoneMore, 0xC1, result.Rows.Count);
                }
                if (rpc)
                {
                    w.ReturnStatus(0);
                    w.Done(0xFE, 0, 0, 0);
                }
                else
                {
                    w.Done(0xFD, 0, 0, 0);
                }
            }
            catch (Exception e)
            {
                var error = e as ServerError ?? new ServerError(50000, "The SQL Server stand-in failed: " + e.Message);
                if (!(e is ServerError))
                {
                    Console.Error.WriteLine(e);
                }
                foreach (KeyValuePair<int, string> item in error.Errors)
                {
                    if (Program.Log)
                    {
                        Console.WriteLine("  error {0}: {1}", item.Key, item.Value);
                    }
                    w.Message(item.Key, 1, error.Class, item.Value, Environment.MachineName);
                }
                w.Done(rpc ? (byte)0xFE : (byte)0xFD, TokenWriter.DoneError, 0, 0);
            }
        }
    }
}
