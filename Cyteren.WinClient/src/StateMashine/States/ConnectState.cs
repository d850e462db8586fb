/*
 * Runs the whole connect sequence synchronously when the state is constructed. It refreshes the
 * session settings, then connects and authenticates over XMPP, then opens an XML-RPC client over
 * that connection, registers the callback handlers and starts an XML-RPC server. Next it logs in
 * to the UCP server and announces the client's services, starts a background probe thread and
 * finally switches the context to ConnectedState. Each step reads objects that the previous step
 * stored on the Context. _error is shared between the connect code and the two connection event
 * handlers, and a failure at any step hands control to ErrorState.
 */
#region

using System;
using JabberNetExtensions;
using JabberNetExtensions.XmlRpc;
using jabber;
using jabber.connection;
using log4net;
using Cyteren.Integration.Uci.Ucp.V20;
using Cyteren.Integration.Uci.Ucp.V20.Client;
using Cyteren.Integration.Uci.Ucp.V20.Server;
using Cyteren.WinClient.Client;
using Cyteren.WinClient.Settings;
using XmppConnection = JabberNetExtensions.XmppConnection;

#endregion

namespace Cyteren.WinClient.StateMashine.States
{
    /// <summary>
    ///     Connect State
    /// </summary>
    internal class ConnectState : IState
    {
        public static ILog log = LogManager.GetLogger(typeof (ConnectState));
        /// <summary>
        /// Written by the socket and login error handlers while Connect runs, and returned by
        /// ConnectXmpp once authentication succeeds.
        /// </summary>
        private Errors _error;
        /// <summary>
        /// Holds the context.Probe delegate that the probe thread runs.
        /// </summary>
        private System.Threading.ParameterizedThreadStart _parameterizedThreadStart;
        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="context"></param>
        public ConnectState(Context context)
        {
            // Refreshed first because every later step reads SessionSettings.
            SessionSettings.UpdateSettings();

            context.AutoAuthenticate = SessionSettings.AutoLogin;
            context.AutoReconnect = SessionSettings.AutoReconnect;

            // starts the WinClient automatically after every Windows start
            RegistryEditor.WinClientAutostart(SessionSettings.AutoStartFolder);
            // Must run before ConnectXmpp, which passes SessionSettings.Password to the
            // connection.
            SessionSettings.GetPassword();

            log.Info(string.Format("current State {0}", Current.ToString()));

            try
            {
                // Try Xmpp Connection
                _error = ConnectXmpp(context);

                // Order matters: the RPC client needs the server name found while connecting, the
                // RPC server needs the client's proxy, and login calls that proxy.
                if (_error == Errors.NotSet)
                {
                    if (StartXmppXmlRpcClient(context))
                    {
                        if (StartXmppXmlRpcServer(context))
                        {
                            if (CyterenLogin(context))
                            {
                                // The probe thread is started before the context switches to
                                // ConnectedState.
                                StartDoProbe(context);

                                // Cahngeinto ConnectedState
                                context.State = new ConnectedState(context);
                            }
                            else
                                // on Error --> Goto Error State
                                new ErrorState(context, _error);
                        }
                        else
                            // on Error --> Goto Error State
                            new ErrorState(context, _error);
                    }
                    else
                        // on Error --> Goto Error State
                        new ErrorState(context, _error);
                }
                else
                    // on Error --> Goto Error State
                    new ErrorState(context, _error);
            }
            catch (XmppXmlRpcException e)
            {
                log.Error("ERROR: ", e);
                // An RPC exception from any step is reported as Errors.Xmpp, whatever step raised
                // it.
                new ErrorState(context, Errors.Xmpp);
            }
        }



        public ClientState Current
        {
            get { return ClientState.Connect; }
        }

        /// <summary>
        ///     Connecting with XmppConnection
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private Errors ConnectXmpp(Context context)
        {
            log.Info("ConnectXmpp");

            log.DebugFormat("UserName={0}, Resource={1}, Port={2}, Host={3}", SessionSettings.UserName,
                            SessionSettings.Resource, SessionSettings.Port, SessionSettings.Host);
            var jid = new JID(SessionSettings.UserName, SessionSettings.Host,
                              SessionSettings.Resource);

            context.XmppConnection = new XmppConnection(jid, SessionSettings.Password, SessionSettings.Port,
                                                             SessionSettings.Security);
            // Certificates with a mismatched host name or an untrusted chain are both rejected.
            context.XmppConnection.SslAllowNameMismatch = false;
            context.XmppConnection.SslAllowUntrustedChain = false;
            context.XmppConnection.NetworkHost = SessionSettings.Host;

            // Handlers are attached before Connect so errors raised during connecting are recorded
            // in _error.
            context.XmppConnection.LoginErrorEvent += XmppConnection_LoginErrorEvent;
            context.XmppConnection.SocketErrorEvent += XmppConnection_SocketErrorEvent;
            try
            {
                // Only XmppXmlRpcException is caught; it is logged and rethrown to the
                // constructor.
                context.XmppConnection.Connect();
            }
            catch (XmppXmlRpcException e)
            {
                log.Error("ERROR: ", e);
                throw e;
            }

            // AuthError is checked before Authenticated so that wrong credentials give
            // LogginPassword rather than Network.
            if (context.XmppConnection.AuthError)
            {
                log.Info("Xmpp Authentication Failed -> Connection not Established");
                return Errors.LogginPassword;
            }

            if (!context.XmppConnection.Authenticated)
            {
                // Connect returns without an exception when the server cannot be reached or
                // does not answer in time.
                log.Info("Xmpp Connection not Established");
                return Errors.Network;
            }

            // The server name from the underlying stream is stored for StartXmppXmlRpcClient,
            // which addresses the transport JID to it.
            context.XmppConnection.Server = ((XmppStream) context.XmppConnection.Connection).Server;

            log.Info("Received Connection Server Data from Network Host");
            log.Info("Xmpp Connection Established");

            // NotSet, unless the socket error handler recorded an error while connecting.
            return _error;
        }

