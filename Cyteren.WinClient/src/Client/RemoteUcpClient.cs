/*
 * Turns the server's calls into ordinary .NET events that run synchronously on the calling thread.
 * The call and fax handlers wrap the received properties in event args, and the connection handler
 * passes only EventArgs.Empty. A handler with no subscribers still answers true.
 */
using System;
using System.Collections.Generic;
using Cyteren.Integration.Uci.Ucp.V20.Client;
using Cyteren.WinClient.StateMashine.Context;

namespace Cyteren.WinClient.Client
{
    // The callbacks the telephony server calls on this client over XML-RPC. Each raises its event
    // and answers true.

    internal class RemoteUcpClientCommunicationCall : UcpClientCommunicationCall
    {
        public event ReceivedCallState ReceivedCallStateEvent;

        public bool receiveCallState(IDictionary<string, object> callProperties)
        {
            if (ReceivedCallStateEvent != null)
            {
                ReceivedCallStateEvent(this, new ReceivedCallStateEventArgs(callProperties));
            }
            return true;
        }
    }

    internal class RemoteUcpClientCommunicationFax : UcpClientCommunicationFax
    {
        public event ReceivedFaxState ReceivedFaxStateEvent;

        public bool receiveFaxState(IDictionary<string, object> faxProperties)
        {
            if (ReceivedFaxStateEvent != null)
            {
                // The fax state is copied into a new Dictionary because ReceivedFaxStateEventArgs
                // takes a concrete Dictionary, while the call state is passed on as the same
                // object it arrived as.
                ReceivedFaxStateEvent(this, new ReceivedFaxStateEventArgs(new Dictionary<string, object>(faxProperties)));
            }
            return true;
        }
    }

    internal class RemoteUcpClientConnection : UcpClientConnection
    {
        public event EventHandler ReceivedResetEvent;

        public bool reset()
        {
            if (ReceivedResetEvent != null)
            {
                ReceivedResetEvent(this, EventArgs.Empty);
            }
            return true;
        }
    }
}
