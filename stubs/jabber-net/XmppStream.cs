// Stand-in for the jabber-net XMPP library: the TCP (optionally direct SSL) connection that
// writes and reads one XMPP stream (namespace jabber.connection).
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using jabber.protocol;

namespace jabber.connection
{
    public delegate void StanzaStreamHandler(object sender, StanzaStream stream);

    public delegate void StreamHandler(object sender, ElementStream stream);

    /// <summary>The socket stream; every read passes its text on to the connection's OnReadText.</summary>
    public class StanzaStream : Stream
    {
        private readonly TcpClient _tcp;
        private readonly Stream _inner;
        private readonly XmppStream _owner;
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();

        internal StanzaStream(XmppStream owner, TcpClient tcp, Stream inner)
        {
            _owner = owner;
            _tcp = tcp;
            _inner = inner;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = _inner.Read(buffer, offset, count);
            if (n > 0)
            {
                char[] chars = new char[_decoder.GetCharCount(buffer, offset, n)];
                _decoder.GetChars(buffer, offset, n, chars, 0);
                _owner.RaiseReadText(new string(chars));
            }
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _inner.Write(buffer, offset, count);
            _inner.Flush();
        }

        public override void Close()
        {
            _tcp.Close();
            base.Close();
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { _inner.Flush(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// One XMPP stream to a server. Connect opens it on a reader thread; errors, the end of the
    /// stream and every stanza are reported through the events.
    /// </summary>
    public class XmppStream : IDisposable
    {
        private readonly object _writeLock = new object();
        [ThreadStatic]
        private static XmlDocument t_doc;
        private StanzaStream _stream;
        private ElementStream _elements;
        private volatile bool _closing;

        public string Server { get; set; }
        public string NetworkHost { get; set; }
        public int Port { get; set; }
        public bool SSL { get; set; }
        /// <summary>
        /// Only stored in this stub, so no STARTTLS is ever negotiated; jabber-net upgrades the
        /// stream to TLS when the server offers it and this is true.
        /// </summary>
        public bool AutoStartTLS { get; set; }
        public X509Certificate LocalCertificate { get; set; }
        /// <summary>
        /// Only stored in this stub, so after Run raises OnDisconnect nothing reconnects;
        /// jabber-net reconnects after this many seconds.
        /// </summary>
        public float AutoReconnect { get; set; }

        /// <summary>Document that new elements to send are made in (one per thread, as XmlDocument is not thread-safe).</summary>
        public XmlDocument Document { get { return t_doc ?? (t_doc = new XmlDocument()); } }

        public event bedrock.TextHandler OnReadText;
        public event bedrock.TextHandler OnWriteText;
        public event StanzaStreamHandler OnConnect;
        public event bedrock.ObjectHandler OnDisconnect;
        public event bedrock.ExceptionHandler OnError;
        public event StreamHandler OnStreamInit;
        public event RemoteCertificateValidationCallback OnInvalidCertificate;

        /// <summary>Starts connecting; the outcome arrives through the events.</summary>
        public void Connect()
        {
            _closing = false;
            Thread t = new Thread(Run);
            t.IsBackground = true;
            t.Name = "XmppStream reader";
            t.Start();
        }

        public void Write(XmlElement elem)
        {
            Write(elem.OuterXml);
        }

        protected void Write(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            lock (_writeLock)
            {
                if (_stream == null)
                    throw new IOException("Not connected");
                _stream.Write(bytes, 0, bytes.Length);
            }
            if (OnWriteText != null)
                OnWriteText(this, text);
        }

        /// <summary>Ends the stream; a clean close sends the closing tag first.</summary>
        public void Close(bool clean)
        {
            _closing = true;
            StanzaStream s = _stream;
            if (s == null)
                return;
            try
            {
                if (clean)
                    Write("</stream:stream>");
            }
            finally
            {
                s.Close();
            }
        }

        public void Close()
        {
            Close(true);
        }

        public void Dispose()
        {
            Close(false);
        }

        protected bool IsConnected { get { return _stream != null; } }

        internal void RaiseReadText(string text)
        {
            if (OnReadText != null)
                OnReadText(this, text);
        }

        protected void RaiseError(Exception ex)
        {
            if (OnError != null)
                OnError(this, ex);
        }

        /// <summary>Starts a new stream on the open socket: header out, header in.</summary>
        protected void StartStream()
        {
            _elements = new ElementStream(_stream, new XmlDocument());
            if (OnStreamInit != null)
                OnStreamInit(this, _elements);
            Write("<?xml version='1.0'?><stream:stream to='" + Server + "' xmlns='jabber:client' " +
                  "xmlns:stream='" + ElementStream.STREAM_NS + "' version='1.0'>");
            if (!_elements.ReadStreamStart())
                throw new IOException("The server sent no stream header");
        }

        /// <summary>Handles one stanza read from the stream.</summary>
        protected virtual void OnElement(XmlElement elem)
        {
        }

        private bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
                return true;
            return OnInvalidCertificate != null && OnInvalidCertificate(sender, certificate, chain, errors);
        }

        private void Run()
        {
            try
            {
                string host = string.IsNullOrEmpty(NetworkHost) ? Server : NetworkHost;
                TcpClient tcp = new TcpClient();
                tcp.Connect(host, Port);
                Stream inner = tcp.GetStream();
                if (SSL)
                {
                    SslStream ssl = new SslStream(inner, false, ValidateCertificate);
                    ssl.AuthenticateAsClient(host);
                    inner = ssl;
                }
                lock (_writeLock)
                    _stream = new StanzaStream(this, tcp, inner);
                if (_closing)
                    return;
                if (OnConnect != null)
                    OnConnect(this, _stream);

                StartStream();
                XmlElement elem;
                while ((elem = _elements.ReadElement()) != null)
                {
                    try
                    {
                        OnElement(elem);
                    }
                    catch (Exception e)
                    {
                        if (e is IOException || e is xpnet.InvalidTokenException)
                            throw;
                        _elements.RaiseError(e);
                    }
                }
            }
            catch (Exception e)
            {
                if (!_closing)
                    RaiseError(e);
            }
            finally
            {
                lock (_writeLock)
                {
                    if (_stream != null)
                        _stream.Close();
                    _stream = null;
                }
                if (OnDisconnect != null)
                    OnDisconnect(this);
            }
        }
    }
}