        private void XmppConnection_SocketErrorEvent(object sender, EventArgs e)
        {
            _error = Errors.Network;
        }

        private void XmppConnection_LoginErrorEvent(object sender, IqErrorEventArgs e)
        {
            _error = Errors.LogginPassword;
        }

        /// <summary>
        ///     Start XmppXmlRpcClient
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool StartXmppXmlRpcClient(Context context)
        {
            log.Info("StartXmppXmlRpcClient");

            context.TransportJid = new XmlRpcTransportJid("cyteren.xmpp.uci", context.XmppConnection.Server,
                                                          "CYTEREN");

            // The RPC client shares the already authenticated XMPP connection.
            context.XmppClient = new XmppXmlRpcClient(context.XmppConnection);

            context.XmppClient.Open();

            log.Info("XmppXmlRpcClient Started");

            return true;
        }

        /// <summary>
        ///     Start XmppXmlRpcServer
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool StartXmppXmlRpcServer(Context context)
        {
            log.Info("StartXmppXmlRpcServer");

            // Proxy whose UcpServer calls are sent as XML-RPC requests to the transport JID.
            context.UCPServer = context.XmppClient.CreateRpcProxy<UcpServer>(context.TransportJid);
            var callControlClient = new RemoteUcpClientCommunicationCall();
            var connectionClient = new RemoteUcpClientConnection();
            var faxClient = new RemoteUcpClientCommunicationFax();

            // Context handlers are wired up before the handler objects are registered, so incoming
            // calls reach the context.
            callControlClient.ReceivedCallStateEvent += context.OnReceivedCallState;
            faxClient.ReceivedFaxStateEvent += context.OnReceivedFaxState;
            connectionClient.ReceivedResetEvent += context.OnReceivedReset;

            // DEFAULT_REGISTRY is static and outlives a single connect attempt, so it is cleaned
            // up before the new handler instances are registered.
            XmlRpcProcessorRegistry.DEFAULT_REGISTRY.CleanUp();
            XmlRpcProcessorRegistry.DEFAULT_REGISTRY.Register(callControlClient, typeof (RemoteUcpClientCommunicationCall));
            XmlRpcProcessorRegistry.DEFAULT_REGISTRY.Register(faxClient, typeof (RemoteUcpClientCommunicationFax));
            XmlRpcProcessorRegistry.DEFAULT_REGISTRY.Register(connectionClient, typeof (RemoteUcpClientConnection));
            // The server is created and started only after all three handlers are registered.
            context.XmppServer = new XmppXmlRpcServer(context.XmppConnection);
            context.XmppServer.StartUp();

            log.Info("XmppXmlRpcServer Started");
            return true;
        }

        /// <summary>
        ///     Start the Server Registration
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool CyterenLogin(Context context)
        {
            log.Info("CyterenLogin");
            var bSucessfullLogin = false;

            // Locking the proxy serializes login and setProvidedServices against other code that
            // locks the same object.
            lock (context.UCPServer)
            {
                try
                {
                    // An RPC exception during login is treated the same as a refused login.
                    bSucessfullLogin = context.UCPServer.login();
                }
                catch (XmppXmlRpcException e)
                {
                    log.Error("ERROR: ", e);
                    bSucessfullLogin = false;
                }

                if (bSucessfullLogin)
                {
                    log.Info("Login Succeed");
                    // Service names taken from the UcpClient type are sent to the server only
                    // after a successful login.
                    var list = UcpServices.GetServiceNames(new[] {typeof (UcpClient)});
                    context.UCPServer.setProvidedServices(list);
                    log.Info("Set Provided Services");
                }
                else
                {
                    log.Info("Login Failed");
                    bSucessfullLogin = false;
                }
            }

            return bSucessfullLogin;
        }

        private void StartDoProbe(Context context)
        {
            // The flag is raised before the thread starts.
            context.Bprobe = true;
            log.Info("StartDoProbe");

            _parameterizedThreadStart = context.Probe;
            context.ProbeThread = new System.Threading.Thread(_parameterizedThreadStart);
            // As a background thread it does not keep the process alive on exit.
            context.ProbeThread.IsBackground = true;
            context.ProbeThread.Name = "ProbeThread";
            // The context is passed as the thread's start parameter.
            context.ProbeThread.Start(context);
        }
    }
}
