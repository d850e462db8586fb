/*
 * Bridges the UCI proxy and the NotifyIcon. The proxy calls back into this class with connection,
 * service and call states, and each one is handed to the notifier, which processes it on its own
 * thread. Requests go the other way through the proxy: listing phones, dialing and hanging up.
 */
using System;
using System.Collections.Generic;
using Cyteren.Integration.Uci.V20;
using Cyteren.Integration.Uci.V20.Client;
using log4net;

namespace Cyteren.MS.Outlook.CallHandling
{
    /// <summary>
    /// The add-in's UCI client: talks to the tray client through a UciNetProxy and hands the
    /// service and call states it receives to the NotifyIcon.
    /// </summary>
    public class UciOutlookClient : UciNetProxyClientConnection, UciClientCommunicationCall
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(UciOutlookClient));

        private readonly NotifyIcon notifier;
        private readonly UciNetProxy proxy;

        public UciOutlookClient(NotifyIcon notifier)
        {
            this.notifier = notifier;
            // Linked before the proxy exists, so the notifier can place calls as soon as anything
            // arrives.
            notifier.Client = this;
            proxy = new UciNetProxy(this, "Cyteren.MS.Outlook.AddIn");
            // Reads the current service state once, and later changes arrive through
            // ReceiveServiceState.
            notifier.SetServiceAvailable(proxy.GetServiceState());
        }

        /// <summary>
        /// The tray client's phones; empty while it is not reachable.
        /// </summary>
        public List<string> GetPhoneIds()
        {
            try
            {
                // Copies the proxy's result into a new list, and a UciException gives an empty
                // list instead of an error.
                return new List<string>(proxy.GetPhoneIds());
            }
            catch (UciException e)
            {
                log.Debug("GetPhoneIds: not connected", e);
                return new List<string>();
            }
        }

        internal string PlaceCall(string number, string phoneId)
        {
            return proxy.PlaceCall(number, phoneId, null);
        }

        internal bool HangupCall(string callId)
        {
            return proxy.HangupCall(callId);
        }

        public void Close()
        {
            proxy.Close();
        }

        public void ReceiveConnectionState(bool connectionState)
        {
            // A lost connection marks the service unavailable. A restored one changes nothing
            // until a service state arrives.
            if (!connectionState)
            {
                notifier.SetServiceAvailable(false);
            }
        }

        public void ReceiveServiceState(bool serviceAvailable)
        {
            notifier.SetServiceAvailable(serviceAvailable);
        }

        public void Reset()
        {
            // A reset also reports the service as gone.
            notifier.SetServiceAvailable(false);
        }

        public void ReceiveCallState(IDictionary<string, object> callProperties)
        {
            // Copies the properties because the notifier may process them later on its UI thread,
            // apart from the caller's dictionary.
            notifier.ReceiveCallState(new Dictionary<string, object>(callProperties));
        }
    }
}
