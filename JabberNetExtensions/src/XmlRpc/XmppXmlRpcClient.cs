/*
 * Sends XML-RPC method calls as iq set stanzas over the connection's JabberClient and gives each
 * answer, matched by iq id, to the thread waiting for it. CallMethod registers a PendingCall under
 * the id that Send returns and then blocks. Answered is reached through the connection's response
 * and fault events once Open has attached the handlers; it stores the answer and wakes that
 * thread. CreateRpcProxy returns a remoting proxy that routes interface calls through CallMethod,
 * and it also sets the JID used by the calls that take no JID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using log4net;
using jabber;
using jabber.client;
using jabber.protocol.client;
using JabberNetExtensions.FileTransfer;
using JabberNetExtensions.Xmpp;

namespace JabberNetExtensions.XmlRpc
{
    /// <summary>
    /// Calls XML-RPC methods (XEP-0009) on another JID over the XMPP connection and waits for the answer.
    /// </summary>
    public class XmppXmlRpcClient : IXmppXmlRpcClient
    {
        public static ILog log = LogManager.GetLogger(typeof(XmppXmlRpcClient));

        /// <summary>
        /// Raised for every response the connection reports, after Answered has run, whether or not
        /// a call is waiting for it; faults are not passed on.
        /// </summary>
        public delegate void ReceivedResponse(object sender, XmppXmlRpcMethodResponseEventArgs e);

        public event ReceivedResponse ReceivedResponseEvent;

        private XmppConnection _xmppConnection;
        private XmlRpcTransportJid _transportJid;
        /// <summary>
        /// Maps the iq id of each waiting CallMethod call to its PendingCall. It is only touched
        /// under a lock on itself, and CallMethod's finally block removes each entry.
        /// </summary>
        private Dictionary<string, PendingCall> _pending = new Dictionary<string, PendingCall>();

        private class PendingCall
        {
            /// <summary>
            /// Set by Answered only after Response is stored, so a waiter that wakes can read
            /// Response.
            /// </summary>
            public ManualResetEvent Done = new ManualResetEvent(false);
            public XmppXmlRpcMethodResponseEventArgs Response;
        }

        public XmppXmlRpcClient(XmppConnection connection)
        {
            _xmppConnection = connection;
        }

        public XmppConnection XmppConnection
        {
            get { return _xmppConnection; }
        }

        public void Open()
        {
            // Without these handlers no answer reaches Answered, and every CallMethod waits out
            // its timeout.
            _xmppConnection.ReceivedResponseEvent += XmppConnection_ReceivedResponseEvent;
            _xmppConnection.ReceivedFaultEvent += XmppConnection_ReceivedFaultEvent;
        }

        public void Close()
        {
            _xmppConnection.ReceivedResponseEvent -= XmppConnection_ReceivedResponseEvent;
            _xmppConnection.ReceivedFaultEvent -= XmppConnection_ReceivedFaultEvent;
        }

        /// <summary>
        /// Returns an object implementing I whose every call is sent as "&lt;XmlRpcInterface&gt;.&lt;method&gt;" to the JID.
        /// </summary>
        public I CreateRpcProxy<I>(XmlRpcTransportJid transportJid)
        {
            // Each call moves the target of CallMethod(name, params) and CallMethodAsync to this
            // JID, while proxies created earlier keep their own.
            _transportJid = transportJid;
            return (I)new RpcProxy(typeof(I), this, transportJid).GetTransparentProxy();
        }

        /// <summary>
        /// Calls the method on the JID of the last proxy created.
        /// </summary>
        public ArrayList CallMethod(string methodName, ArrayList paramS)
        {
            return CallMethod(methodName, paramS, _transportJid.Jid, Timeout.DEFAULT_CALL_TIMEOUT);
        }

        public void CallMethodAsync(string methodName, ArrayList paramS)
        {
            // Nothing is registered in _pending, so the answer is seen only through
            // ReceivedResponseEvent.
            Send(methodName, paramS, _transportJid.Jid);
        }

        /// <summary>
        /// Sends the call and waits up to timeout ms (0: no limit) for its answer.
        /// </summary>
        public ArrayList CallMethod(string methodName, ArrayList paramS, JID to, long timeout)
        {
            PendingCall call = new PendingCall();
            string id = null;
            try
            {
                // Send and registration hold the same lock that Answered takes. An answer arriving
                // before _pending[id] is set therefore waits for the lock and then finds the call,
                // instead of being dropped.
                lock (_pending)
                {
                    id = Send(methodName, paramS, to);
                    _pending[id] = call;
                }
                // A timeout of 0 waits without limit; 30000 waits 30 seconds before throwing.
                if (!call.Done.WaitOne(timeout == 0 ? System.Threading.Timeout.Infinite : (int)timeout))
                    throw new XmppXmlRpcException("No answer to " + methodName + " within " + timeout + " ms");
            }
            finally
            {
                lock (_pending)
                {
                    // id is null only when Send threw, in which case nothing was registered. Once
                    // the entry is removed, a late answer to a timed-out call is ignored.
                    if (id != null)
                        _pending.Remove(id);
                }
            }
            // Response is set at this point, as WaitOne returned true only after Answered stored
            // it; a non-null FaultString turns the answer into an exception.
            if (call.Response.FaultString != null)
                throw new XmppXmlRpcException(methodName + ": " + call.Response.FaultString);
            return call.Response.ResponseValues;
        }

        /// <summary>
        /// Sends the file to the JID by stream initiation (XEP-0096) over an in-band bytestream
        /// (XEP-0047), the file's description holding the id.
        /// </summary>
        public bool SendFile(string path, JID to, string id)
        {
            try
            {
                // Connected throws when the client is not authenticated; that and any FileSender
                // failure end up as false.
                return new FileSender(Connected(), to).Send(path, id, (int)Timeout.DEFAULT_CALL_TIMEOUT);
            }
            catch (Exception e)
            {
                log.Error("Could not send file " + path, e);
                return false;
            }
        }

        private JabberClient Connected()
        {
            JabberClient client = _xmppConnection.Connection;
            if (client == null || !client.IsAuthenticated)
                throw new XmppXmlRpcException("Not connected to the XMPP server");
            return client;
        }

        private string Send(string methodName, ArrayList paramS, JID to)
        {
            JabberClient client = Connected();
            // Builds an iq of type set addressed to the target JID, holding the XmppXmlRpc query
            // with the method call, all in the client's document.
            IQ iq = new IQ(client.Document);
            iq.Type = IQType.set;
            iq.To = to;
            XmppXmlRpc query = new XmppXmlRpc(client.Document);
            query.AppendChild(new XmppXmlRpcMethodCall(client.Document, methodName, paramS));
            iq.AppendChild(query);
            try
            {
                client.Write(iq);
            }
            catch (Exception e)
            {
                throw new XmppXmlRpcException("Could not send " + methodName + ": " + e.Message);
            }
            // The answer carries this id back, and it is the key in _pending.
            return iq.ID;
        }

        private void Answered(XmppXmlRpcMethodResponseEventArgs e)
        {
            PendingCall call;
            lock (_pending)
            {
                // Answers to CallMethodAsync calls, or to calls that already timed out, are
                // dropped here.
                if (!_pending.TryGetValue(e.Id, out call))
                    return;
            }
            call.Response = e;
            call.Done.Set();
        }

        private void XmppConnection_ReceivedResponseEvent(object sender, XmppXmlRpcMethodResponseEventArgs e)
        {
            Answered(e);
            if (ReceivedResponseEvent != null)
                ReceivedResponseEvent(this, e);
        }

        private void XmppConnection_ReceivedFaultEvent(object sender, EventArgs e)
        {
            // The fault arguments are cast to the response type, so a fault wakes its caller by Id
            // just as a response does.
            Answered((XmppXmlRpcMethodResponseEventArgs)e);
        }

        /// <summary>
        /// Turns each call on the interface into an XML-RPC call and its answer into the declared type.
        /// </summary>
        private class RpcProxy : RealProxy
        {
            private XmppXmlRpcClient _client;
            private XmlRpcTransportJid _transportJid;

            public RpcProxy(Type type, XmppXmlRpcClient client, XmlRpcTransportJid transportJid) : base(type)
            {
                _client = client;
                _transportJid = transportJid;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                MethodInfo method = (MethodInfo)call.MethodBase;
                try
                {
                    // Both attributes are read from the interface that declares the method. An
                    // interface marked with Value "Phone" sends Dial as "Phone.Dial", and without
                    // a Timeout attribute the default call timeout applies.
                    XmlRpcInterface rpc = (XmlRpcInterface)Attribute.GetCustomAttribute(method.DeclaringType, typeof(XmlRpcInterface));
                    Timeout timeout = (Timeout)Attribute.GetCustomAttribute(method.DeclaringType, typeof(Timeout));
                    ArrayList values = _client.CallMethod(rpc.Value + "." + method.Name, new ArrayList(call.Args), _transportJid.Jid,
                                                          timeout == null ? Timeout.DEFAULT_CALL_TIMEOUT : timeout.Value);
                    // Only the first returned value is converted to the method's return type; an
                    // empty answer converts null.
                    object result = XmlRpcValue.Convert(values.Count > 0 ? values[0] : null, method.ReturnType);
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (Exception e)
                {
                    // A ReturnMessage holding the exception makes the proxy throw it at the caller
                    // of the interface method.
                    return new ReturnMessage(e, call);
                }
            }
        }
    }
}
