/*
 * Sends a file over XMPP by stream initiation and in-band bytestreams, and declares the element
 * classes for those packets. FileSender.Send offers the file with an si element, opens a
 * bytestream, sends the bytes as base64 data blocks and then closes it, each step as an iq set
 * sent through Request. Request blocks until Client_OnIQ sees a result or error with the awaited
 * id, or until the timeout; Client_OnIQ is subscribed to the client's OnIQ only while Send runs.
 * The transfer stops at the first step that fails or times out.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using jabber;
using jabber.client;
using jabber.protocol;
using jabber.protocol.client;
using jabber.protocol.x;

namespace JabberNetExtensions.FileTransfer
{
    /// <summary>
    /// The element types of file transfer: stream initiation (XEP-0095/0096) and in-band bytestreams (XEP-0047).
    /// </summary>
    public class FileStreamFactory : IPacketTypes
    {
        /// <summary>
        /// Maps each element name in its namespace to the class built for it; the three in-band
        /// bytestream elements share Bytestream.
        /// </summary>
        private static QnameType[] s_qnt = new QnameType[] {
            new QnameType("si", StreamInitiation.SiNS, typeof(StreamInitiation)),
            new QnameType("open", Bytestream.IbbNS, typeof(Bytestream)),
            new QnameType("data", Bytestream.IbbNS, typeof(Bytestream)),
            new QnameType("close", Bytestream.IbbNS, typeof(Bytestream))};

        public QnameType[] Types
        {
            get { return s_qnt; }
        }
    }

    /// <summary>
    /// &lt;si/&gt; offering one file over an in-band bytestream.
    /// </summary>
    public class StreamInitiation : Element
    {
        public const string SiNS = "http://jabber.org/protocol/si";
        public const string FileTransferNS = "http://jabber.org/protocol/si/profile/file-transfer";
        public const string FeatureNegNS = "http://jabber.org/protocol/feature-neg";

        /// <summary>
        /// Builds si with the file's name, its size in bytes and a description, plus a
        /// feature-negotiation form whose stream-method field names the in-band bytestream
        /// namespace.
        /// </summary>
        public StreamInitiation(XmlDocument doc, string sid, string fileName, long size, string description)
            : base("si", SiNS, doc)
        {
            SetAttribute("id", sid);
            SetAttribute("profile", FileTransferNS);
            XmlElement file = doc.CreateElement("file", FileTransferNS);
            file.SetAttribute("name", fileName);
            file.SetAttribute("size", size.ToString());
            XmlElement desc = doc.CreateElement("desc", FileTransferNS);
            desc.InnerText = description;
            file.AppendChild(desc);
            AppendChild(file);
            XmlElement feature = doc.CreateElement("feature", FeatureNegNS);
            Data form = new Data(doc, "form");
            form.AddField("stream-method", "list-single", Bytestream.IbbNS);
            feature.AppendChild(form);
            AppendChild(feature);
        }

        public StreamInitiation(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }
    }

    /// <summary>
    /// &lt;open/&gt;, &lt;data/&gt; or &lt;close/&gt; of an in-band bytestream.
    /// </summary>
    public class Bytestream : Element
    {
        public const string IbbNS = "http://jabber.org/protocol/ibb";

        public Bytestream(XmlDocument doc, string name, string sid) : base(name, IbbNS, doc)
        {
            SetAttribute("sid", sid);
        }

        public Bytestream(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }
    }

    /// <summary>
    /// Sends one file to a JID, each step an iq set answered by an iq result.
    /// </summary>
    internal class FileSender
    {
        private const int BLOCK_SIZE = 4096;

        private JabberClient _client;
        private JID _to;
        private string _waitId;
        private IQ _answer;
        private AutoResetEvent _answered = new AutoResetEvent(false);

        public FileSender(JabberClient client, JID to)
        {
            _client = client;
            _to = to;
        }

        public bool Send(string path, string description, int timeout)
        {
            // The whole file is read into memory at once; its length is the size announced in the
            // offer.
            byte[] bytes = File.ReadAllBytes(path);
            XmlDocument doc = _client.Document;
            // A new sid for each transfer ties the offer, open, data and close elements of that
            // transfer together.
            string sid = "ibb_" + Guid.NewGuid().ToString("N");
            // Subscribed before the first request so no answer is missed; the finally block
            // unsubscribes on every exit, including a failed step or an exception.
            _client.OnIQ += Client_OnIQ;
            try
            {
                if (!Request(new StreamInitiation(doc, sid, Path.GetFileName(path), bytes.Length, description), timeout))
                    return false;
                Bytestream open = new Bytestream(doc, "open", sid);
                open.SetAttribute("block-size", BLOCK_SIZE.ToString());
                open.SetAttribute("stanza", "iq");
                if (!Request(open, timeout))
                    return false;
                // Example: a 10000-byte file goes as blocks of 4096, 4096 and 1808 bytes with seq
                // 0, 1 and 2; an empty file sends only open and close.
                for (int offset = 0, seq = 0; offset < bytes.Length; offset += BLOCK_SIZE, seq++)
                {
                    Bytestream data = new Bytestream(doc, "data", sid);
                    // seq wraps to 0 after 65535, because in-band bytestreams count it in 16 bits.
                    data.SetAttribute("seq", (seq % 65536).ToString());
                    data.InnerText = Convert.ToBase64String(bytes, offset, Math.Min(BLOCK_SIZE, bytes.Length - offset));
                    if (!Request(data, timeout))
                        return false;
                }
                return Request(new Bytestream(doc, "close", sid), timeout);
            }
            finally
            {
                _client.OnIQ -= Client_OnIQ;
            }
        }

        private bool Request(XmlElement payload, int timeout)
        {
            IQ iq = new IQ(_client.Document);
            iq.Type = IQType.set;
            iq.To = _to;
            iq.AppendChild(payload);
            // The id is stored before Write, so an answer that arrives at once is still matched.
            _waitId = iq.ID;
            _client.Write(iq);
            // timeout is in milliseconds; the result is true only when an answer came in time and
            // is of type result, so an error answer gives false.
            return _answered.WaitOne(timeout) && _answer.Type == IQType.result;
        }

        private void Client_OnIQ(object sender, IQ iq)
        {
            // Runs for every iq the client receives; only a result or error carrying the awaited
            // id ends the wait.
            if (iq.ID == _waitId && (iq.Type == IQType.result || iq.Type == IQType.error))
            {
                _answer = iq;
                _answered.Set();
            }
        }
    }
}
