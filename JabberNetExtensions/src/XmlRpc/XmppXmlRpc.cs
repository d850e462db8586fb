/*
 * Models the XEP-0009 XML-RPC payload carried in iq stanzas and turns received payloads into
 * events. XmppXmlRpc is the query element; HandleResponse and HandleMethodCall look in it for a
 * methodResponse or methodCall child and raise the matching event. The events are raised
 * synchronously on the caller's thread and carry the iq's id, so answers can be paired with
 * requests. XmppXmlRpcMethodCall and XmppXmlRpcMethodResponse build outgoing payloads through
 * XmlRpcValue and decode their params again each time they are read.
 */
using System;
using System.Collections;
using System.Xml;
using jabber;
using jabber.protocol;
using jabber.protocol.client;

namespace JabberNetExtensions.XmlRpc
{
    /// <summary>
    /// The &lt;query xmlns='jabber:iq:rpc'/&gt; element of XEP-0009, holding a methodCall or a methodResponse.
    /// </summary>
    public class XmppXmlRpc : Element
    {
        public const string RpcNS = "jabber:iq:rpc";

        public delegate void ReceivedResponse(object sender, XmppXmlRpcMethodResponseEventArgs e);

        public delegate void ReceivedFault(object sender, EventArgs e);

        public delegate void ReceivedMethodCall(object sender, XmppXmlRpcMethodCallReceivedEventArgs e);

        public event ReceivedResponse ReceivedResponseEvent;

        public event ReceivedFault ReceivedFaultEvent;

        public event ReceivedMethodCall ReceivedMethodCallEvent;

        public XmppXmlRpc(XmlDocument doc) : base("query", RpcNS, doc)
        {
        }

        public XmppXmlRpc(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        /// <summary>
        /// Raises ReceivedResponseEvent, or ReceivedFaultEvent for a fault, with the answer in the iq.
        /// </summary>
        public void HandleResponse(IQ iq)
        {
            // The as cast gives null both when there is no methodResponse child and when that
            // child isn't an XmppXmlRpcMethodResponse; in either case no event is raised.
            XmppXmlRpcMethodResponse response = this["methodResponse", RpcNS] as XmppXmlRpcMethodResponse;
            if (response == null)
                return;
            // FaultString is read before the branch and stays null for a normal answer.
            XmppXmlRpcMethodResponseEventArgs e = new XmppXmlRpcMethodResponseEventArgs(iq.ID, response.Values, response.FaultString);
            if (response.IsFault)
            {
                if (ReceivedFaultEvent != null)
                    ReceivedFaultEvent(this, e);
            }
            else if (ReceivedResponseEvent != null)
            {
                ReceivedResponseEvent(this, e);
            }
        }

        /// <summary>
        /// Raises ReceivedMethodCallEvent with the call in the iq.
        /// </summary>
        public void HandleMethodCall(IQ iq)
        {
            XmppXmlRpcMethodCall call = this["methodCall", RpcNS] as XmppXmlRpcMethodCall;
            // Nothing happens when the call is missing or nobody has subscribed; the sender's JID
            // and the iq id go along with the call.
            if (call != null && ReceivedMethodCallEvent != null)
                ReceivedMethodCallEvent(this, new XmppXmlRpcMethodCallReceivedEventArgs(iq.ID, iq.From, call.MethodName, call.Params));
        }
    }

    /// <summary>
    /// &lt;methodCall&gt;&lt;methodName/&gt;&lt;params/&gt;&lt;/methodCall&gt;
    /// </summary>
    public class XmppXmlRpcMethodCall : Element
    {
        public XmppXmlRpcMethodCall(XmlDocument doc, string methodName, IList paramS) : base("methodCall", XmppXmlRpc.RpcNS, doc)
        {
            AddChild("methodName", methodName);
            XmlElement ps = AddChild("params", null);
            // Each parameter becomes a param element in list order; a list with no items gives an
            // empty params element.
            foreach (object p in paramS)
                ps.AppendChild(XmlRpcValue.Param(doc, p));
        }

