/*
 * Keeps a client connected to the UCI.NET server over .NET Remoting IPC and relays calls in both
 * directions. The constructor validates the application name and calls Start, which connects once
 * and then arms a 10-second timer. While connected, the timer sends keep-alives; otherwise it
 * reconnects. Connecting registers an IPC channel, builds a server proxy and attaches this object
 * to the server, which can then call back with service, reset, call and fax notifications. These
 * are forwarded to the wrapped client object when it implements the matching interface. Public
 * call and fax methods reconnect on demand under the same lock, and turn remote failures into
 * UciException after dropping the attached state.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Collections;
using System.Timers;
using log4net;
using System.Text.RegularExpressions;
using Cyteren.Integration.Uci.V20.Server;
using Cyteren.Integration.Uci.V20;

namespace Cyteren.Integration.Uci.V20.Client
{
	/// <summary>
	/// Inherits MarshalByRefObject so that the server receives a remote reference to this object in
	/// AttachClient, KeepAlive and DetachClient. The server can then call its interface methods
	/// back through the registered channel instead of getting a serialized copy.
	/// </summary>
	public class UciNetProxy : MarshalByRefObject, UciClient, UciClientConnection, UciClientCommunicationCall, UciClientCommunicationFax, IDisposable
	{
		private readonly static ILog log = LogManager.GetLogger(typeof( UciNetProxy ));

		/// <summary>
		/// True while the server has accepted this proxy; the shown code changes it only through
		/// the Attached property, so the client is notified of every change.
		/// </summary>
		private bool attached = false;

		/// <summary>
		/// Last known server-side service state, read and written through ServiceAvailable.
		/// </summary>
		private bool serviceAvailable = false;

		/// <summary>
		/// Set by Start and cleared by Stop; it prevents a double start and tells the timer whether
		/// reconnecting is still wanted.
		/// </summary>
		private bool started = false;

		private IpcChannel ipcChannel = null;

		private UciServer uciNetServer = null;

		/// <summary>
		/// Caller's callback object. It may be null or implement any subset of the client
		/// interfaces, and each notification is forwarded only when it implements the matching one.
		/// </summary>
		private object client;

		/// <summary>
		/// The name of this application.
		/// </summary>
		private string applicationName;

		private Timer reconnectTimer = null;

		/// <summary>
		/// Counts consecutive failed connects and wraps back to 0 after 60; see OnConnectionFailed.
		/// </summary>
		private int failedAttempts = 0;

		#region class properties:
		// ------------------------------------------------------------------------------------------
		// class properties:
		// ------------------------------------------------------------------------------------------  

		private bool LogConnectionError
		{
			get
			{
				// True only before the first failure of a series, so the first failure is logged
				// loudly and the repeats are logged at debug level.
				return failedAttempts == 0;
			}
		}

		private bool Connected
		{
			get
			{
				// Requires channel, server proxy and a successful attach; a built channel and
				// proxy alone do not count as connected.
				return (ipcChannel != null) && (uciNetServer != null) && Attached;
			}
		}

		private bool ServiceAvailable
		{
			get
			{
				return serviceAvailable;
			}
			set
			{
				lock ( this )
				{
					bool oldServiceAvailable = serviceAvailable;
					serviceAvailable = value;
					// Notifies only on a real change, so repeated equal reports from the server or
					// from CheckServiceState reach the client once.
					if ((serviceAvailable != oldServiceAvailable) && (client is UciClientConnection))
					{
						((UciClientConnection)client).ReceiveServiceState(serviceAvailable);
					}
				}
			}
		}

		private bool Attached
		{
			get
			{
				return attached;
			}
			set
			{
				// Monitor locks are reentrant, so the nested setters and CheckServiceState run
				// under this same lock without deadlock. This matters because CheckServiceState
				// can set Attached back to false from inside this setter.
				lock ( this )
				{
					bool oldAttached = attached;
					attached = value;
					if( attached != oldAttached )
					{
						if( attached )
						{
							if( client is UciNetProxyClientConnection )
							{
								((UciNetProxyClientConnection)client).ReceiveConnectionState( true );
							}
							// After a new attach, the service state is fetched from the server. If
							// that call fails, Attached drops back to false inside this setter,
							// and the client sees ReceiveConnectionState(true) followed by false.
							CheckServiceState();
						}
						else
						{
							// The service flag is cleared before the client hears of the
							// disconnect. A client implementing both interfaces therefore gets
							// ReceiveServiceState(false), if the service was available, before
							// ReceiveConnectionState(false).
							ServiceAvailable = false;
							if( client is UciNetProxyClientConnection )
							{
								((UciNetProxyClientConnection)client).ReceiveConnectionState( false );
							}
						}
					}
				}
			}
		}
		#endregion

		#region construction functions:
		// ------------------------------------------------------------------------------------------
		// construction functions:
		// ------------------------------------------------------------------------------------------

		[Obsolete("This constructor is obsolete as of UCI.NET version v1.0.0.0. Instead use the constructor with more parameters or otherwise use UciNetProxy(object client, string applicationName).")]
		public UciNetProxy( string applicationName )
			: this( null, applicationName )
		{
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException for a null, empty or malformed name; otherwise it
		/// connects at once through Start, so the client object may get callbacks before the
		/// constructor returns.
		/// </summary>
		public UciNetProxy(object client, string applicationName)
		{   
			if (String.IsNullOrEmpty(applicationName))
			{
				log.Warn("UciNetProxy: Empty application name given.");

				throw new ArgumentOutOfRangeException(
					"applicationName",
					applicationName,
					"The empty or null string is not a legal application name." );
			}                                                          
			// Only word characters, hyphen and dot are accepted, because the name becomes part of
			// the IPC port name built in CreateChannel; for example "my-app.1" passes and "my app"
			// fails.
			if( !Regex.IsMatch(applicationName, @"\A[\-\w\.]+\z"))
			{
				log.Warn("UciNetProxy: Empty application name given.");

				throw new ArgumentOutOfRangeException(
					"applicationName",
					applicationName,
					"applicationName must not contain any characters other than word charactrs, the hyphen and the dot");
			}

			// Makes threads of this application domain use their Windows identity as principal.
			AppDomain.CurrentDomain.SetPrincipalPolicy( PrincipalPolicy.WindowsPrincipal );

			this.applicationName = applicationName;

			this.client = client;

			Start();
		}

		~UciNetProxy()
		{
			Dispose( false );
		}

		/// <summary>
		/// Activates the reconnect timer, so that stays connected forever until close() is called.
		/// </summary>
		public void Start()
		{
			// Connect runs before the timer starts. A failed first connect still starts the timer,
			// which then retries every 10 seconds.
			lock ( this )
			{
				if( !started )
				{
					Connect();
					StartReconnectTimer();
					started = true;
				}
			}
		}

		public void Stop()
		{
			lock ( this )
			{
				if( started )
				{
					// Cleared first so that a timer tick already waiting on the lock skips
					// reconnecting once it gets in.
					started = false;

					StopReconnectTimer();

					Disconnect();
				}
			}
		}

		public void Close()
		{
			Stop();
		}

		/// <summary>
		/// Reports Attached only; unlike the call methods, it does not try to connect.
		/// </summary>
		public bool GetConnectionState()
		{
			return Attached;
		}

		/// <summary>
		/// Runs on a thread-pool thread every 10 seconds and takes the same lock as the public
		/// calls, so an attach that waits up to 14 seconds delays them.
		/// </summary>
		private void OnReconnectTimer( object sender, ElapsedEventArgs args )
		{
			lock ( this )
			{
				// KeepAlive can drop Attached, so Connected is tested again to reconnect in the
				// same tick instead of 10 seconds later. A tick that waited for the lock while Stop
				// ran finds the proxy stopped and does not connect again.
				if( Connected )
				{
					KeepAlive();
				}
				if( started && !Connected )
				{
					Connect();
				}
			}
		}

		private void StartReconnectTimer()
		{
			if( reconnectTimer == null )
			{
				log.Debug( "StartReconnectTimer: Activating reconnect timer." );

				// 10000 ms; the 60-attempt window in OnConnectionFailed relies on this period to
				// span 10 minutes.
				reconnectTimer = new Timer( 10000 );
				reconnectTimer.Elapsed += new ElapsedEventHandler( OnReconnectTimer );
				reconnectTimer.Enabled = true;
			}
		}

		private void StopReconnectTimer()
		{
			if( reconnectTimer != null )
			{
				log.Debug( "StopReconnectTimer: Dactivating reconnect timer." );

				reconnectTimer.Enabled = false;
				// A tick already queued may still run after Close; the started check in
				// OnReconnectTimer keeps it from reconnecting.
				reconnectTimer.Close();

				reconnectTimer = null;
			}
		}

		/// <summary>
		/// Returns true at once when a proxy already exists, so a reconnect after a failed attach
		/// reuses it.
		/// </summary>
		private bool CreateProxy()
		{
			if( uciNetServer != null )
			{
				return true;
			}
			try
			{
 				log.DebugFormat( "CreateProxy: Creating proxy for remote object at {0}", UciServerConstants.IpcUrlForClient );

				// Activator.GetObject only builds a transparent proxy for the URL. Whether the
				// server is reachable shows up at the first remote call, normally AttachClient; a
				// result that is not a UciServer leaves the field null and returns false.
				uciNetServer = Activator.GetObject( typeof( UciServer ), UciServerConstants.IpcUrlForClient ) as UciServer;

				if( uciNetServer != null )
				{
					return true;
				}
			}
			catch( Exception e )
			{
				log.Error( string.Format( "Failed to create proxy for remote object at {0}", UciServerConstants.IpcUrlForClient ), e );
			}
			return false;
		}

		private void CleanProxy()
		{
			if( uciNetServer != null )
			{
				log.DebugFormat( "CleanProxy: Cleaning proxy of remote object at {0}", UciServerConstants.IpcUrlForClient );

				// Only drops the local reference and tells the server nothing, which is why
				// Disconnect calls Detach first.
				uciNetServer = null;
			}
		}

		/// <summary>
		/// Queries the server only while attached. Any failure drops the attachment, which also
		/// clears the service flag through the Attached setter.
		/// </summary>
		private void CheckServiceState()
		{
			if( Attached )
			{
				try
				{
					ServiceAvailable = uciNetServer.GetServiceState();
				}
				catch( RemotingException re )
				{
					Attached = false;
					log.Warn( "CheckServiceState: UCI.NET server is no longer available.", re );
				}
				catch( Exception e )
				{
					Attached = false;
					log.Error( "CheckServiceState: Failed to keep alive connection to UCI.NET server.", e );
				}
			}
			else
			{
				ServiceAvailable = false;
			}
		}

		/// <summary>
		/// Used by every public call: it connects on demand and reports whether the attempt left
		/// the proxy fully connected.
		/// </summary>
		private bool UciServerReady()
		{
			if( !Connected )
			{
				Connect();
			}
			return Connected;
		}

		/// <summary>
		/// Reuses an existing channel. Otherwise it registers one that both sends calls and listens
		/// for the server's callbacks, which is why a server formatter provider is supplied as
		/// well.
		/// </summary>
		private bool CreateChannel()
		{
			if( ipcChannel != null )
			{
				return true;
			}
			IpcChannel newIpcChannel = null;
			try
			{
				log.Debug( "CreateChannel: Creating ipc channel." );

				BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
				BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();

				WindowsIdentity identity = WindowsIdentity.GetCurrent();

				Hashtable properties = new Hashtable();
				properties["name"] = UciServerConstants.ChannelGuidToClient;
				properties["portName"] = identity.Name.Replace("\\", ".") + "@" + applicationName;
				// Secure channel whose authorized group is the current account's name, so
				// callbacks into this port are limited to that account.
				properties["secure"] = true;
				properties["authorizedGroup"] = identity.Name;
				properties["exclusiveAddressUse"] = false;

				newIpcChannel = new IpcChannel( properties, clientProvider, serverProvider );

				ChannelServices.RegisterChannel( newIpcChannel, false );

				// Stored only after registration succeeds, so a failure leaves ipcChannel null and
				// the next Connect tries again.
				ipcChannel = newIpcChannel;

				return true;
			}
			catch( Exception e )
			{
				log.Error( "CreateChannel: Failed to create ipc channel.", e );
				// A channel that listens but could not be registered is closed again.
				if( newIpcChannel != null )
				{
					newIpcChannel.StopListening( null );
				}
			}
			return false;
		}

		private void CleanChannel()
		{
			try
			{
				if( ipcChannel != null )
				{
					// The field is cleared before unregistering, so a failure in the steps below
					// still leaves the proxy ready to build a fresh channel.
					IpcChannel temp = ipcChannel;
					ipcChannel = null;

					log.Debug( "CleanChannel: Unregistering ipc channel." );

					ChannelServices.UnregisterChannel( temp );

					temp.StopListening( null );
				}
			}
			catch( Exception e )
			{
				log.Error( "CleanChannel: Failed to unregister ipc channel.", e );
			}
		}

		/// <summary>
		/// A failed channel or proxy creation is torn down so that the next attempt starts from
		/// scratch. After a failed attach, the channel and proxy stay for reuse. All exceptions are
		/// caught here, so callers only check Connected afterwards.
		/// </summary>
		private void Connect()
		{
			try
			{
				log.Debug( "Connect: Connecting to UCI.NET server..." );

				if( CreateChannel() && CreateProxy() )
				{
					Attach();
				}
				else
				{
					Disconnect();
				}

				// Attach can return without attaching, either because all three waits timed out or
				// because the server refused. The outcome is therefore read from Connected rather
				// than assumed.
				if( Connected )
				{
					OnConnectionEstablished();
				}
				else
				{
					OnConnectionFailed();
				}
			}
			catch( Exception e )
			{
				log.Error( "Connect: Failed create proxy of the UCI.NET server.", e );

				// ensure valid state
				Disconnect();
				OnConnectionFailed();
			}
		}

		/// <summary>
		/// Detach must run before CleanProxy because it needs the server proxy to notify the
		/// server; the channel goes last.
		/// </summary>
		private void Disconnect()
		{
			try
			{
				log.Debug( "Disconnect: Disconnecting from UCI.NET server..." );

				Detach();

				// ensure valid state
				CleanProxy();
				CleanChannel();
				log.Info( "Connect: Successfully disconected from UCI.NET server." );
			}
			catch( Exception e )
			{
				log.Error( "Disconnect: Failed to disconnect from UCI.NET server", e );
			}
		}

		private void OnConnectionFailed()
		{
			if( LogConnectionError )
			{
				log.Error( "OnConnectionFailed: Connection to UCI.NET server is not available." );
			}
			else
			{
				log.Debug( "OnConnectionFailed: Connecting to UCI.NET server failed." );
			}

			// Failure 1 logs as an error with the counter at 0, and failures 2 to 60 log at debug.
			// The 60th raises the counter to 60, which resets it, so failure 61 is an error again.
			failedAttempts++;

			// make sure that after 10 minutes failed attempts are reported as errors again
			if( failedAttempts >= 60 )
			{
				failedAttempts = 0;
			}
		}

		private void OnConnectionEstablished()
		{
			// Any success ends the series, so the next failure is logged as an error.
			failedAttempts = 0;

			log.Info( "OnConnectionEstablished: Connection to UCI.NET server successfully initialized." );
		}

		/// <summary>
		/// Called by the server through the remote reference; it goes through the setter so the
		/// client hears only changes.
		/// </summary>
		void UciClientConnection.ReceiveServiceState( bool serviceAvailable )
		{
			log.DebugFormat( "ReceiveServiceState:  UCI.NET-Proxy  <---  UCI.NET # ReceiveServiceState(serviceAvailable={0})", serviceAvailable );

			ServiceAvailable = serviceAvailable;
		}

		void UciClientConnection.Reset()
		{
			log.Debug( "Reset:  UCI.NET-Proxy  <---  UCI.NET # Reset()" );

			ResetLocally();
		}

		/// <summary>
		/// Forwards the reset to the client first, then drops the attachment so the timer or the
		/// next call reattaches. Channel and proxy are kept.
		/// </summary>
		private void ResetLocally()
		{
			if( client is UciClientConnection )
			{
				((UciClientConnection)client).Reset();
			}
			Attached = false;
		}

		/// <summary>
		/// Server callback, passed through unchanged and dropped when the client does not implement
		/// UciClientCommunicationCall.
		/// </summary>
		void UciClientCommunicationCall.ReceiveCallState( IDictionary<string, object> callProperties )
		{
			log.Debug( "ReceiveCallState:  UCI.NET-Proxy  <---  UCI.NET # ReceiveCallState(callProperties=...)" );

			if( client is UciClientCommunicationCall )
			{
				((UciClientCommunicationCall)client).ReceiveCallState( callProperties );
			}
		}

		void UciClientCommunicationFax.ReceiveFaxState( IDictionary<string, object> faxProperties )
		{
			log.Debug( "ReceiveFaxState:  UCI.NET-Proxy  <---  UCI.NET # ReceiveFaxState(faxProperties=...)" );

			if( client is UciClientCommunicationFax )
			{
				((UciClientCommunicationFax)client).ReceiveFaxState( faxProperties );
			}
		}

		/// <summary>
		/// Returns the cached flag without contacting the server. The flag is refreshed on attach,
		/// by server callbacks and when a call throws UciOutOfServiceException.
		/// </summary>
		public bool GetServiceState()
		{
			return ServiceAvailable;
		}

		/// <summary>
		/// A false reply from the server counts as detached, so OnReconnectTimer reattaches in the
		/// same tick. A RemotingException is logged at debug level only while LogConnectionError
		/// holds.
		/// </summary>
		private void KeepAlive()
		{
			if( Attached )
			{
				try
				{
					Attached = uciNetServer.KeepAlive( this );
				}
				catch( RemotingException re )
				{
					Attached = false;

					if( LogConnectionError )
					{
						log.Debug( "KeepAlive: UCI.NET server is no longer available.", re );
					}
				}
				catch( Exception e )
				{
					Attached = false;
					log.Error( "KeepAlive: Failed to keep alive connection to UCI.NET server.", e );
				}
			}
		}

		/// <summary>
		/// Tries AttachClient with waits of 2, 4 and 8 seconds, up to 14 seconds in all. A later
		/// try runs only when the one before timed out, not when the server answered false.
		/// </summary>
		private void Attach()
		{
			if( !Attached )
			{
				if( uciNetServer != null )
				{
					try
					{
						bool success = CallAsyncAttach( 2 );

						if( !success )
						{
							success = CallAsyncAttach( 4 );
						}
						if( !success )
						{
							success = CallAsyncAttach( 8 );
						}
						if( !success )
						{
							log.Error( "Attach: Three asynchronous calls to Attach fail. Giving up." );
						}
					}
					catch( RemotingException re )
					{
						Attached = false;
						if( LogConnectionError )
						{
							log.Debug( "Attach: UCI.NET server is no longer available", re );
						}
					}
					catch( Exception e )
					{
						Attached = false;
						log.Error( "Attach: Failed to attach client to the UCI.NET server", e );
					}
				}
				else
				{
					log.Warn( "Attach: Called with no server proxy available." );
				}
			}
		}

		private delegate bool AsyncAttachDelegate();

		/// <summary>
		/// Runs AsyncAttach on a thread-pool thread and waits secondsToWait, e.g. 2 gives a 2000 ms
		/// wait. The return value only tells whether the call finished in time, while the attach
		/// result goes to Attached. EndInvoke rethrows an exception from AsyncAttach, which Attach
		/// catches.
		/// </summary>
		private bool CallAsyncAttach( int secondsToWait )
		{
			AsyncAttachDelegate attachDelegate = new AsyncAttachDelegate( AsyncAttach );

			log.Debug( "CallAsyncAttach: Invoking AsyncAttach asynchronously..." );

			IAsyncResult attachResult = attachDelegate.BeginInvoke( null, null );
			bool completed = attachResult.AsyncWaitHandle.WaitOne( secondsToWait * 1000, false );

			if( completed )
			{
				Attached = attachDelegate.EndInvoke( attachResult );
				return true;
			}
			else
			{
				log.WarnFormat( "CallAsyncAttach: Asynchronous call did not return in {0} seconds.", secondsToWait );

				Attached = false;
				return false;
			}
		}

		private bool AsyncAttach()
		{
			log.Debug( "AsyncAttach:  UCI.NET-Proxy  --->  UCI.NET # AttachClient(client=this)" );
			return uciNetServer.AttachClient( this );
		}

		/// <summary>
		/// Clears the local attachment before telling the server, so local state is detached even
		/// when the server cannot be reached. A RemotingException from an absent server is ignored.
		/// </summary>
		private void Detach()
		{
			try
			{
				Attached = false;
				
				if( uciNetServer != null )
				{
					log.Debug( "Detach:  UCI.NET-Proxy  --->  UCI.NET # DetachClient(client=this)" );
					uciNetServer.DetachClient( this );
				}
			}
			catch( RemotingException )
			{
			}
			catch( Exception e )
			{
				log.Error( "Detach: Failed to detach client from UCI.NET server", e );
			}
		}

		/// <summary>
		/// Each public call follows this pattern under the instance lock: connect on demand,
		/// forward to the server and map failures. UciOutOfServiceException clears the service flag
		/// but keeps the connection, a RemotingException resets the client and drops the
		/// attachment, and any other exception detaches. The last two are wrapped in UciException.
		/// </summary>
		public IList<string> GetCallIds()
		{
			lock ( this )
			{
				if( UciServerReady() )
				{
					try
					{
						log.Debug( "GetCallIds:  UCI.NET-Proxy  --->  UCI.NET # GetCallIds()" );
						return uciNetServer.GetCallIds();
					}
					catch( UciOutOfServiceException oose )
					{
						ServiceAvailable = false;

						throw oose;
					}
					catch( RemotingException re )
					{
						if( LogConnectionError )
						{
							log.Warn( "GetCallIds: UCI.NET server is no longer available.", re );
						}
						ResetLocally();
						throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server.", re );
					}
					catch( Exception e )
					{
						log.Error( "GetCallIds: Failure calling UCI.NET server.", e );
						Detach();
						throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server.", e );
					}
				}
				else
				{
					log.Debug( "GetCallIds: Called while not connected." );
					// Reached when the on-demand connect in UciServerReady did not leave the proxy
					// connected.
					throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server." );
				}
			}
		}

		/// <summary>
		/// Same pattern as GetCallIds; callId is passed on as given.
		/// </summary>
		public IDictionary<string, object> GetCallState( string callId )
		{
			lock ( this )
			{
				if( UciServerReady() )
				{
					try
					{
						log.DebugFormat( "GetCallState:  UCI.NET-Proxy  --->  UCI.NET # GetCallState(callId={0})", callId );
						return uciNetServer.GetCallState( callId );
					}
					catch( UciOutOfServiceException oose )
					{
						ServiceAvailable = false;

						throw oose;
					}
					catch( RemotingException re )
					{
						if( LogConnectionError )
						{
							log.Warn( "GetCallState: UCI.NET server is no longer available.", re );
						}
						ResetLocally();
						throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server.", re );
					}
					catch( Exception e )
					{
						log.Error( "GetCallState: Failure calling UCI.NET server.", e );
						Detach();
						throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server.", e );
					}
				}
				else
				{
					log.Debug( "GetCallState: Called while not connected." );
					throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server." );
				}
			}
		}

		public IList<string> GetPhoneIds()
		{
			lock ( this )
			{
				if( UciServerReady() )
				{
					try
					{
						log.Debug( "GetPhoneIds:  UCI.NET-Proxy  --->  UCI.NET # GetPhoneIds()" );
						return uciNetServer.GetPhoneIds();
					}
					catch( UciOutOfServiceException oose )
					{
						ServiceAvailable = false;

						throw oose;
					}
					catch( RemotingException re )
					{
						if( LogConnectionError )
						{
							log.Warn( "GetPhoneIds: UCI.NET server is no longer available.", re );
						}
						ResetLocally();
						throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server.", re );
					}
					catch( Exception e )
					{
						log.Error( "GetPhoneIds: Failure calling UCI.NET server.", e );
						Detach();
						throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server.", e );
					}
				}
				else
				{
					log.Debug( "GetPhoneIds: Called while not connected." );
					throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server." );
				}
			}
		}

		/// <summary>
		/// Same pattern; returns the server's boolean answer unchanged.
		/// </summary>
		public bool HangupCall( string callId )
		{
			lock ( this )
			{
				if( UciServerReady() )
				{
					try
					{
						log.DebugFormat( "HangupCall:  UCI.NET-Proxy  --->  UCI.NET # HangupCall(callId={0})", callId );
						return uciNetServer.HangupCall( callId );
					}
					catch( UciOutOfServiceException oose )
					{
						ServiceAvailable = false;

						throw oose;
					}
					catch ( RemotingException re )
					{
						if( LogConnectionError )
						{
							log.Warn( "HangupCall: UCI.NET server is no longer available.", re );
						}
						ResetLocally();
						throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server.", re );
					}
					catch ( Exception e )
					{
						log.Error( "HangupCall: Failure calling UCI.NET server.", e );
						Detach();
						throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server.", e );
					}
				}
				else
				{
					log.Debug( "HangupCall: Called while not connected." );
					throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server." );
				}
			}
		}

		/// <summary>
		/// Same pattern; returns whatever string the server gives for the placed call.
		/// </summary>
		public string PlaceCall( string phoneNumber, string phoneId, string callId )
		{
			lock ( this )
			{
				if( UciServerReady() )
				{
					try
					{
						log.DebugFormat( "PlaceCall:  UCI.NET-Proxy  --->  UCI.NET # PlaceCall(phoneNumber={0}, phoneId={1}, callId={2})", phoneNumber, phoneId, callId );
						return uciNetServer.PlaceCall( phoneNumber, phoneId, callId );
					}
					catch( UciOutOfServiceException oose )
					{
						ServiceAvailable = false;

						throw oose;
					}
					catch( RemotingException re )
					{
						if( LogConnectionError )
						{
							log.Warn( "PlaceCall: UCI.NET server is no longer available.", re );
						}
						ResetLocally();
						throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server.", re );
					}
					catch( Exception e )
					{
						log.Error( "PlaceCall: Failure calling UCI.NET server.", e );
						Detach();
						throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server.", e );
					}
				}
				else
				{
					log.Debug( "PlaceCall: Called while not connected." );
					throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server." );
				}
			}
		}

		public IDictionary<string, object> GetFaxState( string faxId )
		{
			lock ( this )
			{
				if( UciServerReady() )
				{
					try
					{
						log.DebugFormat( "GetFaxState:  UCI.NET-Proxy  --->  UCI.NET # GetFaxState(faxId={0})", faxId );
						return uciNetServer.GetFaxState( faxId );
					}
					catch( UciOutOfServiceException oose )
					{
						ServiceAvailable = false;

						throw oose;
					}
					catch( RemotingException re )
					{
						if( LogConnectionError )
						{
							log.Warn( "GetFaxState: UCI.NET server is no longer available.", re );
						}
						ResetLocally();
						throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server.", re );
					}
					catch( Exception e )
					{
						log.Error( "GetFaxState: Failure calling UCI.NET server.", e );
						Detach();
						throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server.", e );
					}
				}
				else
				{
					log.Debug( "GetFaxState: Called while not connected." );
					throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server." );
				}
			}
		}

		/// <summary>
		/// Same pattern; the server receives the file arguments as strings, not file contents.
		/// </summary>
		public string SendFax( string faxNumber, string faxId, string textFile, string pdfFile )
		{
			lock ( this )
			{
				if( UciServerReady() )
				{
					try
					{
						log.DebugFormat( "SendFax:  UCI.NET-Proxy  --->  UCI.NET # SendFax(faxNumber={0}, faxId={1}, textFile={2}, pdfFile={3})", faxNumber, faxId, textFile, pdfFile );
						return uciNetServer.SendFax( faxNumber, faxId, textFile, pdfFile );
					}
					catch( UciOutOfServiceException oose )
					{
						ServiceAvailable = false;

						throw oose;
					}
					catch( RemotingException re )
					{
						if( LogConnectionError )
						{
							log.Warn( "SendFax: UCI.NET server is no longer available.", re );
						}
						ResetLocally();
						throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server.", re );
					}
					catch( Exception e )
					{
						log.Error( "SendFax: Failure calling UCI.NET server.", e );
						Detach();
						throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server.", e );
					}
				}
				else
				{
					log.Debug( "SendFax: Called while not connected." );
					throw new UciException( "UCI.NET-Proxy is not connected to UCI.NET server." );
				}
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose( true );
			// Suppresses finalization because Stop has already released the timer and the
			// connection.
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Disposal and the finalizer both just call Stop, which ends reconnects, detaches and
		/// unregisters the channel; a later Start would connect again.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			Stop();
		}

		#endregion
	}
}
