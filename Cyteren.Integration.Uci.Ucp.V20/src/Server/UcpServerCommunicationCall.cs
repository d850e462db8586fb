#region Using

using System.Collections.Generic;
using JabberNetExtensions.Xmpp;
using JabberNetExtensions.XmlRpc;

#endregion

namespace Cyteren.Integration.Uci.Ucp.V20.Server {
    /// <summary>
    /// Service name used as the registry key and the XML-RPC interface name; both must match.
    /// </summary>
    [UcpService(Value = "ucp.v20.server.communication.call")]
    [XmlRpcInterface(Value = "ucp.v20.server.communication.call")]
    public interface UcpServerCommunicationCall {

        // server requests with response requests ------------------------------

        /// <summary>
        /// Gets the phone ids.
        /// </summary>
        /// <returns>the phone ids</returns>
        IList<string> getPhoneIds();

        /// <summary>
        /// Gets the call ids.
        /// </summary>
        /// <returns>the call ids</returns>
        IList<string> getCallIds();

        /// <summary>
        /// Gets the call state.
        /// </summary>
        /// <returns>the call state</returns>
        IDictionary<string, object> getCallState(string callId);

        // server requests -----------------------------------------------------

        /// <summary>
        /// Places a phone call.
        /// </summary>
        /// <returns>the call id</returns>
        string placeCall(string phoneNumber, string phoneId, string callId);

        /// <summary>
        /// Hangs up a phone call.
        /// </summary>
        /// <returns>indicator if the hangup was succesfull (still in progress)</returns>
        bool hangupCall(string callId);
    }
}