        public XmppXmlRpcMethodCall(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public string MethodName
        {
            // Whitespace around the method name is trimmed before it's returned.
            get { return this["methodName", XmppXmlRpc.RpcNS].InnerText.Trim(); }
        }

        public ArrayList Params
        {
            get { return XmlRpcValue.DecodeParams(this["params", XmppXmlRpc.RpcNS]); }
        }
    }

    /// <summary>
    /// &lt;methodResponse&gt; holding either params or a fault.
    /// </summary>
    public class XmppXmlRpcMethodResponse : Element
    {
        public XmppXmlRpcMethodResponse(XmlDocument doc, object value) : base("methodResponse", XmppXmlRpc.RpcNS, doc)
        {
            // One param holding the single result value.
            AddChild("params", null).AppendChild(XmlRpcValue.Param(doc, value));
        }

        public XmppXmlRpcMethodResponse(XmlDocument doc, int faultCode, string faultString) : base("methodResponse", XmppXmlRpc.RpcNS, doc)
        {
            // The fault is a struct of faultCode and faultString, written through the IDictionary
            // branch of XmlRpcValue.Encode; a null faultString is sent as an empty string.
            Hashtable fault = new Hashtable();
            fault["faultCode"] = faultCode;
            fault["faultString"] = faultString;
            AddChild("fault", null).AppendChild(XmlRpcValue.Encode(doc, fault));
        }

        public XmppXmlRpcMethodResponse(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public bool IsFault
        {
            // A response counts as a fault whenever it has a fault child, whatever else it holds.
            get { return this["fault", XmppXmlRpc.RpcNS] != null; }
        }

        /// <summary>The fault's faultString, or null when the response is no fault.</summary>
        public string FaultString
        {
            get
            {
                XmlElement fault = this["fault", XmppXmlRpc.RpcNS];
                if (fault == null)
                    return null;
                IDictionary f = XmlRpcValue.Decode(fault["value", XmppXmlRpc.RpcNS]) as IDictionary;
                // Prefers the struct's faultString; when the fault value isn't a struct or lacks
                // that member, the fault's whole text is returned.
                return f != null && f["faultString"] != null ? f["faultString"].ToString() : fault.InnerText;
            }
        }

        public ArrayList Values
        {
            // Decoded anew on each read, so each call returns a fresh ArrayList; a response
            // without params gives an empty list.
            get { return XmlRpcValue.DecodeParams(this["params", XmppXmlRpc.RpcNS]); }
        }
    }

    /// <summary>
    /// An answer to a call: its iq id and its values, or its fault text.
    /// </summary>
    public class XmppXmlRpcMethodResponseEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the constructor; the values list is the one passed in, held without copying.
        /// </summary>
        private string _id;
        private ArrayList _responseValues;
        private string _faultString;

        public XmppXmlRpcMethodResponseEventArgs(string id, ArrayList responseValues, string faultString)
        {
            _id = id;
            _responseValues = responseValues;
            _faultString = faultString;
        }

        public string Id
        {
            get { return _id; }
        }

        public ArrayList ResponseValues
        {
            get { return _responseValues; }
        }

        /// <summary>Null unless the answer is a fault.</summary>
        public string FaultString
        {
            get { return _faultString; }
        }
    }

    /// <summary>
    /// A call from the other side: iq id, sender, method name and parameters.
    /// </summary>
    public class XmppXmlRpcMethodCallReceivedEventArgs : EventArgs
    {
        private string _id;
        private JID _from;
        private string _methodName;
        private ArrayList _params;

        public XmppXmlRpcMethodCallReceivedEventArgs(string id, JID from, string methodName, ArrayList paramS)
        {
            _id = id;
            _from = from;
            _methodName = methodName;
            _params = paramS;
        }

        public string Id
        {
            get { return _id; }
        }

        public JID From
        {
            get { return _from; }
        }

        public string MethodName
        {
            get { return _methodName; }
        }

        public ArrayList Params
        {
            get { return _params; }
        }
    }
}
