/*
 * Turns the call states the UCI client reports into the add-in's call model and UI. OnUi moves the
 * client's events onto the thread that built the notifier. There CallStateReceived keeps a
 * PhoneCall per call id in calls, tracks MainCall, opens one CallPopup per call and records
 * inbound calls and final states in the redial list. Each handled change ends in a
 * GeneralCallHandler event, which the add-in uses to update its toolbars. Client must be set
 * before PlaceCall, or a new PhoneCall, can reach the service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Cyteren.Integration.Uci.V20;
using Cyteren.MS.Outlook.CommonOutlook;
using Cyteren.MS.Outlook.Config;
using log4net;

namespace Cyteren.MS.Outlook.CallHandling
{
    /// <summary>
    /// Receives the trimmed clipboard text from the tray menu's Call from here item.
    /// </summary>
    public delegate void PlaceCallFromHereEventHandler(string numberToDial);

    /// <summary>
    /// The add-in's call notifier: keeps the calls the tray client reports, shows a CallPopup per
    /// call, keeps the redial list's call states, places calls on the chosen phone and shows a tray
    /// icon whose "Call from here" dials the number on the clipboard. Everything runs on the thread
    /// that created it (the add-in's UI thread).
    /// </summary>
    public class NotifyIcon
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(NotifyIcon));

        /// <summary>
        /// An invisible control that serves only as the marshalling target for OnUi.
        /// </summary>
        private readonly Control ui = new Control();
        private readonly System.Windows.Forms.NotifyIcon trayIcon = new System.Windows.Forms.NotifyIcon();
        /// <summary>
        /// Calls that have not hung up yet, keyed by the UCI call id.
        /// </summary>
        private readonly Dictionary<string, PhoneCall> calls = new Dictionary<string, PhoneCall>();
        /// <summary>
        /// One pop-up per call. An entry is removed when its form closes, which can happen after
        /// the call has left calls.
        /// </summary>
        private readonly Dictionary<PhoneCall, CallPopup> popups = new Dictionary<PhoneCall, CallPopup>();
        private bool serviceAvailable;

        /// <summary>
        /// Set by the UciOutlookClient constructor, and used by PlaceCall and by every PhoneCall
        /// created here.
        /// </summary>
        internal UciOutlookClient Client;

        public event PlaceCallFromHereEventHandler PlaceCallFromHereHandler;

        public NotifyIcon()
        {
            // Reading Handle creates the window on this thread, so later InvokeRequired and
            // BeginInvoke marshal to it. Without a handle, InvokeRequired would report false from
            // any thread.
            IntPtr handle = ui.Handle;
            trayIcon.Icon = SystemIcons.Information;
            trayIcon.Text = "CYTEREN MS Outlook Connector";
            trayIcon.ContextMenu = new ContextMenu(new MenuItem[] {
                new MenuItem("Call from here", delegate
                {
                    // Does nothing when no one has subscribed or the clipboard holds no text.
                    // Otherwise surrounding whitespace is trimmed before dialing.
                    if (PlaceCallFromHereHandler != null && Clipboard.ContainsText())
                        PlaceCallFromHereHandler(Clipboard.GetText().Trim());
                }) });
            trayIcon.Visible = true;
        }

        /// <summary>
        /// The call shown on the toolbars: the latest call that has not ended, or null.
        /// </summary>
        public PhoneCall MainCall { get; private set; }

        /// <summary>
        /// The phone the calls are placed on ("" for the tray client's default phone).
        /// </summary>
        public string MainPhone { get; set; }

        public bool ServiceAvailable
        {
            get { return serviceAvailable; }
        }

        public bool ShuttingDown { get; set; }

        /// <summary>
        /// Places a call to the number and returns its call id, or null when it failed.
        /// </summary>
        public string PlaceCall(string number)
        {
            try
            {
                // Only UciException is caught and turned into null, so other exceptions reach the
                // caller.
                return Client.PlaceCall(number, MainPhone);
            }
            catch (UciException e)
            {
                log.Error("PlaceCall: Error", e);
                return null;
            }
        }

        public void CloseNotifier()
        {
            trayIcon.Visible = false;
            trayIcon.Dispose();
            // Iterates a copy, since closing a pop-up's form runs the FormClosed handler that
            // removes it from popups.
            foreach (CallPopup popup in new List<CallPopup>(popups.Values))
            {
                popup.ClosePopup(false);
            }
            // Disposed last, after which OnUi drops all work.
            ui.Dispose();
        }

        private void OnUi(MethodInvoker work)
        {
            // Work is dropped, not queued, once ShuttingDown is set or the control is disposed.
            if (ShuttingDown || ui.IsDisposed)
                return;
            // From another thread, BeginInvoke queues the work and it runs later in arrival order.
            // On the UI thread it runs at once, before OnUi returns.
            if (ui.InvokeRequired)
                ui.BeginInvoke(work);
            else
                work();
        }

        internal void SetServiceAvailable(bool available)
        {
            OnUi(delegate
            {
                serviceAvailable = available;
                if (!available)
                {
                    // Losing the service forgets all tracked calls and MainCall, but open pop-ups
                    // stay until they are closed.
                    calls.Clear();
                    MainCall = null;
                }
                GeneralCallHandler.RaiseServiceStateChanged(available);
            });
        }

        /// <summary>
        /// RINGING is an incoming call, PROCEEDING an outgoing one; both open the call's pop-up.
        /// CONNECTED starts the call time, HANGUP finishes the journal and the redial entry.
        /// </summary>
        internal void ReceiveCallState(IDictionary<string, object> callProperties)
        {
            OnUi(delegate { CallStateReceived(callProperties); });
        }

        private void CallStateReceived(IDictionary<string, object> callProperties)
        {
            try
            {
                string id = Convert.ToString(callProperties["id"]);
                string state = Convert.ToString(callProperties["state"]);
                PhoneCall call;
                // A HANGUP for an id not being tracked, such as one cleared by a service loss, is
                // ignored. Any other state creates the call.
                if (!calls.TryGetValue(id, out call))
                {
                    if (state == "HANGUP")
                        return;
                    call = new PhoneCall(Client, id);
                    calls[id] = call;
                }

                switch (state)
                {
                    // The offering state marks an inbound ringing call. It shows the pop-up with
                    // the caller's number and logs the call as missed until SetFinalState learns
                    // otherwise.
                    case CallState.Offering:
                        call.CallBound = PhoneCall.CallBounds.Inbound;
                        call.CallState = PhoneCall.CallStates.call_ringing;
                        ShowCall(call, Value(callProperties, "callerNumber"));
                        AddInboundEntry(call);
                        break;
                    // Outbound calls get a pop-up with the called number but no redial entry here.
                    case "PROCEEDING":
                        call.CallBound = PhoneCall.CallBounds.Outbound;
                        call.CallState = PhoneCall.CallStates.call_proceeding;
                        ShowCall(call, Value(callProperties, "calledNumber"));
                        break;
                    case "CONNECTED":
                        call.CallState = PhoneCall.CallStates.call_connected;
                        // SetFinalState uses WasConnected to tell answered calls from missed ones.
                        call.WasConnected = true;
                        MainCall = call;
                        CallPopup popup;
                        if (popups.TryGetValue(call, out popup))
                            popup.SetInprogress();
                        break;
                    case "HANGUP":
                        // HangingUp is set before the pop-up is told, so the pop-up sees that
                        // state; the call then moves on to Ended.
                        call.CallState = PhoneCall.CallStates.HangingUp;
                        if (popups.TryGetValue(call, out popup))
                        {
                            popup.HangingUp();
                            // a pop-up that is no longer shown is not needed after the call
                            if (!popup.IsDisposed && !popup.IsOpen)
                                popup.ClosePopup(false);
                        }
                        // Example: an inbound call that reached CONNECTED ends as InboundOK, while
                        // one that only rang stays InboundMissed.
                        SetFinalState(call);
                        call.CallState = PhoneCall.CallStates.Ended;
                        calls.Remove(id);
                        // Clears MainCall only when this call is the main one, so hanging up an
                        // older call keeps the current one shown.
                        if (MainCall == call)
                            MainCall = null;
                        break;
                    default:
                        // Unrecognised states raise no event.
                        return;
                }
                // Raised with the call's new state, which for HANGUP is Ended.
                GeneralCallHandler.RaiseCallStateChanged(call.CallState);
            }
            catch (Exception e)
            {
                // Any failure, such as a missing id or state key, is logged and swallowed so that
                // one bad message does not stop later ones.
                log.Error("ReceiveCallState: Error", e);
            }
        }

        private static string Value(IDictionary<string, object> callProperties, string key)
        {
            object value;
            // A missing key or a null value gives an empty string, never null.
            return callProperties.TryGetValue(key, out value) && value != null ? value.ToString() : "";
        }

        private void ShowCall(PhoneCall call, string number)
        {
            call.NummerGegenstelle = number;
            // Example: with InternalNumberLength 4, "2201" is internal and "0301234" is not. An
            // empty number has length 0 and always counts as internal.
            call.IsIntern = number.Length <= ConfigSettings.CurrentSettings.InternalNumberLength;
            MainCall = call;
            // MainCall moves to this call even when its pop-up already exists, which happens when
            // the same call is reported in this state again.
            if (popups.ContainsKey(call))
                return;
            CallPopup popup = new CallPopup();
            popups[call] = popup;
            // Removing on close lets a later call get its own pop-up and keeps popups from
            // growing.
            popup.FormClosed += delegate { popups.Remove(call); };
            popup.OpenPopup(call);
            popup.InvokeSetBounds(popup.StartX, popup.StartY);
        }

        private void AddInboundEntry(PhoneCall call)
        {
            // Unknown numbers still get an entry, with empty name fields and a null contact id.
            Hashtable contact = Helpers.FindContactByTel(call.NummerGegenstelle, ConfigSettings.CurrentSettings);
            RedailEntry entry = contact == null
                ? new RedailEntry(call.NummerGegenstelle, "", "", null)
                : new RedailEntry(call.NummerGegenstelle, (string)contact["FullName"], (string)contact["NumberName"], (string)contact["EntryID"]);
            entry.Callid = call.CallId;
            entry.CallStateEntry = RedailEntry.CallState.InboundMissed;
            RedialEntries.GetInstance().AddItem(entry);
            // Saved right away, so the missed entry persists even if the call never reaches HANGUP
            // here.
            RedialEntries.SaveRedialList();
        }

        private static void SetFinalState(PhoneCall call)
        {
            // Only the first entry whose Callid matches is updated and saved. If none matches,
            // nothing changes.
            foreach (RedailEntry entry in RedialEntries.GetInstance().Items)
            {
                if (entry.Callid == call.CallId)
                {
                    if (call.CallBound == PhoneCall.CallBounds.Inbound)
                        entry.CallStateEntry = call.WasConnected ? RedailEntry.CallState.InboundOK : RedailEntry.CallState.InboundMissed;
                    else
                        entry.CallStateEntry = call.WasConnected ? RedailEntry.CallState.OutboundOK : RedailEntry.CallState.OutboundMissed;
                    RedialEntries.SaveRedialList();
                    return;
                }
            }
        }
    }
}
