#region Using

using JabberNetExtensions.Xmpp;
using JabberNetExtensions.XmlRpc;

#endregion

namespace Cyteren.Integration.Uci.Ucp.V20.Server {
    /// <summary>
    /// All services of the telephony server; each call keeps the XML-RPC name of the interface
    /// that declares it.
    /// </summary>
    public interface UcpServer : UcpServerConnection, UcpServerCommunicationCall, UcpServerCommunicationFax {
    }
}
