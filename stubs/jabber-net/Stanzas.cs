// Stand-in for the jabber-net XMPP library: the typed elements of the client protocol
// (iq and its error, stream features, resource binding, session, data forms).
using System.Threading;
using System.Xml;
using jabber.protocol;

namespace jabber.protocol.client
{
    public enum IQType { get, set, result, error }

    public delegate void IQHandler(object sender, IQ iq);

    /// <summary>An iq stanza; a new one gets a fresh id.</summary>
    public class IQ : Element
    {
        private static int s_counter;

        public IQ(XmlDocument doc) : base("iq", "jabber:client", doc)
        {
            ID = "JN_" + Interlocked.Increment(ref s_counter);
        }

        public IQ(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public string ID
        {
            get { return GetAttribute("id"); }
            set { SetAttribute("id", value); }
        }

        public IQType Type
        {
            get
            {
                string t = GetAttribute("type");
                return t == "" ? IQType.get : (IQType)System.Enum.Parse(typeof(IQType), t);
            }
            set { SetAttribute("type", value.ToString()); }
        }

        public JID To
        {
            get { return HasAttribute("to") ? new JID(GetAttribute("to")) : null; }
            set { SetAttribute("to", value.ToString()); }
        }

        public JID From
        {
            get { return HasAttribute("from") ? new JID(GetAttribute("from")) : null; }
            set { SetAttribute("from", value.ToString()); }
        }

        /// <summary>The first child element other than an error.</summary>
        public XmlElement Query
        {
            get
            {
                foreach (XmlNode n in ChildNodes)
                    if (n is XmlElement && !(n is Error))
                        return (XmlElement)n;
                return null;
            }
        }

        public Error Error
        {
            get
            {
                foreach (XmlNode n in ChildNodes)
                    if (n is Error)
                        return (Error)n;
                return null;
            }
        }
    }

    /// <summary>The error child of a stanza.</summary>
    public class Error : Element
    {
        public const string STANZAS_NS = "urn:ietf:params:xml:ns:xmpp-stanzas";

        public Error(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        /// <summary>The error's text, else the name of its condition.</summary>
        public string Message
        {
            get
            {
                XmlElement text = this["text", STANZAS_NS];
                if (text != null)
                    return text.InnerText;
                foreach (XmlNode n in ChildNodes)
                    if (n is XmlElement)
                        return n.LocalName;
                return GetAttribute("code");
            }
        }
    }

    /// <summary>The types the stream always builds.</summary>
    internal class Factory : IPacketTypes
    {
        /// <summary>
        /// Only these four names are built as typed classes, so message and presence stanzas come
        /// back as plain XmlElement here, unlike jabber-net, whose client factory also builds
        /// Message and Presence.
        /// </summary>
        private static readonly QnameType[] s_qnt = new QnameType[] {
            new QnameType("iq", "jabber:client", typeof(IQ)),
            new QnameType("error", "jabber:client", typeof(Error)),
            new QnameType("features", ElementStream.STREAM_NS, typeof(jabber.protocol.stream.Features)),
            new QnameType("bind", jabber.protocol.iq.Bind.NS, typeof(jabber.protocol.iq.Bind)) };

        public QnameType[] Types { get { return s_qnt; } }
    }
}

namespace jabber.protocol.stream
{
    /// <summary>The stream:features element.</summary>
    public class Features : Element
    {
        public const string SASL_NS = "urn:ietf:params:xml:ns:xmpp-sasl";

        public Features(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public bool HasMechanism(string name)
        {
            XmlElement mechs = this["mechanisms", SASL_NS];
            if (mechs != null)
                foreach (XmlNode m in mechs.ChildNodes)
                    if (m.InnerText == name)
                        return true;
            return false;
        }

        public bool HasBind { get { return this["bind", jabber.protocol.iq.Bind.NS] != null; } }

        public bool HasSession { get { return this["session", jabber.protocol.iq.Session.NS] != null; } }
    }
}

namespace jabber.protocol.iq
{
    /// <summary>Resource binding (RFC 6120).</summary>
    public class Bind : Element
    {
        public const string NS = "urn:ietf:params:xml:ns:xmpp-bind";

        public Bind(XmlDocument doc) : base("bind", NS, doc)
        {
        }

        public Bind(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public string Resource
        {
            set { AddChild("resource", value); }
        }

        public string JID
        {
            get { XmlElement j = this["jid", NS]; return j == null ? null : j.InnerText; }
        }
    }

    /// <summary>Session establishment (RFC 3921).</summary>
    public class Session : Element
    {
        public const string NS = "urn:ietf:params:xml:ns:xmpp-session";

        public Session(XmlDocument doc) : base("session", NS, doc)
        {
        }
    }
}

namespace jabber.protocol.x
{
    /// <summary>A data form (XEP-0004).</summary>
    public class Data : Element
    {
        public const string NS = "jabber:x:data";

        public Data(XmlDocument doc, string type) : base("x", NS, doc)
        {
            SetAttribute("type", type);
        }

        /// <summary>Adds a field; for a form, values become its options.</summary>
        public XmlElement AddField(string var, string type, params string[] values)
        {
            XmlElement field = AddChild("field", null);
            field.SetAttribute("var", var);
            if (type != null)
                field.SetAttribute("type", type);
            foreach (string v in values)
            {
                XmlElement holder = GetAttribute("type") == "form" ? field.OwnerDocument.CreateElement("option", NS) : field;
                XmlElement value = field.OwnerDocument.CreateElement("value", NS);
                value.InnerText = v;
                holder.AppendChild(value);
                if (holder != field)
                    field.AppendChild(holder);
            }
            return field;
        }
    }
}
