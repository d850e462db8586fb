using System;

namespace JabberNetExtensions.XmlRpc
{
    /// <summary>
    /// An XML-RPC call over XMPP failed: no connection, a fault from the other side or no answer in time.
    /// </summary>
    public class XmppXmlRpcException : Exception
    {
        public XmppXmlRpcException(string message) : base(message)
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
