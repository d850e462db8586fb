/*
 * Connects COM callers to a remote call-control server over .NET remoting. Connect registers an
 * IPC channel, gets a proxy to the server and attaches this object as a client. The server then
 * pushes call states into ReceiveCallState, which turns them into incoming, outgoing, connected
 * and hangup events. A Windows Forms timer polls the server every ten seconds while connected. A
 * failed poll, a reported service loss, a Reset, or an out-of-service error from PlaceCall or
 * HangupCall raises DisconnectedEvent and then calls Disconnect, which detaches, unregisters the
 * channel and stops the timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

using Cyteren.Integration.Uci.V20;
using Cyteren.Integration.Uci.V20.Client;
using Cyteren.Integration.Uci.V20.Server;

namespace Cyteren4SFDCBridge
{
    [ComVisibleAttribute(false)]
    public delegate void CallConnectedEventDelegate(string callid);

    [ComVisibleAttribute(false)]
    public delegate void DisconnectedEventDelegate();

    /// <summary>
    /// Outgoing COM event interface. ComSourceInterfaces on Eventsink ties each method here to the
    /// public event of the same name, so names and signatures must stay in step with those events.
    /// </summary>
    [ComVisibleAttribute(true)]
    [Guid("92650a49-ebee-4df9-b2fd-aacd770830b1"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface EventsinkEvents
    {
        [DispId(1)]
        void IncomingCallEvent(string callid, string callerid, string callername);

        [DispId(2)]
        void OutgoingCallEvent(string callid, string calledid, string calledname);

        [DispId(3)]
        void LogEvent(int severity, string logtext);

        [DispId(4)]
        void DisconnectedEvent();

        [DispId(5)]
        void HangupCallEvent(string callid);

        [DispId(6)]
        void CallConnectedEvent(string callid);
    }

    [ComVisibleAttribute(false)]
    public delegate void HangupCallEventDelegate(string callid);

    /// <summary>
    /// COM callers drive the bridge through this dual interface, since Eventsink declares
    /// ClassInterfaceType.None and exposes no class interface of its own.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("92650a49-ebee-4df9-b2fd-aacd770830b2")]
    public interface IEventsink
    {
        [DispId(1)]
        bool Connect();

        [DispId(2)]
        bool Disconnect();

        [DispId(3)]
        string PlaceCall(string numbertocall);

        [DispId(4)]
        bool HangupCall(string callId);
    }

    [ComVisibleAttribute(false)]
    public delegate void IncomingCallEventDelegate(string callid, string callerid, string callername);

    [ComVisibleAttribute(false)]
    public delegate void LogEventDelegate(int severity, string logtext);

    [ComVisibleAttribute(false)]
    public delegate void OutgoingCallEventDelegate(string callid, string calledid, string calledname);

    /// <summary>
    /// Deriving from MarshalByRefObject means the server, once handed this object in AttachClient,
    /// calls back into it by reference over the IPC channel rather than receiving a copy.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), ComSourceInterfaces(typeof(EventsinkEvents)), Guid("5d4c4bb9-217f-4fbc-acb7-cc5caeb2cd33")]
    public class Eventsink : MarshalByRefObject, UciClientCommunicationCall, UciClientConnection, IEventsink
    {
        // Private members
        private IncomingCallEventDelegate _incomingCall;
        /// <summary>
        /// Severity values passed to LogEvent: 1 for routine traces, 2 for a bad call update or
        /// missing input, 3 for failures reaching the server or a missing connection.
        /// </summary>
        private static int LOGLEVEL_LOW = 1;
        private static int LOGLEVEL_MED = 2;
        private static int LOGLEVEL_HIGH = 3;
        private OutgoingCallEventDelegate _outgoingCall;
        private LogEventDelegate _log;
        private DisconnectedEventDelegate _disconnected;
        private HangupCallEventDelegate _hangupCall;
        private CallConnectedEventDelegate _callConnected;

        /// <summary>
        /// Null until Connect registers a channel, and set back to null by Disconnect once
        /// unregistering succeeds, so the next Connect registers a fresh one.
        /// </summary>
        private IpcChannel ipcChannel = null;
        /// <summary>
        /// Remote proxy set by Connect and read by the timer, PlaceCall and HangupCall. Disconnect
        /// leaves it assigned.
        /// </summary>
        private Cyteren.Integration.Uci.V20.Server.UciServer server = null;
        /// <summary>
        /// A Windows Forms timer raises Tick on the thread that runs the message loop, so polls
        /// never overlap. It is enabled only by Connect and disabled by Disconnect.
        /// </summary>
        private System.Windows.Forms.Timer pingtimer = null;

        /// <summary>
        /// Each accessor is synchronized on the instance so that handlers added or removed from
        /// different threads do not lose updates to the delegate field. Raising an event reads the
        /// field without that lock.
        /// </summary>
        public event IncomingCallEventDelegate IncomingCallEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _incomingCall += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _incomingCall -= value; }
        }

        public event OutgoingCallEventDelegate OutgoingCallEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _outgoingCall += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _outgoingCall -= value; }
        }

        public event LogEventDelegate LogEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _log += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _log -= value; }
        }

        public event DisconnectedEventDelegate DisconnectedEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _disconnected += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _disconnected -= value; }
        }

        public event HangupCallEventDelegate HangupCallEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _hangupCall += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _hangupCall -= value; }
        }

        public event CallConnectedEventDelegate CallConnectedEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _callConnected += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _callConnected -= value; }
        }

        public Eventsink()
            : base()
        {
            // Makes Thread.CurrentPrincipal a WindowsPrincipal, which RegisterServiceChannel
            // relies on when it casts the identity to WindowsIdentity.
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);

            pingtimer = new System.Windows.Forms.Timer();
            // 10000 ms, so a lost server is noticed about ten seconds after it fails once polling
            // runs.
            pingtimer.Interval = 10000;
            pingtimer.Tick += new EventHandler(pingtimer_Tick);
        }

        /// <summary>
        /// Because of the short-circuit, GetServiceState is asked only when KeepAlive returned
        /// true. A false from either call, or an exception from either, counts as a lost
        /// connection. In both branches DisconnectedEvent is raised before Disconnect runs.
        /// </summary>
        private void pingtimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (!server.KeepAlive(this) ||
                    !server.GetServiceState())
                {
                    if (_disconnected != null)
                        _disconnected();

                    this.Disconnect();
                }
            }
            catch (Exception ex)
            {
                LogText(LOGLEVEL_HIGH, "Unable to KeepAlive(): " + ex.Message);
                if (_disconnected != null)
                    _disconnected();

                this.Disconnect();
            }
        }

        /// <summary>
        /// Only a false value acts, following the same order as the timer: notify listeners, then
        /// disconnect.
        /// </summary>
        public void ReceiveServiceState(Boolean serviceAvailable)
        {
            LogText(LOGLEVEL_LOW, "ReceiveServiceState(" + serviceAvailable + ")");
            if (serviceAvailable == false)
            {
                if (_disconnected != null)
                    _disconnected();

                this.Disconnect();
            }
        }

        /// <summary>
        /// Handled as a lost connection, so the COM side has to call Connect again to resume.
        /// </summary>
        public void Reset()
        {
            LogText(LOGLEVEL_LOW, "Reset()");
            if (_disconnected != null)
                _disconnected();

            this.Disconnect();
        }

        /// <summary>
        /// The state key picks the event, and each event reads its own keys. For example, state
        /// RINGING with id, callerNumber and callerName raises IncomingCallEvent with those three
        /// strings. A missing key, a non-string value or an exception from a handler is caught and
        /// only logged, so no event follows for that update. A null or unknown state falls to
        /// default and is ignored.
        /// </summary>
        public void ReceiveCallState(IDictionary<String, Object> callProperties)
        {
            try
            {
                // DictionaryToString writes a null property as an empty value.
                LogText(LOGLEVEL_LOW, "IN: ReceiveCallState(callProperties=" + DictionaryToString(callProperties) + ")");

                switch ((String)callProperties["state"])
                {
                    case "RINGING":
                        if (_incomingCall != null)
                        {
                            _incomingCall((String)callProperties["id"], (String)callProperties["callerNumber"], (String)callProperties["callerName"]);
                        }
                        break;

                    case "PROCEEDING":
                        if (_outgoingCall != null)
                        {
                            _outgoingCall((String)callProperties["id"], (String)callProperties["calledNumber"], (String)callProperties["calledName"]);
                        }
                        break;

                    case "CONNECTED":
                        if (_callConnected != null)
                        {
                            _callConnected((String)callProperties["id"]);
                        }
                        break;

                    case "HANGUP":
                        if (_hangupCall != null)
                        {
                            _hangupCall((String)callProperties["id"]);
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogText(LOGLEVEL_MED, "Exception in ReceiveCallState: " + ex.ToString());
            }
        }

        private IpcChannel RegisterServiceChannel()
        {
            try
            {
                BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();

                IPrincipal windowsPrincipal = Thread.CurrentPrincipal;
                WindowsIdentity windowsIdentity = (WindowsIdentity)windowsPrincipal.Identity;
                NTAccount user = new NTAccount(windowsIdentity.Name);

                IDictionary ipcProperties = new Hashtable();
                ipcProperties["name"] = UciServerConstants.ChannelGuidToClient;
                ipcProperties["portName"] = windowsIdentity.Name.Replace("\\", ".") + "@Cyteren4SFDC";
                ipcProperties["secure"] = true;
                ipcProperties["authorizedGroup"] = user.Value;
                ipcProperties["connectionTimeout"] = 3000;
                ipcProperties["exclusiveAddressUse"] = false;

                IpcChannel channel = new IpcChannel(ipcProperties, clientProvider, serverProvider);
                // ensureSecurity is false; authentication on this channel comes from its own
                // secure property set above.
                ChannelServices.RegisterChannel(channel, false);

                return channel;
            }
            catch (Exception e)
            {
                LogText(LOGLEVEL_HIGH, "Exception in RegisterServiceChannel: " + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Joins the entries as [key=value, key=value]. The counter adds a separator after every
        /// entry but the last, so {state=RINGING, id=7} gives [state=RINGING, id=7] and an empty
        /// dictionary gives [].
        /// </summary>
        private String DictionaryToString<K, V>(IDictionary<K, V> dict)
        {
            String retval = "[";

            ICollection<K> keys = dict.Keys;
            int i = 0;
            foreach (K key in keys)
            {
                retval += key.ToString() + "=" + dict[key];
                if (i++ < keys.Count - 1)
                    retval += ", ";
            }

            return retval + "]";
        }

        public bool Connect()
        {
            LogText(LOGLEVEL_LOW, "Connect()");

            // A channel left registered by an earlier Connect that failed later on is reused here,
            // because Disconnect is the only code that clears the field.
            if (ipcChannel == null)
            {
                ipcChannel = RegisterServiceChannel();
                if (ipcChannel == null)
                    return false;
            }

            try
            {
                // GetObject only builds a proxy without contacting the server, so an unreachable
                // server first shows up as a RemotingException from AttachClient.
                server = (Cyteren.Integration.Uci.V20.Server.UciServer)Activator.GetObject(typeof(Cyteren.Integration.Uci.V20.Server.UciServer), UciServerConstants.IpcUrlForClient);
                LogText(LOGLEVEL_LOW, "OUT: AttachClient(client=" + this + ")");
                server.AttachClient(this);
            }
            catch (RemotingException e)
            {
                LogText(LOGLEVEL_HIGH, "ERROR: Remoting broken: " + e.Message);
                return false;
            }

            // A server that answers but reports its service down has the attach undone and Connect
            // fails. An exception from GetServiceState is swallowed and the connection counts as
            // made, leaving the timer to detect trouble.
            try
            {
                if (!server.GetServiceState())
                {
                    this.Disconnect();
                    return false;
                }
            }
            catch
            {
            }

            // Polling starts only after the attach succeeded and the state check did not report
            // the service down.
            pingtimer.Enabled = true;

            return true;
        }

        /// <summary>
        /// Returns true unless a non-remoting exception escapes. Detaching and unregistering are
        /// tried separately, so a RemotingException from DetachClient still lets the channel be
        /// unregistered and the timer stopped.
        /// </summary>
        public bool Disconnect()
        {
            LogText(LOGLEVEL_LOW, "Disconnect()");

            try
            {
                LogText(LOGLEVEL_LOW, "OUT: DetachClient(client=" + this + ")");
                // Exceptions other than RemotingException leave this method uncaught. Server and
                // channel are null when Connect never got so far.
                if (server != null)
                    server.DetachClient(this);
            }
            catch (RemotingException e)
            {
                LogText(LOGLEVEL_HIGH, "ERROR: Remoting broken: " + e.Message);
            }

            try
            {
                if (ipcChannel != null)
                    ChannelServices.UnregisterChannel(ipcChannel);
                // Reached only when unregistering did not throw. If it throws, the old channel
                // stays in the field and the next Connect reuses it.
                ipcChannel = null;
            }
            catch (RemotingException e)
            {
                LogText(LOGLEVEL_HIGH, "ERROR in UnregisterChannel: " + e.Message);
            }

            // This also stops further polls when the timer's own Tick handler found the connection
            // lost.
            pingtimer.Enabled = false;

            return true;
        }

        /// <summary>
        /// The call id is a new GUID made here and sent with the number. phoneId is always empty,
        /// and the server's result string is returned unchanged. An out-of-service error ends the
        /// connection by notifying and then disconnecting, while a RemotingException is only logged
        /// and leaves the connection and timer in place.
        /// </summary>
        public String PlaceCall(String numbertocall)
        {
            String callId = Guid.NewGuid().ToString();
            String phoneId = "";

            if (server == null)
            {
                LogText(LOGLEVEL_HIGH, "PlaceCall: Not connected.");
            }
            else if (numbertocall != null && numbertocall != "")
            {
                try
                {
                    LogText(LOGLEVEL_LOW, "OUT: PlaceCall(phoneNumber=" + numbertocall + ", phoneId=" + phoneId + ", callId=" + callId + ")");
                    String result = server.PlaceCall(numbertocall, phoneId, callId);
                    LogText(LOGLEVEL_LOW, "RESULT: " + result);

                    return result;
                }
                catch (UciOutOfServiceException)
                {
                    LogText(LOGLEVEL_HIGH, "Exception in PlaceCall: UCI services are not available at the moment.");

                    if (_disconnected != null)
                        _disconnected();

                    this.Disconnect();
                }
                catch (RemotingException e)
                {
                    LogText(LOGLEVEL_HIGH, "Exception in PlaceCall: Remoting broken: " + e.ToString());
                }
            }
            else
            {
                LogText(LOGLEVEL_MED, "PlaceCall: No phone number has been given.");
            }

            // An empty string means no call was placed, whether the number was missing, the bridge
            // never connected or the server failed.
            return "";
        }

        /// <summary>
        /// The id is passed to the server as given, for example the id carried in the call events.
        /// Errors are handled the same way as in PlaceCall: out-of-service disconnects, while a
        /// remoting failure is only logged.
        /// </summary>
        public bool HangupCall(String callId)
        {
            if (server == null)
            {
                LogText(LOGLEVEL_HIGH, "HangupCall: Not connected.");
            }
            else if (callId != null && callId != "")
            {
                try
                {
                    LogText(LOGLEVEL_LOW, "OUT: HangupCall(callId=" + callId + ")");
                    bool retval = server.HangupCall(callId);
                    LogText(LOGLEVEL_LOW, "HangupCall: RESULT: " + retval);

                    return retval;
                }
                catch (UciOutOfServiceException)
                {
                    LogText(LOGLEVEL_HIGH, "Exception in HangupCall: UCI services are not available at the moment.");

                    if (_disconnected != null)
                        _disconnected();

                    this.Disconnect();
                }
                catch (RemotingException e)
                {
                    LogText(LOGLEVEL_HIGH, "Exception in HangupCall: Remoting broken: " + e.Message);
                }
            }
            else
            {
                LogText(LOGLEVEL_MED, "HangupCall: No call has been selected.");
            }

            // False means that no call id was given, that the bridge never connected or that the
            // server could not be reached.
            return false;
        }

        /// <summary>
        /// Prefixes every message with the bridge name and drops it when no LogEvent handler is
        /// attached. The field is read without the lock that guards handler changes.
        /// </summary>
        private void LogText(int severity, String logtext)
        {
            if (_log != null)
            {
                _log(severity, "Cyteren4SFDCBridge: " + logtext);
            }
        }
    }
}
