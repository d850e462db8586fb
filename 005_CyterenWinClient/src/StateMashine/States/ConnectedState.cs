using log4net;
using Cyteren.WinClient.Client;
using Cyteren.WinClient.Settings;

namespace Cyteren.WinClient.StateMashine.States
{
    /// <summary>
    /// Logged in: announces the connection and, with the client interface active, registers at
    /// the TSP registry (DisconnectState unregisters).
    /// </summary>
    internal class ConnectedState : IState
    {
        public static ILog log = LogManager.GetLogger(typeof(ConnectedState));

        public ConnectedState(Context context)
        {
            log.Info("current State " + Current);
            context.Authenticated = true;
            context.FirstStart = false;
            context.OnConnected();
            if (SessionSettings.ConnectTapi)
            {
                RsWcClient.Init();
            }
        }

        public ClientState Current
        {
            get { return ClientState.Connected; }
        }
    }
}
