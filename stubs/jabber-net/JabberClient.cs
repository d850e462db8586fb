// Stand-in for the jabber-net XMPP library: the client login (SASL PLAIN, resource binding,
// session) and the iq events (namespaces jabber.client and jabber.connection.sasl).
using System;
using System.Text;
using System.Xml;
using jabber.connection;
using jabber.protocol;
using jabber.protocol.client;
using jabber.protocol.iq;
using jabber.protocol.stream;

namespace jabber.connection.sasl
{
    /// <summary>The server refused the login.</summary>
    public class AuthenticationFailedException : Exception
    {
        public AuthenticationFailedException(string message) : base(message) { }
    }
}

namespace jabber.client
{
    public class JabberClient : XmppStream
    {
        private bool _saslDone;
        private bool _offersSession;
        private string _bindId;
        private string _sessionId;
        private volatile bool _authenticated;

        public string User { get; set; }
        public string Password { get; set; }
        public string Resource { get; set; }
        public bool AutoLogin { get; set; }
        public bool AutoPresence { get; set; }
        public bool AutoRoster { get; set; }
        public bool PlaintextAuth { get; set; }
        public bool RequiresSASL { get; set; }

        /// <summary>The full JID the server bound.</summary>
        public JID JID { get; private set; }

        public bool IsAuthenticated { get { return _authenticated && IsConnected; } }

        public event bedrock.ObjectHandler OnAuthenticate;
        public event ProtocolHandler OnAuthError;
        public event IQHandler OnIQ;

        protected override void OnElement(XmlElement elem)
        {
            Features features = elem as Features;
            if (features != null)
            {
                if (!_saslDone)
                    SendAuth(features);
                else if (features.HasBind)
                    SendBind(features);
                return;
            }
            if (elem.NamespaceURI == Features.SASL_NS)
            {
                if (elem.LocalName == "success")
                {
                    _saslDone = true;
                    StartStream();
                }
                else if (elem.LocalName == "failure")
                {
                    if (OnAuthError != null)
                        OnAuthError(this, elem);
                    else
                        RaiseError(new jabber.connection.sasl.AuthenticationFailedException("SASL failure: " + elem.InnerXml));
                }
                return;
            }
            if (elem.LocalName == "error" && elem.NamespaceURI == ElementStream.STREAM_NS)
                throw new System.IO.IOException("Stream error: " + elem.InnerXml);

            IQ iq = elem as IQ;
            if (iq == null)
                return;
            if (iq.ID == _bindId)
                Bound(iq);
            else if (iq.ID == _sessionId)
                SessionStarted(iq);
            else if (OnIQ != null)
                OnIQ(this, iq);
        }

        private void SendAuth(Features features)
        {
            _saslDone = false;
            _authenticated = false;
            // This stub logs in only with PLAIN and reports an error when the server does not
            // offer it, whereas jabber-net's client can also use other SASL mechanisms the server
            // lists, such as DIGEST-MD5.
            if (!features.HasMechanism("PLAIN"))
            {
                RaiseError(new jabber.connection.sasl.AuthenticationFailedException("The server offers no PLAIN login"));
                return;
            }
            string plain = "\0" + User + "\0" + Password;
            XmlElement auth = Document.CreateElement("auth", Features.SASL_NS);
            auth.SetAttribute("mechanism", "PLAIN");
            auth.InnerText = Convert.ToBase64String(Encoding.UTF8.GetBytes(plain));
            Write(auth);
        }

        private void SendBind(Features features)
        {
            _offersSession = features.HasSession;
            IQ iq = new IQ(Document);
            iq.Type = IQType.set;
            Bind bind = new Bind(Document);
            bind.Resource = Resource;
            iq.AppendChild(bind);
            _bindId = iq.ID;
            Write(iq);
        }

        private void Bound(IQ iq)
        {
            Bind bind = iq.Query as Bind;
            if (iq.Type != IQType.result || bind == null)
            {
                RaiseError(new Exception("Resource binding failed"));
                return;
            }
            JID = new JID(bind.JID);
            if (!_offersSession)
            {
                Authenticated();
                return;
            }
            IQ session = new IQ(Document);
            session.Type = IQType.set;
            session.AppendChild(new Session(Document));
            _sessionId = session.ID;
            Write(session);
        }

        private void SessionStarted(IQ iq)
        {
            if (iq.Type != IQType.result)
            {
                RaiseError(new Exception("Session establishment failed"));
                return;
            }
            Authenticated();
        }

        private void Authenticated()
        {
            _authenticated = true;
            // Only presence follows login here and AutoRoster is never read, whereas jabber-net
            // requests the roster after login when AutoRoster is set.
            if (AutoPresence)
                Write(Document.CreateElement("presence", "jabber:client"));
            if (OnAuthenticate != null)
                OnAuthenticate(this);
        }
    }
}
