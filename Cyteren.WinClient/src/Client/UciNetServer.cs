/*
 * Exposes the UcpManager's phone, call and fax functions to other processes over .NET Remoting IPC
 * channels, and pushes the manager's call, fax and service-state changes back to attached client
 * objects. Init registers one or both secured IPC channels and registers this class as a singleton
 * well-known object; the static Client property must be set before that instance is created,
 * because the constructor subscribes to the manager's events. Remote callers attach callback
 * objects, which are kept in _clients keyed by remoting URI, and requests such as PlaceCall check
 * the cached service state before delegating to the manager. Manager events are fanned out with
 * asynchronous delegate calls to each attached client that implements the matching callback
 * interface, and a client whose call fails is detached. Exit unregisters the channels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels.Ipc;

using Cyteren.Integration.Uci.V20;
using Cyteren.Integration.Uci.V20.Server;
using Cyteren.Integration.Uci.V20.Client;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using Cyteren.WinClient.UcpImplementation;
using Cyteren.WinClient.StateMashine.Context;

using log4net;

namespace Cyteren.WinClient.Client
{
    /// <summary>UciNetServer</summary>
    internal class UciNetServer : MarshalByRefObject, UciServer, UciServerConnection, UciServerCommunicationCall, UciServerCommunicationFax, UciClient, UciClientConnection, UciClientCommunicationCall, UciClientCommunicationFax
    {
        /// <summary>
        /// Shared logger for static and instance members; most remote calls log "IN:" on entry and
        /// "RETURNING:" on exit, and each outgoing client notification logs "OUT:".
        /// </summary>
        public static ILog log = LogManager.GetLogger(typeof(UciNetServer));

        /// <summary>
        /// Exposes the TSP IPC port name from UciServerConstants; RegisterTspChannel reads the same
        /// constant directly.
        /// </summary>
        public static readonly string PortToTsp = UciServerConstants.IpcPortToTsp;

        /// <summary>
        /// Attached callback objects keyed by their remoting object URI, so attaching a second
        /// object with the same URI replaces the first. Every access locks this dictionary, because
        /// remote calls and async callbacks arrive on different threads.
        /// </summary>
        private IDictionary<string, MarshalByRefObject> _clients = new Dictionary<string, MarshalByRefObject>();

        /// <summary>
        /// Manager that all requests are delegated to. It is static so it can be assigned through
        /// Client before Remoting constructs the singleton, whose constructor dereferences it.
        /// </summary>
        private static UcpManager _ucpManager = null;

        /// <summary>
        /// Registered channels, kept so Exit can unregister them; null when not registered or after
        /// Exit.
        /// </summary>
        private static IpcChannel _clientIpcChannel = null;
        private static IpcChannel _tspIpcChannel = null;

        /// <summary>
        /// Cached availability read by CheckServiceState and GetServiceState; starts false and
        /// changes only through the ServiceState setter.
        /// </summary>
        private bool _serviceState;
        /// <summary>
        /// Id returned by the last PlaceCall; GetSelectedCall looks up the call with this id.
        /// </summary>
        private string _callId;

        /// <summary>
        /// Must be assigned before the first instance is created; the constructor subscribes to its
        /// events and throws NullReferenceException if it is still null.
        /// </summary>
        public static UcpManager Client
        {
            get { return UciNetServer._ucpManager; }
            set { UciNetServer._ucpManager = value; }
        }

        /// <summary>
        /// Subscribes to manager events so call and fax states are forwarded to clients and
        /// connection changes refresh ServiceState, then seeds ServiceState from Authenticated.
        /// Because _serviceState starts false, an already authenticated manager triggers a
        /// ReceiveServiceState broadcast here, which reaches no one since no client can be attached
        /// yet.
        /// </summary>
        public UciNetServer()
        {
            _ucpManager.ReceivedCallStateEvent += new ReceivedCallState(this.ReceivedCallStateEvent);
            _ucpManager.ReceivedFaxStateEvent += new ReceivedFaxState(this.ReceivedFaxStateEvent);
            _ucpManager.ConnectedEvent += new Connected(_ucpManager_ConnectionEstablishedEvent);
            _ucpManager.InitializedEvent += new Initialized(_ucpManager_ConnectionBrokenEvent);
            _ucpManager.UcpManagerDisposedEvent += new UcpManager.UcpManagerDisposed(_ucpManager_UcpManagerDisposedEvent);

            ServiceState = _ucpManager.Authenticated;
        }

        /// <summary>
        /// When the manager is disposed, every client is told to reset and the attached list is
        /// emptied.
        /// </summary>
        private void _ucpManager_UcpManagerDisposedEvent(object sender, EventArgs e)
        {
            Reset();
        }

        // All static methods and data are not synchronized for thread-safety

        public static bool Init(UciServerChannel channel)
        {
            AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal); // for IpcPorts
            // Each case registers the requested channel or channels and then the singleton,
            // returning true only when every requested channel was registered. If one of two
            // channels fails, the one that succeeded stays in its static field until Exit
            // unregisters it.
            switch (channel)
            {
                case UciServerChannel.ClientAndTsp:
                    _clientIpcChannel = RegisterClientChannel();
                    _tspIpcChannel = RegisterTspChannel();
                    if (_clientIpcChannel != null && _tspIpcChannel != null)
                    {
                        // Singleton mode means all remote callers share one UciNetServer instance,
                        // created on the first remote call, so _clients, _callId and _serviceState
                        // are shared by every client.
                        RemotingConfiguration.RegisterWellKnownServiceType(typeof(UciNetServer), UciServerConstants.IpcObjectName, WellKnownObjectMode.Singleton);
                        log.Info("UCI Server Both Channels initialized");
                        return true;
                    }
                    log.Error("UCI Server Both Channels not initialized");
                    break;
                case UciServerChannel.Client:
                    _clientIpcChannel = RegisterClientChannel();
                    if (_clientIpcChannel != null)
                    {
                        RemotingConfiguration.RegisterWellKnownServiceType(typeof(UciNetServer), UciServerConstants.IpcObjectName, WellKnownObjectMode.Singleton);
                        log.Info("UCI Server Client Channel initialized");
                        return true;
                    }
                    log.Error("UCI Server Client Channel not initialized");
                    break;
                case UciServerChannel.Tsp:
                    _tspIpcChannel = RegisterTspChannel();
                    if (_tspIpcChannel != null)
                    {
                        RemotingConfiguration.RegisterWellKnownServiceType(typeof(UciNetServer), UciServerConstants.IpcObjectName, WellKnownObjectMode.Singleton);
                        log.Info("UCI Server Tsp Channel initialized");
                        return true;
                    }
                    log.Error("UCI Server Tsp Channel not initialized");
                    break;
                // An unknown channel value registers nothing and falls through to return false.
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Unregisters only the requested channels and clears their fields; the null checks make a
        /// repeated Exit do nothing. The well-known service type registration made by Init is left
        /// in place.
        /// </summary>
        public static void Exit(UciServerChannel channel)
        {
            switch (channel)
            {
                case UciServerChannel.ClientAndTsp:
                    if (_clientIpcChannel != null)
                    {
                        ChannelServices.UnregisterChannel(_clientIpcChannel);
                        _clientIpcChannel = null;
                        log.Info("UCI Server Unregistered clientChannel");
                    }
                    if (_tspIpcChannel != null)
                    {
                        ChannelServices.UnregisterChannel(_tspIpcChannel);
                        _tspIpcChannel = null;
                        log.Info("UCI Server Unregistered serverChannel");
                    }
                    log.Info("UCI Server Unregistered all Channels");
                    break;
                case UciServerChannel.Client:
                    if (_clientIpcChannel != null)
                    {
                        ChannelServices.UnregisterChannel(_clientIpcChannel);
                        _clientIpcChannel = null;
                        log.Info("UCI Server Unregistered clientChannel");
                    }
                    break;
                case UciServerChannel.Tsp:
                    if (_tspIpcChannel != null)
                    {
                        ChannelServices.UnregisterChannel(_tspIpcChannel);
                        _tspIpcChannel = null;
                        log.Info("UCI Server Unregistered serverChannel");
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds and registers the IPC channel that clients connect to. Any exception during the
        /// SID lookup, channel creation or registration is logged and reported as null, so Init
        /// returns false.
        /// </summary>
        private static IpcChannel RegisterClientChannel()
        {
            try
            {
                BinaryClientFormatterSinkProvider provider = new BinaryClientFormatterSinkProvider();
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                // Full filter level lets the binary formatter deserialize MarshalByRefObject
                // references sent by callers, which AttachClient needs in order to receive
                // callback objects.
                serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
                // The channel only admits members of the group resolved from the Authenticated
                // Users well-known SID; translating it to an NTAccount yields the account name
                // that the authorizedGroup property expects.
                SecurityIdentifier users = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                NTAccount ntaccount = (NTAccount)users.Translate(typeof(NTAccount));
                IDictionary channelProperties = new Hashtable();
                channelProperties["name"] = UciServerConstants.ChannelGuidToClient;
                channelProperties["portName"] = UciServerConstants.IpcPortToClient;
                channelProperties["secure"] = true;
                channelProperties["authorizedGroup"] = ntaccount.Value;
                channelProperties["exclusiveAddressUse"] = false;
                IpcChannel channel = new IpcChannel(channelProperties, provider, serverProvider);
                // ensureSecurity is false, so security comes from the secure and authorizedGroup
                // properties set above.
                ChannelServices.RegisterChannel(channel, false);
                log.Info("ClientChannel registered");
                return channel;
            }
            catch (Exception e)
            {
                log.Error("ClientChannel not registered", e);
                return null;
            }
        }

        /// <summary>
        /// Same steps as RegisterClientChannel with the TSP channel name and port, so both channels
        /// share the same formatters, security settings and error handling.
        /// </summary>
        private static IpcChannel RegisterTspChannel()
        {
            try
            {
                BinaryClientFormatterSinkProvider provider = new BinaryClientFormatterSinkProvider();
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
                SecurityIdentifier users = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                NTAccount ntaccount = (NTAccount)users.Translate(typeof(NTAccount));
                IDictionary channelProperties = new Hashtable();
                channelProperties["name"] = UciServerConstants.ChannelGuidToTsp;
                channelProperties["portName"] = UciServerConstants.IpcPortToTsp;
                channelProperties["secure"] = true;
                channelProperties["authorizedGroup"] = ntaccount.Value;
                channelProperties["exclusiveAddressUse"] = false;
                IpcChannel channel = new IpcChannel(channelProperties, provider, serverProvider);
                ChannelServices.RegisterChannel(channel, false);
                log.Info("ServerChannel registered");
                return channel;
            }
            catch (Exception e)
            {
                log.Error("ServerChannel not registered", e);
                return null;
            }
        }

        /// <summary>
        /// The setter compares the old and new values under the instance lock and broadcasts only
        /// on a change. For example, false to true notifies clients once, and a second assignment
        /// of true does nothing.
        /// </summary>
        public bool ServiceState
        {
            get { return this._serviceState; }
            set
            {
                lock (this)
                {
                    bool toUpdate = this._serviceState;
                    this._serviceState = value;
                    
                    // change received?
                    if (toUpdate != this._serviceState)
                    {
                        // The broadcast sends _ucpManager.Authenticated rather than the assigned
                        // value. It runs while the instance lock is held and then takes the
                        // _clients lock; delivery is asynchronous, so the locks are held only
                        // while the calls are started.
                        this.ReceiveServiceState(_ucpManager.Authenticated);
                    }
                }  
            }
        }

        public IDictionary<string, Object> Fax
        {
            // Returns a new empty dictionary on every read.
            get { return new Dictionary<string, Object>(); }
        }

        /// <summary>
        /// Registers a remote callback object under its object URI. Returns false for a null or
        /// non-MarshalByRefObject argument, or when reading the URI throws; attaching again under
        /// the same URI overwrites the entry and still returns true.
        /// </summary>
        public bool AttachClient(Object client)
        {
            bool result = false;  // fail

            try
            {
                if (client != null && client is MarshalByRefObject)
                {
                    // The URI identifies the remote object behind the proxy, so the same object
                    // attaching twice maps to a single entry.
                    String uri = RemotingServices.GetObjectUri((MarshalByRefObject)client);
                    log.DebugFormat("IN: AttachClient({0})", uri);

                    // insert or update the client
                    lock (this._clients)
                    {
                        this._clients[uri] = (MarshalByRefObject)client;
                    }
                    result = true;  // success
                }
                else
                {
                    log.Error("ERROR: Client is not a MarshalByRefObject.");
                }
            }
            catch (Exception e)
            {
                log.Error("Error: ", e);
            }

            log.Info("RETURNING: " + result.ToString());
            return result;
        }

        /// <summary>
        /// Removes a client from _clients. The URI is looked up for the debug log only when debug
        /// logging is enabled; null, unknown or non-remote clients are silently ignored.
        /// </summary>
        public void DetachClient(Object client)
        {
            try
            {
                if (log.IsDebugEnabled && client != null && client is MarshalByRefObject)
                    log.DebugFormat("IN: DetachClient({0})", RemotingServices.GetObjectUri((MarshalByRefObject)client));

                DetachClientInternal(client);

                log.Debug("RETURNING: True");
            }
            catch (Exception e)
            {
                log.Error("ERROR: ", e);
            }
        }

        /// <summary>
        /// Lets a client check that it is still attached: returns true only when its URI is present
        /// and maps to the same object. After Reset clears the list, or after a failed notification
        /// detaches the client, this returns false.
        /// </summary>
        public bool KeepAlive(Object client)
        {
            bool result = false;  // fail

            try
            {
                if (client != null && client is MarshalByRefObject)
                {
                    String uri = RemotingServices.GetObjectUri((MarshalByRefObject)client);
                    log.DebugFormat("IN: KeepAlive({0})", uri);

                    MarshalByRefObject attached;
                    lock (this._clients)
                    {
                        // Neither operand type overloads ==, so this compares object identity, not
                        // URIs.
                        if (this._clients.TryGetValue(uri, out attached) && attached == client)
                        {
                            result = true; // success
                        }
                    }
                }
                else
                {
                    log.Error("ERROR: Client is not a MarshalByRefObject.");
                }
            }
            catch (Exception e)
            {
                log.Error("Error: ", e);
            }

            log.Info("RETURNING: " + result.ToString());
            return result;
        }

        /// <summary>
        /// Shared removal used by DetachClient and by the notification paths. It also runs on
        /// callback threads, so it takes the _clients lock; that lock is reentrant when this is
        /// called from inside a broadcast loop that already holds it.
        /// </summary>
        private void DetachClientInternal(Object client)
        {
            try
            {
                if (client != null && client is MarshalByRefObject)
                {
                    String uri = RemotingServices.GetObjectUri((MarshalByRefObject)client);
                    lock (this._clients)
                    {
                        // Removing a URI that is not present leaves the dictionary unchanged.
                        this._clients.Remove(uri);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("ERROR: ", e);
            }
        }

        /// <summary>
        /// Reports the cached flag without checking it, so callers can query availability even
        /// while the other requests would throw UciOutOfServiceException.
        /// </summary>
        public bool GetServiceState()
        {
            log.Info("IN: GetServiceState()");
            log.Info("RETURNING: " + _serviceState);
            return _serviceState;
        }

        /// <summary>
        /// Guard run before the phone, call and fax methods reach the manager; no manager call is
        /// made while the service is marked unavailable.
        /// </summary>
        private void CheckServiceState()
        {
            if (_serviceState == false)
            {
                log.Warn("THROWING: UciOutOfServiceException");
                throw new UciOutOfServiceException();
            }
        }

        public IList<string> GetPhoneIds()
        {
            log.Info("IN: GetPhoneIds()");
            CheckServiceState();

            try
            {
                // The cast requires the manager to return a List<string>; any other IList
                // implementation throws InvalidCastException, which propagates to the caller.
                List<string> result = (List<string>) _ucpManager.GetPhoneIds();
                log.Info("RETURNING: " + ListToString<string>(result));
                return result;
            }
            catch (UciOutOfServiceException e)
            {
                // Only UciOutOfServiceException is caught here, and it is rethrown; any other
                // exception propagates unchanged.
                throw e;
            }
        }

        public IList<string> GetCallIds()
        {
            log.Info("IN: GetCallIds()");
            CheckServiceState();

            try
            {
                List<string> result = (List<string>) _ucpManager.GetCallIds();
                log.Info("RETURNING: " + ListToString<string>(result));
                return result;
            }
            catch (UciOutOfServiceException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Call property dictionaries, each identified by its "id" entry; CallIds, GetCall and
        /// GetSelectedCall read from it.
        /// </summary>
        private IList<IDictionary<string, Object>> _calls = new List<IDictionary<string, Object>>();

        public string CallId
        {
            get { return _callId; }
            set { _callId = value; }
        }

        /// <summary>
        /// Builds a snapshot list under the lock, so callers can enumerate the result while _calls
        /// changes. Each entry must have a string "id" value, otherwise the indexer or the cast
        /// throws.
        /// </summary>
        public IList<string> CallIds
        {
            get
            {
                IList<string> result = new List<string>();
                lock (_calls)
                {
                    foreach (IDictionary<string, Object> call in _calls)
                    {
                        result.Add((String)call["id"]);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Linear search by "id" that returns null for a null or empty id, or when no call matches.
        /// If ids repeat, the first match wins.
        /// </summary>
        public IDictionary<string, object> GetCall(string callId)
        {
            if ((callId == null) || (callId == ""))
            {
                return null;
            }
            lock (_calls)
            {
                foreach (IDictionary<string, Object> call in _calls)
                {
                    if (callId == (String)call["id"])
                    {
                        return call;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the call whose id equals _callId, the id last returned by PlaceCall; returns null
        /// if no call matches.
        /// </summary>
        public IDictionary<string, object> GetSelectedCall()
        {
            foreach (IDictionary<string, Object> call in _calls)
            {
                if (_callId == (String)call["id"])
                {
                    return call;
                }
            }

            return null;
        }

        /// <summary>
        /// A null result from the manager becomes an empty dictionary, so callers never receive
        /// null.
        /// </summary>
        public IDictionary<string, Object> GetCallState(String callId)
        {
            log.Info("IN: GetCallState(callId=" + callId + ")");
			CheckServiceState();

            try
            {
                IDictionary<string, Object> result = _ucpManager.GetCallState(callId);
                if (result == null)
                {
                    result = new Dictionary<string, Object>();
                }
                log.Info("RETURNING: " + DictionaryToString<string, Object>(result));
                return result;
            }
            catch (UciOutOfServiceException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Null phoneId and callId become empty strings before the manager sees them, while
        /// phoneNumber is passed through as given. The returned call id becomes the selected call.
        /// </summary>
        public String PlaceCall(String phoneNumber, string phoneId, string callId)
        {
            if (phoneId == null)
                phoneId = "";
            if (callId == null)
                callId = "";

            log.Info("IN: PlaceCall(phoneNumber=" + phoneNumber + ", phoneId=" + phoneId + ", callId=" + callId + ")");
			CheckServiceState();

            try
            {
                string result = _ucpManager.PlaceCall(phoneNumber, phoneId, callId);
                this.CallId = result;
                log.Info("RETURNING: " + result);
                return result;
            }
            catch (UciOutOfServiceException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Here the service check runs inside the try. UciOutOfServiceException passes through the
        /// first catch unchanged, and any other exception is logged and wrapped in a UciException
        /// that carries its message.
        /// </summary>
        public Boolean HangupCall(string callId)
        {
            try
            {
                log.Info("IN: HangupCall(callId=" + callId + ")");
				CheckServiceState();

                bool result = _ucpManager.HangUpCall(callId);
                log.Info("RETURNING: " + result.ToString());
                return result;
            }
            catch (UciOutOfServiceException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                log.Warn("Error: ", e);
                throw new UciException("Error: Method HangupCall -> " + e.Message);
            }
        }

        /// <summary>
        /// Returns a new empty dictionary whatever faxId is.
        /// </summary>
        private IDictionary<string, Object> GetFax(String faxId)
        {
            return new Dictionary<string, Object>();
        }

        /// <summary>
        /// Null faxNumber, faxId and textFile become empty strings; pdfFile is forwarded as given,
        /// null included.
        /// </summary>
        public String SendFax(string faxNumber, String faxId, string textFile, string pdfFile)
        {
            if (faxNumber == null)
                faxNumber = "";
            if (faxId == null)
                faxId = "";
            if (textFile == null)
                textFile = "";
            log.Info("IN: SendFax(faxNumber=" + faxNumber + ", faxId=" + faxId + ", textFile=" + textFile + ", pdfFile=" + pdfFile + ")");
			CheckServiceState();

            try
            {
                string result = _ucpManager.SendFax(faxNumber, faxId, textFile, pdfFile);
                log.Info("RETURNING: " + result);
                return result;
            }
            catch (UciOutOfServiceException e)
            {
                throw e;
            }
        }

        public IDictionary<string, Object> GetFaxState(String faxId)
        {
            log.Info("IN: GetFaxState(faxId=" + faxId + ")");
			CheckServiceState();

            try
            {
                // The cast requires a Dictionary<string, Object>; a null result passes the cast
                // and is logged as an empty string.
                Dictionary<string, Object> result = (Dictionary<string, Object>)_ucpManager.GetFaxState(faxId);

	            log.Info("RETURNING: " + DictionaryToString<string, Object>(result));
	            return result;
            }
            catch (UciOutOfServiceException e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Formats a list for logging: ["a", "b"] gives "[a, b]", a null list gives "" and an empty
        /// list gives "[]".
        /// </summary>
        private String ListToString<T>(IList<T> list)
        {
            if (list == null)
            {
                return "";
            }
            
            String result = "[";
            for (int i = 0; i < list.Count; i++)
            {
                result = result + list[i].ToString();
                if (i < (list.Count - 1))
                {
                    result = result + ", ";
                }
            }
            return result + "]";
        }

        /// <summary>
        /// Formats a dictionary as "[k=v, ...]" for logging. count is compared before it is
        /// incremented, so with keys a, b and c the checks are 0&lt;2, 1&lt;2 and 2&lt;2, and no
        /// separator follows the last pair, giving "[a=1, b=2, c=3]". Null gives "" and an empty
        /// dictionary gives "[]".
        /// </summary>
        private String DictionaryToString<K,V>(IDictionary<K, V> dict)
        {
            if (dict == null)
            {
                return "";
            }

            String result = "[";
            ICollection<K> keys = dict.Keys;
            int count = 0;
            foreach (K key in keys)
            {
                result = result + key.ToString() + "=" + dict[key].ToString();
                if ((count++) < (keys.Count - 1))
                {
                    result = result + ", ";
                }
            }
            return result + "]";
        }

        // methoden von UciClient

        protected delegate void ReceiveServiceStateDelegate(bool serviceAvailable);

        /// <summary>
        /// Pushes the service flag to each attached UciClientConnection. Calls are started with
        /// BeginInvoke, so one slow client does not hold up the loop; results and failures are
        /// handled in ReceiveServiceStateAsyncCallbackHandler.
        /// </summary>
        public void ReceiveServiceState(Boolean serviceAvailable)
        {
            log.Info("OUT: ReceiveServiceState(serviceAvailable=" + serviceAvailable + ")");

            lock (_clients)
            {
                AsyncCallback callback = new AsyncCallback(this.ReceiveServiceStateAsyncCallbackHandler);

                // A copy, since a client that cannot be reached is detached from _clients.
                foreach (MarshalByRefObject mbr in new List<MarshalByRefObject>(_clients.Values))
                {
                    if (mbr is UciClientConnection)
                    {
                        try
                        {
                            UciClientConnection client = (UciClientConnection)mbr;
                            // The delegate targets the client proxy's method. AsyncCallbackData
                            // carries the delegate so the callback can call the matching
                            // EndInvoke, and carries the client so a failed one can be detached.
                            ReceiveServiceStateDelegate dlgt = new ReceiveServiceStateDelegate(client.ReceiveServiceState);
                            AsyncCallbackData callbackData = new AsyncCallbackData();
                            callbackData.RemoteAsyncDelegate = dlgt;
                            callbackData.MbrBeingCalled = mbr;                            
                            // BeginInvoke queues the call on the thread pool and returns at once;
                            // a RemotingException thrown while starting the call detaches the
                            // client immediately.
                            dlgt.BeginInvoke(serviceAvailable, callback, callbackData);
                        }
                        catch (RemotingException e)
                        {
                            log.Error("ERROR: ReceiveServiceState(...) ", e);
                            DetachClientInternal(mbr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread when the remote call finishes. EndInvoke rethrows any exception
        /// from the remote side, in which case the client is detached; DetachClientInternal waits
        /// for the _clients lock if a broadcast still holds it.
        /// </summary>
        public void ReceiveServiceStateAsyncCallbackHandler(IAsyncResult asyncResult)
        {
            AsyncCallbackData callbackData = (AsyncCallbackData)asyncResult.AsyncState;            
            try
            {
                ((ReceiveServiceStateDelegate)callbackData.RemoteAsyncDelegate).EndInvoke(asyncResult);                
                log.Info("RETURNED: ReceiveServiceState(...)");
            }
            catch (Exception e)
            {
                log.Error("ERROR: ReceiveServiceState(...) ", e);
                DetachClientInternal(callbackData.MbrBeingCalled);
            }  
        }

        /// <summary>
        /// Matches the parameterless UciClientConnection.Reset so it can be invoked asynchronously
        /// like the other notifications.
        /// </summary>
        protected delegate void ResetDelegate();

        /// <summary>
        /// Tells each attached UciClientConnection to reset, then empties _clients, so every client
        /// must attach again. The loop iterates the live collection without a copy because nothing
        /// inside it removes entries; Clear runs once all calls are queued, not after they
        /// complete.
        /// </summary>
        public void Reset()
        {
            log.Info("OUT: Reset()");

            lock (_clients)
            {
                AsyncCallback callback = new AsyncCallback(this.ResetAsyncCallbackHandler);

                foreach (MarshalByRefObject mbr in _clients.Values)
                {
                    if (mbr is UciClientConnection)
                    {
                        try
                        {
                            UciClientConnection client = (UciClientConnection)mbr;
                            ResetDelegate dlgt = new ResetDelegate(client.Reset);
                            AsyncCallbackData callbackData = new AsyncCallbackData();
                            callbackData.RemoteAsyncDelegate = dlgt;
                            callbackData.MbrBeingCalled = mbr;
                            dlgt.BeginInvoke(callback, callbackData);
                        }
                        catch (RemotingException e)
                        {
                            log.Error("ERROR: Reset() ", e);
                        }
                    }
                }
                _clients.Clear();
            }
        }


        /// <summary>
        /// Only logs the outcome. Reset has already cleared the client list, so a failure needs no
        /// detach.
        /// </summary>
        public void ResetAsyncCallbackHandler(IAsyncResult asyncResult)
        {
            AsyncCallbackData callbackData = (AsyncCallbackData)asyncResult.AsyncState;
            try
            {
                ((ResetDelegate)callbackData.RemoteAsyncDelegate).EndInvoke(asyncResult);
                log.Info("RETURNED: Reset(...)");
            }
            catch (Exception e)
            {
                log.Error("ERROR: Reset(...) ", e);
            }
        }

        protected delegate void ReceiveCallStateDelegate(IDictionary<string, Object> callProperties);

        /// <summary>
        /// Same fan-out as ReceiveServiceState, limited to clients that implement
        /// UciClientCommunicationCall; the same callProperties dictionary instance is handed to
        /// every BeginInvoke. It runs for each ReceivedCallState event raised by the manager.
        /// </summary>
        public void ReceiveCallState(IDictionary<string, Object> callProperties)
        {
	        log.Info("OUT: ReceiveCallState(callProperties=" + DictionaryToString<string, Object>(callProperties) + ")");

	        lock (_clients)
	        {
	            AsyncCallback callback = new AsyncCallback(this.ReceiveCallStateAsyncCallbackHandler);

	            // A copy, since a client that cannot be reached is detached from _clients.
	            foreach (MarshalByRefObject mbr in new List<MarshalByRefObject>(_clients.Values))
	            {
	                if (mbr is UciClientCommunicationCall)
	                {
	                    try
	                    {
	                        UciClientCommunicationCall client = (UciClientCommunicationCall)mbr;
	                        ReceiveCallStateDelegate dlgt = new ReceiveCallStateDelegate(client.ReceiveCallState);
	                        AsyncCallbackData callbackData = new AsyncCallbackData();
	                        callbackData.RemoteAsyncDelegate = dlgt;
	                        callbackData.MbrBeingCalled = mbr;
	                        dlgt.BeginInvoke(callProperties, callback, callbackData);
	                    }
	                    catch (RemotingException e)
	                    {
	                        log.Error("ERROR: ReceiveCallState(...) ", e);
	                        DetachClientInternal(mbr);
	                    }
	                }
	            }
	        }
	    }

        /// <summary>
        /// Completes a call-state notification; as with service-state notifications, a failure
        /// detaches the client.
        /// </summary>
        public void ReceiveCallStateAsyncCallbackHandler(IAsyncResult asyncResult)
        {
            AsyncCallbackData callbackData = (AsyncCallbackData)asyncResult.AsyncState;
            try
            {
                ((ReceiveCallStateDelegate)callbackData.RemoteAsyncDelegate).EndInvoke(asyncResult);
                log.Info("RETURNED: ReceiveCallState(...)");
            }
            catch (Exception e)
            {
                log.Error("ERROR: ReceiveCallState(...) ", e);
                DetachClientInternal(callbackData.MbrBeingCalled);
            }
        }

        protected delegate void ReceiveFaxStateDelegate(IDictionary<string, Object> faxProperties);

        /// <summary>
        /// Fax counterpart of ReceiveCallState, limited to clients that implement
        /// UciClientCommunicationFax.
        /// </summary>
        public void ReceiveFaxState(IDictionary<string, Object> faxProperties)
        {
            log.Info("OUT: ReceiveFaxState(faxProperties=" + DictionaryToString<string, Object>(faxProperties) + ")");

            lock (_clients)
            {
                AsyncCallback callback = new AsyncCallback(this.ReceiveFaxStateAsyncCallbackHandler);

                // A copy, since a client that cannot be reached is detached from _clients.
                foreach (MarshalByRefObject mbr in new List<MarshalByRefObject>(_clients.Values))
                {
                    if (mbr is UciClientCommunicationFax)
                    {
                        try
                        {
                            UciClientCommunicationFax client = (UciClientCommunicationFax)mbr;
                            ReceiveFaxStateDelegate dlgt = new ReceiveFaxStateDelegate(client.ReceiveFaxState);
                            AsyncCallbackData callbackData = new AsyncCallbackData();
                            callbackData.RemoteAsyncDelegate = dlgt;
                            callbackData.MbrBeingCalled = mbr;
                            dlgt.BeginInvoke(faxProperties, callback, callbackData);
                        }
                        catch (RemotingException e)
                        {
                            log.Error("ERROR: ReceiveFaxState(...) ", e);
                            DetachClientInternal(mbr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Completes a fax-state notification and detaches the client if the remote call failed.
        /// </summary>
        public void ReceiveFaxStateAsyncCallbackHandler(IAsyncResult asyncResult)
        {
            AsyncCallbackData callbackData = (AsyncCallbackData)asyncResult.AsyncState;
            try
            {
                ((ReceiveFaxStateDelegate)callbackData.RemoteAsyncDelegate).EndInvoke(asyncResult);
                log.Info("RETURNED: ReceiveFaxState(...)");
            }
            catch (Exception e)
            {
                log.Error("ERROR: ReceiveFaxState(...) ", e);
                DetachClientInternal(callbackData.MbrBeingCalled);
            }
        }

        /// <summary>
        /// Both connection handlers recompute the flag from Authenticated; the ServiceState setter
        /// broadcasts only if the value actually changed.
        /// </summary>
        private void _ucpManager_ConnectionEstablishedEvent(object sender, EventArgs e)
        {
            ServiceState = _ucpManager.Authenticated;
        }

        /// <summary>
        /// Subscribed to the manager's InitializedEvent in the constructor.
        /// </summary>
        private void _ucpManager_ConnectionBrokenEvent(object sender, EventArgs e)
        {
            ServiceState = _ucpManager.Authenticated;
        }

        /// <summary>
        /// Bridges the manager's fax-state event into the client broadcast, on whatever thread the
        /// manager raises it.
        /// </summary>
        private void ReceivedFaxStateEvent(object sender, ReceivedFaxStateEventArgs e)
        {
            ReceiveFaxState(e.FaxState);
        }

        /// <summary>
        /// Bridges the manager's call-state event into the client broadcast.
        /// </summary>
        private void ReceivedCallStateEvent(object sender, ReceivedCallStateEventArgs e)
        {
            ReceiveCallState(e.CallState);
        }

        //
        // Inner Types
        //

        private class AsyncCallbackData
        {
            /// <summary>
            /// Held as Object because each notification uses its own delegate type; the callback
            /// casts it back to that type before calling EndInvoke.
            /// </summary>
            private Object _remoteAsyncDelegate;
            /// <summary>
            /// The client the call targeted; it is removed from _clients if the call fails.
            /// </summary>
            private MarshalByRefObject _mbrBeingCalled;

            public Object RemoteAsyncDelegate
            {
                get { return _remoteAsyncDelegate; }
                set { _remoteAsyncDelegate = value; }
            }
            
            public MarshalByRefObject MbrBeingCalled
            {
                get { return _mbrBeingCalled; }
                set { _mbrBeingCalled = value; }
            }
        } // End inner class AsyncCallbackData

    }
}
