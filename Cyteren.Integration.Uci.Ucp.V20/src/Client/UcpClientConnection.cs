/*
 * Declares the client connection service: one parameterless reset call returning a bool, named
 * identically by its service and XML-RPC attributes.
 */
#region Using

using JabberNetExtensions.Xmpp;
using JabberNetExtensions.XmlRpc;

#endregion

namespace Cyteren.Integration.Uci.Ucp.V20.Client {
    [XmlRpcInterface(Value = "ucp.v20.client.connection")]
    [UcpService(Value = "ucp.v20.client.connection")]
    public interface UcpClientConnection {

        // client requests with response requests ------------------------------

        bool reset();
    }
}
