// Stand-in for the jabber-net XMPP library: elements, element factories and the parser that
// turns the XMPP stream into one element per stanza (namespace jabber.protocol).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace jabber.protocol
{
    public delegate void ProtocolHandler(object sender, XmlElement rp);

    /// <summary>Base class of the typed stanza elements.</summary>
    public class Element : XmlElement
    {
        public Element(string prefix, XmlQualifiedName qname, XmlDocument doc)
            : base(prefix, qname.Name, qname.Namespace, doc)
        {
        }

        public Element(string localName, string ns, XmlDocument doc)
            : base(null, localName, ns, doc)
        {
        }

        /// <summary>Appends a child element in this element's namespace, holding text if given.</summary>
        public XmlElement AddChild(string localName, string text)
        {
            XmlElement child = OwnerDocument.CreateElement(localName, NamespaceURI);
            if (text != null)
                child.InnerText = text;
            AppendChild(child);
            return child;
        }
    }

    /// <summary>Maps an element name in a namespace to the class the parser builds for it.</summary>
    public class QnameType
    {
        public string Name;
        public string Namespace;
        public Type ElementType;

        public QnameType(string name, string ns, Type typ)
        {
            Name = name;
            Namespace = ns;
            ElementType = typ;
        }
    }

    public interface IPacketTypes
    {
        QnameType[] Types { get; }
    }

    /// <summary>
    /// Reads an XMPP stream: the stream header, then one element per top-level child. Elements
    /// whose name is registered through AddFactory are built as that type through its
    /// (prefix, XmlQualifiedName, XmlDocument) constructor.
    /// </summary>
    public class ElementStream
    {
        public const string STREAM_NS = "http://etherx.jabber.org/streams";

        private readonly Dictionary<XmlQualifiedName, Type> _types = new Dictionary<XmlQualifiedName, Type>();
        private readonly Stream _input;
        private readonly XmlDocument _doc;
        private XmlReader _reader;

        public event bedrock.ExceptionHandler OnError;

        public ElementStream(Stream input, XmlDocument doc)
        {
            _input = input;
            _doc = doc;
            AddFactory(new jabber.protocol.client.Factory());
        }

        public void AddFactory(IPacketTypes pf)
        {
            foreach (QnameType qt in pf.Types)
                _types[new XmlQualifiedName(qt.Name, qt.Namespace)] = qt.ElementType;
        }

        /// <summary>Reads up to the opening stream:stream element; false at the end of input.</summary>
        public bool ReadStreamStart()
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.CloseInput = false;
            _reader = XmlReader.Create(_input, settings);
            while (Read())
            {
                if (_reader.NodeType == XmlNodeType.Element)
                    return _reader.LocalName == "stream" && _reader.NamespaceURI == STREAM_NS;
            }
            return false;
        }

        /// <summary>Reads the next stanza; null when the stream ends.</summary>
        public XmlElement ReadElement()
        {
            while (Read())
            {
                if (_reader.NodeType == XmlNodeType.Element)
                    return Build();
                if (_reader.NodeType == XmlNodeType.EndElement)
                    return null;
            }
            return null;
        }

        /// <summary>Reports an error raised while a stanza was handled.</summary>
        public void RaiseError(Exception ex)
        {
            if (OnError != null)
                OnError(this, ex);
        }

        private bool Read()
        {
            try
            {
                return _reader.Read();
            }
            catch (XmlException e)
            {
                throw new xpnet.InvalidTokenException(e.Message, e);
            }
        }

        private XmlElement Build()
        {
            XmlElement elem;
            Type t;
            if (_types.TryGetValue(new XmlQualifiedName(_reader.LocalName, _reader.NamespaceURI), out t))
                elem = (XmlElement)Activator.CreateInstance(t, _reader.Prefix,
                    new XmlQualifiedName(_reader.LocalName, _reader.NamespaceURI), _doc);
            else
                elem = _doc.CreateElement(_reader.Prefix, _reader.LocalName, _reader.NamespaceURI);

            bool empty = _reader.IsEmptyElement;
            if (_reader.MoveToFirstAttribute())
            {
                do
                {
                    if (_reader.NamespaceURI == "http://www.w3.org/2000/xmlns/")
                        continue;
                    XmlAttribute a = _doc.CreateAttribute(_reader.Prefix, _reader.LocalName, _reader.NamespaceURI);
                    a.Value = _reader.Value;
                    elem.Attributes.Append(a);
                } while (_reader.MoveToNextAttribute());
                _reader.MoveToElement();
            }
            if (empty)
                return elem;

            while (Read())
            {
                switch (_reader.NodeType)
                {
                    case XmlNodeType.Element:
                        elem.AppendChild(Build());
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        elem.AppendChild(_doc.CreateTextNode(_reader.Value));
                        break;
                    case XmlNodeType.EndElement:
                        return elem;
                }
            }
            throw new EndOfStreamException("Stream ended inside <" + elem.Name + ">");
        }
    }
}
