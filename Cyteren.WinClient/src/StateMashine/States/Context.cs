using System;
using System.Collections.Generic;
using System.Threading;
using JabberNetExtensions;
using JabberNetExtensions.XmlRpc;
using log4net;
using Cyteren.Integration.Uci.Ucp.V20.Server;
using Cyteren.WinClient.Client;
using Cyteren.WinClient.Settings;
using Cyteren.WinClient.StateMashine.Context;

namespace Cyteren.WinClient.StateMashine.States
{
    /// <summary>
    /// Holds the session with the telephony server and runs the states. The states set State
    /// themselves in their constructors, so they are created here without assigning the result.
    /// Connect, Disconnect and the transitions the server or the probe start run one after the
    /// other on their own threads, never on the caller's.
    /// </summary>
    internal class Context
    {
        public static ILog log = LogManager.GetLogger(typeof(Context));

        /// <summary>
        /// Time between two probe() calls while connected.
        /// </summary>
        private const int ProbeInterval = 10000;

        private readonly object _transition = new object();
        private UcpServer _ucpServer;

        public bool AutoAuthenticate;
        public bool AutoReconnect;
        public bool FirstStart;
        public bool Bprobe;
        public bool Authenticated;
        public IState State;
        public JabberNetExtensions.XmppConnection XmppConnection;
        public XmlRpcTransportJid TransportJid;
        public XmppXmlRpcClient XmppClient;
        public XmppXmlRpcServer XmppServer;
        public Thread ProbeThread;
        public MainSettings Settings;

        public event Connected ConnectedEvent;
        public event Error ErrorEvent;
        public event Initialized InitializedEvent;
        public event ReceivedCallState ReceivedCallStateEvent;
        public event ReceivedFaxState ReceivedFaxStateEvent;
        public event EventHandler ReceivedResetEvent;

        /// <summary>
        /// The server's proxy. Without a session it throws XmppXmlRpcException, which the
        /// requests turn into UciOutOfServiceException, instead of a null under lock.
        /// </summary>
        public UcpServer UCPServer
        {
            get
            {
                UcpServer server = _ucpServer;
                if (server == null)
                {
                    throw new XmppXmlRpcException("Not connected to the server.");
                }
                return server;
            }
            set { _ucpServer = value; }
        }

        public void Initialize()
        {
            new InitState(this);
            SessionSettings.UpdateSettings();
            if (SessionSettings.AutoLogin)
            {
                Connect();
            }
        }

        public void Connect()
        {
            Transition("Connect", delegate
            {
                if (!Authenticated)
                {
                    new ConnectState(this);
                }
            });
        }

        public void Disconnect()
        {
            Transition("Disconnect", delegate { new DisconnectState(this); });
        }

        /// <summary>
        /// Runs a state change on a thread of its own, after the one before it. The thread is a
        /// foreground thread, so a logout started on quitting still reaches the server.
        /// </summary>
        private void Transition(string name, ThreadStart change)
        {
            var thread = new Thread(delegate()
            {
                lock (_transition)
                {
                    try
                    {
                        change();
                    }
                    catch (Exception e)
                    {
                        log.Error(name + " failed", e);
                    }
                }
            });
            thread.Name = name;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Calls probe() on the server while this thread is the session's probe thread; a failed
        /// probe goes to the error state.
        /// </summary>
        public void Probe(object ctx)
        {
            while (Bprobe && ProbeThread == Thread.CurrentThread)
            {
                Thread.Sleep(ProbeInterval);
                if (!Bprobe || ProbeThread != Thread.CurrentThread)
                {
                    break;
                }

                bool alive;
                try
                {
                    lock (UCPServer)
                    {
                        alive = UCPServer.probe();
                    }
                }
                catch (XmppXmlRpcException e)
                {
                    log.Error("Probe failed", e);
                    alive = false;
                }

                if (!alive && Bprobe && ProbeThread == Thread.CurrentThread)
                {
                    Bprobe = false;
                    Transition("Probe", delegate { new ErrorState(this, Errors.Network); });
                }
            }
        }

        public void OnError(Errors error)
        {
            Authenticated = false;
            if (ErrorEvent != null)
            {
                ErrorEvent(this, new ErrorEventArgs(error));
            }
        }

        public void OnInitialized()
        {
            Authenticated = false;
            _ucpServer = null;
            if (InitializedEvent != null)
            {
                InitializedEvent(this, EventArgs.Empty);
            }
        }

        public void OnConnected()
        {
            if (ConnectedEvent != null)
            {
                ConnectedEvent(this, EventArgs.Empty);
            }
        }

        public void OnReceivedCallState(object sender, ReceivedCallStateEventArgs e)
        {
            if (ReceivedCallStateEvent != null)
            {
                ReceivedCallStateEvent(this, e);
            }
        }

        public void OnReceivedFaxState(object sender, ReceivedFaxStateEventArgs e)
        {
            if (ReceivedFaxStateEvent != null)
            {
                ReceivedFaxStateEvent(this, e);
            }
        }

        /// <summary>
        /// The server dropped the session: tell the listeners, then leave it through the error
        /// state, which reconnects when AutoReconnect is on.
        /// </summary>
        public void OnReceivedReset(object sender, EventArgs e)
        {
            if (ReceivedResetEvent != null)
            {
                ReceivedResetEvent(this, e);
            }
            Bprobe = false;
            Transition("Reset", delegate { new ErrorState(this, Errors.Reset); });
        }
    }
}
