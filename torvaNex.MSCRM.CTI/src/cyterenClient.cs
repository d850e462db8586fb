/*
 * Turns UCI V20 client callbacks into the application's call events. The proxy created in the
 * constructor takes this instance as its callback target; ReceiveCallState maps each reported
 * state to a torvanexCallState and a number, then raises myCyterenEvent. PlaceCall dials through
 * the same proxy and stores success or a caught UciException in serviceState. ReceiveServiceState
 * overwrites that same flag, so the last writer wins. The Reset and fax callbacks have empty
 * bodies.
 */
using System;
using System.Collections.Generic;
using Cyteren.Integration.Uci.V20;
using Cyteren.Integration.Uci.V20.Client;

namespace torvaNex.MSCRM.CTI
{
    /// <summary>
    /// Telefonquelle über den CYTEREN-Client (UCI V20): meldet dessen Anrufzustände als
    /// myCyterenEvent und wählt über ihn.
    /// </summary>
    class cyterenClient : UciClient
    {
        /// <summary>
        /// Raised with an empty number for CONNECTED and HANGUP, because only RINGING and
        /// PROCEEDING read a number property.
        /// </summary>
        public event CallDelegate myCyterenEvent;

        private UciNetProxy proxy;
        /// <summary>
        /// Starts true, so ServiceState reports available before any dial attempt or service
        /// report.
        /// </summary>
        private bool serviceState = true;

        /// <summary>
        /// Verbindet sich sofort mit dem CYTEREN-Client; der Proxy versucht es danach alle 10 Sekunden erneut.
        /// </summary>
        public cyterenClient()
        {
            proxy = new UciNetProxy(this, "torvaNex.MSCRM.CTI");
        }

        /// <summary>
        /// true, wenn der CYTEREN-Client diese Anwendung angenommen hat
        /// </summary>
        public bool AttachClient()
        {
            return proxy.GetConnectionState();
        }

        /// <summary>
        /// false, wenn das letzte Wählen fehlschlug oder der Dienst nicht verfügbar ist
        /// </summary>
        public bool ServiceState
        {
            get { return serviceState; }
        }

        public void PlaceCall(string Number)
        {
            try
            {
                // Only UciException is caught; any other exception reaches the caller and leaves
                // serviceState unchanged.
                proxy.PlaceCall(Number, "", "");
                serviceState = true;
            }
            catch (UciException Exc)
            {
                Console.WriteLine("PlaceCall: " + Exc.Message);
                serviceState = false;
            }
        }

        public void Exit()
        {
            proxy.Close();
        }

        public void ReceiveCallState(IDictionary<string, object> callProperties)
        {
            torvanexCallState state;
            string number = "";
            // Example: state "RINGING" with callerNumber "030111222" raises Incoming with
            // "030111222". A missing or unlisted state returns without raising an event.
            switch (Property(callProperties, "state"))
            {
                case "RINGING":
                    state = torvanexCallState.Incoming;
                    number = Property(callProperties, "callerNumber");
                    break;
                case "PROCEEDING":
                    state = torvanexCallState.Outgoing;
                    number = Property(callProperties, "calledNumber");
                    break;
                case "CONNECTED":
                    state = torvanexCallState.InProgress;
                    break;
                case "HANGUP":
                    state = torvanexCallState.Disconnected;
                    break;
                default:
                    return;
            }
            if (myCyterenEvent != null)
                myCyterenEvent(state, number);
        }

        public void ReceiveServiceState(bool serviceAvailable)
        {
            serviceState = serviceAvailable;
        }

        public void Reset()
        {
        }

        public void ReceiveFaxState(IDictionary<string, object> faxProperties)
        {
        }

        /// <summary>
        /// Returns "" for a missing key or a null value, so the state switch falls to default and
        /// numbers passed on are never null.
        /// </summary>
        private static string Property(IDictionary<string, object> callProperties, string Key)
        {
            object value;
            if (callProperties.TryGetValue(Key, out value) && value != null)
                return value.ToString();
            return "";
        }
    }
}
