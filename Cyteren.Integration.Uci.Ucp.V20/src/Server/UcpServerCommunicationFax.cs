#region Using

using System.Collections.Generic;
using JabberNetExtensions.Xmpp;
using JabberNetExtensions.XmlRpc;

#endregion

namespace Cyteren.Integration.Uci.Ucp.V20.Server {
    /// <summary>
    /// Registry key and XML-RPC interface name; keep both values in step.
    /// </summary>
    [UcpService(Value = "ucp.v20.server.communication.fax")]
    [XmlRpcInterface(Value = "ucp.v20.server.communication.fax")]
    public interface UcpServerCommunicationFax {

        // server requests ------------------------------

        /// <summary>
        /// Sends a fax.
        /// </summary>
        /// <returns>the fax id</returns>
        string sendFax(string faxNumber, string faxId);

        /// <summary>
        /// Gets a fax state.
        /// </summary>
        /// <returns>the fax state</returns>
        IDictionary<string, object> getFaxState(string faxId);
    }
}
