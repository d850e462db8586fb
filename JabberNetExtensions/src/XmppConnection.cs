/*
 * Wraps a Jabber.net JabberClient: it holds the account settings, builds and configures a new
 * client on each Connect, and then blocks, polling until the client authenticates, an error flag
 * is set or about 10.5 seconds pass. The client's callbacks reach the waiting Connect only through
 * shared boolean flags, which _connection_OnError sets by matching text in the exception message.
 * Incoming IQ stanzas are routed by type: errors raise IqErrorEvent, while result and set stanzas
 * whose query was parsed as XmppXmlRpc get handlers attached and are re-raised as this object's
 * own events. The first text read is scanned for the stream header's from attribute, which
 * overwrites the client's server name. Settings must be assigned before Connect, because that is
 * the only place they are copied into the client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using log4net;
using log4net.Config;
using JabberNetExtensions.XmlRpc;
using JabberNetExtensions.FileTransfer;
using JabberNetExtensions;
using jabber;
using jabber.connection;
using jabber.client;
using jabber.protocol.stream;
using jabber.protocol;
using jabber.protocol.client;
using jabber.protocol.iq;
using jabber.protocol.x;

using System.Security.Cryptography.X509Certificates;

namespace JabberNetExtensions
{
    public class XmppConnection
    {
        /// <summary>
        /// Shared by every instance; each raw text read or written is logged here at Debug level.
        /// </summary>
        public static ILog log = log4net.LogManager.GetLogger(typeof(XmppConnection));

        private string _password;
        private string _user;
        private string _server;

        private string _resource;
        private int _port;
        private ServerSecurity _security;
        private JabberClient _connection;
        /// <summary>
        /// Cleared at the start of each Connect and set only after the wait loop ends with the
        /// client authenticated.
        /// </summary>
        private bool _authenticated;

        private bool _xmlRpcServerMode;

        private bool _connected = false;
        /// <summary>
        /// The client's error callbacks set these four flags and Connect's wait loop polls them;
        /// any one of them being true ends the wait and closes the client. Connect clears them
        /// first so that an error from an earlier attempt does not abort a new one.
        /// </summary>
        private bool _authError = false;
        private bool _socketError = false;
        private bool _recourceError = false;
        private bool _error = false;
        /// <summary>
        /// Split into 20 polls of 10000/20 = 500 ms. Because the loop gives up only once counter
        /// &gt; 20, a stalled login ends after 21 polls, about 10.5 s.
        /// </summary>
        private int _loginTimeout = 10000; // 10 Seconds Timeout

        /// <summary>
        /// Read only by _connection_OnInvalidCertificate; all are false by default, so any
        /// certificate policy error rejects the server.
        /// </summary>
        private bool _sslAllowUntrustedChain;
        private bool _sslAllowMismatch;
        private bool _sslAllowCertNotAvailable;

        /// <summary>
        /// Stays 0 until a read text contains the stream header, which makes _connection_OnReadText
        /// look for the header only once. Connect resets it, so each new connection reads its own
        /// header.
        /// </summary>
        private int _packageCounter = 0;

        /// <summary>
        /// Host for the socket when it differs from the XMPP domain; when it is null, Connect uses
        /// Server instead.
        /// </summary>
        public string NetworkHost;

        public bool AuthError
        {
            get { return _authError; }
        }

        public bool IsConnected
        {
            get { return _connected; }
        }

        /// <summary>
        /// This and the settings below are copied into the client only inside Connect, so a change
        /// made after connecting takes effect only on the next Connect.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string User
        {
            get { return _user; }
            set { _user = value; }
        }

        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }

        public string Resource
        {
            get { return _resource; }
            set { _resource = value; }
        }

        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public enum ServerSecurity { SSL, TLS, NONE }

        public ServerSecurity Security
        {
            get { return _security; }
            set { _security = value; }
        }

        /// <summary>
        /// Connect replaces this with a new client; a client assigned here directly gets none of
        /// the settings or handlers that Connect applies.
        /// </summary>
        public JabberClient Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }


        public bool Authenticated
        {
            get { return _authenticated; }
        }

        public bool XmlRpcServerMode
        {
            get{return _xmlRpcServerMode;}
            set { _xmlRpcServerMode = value; }
        }

        public bool SslAllowUntrustedChain
        {
            get { return _sslAllowUntrustedChain; }
            set { _sslAllowUntrustedChain = value; }
        }

        public bool SslAllowNameMismatch
        {
            get { return _sslAllowMismatch; }
            set { _sslAllowMismatch = value; }
        }

        public bool SslAllowCertNotAvailable
        {
            get { return _sslAllowCertNotAvailable; }
            set { _sslAllowCertNotAvailable = value; }
        }

        /// <summary>
        /// Leaves every setting unset. Security becomes ServerSecurity.SSL, the enum's first member
        /// and so its default value.
        /// </summary>
        public XmppConnection()
        {

         }


        /// <summary>
        /// Copies only the given client's settings; the client itself is not kept, since Connect
        /// builds a new one. NetworkHost and the certificate allowances are not taken over.
        /// </summary>
        public XmppConnection(JabberClient jabberNetConnection)
        {
            _user = jabberNetConnection.User;
            _server = jabberNetConnection.Server;
            _resource = jabberNetConnection.Resource;
            _password = jabberNetConnection.Password;
            _port = jabberNetConnection.Port;
            // Example: SSL=true with AutoStartTLS=false gives SSL. AutoStartTLS=true gives TLS
            // whatever SSL is, and both false gives NONE.
            if (jabberNetConnection.SSL && !jabberNetConnection.AutoStartTLS)
            {
                _security = ServerSecurity.SSL;
                return;
            }

            if(jabberNetConnection.AutoStartTLS)
            {
                _security = ServerSecurity.TLS;
                return;
            }

            _security = ServerSecurity.NONE;
        }


        /// <summary>
        /// Setup a connection by specifying all needed parameters seperately
        /// </summary>
        /// <param name="user"></param>
        /// <param name="server"></param>
        /// <param name="resource"></param>
        /// <param name="password"></param>
        /// <param name="port"></param>
        /// <param name="security"></param>
        public XmppConnection(string user, string server, string resource, string password, int port, ServerSecurity security)
        {
            _user = user;
            _server = server;
            _resource = resource;
            _password = password;
            _port = port;
            _security = security;
        }

        /// <summary>
        /// Setup a connection by specifying a JID (User@Server/Resource)
        /// </summary>
        /// <param name="jid"></param>
        /// <param name="password"></param>
        /// <param name="port"></param>
        /// <param name="security"></param>
        public XmppConnection(JID jid, string password, int port, ServerSecurity security)
        {
            // User, Server and Resource come from the JID's parts; a JID without a resource leaves
            // Resource as the JID reports it.
            _user = jid.User;
            _server = jid.Server;
            _resource = jid.Resource;
            _password = password;
            _port = port;
            _security = security;
        }

        /// <summary>
        /// Connect
        /// </summary>
        public void Connect()
        {
            // Reset all per-attempt state so that the wait loop below only reacts to this attempt.
            _recourceError = false;
            _authError = false;
            _socketError = false;
            _error = false;
            _authenticated = false;
            _packageCounter = 0;
            int counter;
            // A new client each time, so handlers and state from an earlier connection are not
            // carried over.
            _connection = new JabberClient();
            lock (_connection)
            {
                _connection.User = User;
                _connection.Server = Server;
                // Falls back to the XMPP domain when no separate network host was given.
                _connection.NetworkHost = NetworkHost ?? Server;
                _connection.Resource = Resource;
                _connection.Password = Password;
                _connection.Port = Port;

                _connection.AutoLogin = true;
                _connection.AutoPresence = false;  //needed for XMPP compliance
                _connection.AutoRoster = false;
                _connection.PlaintextAuth = true;
                _connection.RequiresSASL = true;
                _connection.LocalCertificate = null;
                _connection.AutoReconnect = -1;
                // The reverse of the mapping used by the JabberClient constructor: SSL means a
                // direct TLS socket, and TLS means upgrading a plain socket.
                switch (Security)
                {
                    case ServerSecurity.SSL:
                        _connection.SSL = true;
                        _connection.AutoStartTLS = false;
                        break;

                    case ServerSecurity.NONE:
                        _connection.SSL = false;
                        _connection.AutoStartTLS = false;
                        break;

                    case ServerSecurity.TLS:
                        _connection.SSL = false;
                        _connection.AutoStartTLS = true;
                        break;
                }

                // Incoming Messages
                _connection.OnReadText += new bedrock.TextHandler(_connection_OnReadText);

                // Outgoing Messages
                _connection.OnWriteText += new bedrock.TextHandler(_connection_OnWriteText);
                _connection.OnConnect += new StanzaStreamHandler(_connection_OnConnect);
                _connection.OnDisconnect += new bedrock.ObjectHandler(_connection_OnDisconnect);
                _connection.OnAuthenticate += new bedrock.ObjectHandler(_connection_OnAuthenticate);
                _connection.OnAuthError += new jabber.protocol.ProtocolHandler(_connection_OnAuthError);
                _connection.OnStreamInit += new StreamHandler(_connection_OnStreamInit);
                _connection.OnIQ += new IQHandler(_connection_OnIQ);
                _connection.OnError += new bedrock.ExceptionHandler(_connection_OnError);
                _connection.OnInvalidCertificate += new RemoteCertificateValidationCallback(_connection_OnInvalidCertificate);

                // These internal subscriptions make SocketErrorEvent and LoginErrorEvent non-null
                // before _connection_OnError raises them without a null check. Each Connect call
                // adds one more copy of each.
                IqErrorEvent += new IqError(XmppConnection_IqErrorEvent);
                SocketErrorEvent += new SocketError(XmppConnection_SocketErrorEvent);
                LoginErrorEvent += new LoginError(XmppConnection_LoginErrorEvent);

                FileStreamInitiationErrorEvent += new FileStreamInitiationError(XmppConnection_FileStreamInitiationErrorEvent);
                FileStreamInitiationResultEvent += new FileStreamInitiationResult(XmppConnection_FileStreamInitiationResultEvent);

                if(_connection.IsAuthenticated)
                {
                    return;
                }
                try
                {
                  // Returns before the login finishes; progress arrives through the callbacks,
                  // which set the flags polled below.
                  _connection.Connect();

                    counter = 0;
                    // Set before authentication; the failure path clears it again, and
                    // _connection_OnDisconnect clears it later.
                    _connected = true;
                    do
                    {                        
                        // Gives up on a timeout or on any error flag, and returns without
                        // throwing, so the caller has to check Authenticated, IsConnected or
                        // AuthError to learn the outcome.
                        if (counter > 20 || _recourceError || _authError || _socketError || _error)
                        {
                            _connection.Close();
                            _connection.Dispose();
                            _connected = false;
                            XmppConnection.log.Error("If no Error is logged above, the Connection is closed due to a Timeout while Connecting");
                            return;
                        }
                        // _loginTimeout/20 = 500 ms between checks of IsAuthenticated.
                        Thread.Sleep(_loginTimeout/20);
                        counter++;
                    } while (!_connection.IsAuthenticated);
                       
                    _authenticated = _connection.IsAuthenticated;

                }
                    
                catch (Exception e)
                {
                    // Only exceptions thrown by the calls in this try block land here; they are
                    // logged and rethrown as XmppXmlRpcException carrying only the message text.
                    log.Error("Could not connect to XMPP server.", e);
                    throw new XmppXmlRpcException(e.Message);
                }
            }
        }


        /// <summary>
        /// Disconnect
        /// </summary>
        public void Diconnect()
        {
            // Needs _connection to be set by Connect or by the Connection setter. It first tries
            // Close(true) and, if that throws anything, calls Close(false) instead.
            try
            {
                _connection.Close(true);
            }
            catch
            {
                _connection.Close(false);
            }
        }

        /// <summary>
        /// Accepts the server certificate only if every reported policy error is one that the
        /// matching Ssl* flag allows.
        /// </summary>
        private bool _connection_OnInvalidCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            SslPolicyErrors allowed = SslPolicyErrors.None;
            if (_sslAllowUntrustedChain) 

                allowed |= SslPolicyErrors.RemoteCertificateChainErrors;
            if (_sslAllowMismatch)

                allowed |= SslPolicyErrors.RemoteCertificateNameMismatch;

            if (_sslAllowCertNotAvailable)

                allowed |= SslPolicyErrors.RemoteCertificateNotAvailable;

            // Example: for errors NameMismatch|ChainErrors with only SslAllowNameMismatch set,
            // allowed = NameMismatch and the OR gives both flags, which differs from allowed, so
            // the result is false. With no errors, None|allowed == allowed, so the result is true.
            return (((sslPolicyErrors) | allowed) == allowed);

        }

        private void _mr_MethodResponseEvent(object sender, XmppXmlRpcMethodResponseEventArgs e)
        {
            ArrayList values = e.ResponseValues;

            foreach (var o in values)
            {
                Console.WriteLine(o.ToString());
            }
        }

        #region Event Handling

        /// <summary>
        /// Sorts an error into one of the flags that Connect polls, using only substrings of the
        /// exception message.
        /// </summary>
        void _connection_OnError(object sender, Exception ex)
        {
            
            // Socket Error (Port, Address)
            //System.IO.IOException: Unable to read data from the transport connection: An existing connection was forcibly closed by the remote host.
            //System.IO.IOException: A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond
            // Security Error (SSL and non-SSL Authentication)
            //System.Net.WebException: Die zugrunde liegende Verbindung wurde geschlossen: Beim Senden ist ein unerwarteter Fehler aufgetreten.
            //System.Net.WebException: Der Server hat die Übertragungsverbindung geschlossen, ohne eine Antwort zurückzugeben.

            //xpnet.InvalidTokenException expected: '?', got: 'x'
            string errormsg = ex.Message;

            // Checked first, so a message containing both "Bad" and "failure" counts as a socket
            // error. SocketErrorEvent gets the original sender, while LoginErrorEvent below gets
            // this object.
            if (errormsg.Contains("Bad") || errormsg.Contains("Übertragungsverbindung")) 
            {
                _socketError = true;
                SocketErrorEvent(sender, new EventArgs());
                XmppConnection.log.Error("ERROR (Socket): ", ex);
            }
            else if (errormsg.Contains("failure"))
            {
                // Makes Connect close the client and return, and lets AuthError report the cause.
                _authError = true;
                LoginErrorEvent(this, new IqErrorEventArgs("SASL Login Failure"));
                XmppConnection.log.Error("ERROR (SASL Login failure): ", ex);
            }
            else if(errormsg.Contains("Resource binding failed"))
            {
                // "Resource binding failed" does not contain "failure", so such messages get past
                // the previous branch and reach this one.
                XmppConnection.log.Error("ERROR (Resource binding failure): ", ex);
                _recourceError = true;
            }
            else
            {
                // Any other message still sets a flag, so every reported error ends Connect's wait
                // loop.
                XmppConnection.log.Error("ERROR (undefined): ", ex);
                _error = true;
            }
        }

        void _connection_OnWriteText(object sender, string txt)
        {
            XmppConnection.log.Debug("Write: " + txt);
        }

        /// <summary>
        /// Logs each incoming text, and until the stream header has been seen it also takes the
        /// server name from the header.
        /// </summary>
        void _connection_OnReadText(object sender, string txt)
        {
            XmppConnection.log.Debug("Read: " + txt);
            try
            {

                // _packageCounter is 0 only until the header is found; after that the block is
                // skipped.
                if (_packageCounter == 0)
                {
                    try
                    {
                        if (String.IsNullOrEmpty(txt))
                        {
                            throw new ArgumentNullException("Server Returned an empty String");
                        }
                    }
                    catch
                    {
                        throw new ArgumentNullException("Server Returned an empty String");
                    }


                    // Captures the from attribute of the stream:stream element in quotes of either
                    // kind; for example, from='host' gives group 1 = host.
                    String pattern = "<stream:stream[^>]*\\sfrom=['\"]([^'\"]*)['\"]";
                    System.Text.RegularExpressions.Match answer = System.Text.RegularExpressions.Regex.Match(txt, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (!answer.Success)
                    {
                        return; // the stream header comes in a later packet
                    }
                    // The client adopts the domain named by the server, which may differ from the
                    // Server setting.
                    _connection.Server = answer.Groups[1].ToString();

                }
                
                // Reached only after the header has matched, or on any later text.
                _packageCounter++;
            

            }
            catch (System.ArgumentNullException e)
            {
                // Each catch routes the exception through _connection_OnError, so it sets an error
                // flag and ends a pending Connect wait.
                XmppConnection.log.Error("Error: ", e);
                _connection_OnError(this, e);
                // Pauses the reading callback for 500 ms after a failure.
                System.Threading.Thread.Sleep(500);
            }
            catch (System.ArgumentOutOfRangeException e)
            {
                XmppConnection.log.Error("ERROR: ", e);
                _connection_OnError(this, e);
                System.Threading.Thread.Sleep(500);
            }
            catch (xpnet.InvalidTokenException e)
            {
                XmppConnection.log.Error("ERROR: ", e);
                _connection_OnError(this, e);
                System.Threading.Thread.Sleep(500);
            }          
            catch (Exception e)
            {
                XmppConnection.log.Error("ERROR: ", e);
                _connection_OnError(this, e);
                System.Threading.Thread.Sleep(500);
            }
            
        }

        /// <summary>
        /// Sends XML-RPC traffic on to this object's events. IQs of type get are ignored.
        /// </summary>
        void _connection_OnIQ(object sender, jabber.protocol.client.IQ iq)
        {
            // Skips non-error IQs with no text content, unless they carry a methodResponse.
            if (iq.Type != jabber.protocol.client.IQType.error && string.IsNullOrEmpty(iq.InnerText) && !iq.OuterXml.Contains("methodResponse"))
                return; //nothing to do here.

            if (iq.Type == jabber.protocol.client.IQType.error)
            {
                // Passes on the error's message; with no subscribers the error is dropped
                // silently.
                if (IqErrorEvent != null)
                    IqErrorEvent(this, new IqErrorEventArgs(iq.Error.Message));
            }
            else if (iq.Type == jabber.protocol.client.IQType.result)
            {
                // Exact type match, so a query only counts if XmppXmlRpcFactory, registered in
                // _connection_OnStreamInit, produced it.
                if (iq.Query.GetType() == typeof(XmppXmlRpc))
                {
                    XmppXmlRpc xmlRpc = (XmppXmlRpc)iq.Query;
                    // The handlers are attached to this one parsed query element before
                    // HandleResponse runs, so the events it raises during that call are caught.
                    xmlRpc.ReceivedResponseEvent += new XmppXmlRpc.ReceivedResponse(rpc_ReceivedResponseEvent);
                    xmlRpc.ReceivedFaultEvent += new XmppXmlRpc.ReceivedFault(rpc_ReceivedFaultEvent);
                    xmlRpc.HandleResponse(iq);
                }
            }
            else if (iq.Type == jabber.protocol.client.IQType.set)
            {
                // A set IQ carrying an XmppXmlRpc query is an incoming method call.
                if (iq.Query.GetType() == typeof(XmppXmlRpc))
                {
                    XmppXmlRpc xmlRpc = (XmppXmlRpc)iq.Query;
                    xmlRpc.ReceivedMethodCallEvent += new XmppXmlRpc.ReceivedMethodCall(rpc_ReceivedMethodCallEvent);
                    xmlRpc.HandleMethodCall(iq);
                }
            }
        }

        /// <summary>
        /// This and the two relays below raise the event again with this connection as the sender,
        /// and do nothing when there are no subscribers.
        /// </summary>
        void rpc_ReceivedFaultEvent(object sender, EventArgs e)
        {
            if (ReceivedFaultEvent != null)
                ReceivedFaultEvent(this, e);
        }

        void rpc_ReceivedMethodCallEvent(object sender, XmppXmlRpcMethodCallReceivedEventArgs e)
        {
            if (ReceivedMethodCallEvent != null)
                ReceivedMethodCallEvent(this, e);
        }

        void rpc_ReceivedResponseEvent(object sender, XmppXmlRpcMethodResponseEventArgs e)
        {
            if (ReceivedResponseEvent != null)
                ReceivedResponseEvent(this, e);
        }

        /// <summary>
        /// Registers the factories on each new stream; without them the query elements would not be
        /// parsed as XmppXmlRpc, and _connection_OnIQ would ignore every RPC.
        /// </summary>
        void _connection_OnStreamInit(object sender, ElementStream stream)
        {
            stream.OnError += new bedrock.ExceptionHandler(stream_OnError);
            stream.AddFactory(new XmppXmlRpcFactory());  //add handling for our new protocol
            stream.AddFactory(new FileStreamFactory());
        }

        void stream_OnError(object sender, Exception ex)
        {
            XmppConnection.log.Error("ERROR: ", ex);
        }

        /// <summary>
        /// Sets the flag that makes a pending Connect give up.
        /// </summary>
        void _connection_OnAuthError(object sender, XmlElement rp)
        {
            _authError = true;
            XmppConnection.log.Debug("Authentication Error");
        }

        /// <summary>
        /// Only logs; the Authenticated property is set by Connect once its wait loop sees the
        /// client authenticated.
        /// </summary>
        void _connection_OnAuthenticate(object sender)
        {
            XmppConnection.log.Info("Authenticated");
        }

        /// <summary>
        /// Also set directly by Connect right after the client's Connect call.
        /// </summary>
        void _connection_OnConnect(object sender, StanzaStream stream)
        {
            _connected = true;
        }

        void XmppConnection_FileStreamInitiationResultEvent(object sender, EventArgs e)
        {
            
        }

        void XmppConnection_FileStreamInitiationErrorEvent(object sender, EventArgs e)
        {
            
        }

        void XmppConnection_LoginErrorEvent(object sender, IqErrorEventArgs e)
        {
            
        }

        void XmppConnection_IqErrorEvent(object sender, IqErrorEventArgs e)
        {
            
        }

        /// <summary>
        /// Subscribed by Connect, so SocketErrorEvent always has at least this handler.
        /// </summary>
        void XmppConnection_SocketErrorEvent(object sender, EventArgs e)
        {
            XmppConnection.log.Info("Socket Error");
        }

        void _connection_OnStreamError(object sender, XmlElement rp)
        {
            
        }

        /// <summary>
        /// Only IsConnected changes; Authenticated keeps its last value.
        /// </summary>
        void _connection_OnDisconnect(object sender)
        {
            _connected = false;
        }


        #endregion

        public delegate void ReceivedResponse(object sender, XmppXmlRpcMethodResponseEventArgs e);

        /// <summary>
        /// Raised for result IQs whose XmppXmlRpc query reports a response.
        /// </summary>
        public event ReceivedResponse ReceivedResponseEvent;

        public delegate void ReceivedMethodCall(object sender, XmppXmlRpcMethodCallReceivedEventArgs e);

        /// <summary>
        /// Raised for set IQs carrying an XmppXmlRpc method call.
        /// </summary>
        public event ReceivedMethodCall ReceivedMethodCallEvent;

        public delegate void SocketError(object sender, EventArgs e);

        /// <summary>
        /// Raised by _connection_OnError when the message points to a socket failure.
        /// </summary>
        public event SocketError SocketErrorEvent;

        public delegate void IqError(object sender, IqErrorEventArgs e);

        /// <summary>
        /// Raised with the error message of every IQ of type error.
        /// </summary>
        public event IqError IqErrorEvent;

        public delegate void LoginError(object sender, IqErrorEventArgs e);

        /// <summary>
        /// Raised by _connection_OnError with the fixed text "SASL Login Failure".
        /// </summary>
        public event LoginError LoginErrorEvent;

        public delegate void FileStreamInitiationResult(object sender, EventArgs e);

        public event FileStreamInitiationResult FileStreamInitiationResultEvent;

        public delegate void FileStreamInitiationError(object sender, EventArgs e);

        public event FileStreamInitiationError FileStreamInitiationErrorEvent;

        public delegate void ReceivedFault(object sender, EventArgs e);

        /// <summary>
        /// Raised when a result IQ's XmppXmlRpc query reports a fault.
        /// </summary>
        public event ReceivedFault ReceivedFaultEvent;
      }
}
