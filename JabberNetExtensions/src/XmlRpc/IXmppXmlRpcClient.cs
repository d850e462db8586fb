using System.Collections;
using JabberNetExtensions;
using jabber;
using JabberNetExtensions.XmlRpc;
using JabberNetExtensions.FileTransfer;
using jabber.protocol.client;
using jabber.protocol.iq;

namespace JabberNetExtensions.XmlRpc
{
    /// <summary>
    /// Debug interface for the XmppXmlRpc class.
    /// </summary>
    public interface IXmppXmlRpcClient
    {
        /// <summary>
        /// Call to the XmppXmlRpcServer.
        /// </summary>
        /// <param name="methodName">The Method to call.</param>
        /// <param name="paramS">The parameters to used in the method.</param>
        ArrayList CallMethod(string methodName, ArrayList paramS);

        /// <summary>
        /// This returns nothing, so the response can only arrive through ReceivedResponseEvent.
        /// </summary>
        void CallMethodAsync(string methodName, ArrayList paramS);

        /// <summary>
        /// Close the connection.
        /// </summary>
        void Close();

        /// <summary>
        /// Open the connection.
        /// </summary>
        void Open();

        /// <summary>
        /// Occurs when a method response was received.
        /// </summary>
        event XmppXmlRpcClient.ReceivedResponse ReceivedResponseEvent;

        /// <summary>
        /// Gets a reference to the XMPP connection.
        /// </summary>
        XmppConnection XmppConnection
        {
            get;
        }
    }
}
