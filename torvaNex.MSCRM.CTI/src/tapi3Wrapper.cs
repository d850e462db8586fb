/*
 * Wraps a TAPI 3 session. The constructor initializes it and hooks tapi_Event; SetLine picks an
 * address by name and registers for its call notifications; CallAPhonenumber dials over that
 * address. Call state changes arrive in tapi_Event and are passed on through myTapiEvent as a
 * torvanexCallState with a number. Dialing needs a line that SetLine has found, since line stays
 * null until then.
 */
using System;
using TAPI3Lib;

namespace torvaNex.MSCRM.CTI
{
    /// <summary>
    /// Telefonquelle über eine TAPI-3-Leitung: meldet deren Anrufzustände als myTapiEvent und wählt über sie.
    /// </summary>
    class tapi3Wrapper
    {
        public event CallDelegate myTapiEvent;

        /// <summary>
        /// Name der überwachten Leitung; null, solange SetLine keine Leitung dieses Namens gefunden hat
        /// </summary>
        public string activeLineName = null;

        private TAPIClass tapi;
        private ITAddress line;

        public tapi3Wrapper()
        {
            tapi = new TAPIClass();
            tapi.Initialize();
            // Only call notification and call state events are delivered to tapi_Event.
            tapi.EventFilter = (int)(TAPI_EVENT.TE_CALLNOTIFICATION | TAPI_EVENT.TE_CALLSTATE);
            tapi.ITTAPIEventNotification_Event_Event += new ITTAPIEventNotification_EventEventHandler(tapi_Event);
        }

        public void SetLine(string LineName)
        {
            ITCollection addresses = tapi.Addresses;
            // TAPI collections start at index 1. The first address with a matching name wins; with
            // no match, line and activeLineName stay unchanged.
            for (int i = 1; i <= addresses.Count; i++)
            {
                ITAddress address = (ITAddress)addresses[i];
                if (address.AddressName == LineName)
                {
                    line = address;
                    activeLineName = address.AddressName;
                    tapi.RegisterCallNotifications(address, true, true, TapiConstants.TAPIMEDIATYPE_AUDIO, 1);
                    return;
                }
            }
        }

        public void CallAPhonenumber(string Number)
        {
            ITBasicCallControl call = line.CreateCall(Number, TapiConstants.LINEADDRESSTYPE_PHONENUMBER, TapiConstants.TAPIMEDIATYPE_AUDIO);
            call.Connect(false);
        }

        private void tapi_Event(TAPI_EVENT TapiEvent, object pEvent)
        {
            // Call notifications pass the filter but are ignored here. Nothing is raised while no
            // handler is subscribed.
            if (TapiEvent != TAPI_EVENT.TE_CALLSTATE || myTapiEvent == null)
                return;
            ITCallStateEvent callState = (ITCallStateEvent)pEvent;
            switch (callState.State)
            {
                // An offered call carries the caller's number, and an outgoing call in progress
                // carries the dialed number. Connected and disconnected pass an empty number, and
                // all other states raise nothing.
                case CALL_STATE.CS_OFFERING:
                    myTapiEvent(torvanexCallState.Incoming, callState.Call.get_CallInfoString(CALLINFO_STRING.CIS_CALLERIDNUMBER));
                    break;
                case CALL_STATE.CS_INPROGRESS:
                    myTapiEvent(torvanexCallState.Outgoing, callState.Call.get_CallInfoString(CALLINFO_STRING.CIS_CALLEDIDNUMBER));
                    break;
                case CALL_STATE.CS_CONNECTED:
                    myTapiEvent(torvanexCallState.InProgress, "");
                    break;
                case CALL_STATE.CS_DISCONNECTED:
                    myTapiEvent(torvanexCallState.Disconnected, "");
                    break;
            }
        }
    }
}
