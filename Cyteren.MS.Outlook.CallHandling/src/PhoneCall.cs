/*
 * Holds one call's id, other-party number, direction and state, which NotifyIcon fills in. The
 * call can ask the tray client, through the shared UciOutlookClient, to hang it up.
 */
using System;
using Cyteren.Integration.Uci.V20;
using log4net;

namespace Cyteren.MS.Outlook.CallHandling
{
    /// <summary>
    /// One call of the user's phone as the tray client reports it.
    /// </summary>
    public class PhoneCall
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PhoneCall));

        /// <summary>
        /// A new call starts at call_none, the enum's default value.
        /// </summary>
        public enum CallStates
        {
            call_none,
            call_ringing,
            call_proceeding,
            call_connected,
            call_clearconnection,
            HangingUp,
            Ended
        }

        /// <summary>
        /// Inbound is the enum's default, so a call counts as inbound until a state sets its
        /// direction.
        /// </summary>
        public enum CallBounds
        {
            Inbound,
            Outbound,
            Unknown
        }

        private readonly UciOutlookClient client;

        internal PhoneCall(UciOutlookClient client, string callId)
        {
            this.client = client;
            CallId = callId;
        }

        public string CallId { get; private set; }

        /// <summary>
        /// The other party's number.
        /// </summary>
        public string NummerGegenstelle { get; internal set; }

        public bool IsIntern { get; internal set; }
        public CallBounds CallBound { get; internal set; }
        public CallStates CallState { get; internal set; }

        /// <summary>
        /// True once the call was connected.
        /// </summary>
        internal bool WasConnected;

        public void HangUp()
        {
            try
            {
                // The bool that HangupCall returns is ignored, and only UciException is caught and
                // logged.
                client.HangupCall(CallId);
            }
            catch (UciException e)
            {
                log.Error("HangUp: Error", e);
            }
        }
    }
}
