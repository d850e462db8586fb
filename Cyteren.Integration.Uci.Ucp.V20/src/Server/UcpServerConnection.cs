#region Using

using System.Collections.Generic;
using JabberNetExtensions.Xmpp;
using JabberNetExtensions.XmlRpc;

#endregion

namespace Cyteren.Integration.Uci.Ucp.V20.Server {
    /// <summary>
    /// Registry key and XML-RPC name; clients report services using names of this form.
    /// </summary>
    [XmlRpcInterface(Value = "ucp.v20.server.connection")]
    [UcpService(Value = "ucp.v20.server.connection")]
    public interface UcpServerConnection {

        // server requests with response requests ------------------------------

        /// <summary>
        /// Handles the login request.
        /// </summary>
        /// <returns>indicates whether the login was successfull (still in progress)</returns>
        bool login();

        /// <summary>
        /// Handles the logout request.
        /// </summary>
        /// <returns>indicates whether the logout was successfull (still in progress)</returns>
        bool logout();

        /// <summary>
        /// Handles the probe request.
        /// </summary>
        /// <returns>indicates whether the connection is still alive</returns>
        bool probe();

        /// <summary>
        /// Sets the services that are provided by the client.
        /// </summary>
        /// <returns>indicates whether the client that services could be proccessed</returns>
        bool setProvidedServices(IList<string> serviceNames);
    }

}
