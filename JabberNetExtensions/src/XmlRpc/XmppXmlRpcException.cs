using System;
using System.Runtime.Serialization;

namespace JabberNetExtensions.XmlRpc
{
    /// <summary>
    /// An XML-RPC call over XMPP failed: no connection, a fault from the other side or no answer in time.
    /// Serializable, as Mono's remoting proxy serializes the exception it passes on to the caller.
    /// </summary>
    [Serializable]
    public class XmppXmlRpcException : Exception
    {
        public XmppXmlRpcException(string message) : base(message)
        {
        }

        protected XmppXmlRpcException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The text of an iq error or a login error.
    /// </summary>
    public class IqErrorEventArgs : EventArgs
    {
        private string _message;

        public IqErrorEventArgs(string message)
        {
            _message = message;
        }

        public string Message
        {
            get { return _message; }
        }
    }
}
