#region Using

using System.Collections.Generic;
using JabberNetExtensions.Xmpp;
using JabberNetExtensions.XmlRpc;

#endregion

namespace Cyteren.Integration.Uci.Ucp.V20.Client {
    /// <summary>
    /// Service name and XML-RPC interface name must stay identical, since names reported via
    /// setProvidedServices are mapped back to interfaces by this value.
    /// </summary>
    [UcpService(Value = "ucp.v20.client.communication.call")]
    [XmlRpcInterface(Value = "ucp.v20.client.communication.call")]
    public interface UcpClientCommunicationCall {

        // client requests with response requests ------------------------------

        /// <summary>
        /// Sends a call state to the omsserver.
        /// </summary>
        /// <param name="callProperties">the call properties</param>
        /// <returns>indicator if the request was successful</returns>
        bool receiveCallState(IDictionary<string, object> callProperties);
    }
}
