using System.Net.Security;
using System.Net.Sockets;
using log4net;
using log4net.Config;
using JabberNetExtensions;
using jabber;
using jabber.client;
using JabberNetExtensions.XmlRpc;
using JabberNetExtensions.FileTransfer;
using jabber.protocol.client;
using jabber.protocol.iq;


namespace JabberNetExtensions.XmlRpc
{
    /// <summary>
    /// Interface for the XMPP XML-RPC server.  It provides methods to Startup and Shutdown the
    /// XMPP XML-RPC server, and also provides access to the XMPP connection.
    /// </summary>
    public interface IXmppXmlRpcServer
    {
        /// <summary>
        /// Attempts to close the connection to the XMPP server.
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Attempts to connect to the configured XMPP server and listen for
        /// RPC messages.
        /// </summary>
        void StartUp();

        /// <summary>
        /// Gets a ref to the underlying XMPP connection.
        /// </summary>
        XmppConnection XmppConnection
        {
            // Exposes the XMPP connection that StartUp and Shutdown work on.
            get;
        }
    }
}
