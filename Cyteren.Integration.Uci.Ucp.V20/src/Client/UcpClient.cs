#region Using

using JabberNetExtensions.Xmpp;
using JabberNetExtensions.XmlRpc;

#endregion

namespace Cyteren.Integration.Uci.Ucp.V20.Client {
    /// <summary>
    /// All services a client provides to the telephony server.
    /// </summary>
    public interface UcpClient : UcpClientConnection, UcpClientCommunicationCall, UcpClientCommunicationFax {
    }
}
