// Stand-in for the telephony server: its XMPP side. Each client connection is one session:
// stream header, SASL PLAIN against the configured users, resource binding, session, and iq
// routing to the UCP endpoint or to another session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace UcpServerStandIn
{
    internal class XmppServer
    {
        public readonly Settings Settings;
        public readonly UcpEndpoint Ucp;
        private readonly Dictionary<string, XmppSession> _sessions = new Dictionary<string, XmppSession>();

        public XmppServer(Settings settings)
        {
            Settings = settings;
            Ucp = new UcpEndpoint(this);
        }

        public void Bound(XmppSession session)
        {
            lock (_sessions)
                _sessions[session.Jid] = session;
        }

        public void Ended(XmppSession session)
        {
            lock (_sessions)
            {
                XmppSession s;
                if (session.Jid != null && _sessions.TryGetValue(session.Jid, out s) && s == session)
                    _sessions.Remove(session.Jid);
            }
            Ucp.Ended(session.Jid);
        }

        public XmppSession Find(string jid)
        {
            XmppSession s;
            lock (_sessions)
                _sessions.TryGetValue(jid, out s);
            return s;
        }
    }

    internal class XmppSession
    {
        private const string STREAM_NS = "http://etherx.jabber.org/streams";
        private const string SASL_NS = "urn:ietf:params:xml:ns:xmpp-sasl";
        private const string BIND_NS = "urn:ietf:params:xml:ns:xmpp-bind";
        private const string SESSION_NS = "urn:ietf:params:xml:ns:xmpp-session";
        private static int s_streamCounter;

        private readonly XmppServer _server;
        private readonly TcpClient _tcp;
        private readonly X509Certificate2 _cert;
        private readonly object _writeLock = new object();
        private readonly XmlDocument _doc = new XmlDocument();
        private Stream _stream;
        private XmlReader _reader;
        private string _user;

        public string Jid;

        public XmppSession(XmppServer server, TcpClient tcp, X509Certificate2 cert)
        {
            _server = server;
            _tcp = tcp;
            _cert = cert;
        }

        public void Run()
        {
            try
            {
                _stream = _tcp.GetStream();
                if (_cert != null)
                {
                    SslStream ssl = new SslStream(_stream, false);
                    ssl.AuthenticateAsServer(_cert, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                    _stream = ssl;
                }
                if (!OpenStream("<stream:features><mechanisms xmlns='" + SASL_NS + "'><mechanism>PLAIN</mechanism></mechanisms></stream:features>"))
                    return;
                XmlElement elem;
                while ((elem = ReadElement()) != null)
                    Handle(elem);
            }
            catch (Exception e)
            {
                if (Jid != null || _user != null)
                    Program.Print("ERROR " + (Jid ?? _user) + " " + e.Message);
            }
            finally
            {
                if (Jid != null)
                    Program.Print("DISCONNECT " + Jid);
                _server.Ended(this);
                _tcp.Close();
            }
        }

        /// <summary>Reads the client's stream header and answers with ours and the features.</summary>
        private bool OpenStream(string features)
        {
            XmlReaderSettings rs = new XmlReaderSettings();
            rs.DtdProcessing = DtdProcessing.Prohibit;
            rs.CloseInput = false;
            _reader = XmlReader.Create(_stream, rs);
            while (_reader.Read())
            {
                if (_reader.NodeType != XmlNodeType.Element)
                    continue;
                if (_reader.LocalName != "stream" || _reader.NamespaceURI != STREAM_NS)
                    return false;
                // The declaration on its own, then the header with its id before from='<domain>', as servers may send them.
                Write("<?xml version='1.0'?>");
                Write("<stream:stream xmlns='jabber:client' xmlns:stream='" + STREAM_NS + "' id='s" +
                      System.Threading.Interlocked.Increment(ref s_streamCounter) + "' from='" + _server.Settings.Domain +
                      "' version='1.0'>" + features);
                return true;
            }
            return false;
        }

        private XmlElement ReadElement()
        {
            while (_reader.Read())
            {
                if (_reader.NodeType == XmlNodeType.Element)
                    return Build();
                if (_reader.NodeType == XmlNodeType.EndElement)
                    return null;
            }
            return null;
        }

        private XmlElement Build()
        {
            XmlElement elem = _doc.CreateElement(_reader.Prefix, _reader.LocalName, _reader.NamespaceURI);
            bool empty = _reader.IsEmptyElement;
            for (bool more = _reader.MoveToFirstAttribute(); more; more = _reader.MoveToNextAttribute())
                if (_reader.NamespaceURI != "http://www.w3.org/2000/xmlns/")
                    elem.SetAttribute(_reader.LocalName, _reader.NamespaceURI, _reader.Value);
            _reader.MoveToElement();
            if (empty)
                return elem;
            while (_reader.Read())
            {
                if (_reader.NodeType == XmlNodeType.Element)
                    elem.AppendChild(Build());
                else if (_reader.NodeType == XmlNodeType.Text || _reader.NodeType == XmlNodeType.CDATA ||
                         _reader.NodeType == XmlNodeType.Whitespace || _reader.NodeType == XmlNodeType.SignificantWhitespace)
                    elem.AppendChild(_doc.CreateTextNode(_reader.Value));
                else if (_reader.NodeType == XmlNodeType.EndElement)
                    return elem;
            }
            throw new EndOfStreamException();
        }

        public void Write(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            lock (_writeLock)
            {
                _stream.Write(bytes, 0, bytes.Length);
                _stream.Flush();
            }
        }

        private void Handle(XmlElement elem)
        {
            if (elem.LocalName == "auth" && elem.NamespaceURI == SASL_NS)
            {
                Authenticate(elem);
                return;
            }
            if (elem.LocalName != "iq")
                return;
            string id = elem.GetAttribute("id");
            if (_user == null)
            {
                throw new IOException("iq before login");
            }
            if (elem[ "bind", BIND_NS] != null)
            {
                XmlElement res = elem["bind", BIND_NS]["resource", BIND_NS];
                string resource = res != null && res.InnerText.Length > 0 ? res.InnerText : "r" + Guid.NewGuid().ToString("N").Substring(0, 8);
                Jid = _user + "@" + _server.Settings.Domain + "/" + resource;
                _server.Bound(this);
                Write("<iq type='result' id='" + Esc(id) + "'><bind xmlns='" + BIND_NS + "'><jid>" + Esc(Jid) + "</jid></bind></iq>");
                Program.Print("LOGIN " + Jid);
                return;
            }
            if (elem["session", SESSION_NS] != null)
            {
                Write("<iq type='result' id='" + Esc(id) + "'/>");
                return;
            }
            Route(elem);
        }

        private void Authenticate(XmlElement auth)
        {
            string[] parts = auth.GetAttribute("mechanism") == "PLAIN"
                ? Encoding.UTF8.GetString(Convert.FromBase64String(auth.InnerText.Trim())).Split('\0')
                : new string[0];
            string password;
            if (parts.Length == 3 && _server.Settings.Users.TryGetValue(parts[1], out password) && password == parts[2])
            {
                _user = parts[1];
                Write("<success xmlns='" + SASL_NS + "'/>");
                OpenStream("<stream:features><bind xmlns='" + BIND_NS + "'/><session xmlns='" + SESSION_NS + "'/></stream:features>");
                return;
            }
            Program.Print("AUTH-FAILED " + (parts.Length == 3 ? parts[1] : "?"));
            Write("<failure xmlns='" + SASL_NS + "'><not-authorized/></failure></stream:stream>");
            throw new IOException("login refused");
        }

        /// <summary>iq stanzas go to the UCP endpoint or to the session of their 'to'.</summary>
        private void Route(XmlElement iq)
        {
            iq.SetAttribute("from", Jid);
            string to = iq.GetAttribute("to");
            if (to == _server.Ucp.Jid || to == _server.Ucp.BareJid)
            {
                _server.Ucp.Handle(this, iq);
                return;
            }
            XmppSession target = _server.Find(to);
            if (target != null)
            {
                target.Write(iq.OuterXml);
                return;
            }
            string type = iq.GetAttribute("type");
            if (type == "get" || type == "set")
                Write(Error(iq.GetAttribute("id"), to, "service-unavailable"));
        }

        public static string Error(string id, string from, string condition)
        {
            return "<iq type='error' id='" + Esc(id) + "'" + (string.IsNullOrEmpty(from) ? "" : " from='" + Esc(from) + "'") +
                   "><error type='cancel'><" + condition + " xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error></iq>";
        }

        public static string Esc(string s)
        {
            return SecurityElement.Escape(s ?? "");
        }
    }
}
