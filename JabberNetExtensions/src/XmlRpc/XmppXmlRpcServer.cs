/*
 * Takes over XML-RPC method calls arriving on the connection and answers each one on a pool
 * thread. Answer looks up the processor for the method name, converts each parameter to the
 * processor's matching type and runs it. It then writes an iq result carrying the call's id back
 * to the sender; an unknown method or a failing processor gives a fault instead. StartUp must run
 * before any call is answered, and Shutdown undoes its two steps in reverse order.
 */
using System;
using System.Reflection;
using System.Threading;
using log4net;
using jabber.client;
using jabber.protocol.client;

namespace JabberNetExtensions.XmlRpc
{
    /// <summary>
    /// Answers XML-RPC calls from other JIDs with the processors of XmlRpcProcessorRegistry.DEFAULT_REGISTRY.
    /// Each call runs on the thread pool, so the thread reading the stream stays free for the
    /// answers to calls that a handler makes itself.
    /// </summary>
    public class XmppXmlRpcServer : IXmppXmlRpcServer
    {
        public static ILog log = LogManager.GetLogger(typeof(XmppXmlRpcServer));

        /// <summary>
        /// Fault codes sent back: 1 when no processor is registered for the name, 2 when converting
        /// or executing failed.
        /// </summary>
        private const int FAULT_UNKNOWN_METHOD = 1;
        private const int FAULT_EXCEPTION = 2;

        private XmppConnection _xmppConnection;

        public XmppXmlRpcServer(XmppConnection connection)
        {
            _xmppConnection = connection;
        }

        public XmppConnection XmppConnection
        {
            get { return _xmppConnection; }
        }

        public void StartUp()
        {
            _xmppConnection.XmlRpcServerMode = true;
            _xmppConnection.ReceivedMethodCallEvent += XmppConnection_ReceivedMethodCallEvent;
        }

        public void Shutdown()
        {
            _xmppConnection.ReceivedMethodCallEvent -= XmppConnection_ReceivedMethodCallEvent;
            _xmppConnection.XmlRpcServerMode = false;
        }

        private void XmppConnection_ReceivedMethodCallEvent(object sender, XmppXmlRpcMethodCallReceivedEventArgs e)
        {
            // As each call runs on its own pool thread, answers may go out in any order; the
            // caller matches them by iq id.
            ThreadPool.QueueUserWorkItem(delegate { Answer(e); });
        }

        private void Answer(XmppXmlRpcMethodCallReceivedEventArgs e)
        {
            try
            {
                JabberClient client = _xmppConnection.Connection;
                XmppXmlRpcMethodResponse response;
                IXmlRpcProcessor processor = XmlRpcProcessorRegistry.DEFAULT_REGISTRY.GetProcessor(e.MethodName);
                if (processor == null)
                {
                    response = new XmppXmlRpcMethodResponse(client.Document, FAULT_UNKNOWN_METHOD, "Unknown method " + e.MethodName);
                }
                else
                {
                    try
                    {
                        Type[] types = processor.ParameterTypes;
                        object[] args = new object[e.Params.Count];
                        // The argument count follows the call, not the processor: with three
                        // parameters and two types, the third is converted to object.
                        for (int i = 0; i < args.Length; i++)
                            args[i] = XmlRpcValue.Convert(e.Params[i], i < types.Length ? types[i] : typeof(object));
                        response = new XmppXmlRpcMethodResponse(client.Document, processor.Execute(args));
                    }
                    catch (Exception ex)
                    {
                        // Unwraps the TargetInvocationException that reflective invocation throws,
                        // so the fault text is the handler's own message.
                        if (ex is TargetInvocationException && ex.InnerException != null)
                            ex = ex.InnerException;
                        log.Error("XML-RPC method " + e.MethodName + " failed", ex);
                        response = new XmppXmlRpcMethodResponse(client.Document, FAULT_EXCEPTION, ex.Message);
                    }
                }
                IQ iq = new IQ(client.Document);
                iq.Type = IQType.result;
                // Echoing the call's id and sender lets the caller's waiting CallMethod find this
                // answer.
                iq.ID = e.Id;
                iq.To = e.From;
                XmppXmlRpc query = new XmppXmlRpc(client.Document);
                query.AppendChild(response);
                iq.AppendChild(query);
                client.Write(iq);
            }
            catch (Exception ex)
            {
                // Any failure here, such as a null Connection or a failed write, is only logged,
                // and the caller gets no answer.
                log.Error("Could not answer " + e.MethodName, ex);
            }
        }
    }
}
