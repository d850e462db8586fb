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
            context.Authenticated = true;
            context.FirstStart = false;
            context.OnConnected();
            log.Info("current State " + Current);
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
