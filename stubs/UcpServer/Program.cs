// Stand-in for the telephony server: an XMPP server on 127.0.0.1 whose UCP endpoint
// cyteren.xmpp.uci@<domain>/CYTEREN answers the tray client's XML-RPC calls and sends it call
// and fax states. Console input plays the PBX's phones. Each event is printed as one line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace UcpServerStandIn
{
    internal class Settings
    {
        public string Host = "127.0.0.1";
        public int Port = 5222;
        public int SslPort = 5223;
        public string Cert;
        public string CertPassword = "";
        public string Domain = "example.test";
        public Dictionary<string, string> Users = new Dictionary<string, string>();
        public List<string> Phones = new List<string>();
        public string Files = "files";

        /// <summary>Reads UcpServer.conf beside the program ("--key value" per line), then the command line.</summary>
        public static Settings Load(string[] args)
        {
            List<string> tokens = new List<string>();
            string conf = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UcpServer.conf");
            if (File.Exists(conf))
                foreach (string line in File.ReadAllLines(conf))
                    if (!line.TrimStart().StartsWith("#"))
                        tokens.AddRange(line.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries));
            tokens.AddRange(args);

            Settings s = new Settings();
            for (int i = 0; i + 1 < tokens.Count; i += 2)
            {
                string v = tokens[i + 1].Trim();
                switch (tokens[i].TrimStart('-').ToLowerInvariant())
                {
                    case "host": s.Host = v; break;
                    case "port": s.Port = int.Parse(v); break;
                    case "sslport": s.SslPort = int.Parse(v); break;
                    case "cert": s.Cert = v; break;
                    case "certpass": s.CertPassword = v; break;
                    case "domain": s.Domain = v; break;
                    case "files": s.Files = v; break;
                    case "phones": s.Phones = new List<string>(v.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)); break;
                    case "user":
                        int colon = v.IndexOf(':');
                        s.Users[v.Substring(0, colon)] = v.Substring(colon + 1);
                        break;
                    default: throw new ArgumentException("Unknown option " + tokens[i]);
                }
            }
            if (s.Users.Count == 0)
                s.Users["alice"] = "secret";
            if (s.Phones.Count == 0)
                s.Phones.Add("201");
            return s;
        }
    }

    internal static class Program
    {
        private static readonly object s_outLock = new object();

        /// <summary>Prints one event line.</summary>
        public static void Print(string line)
        {
            lock (s_outLock)
                Console.Out.WriteLine(line);
        }

        private static int Main(string[] args)
        {
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            Settings settings;
            try
            {
                settings = Settings.Load(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: mono UcpServer.exe [--host 127.0.0.1] [--port 5222] [--sslport 5223 --cert server.pfx [--certpass pw]]" +
                                        " [--domain example.test] [--user alice:secret ...] [--phones 201,202] [--files dir]");
                return 2;
            }
            Directory.CreateDirectory(settings.Files);
            XmppServer server = new XmppServer(settings);
            Listen(server, settings.Port, null);
            if (settings.Cert != null)
                Listen(server, settings.SslPort, new X509Certificate2(settings.Cert, settings.CertPassword));
            Print("READY domain=" + settings.Domain + " ucp=" + server.Ucp.Jid);

            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    return 0;
                if (line.Trim().Length > 0)
                    server.Ucp.Command(line.Trim());
            }
            // No console (input closed): keep serving until killed.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static void Listen(XmppServer server, int port, X509Certificate2 cert)
        {
            TcpListener listener = new TcpListener(IPAddress.Parse(server.Settings.Host), port);
            listener.Start();
            int bound = ((IPEndPoint)listener.LocalEndpoint).Port;
            Print((cert == null ? "LISTENING " : "LISTENING-SSL ") + server.Settings.Host + ":" + bound);
            Thread t = new Thread(() =>
            {
                while (true)
                {
                    TcpClient tcp = listener.AcceptTcpClient();
                    XmppSession session = new XmppSession(server, tcp, cert);
                    Thread reader = new Thread(session.Run);
                    reader.IsBackground = true;
                    reader.Start();
                }
            });
            t.IsBackground = true;
            t.Start();
        }
    }
}
