#region Using

using System.Collections.Generic;
using JabberNetExtensions.Xmpp;
using JabberNetExtensions.XmlRpc;

#endregion

namespace Cyteren.Integration.Uci.Ucp.V20.Client {
    /// <summary>
    /// Keep both attribute values equal; the service name is what UcpServices uses to look this
    /// interface up.
    /// </summary>
    [UcpService(Value = "ucp.v20.client.communication.fax")]
    [XmlRpcInterface(Value = "ucp.v20.client.communication.fax")]
    public interface UcpClientCommunicationFax {

        // client requests with response requests ------------------------------

        /// <summary>
        /// Sends a fax state to the omsserver.
        /// </summary>
        /// <returns>indicator if the request was successful</returns>
        bool receiveFaxState(IDictionary<string, object> faxProperties);
    }
}
