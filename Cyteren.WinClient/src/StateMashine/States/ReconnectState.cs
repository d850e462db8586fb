using System.Threading;
using log4net;

namespace Cyteren.WinClient.StateMashine.States
{
    /// <summary>
    /// This is the reconnect state. The client switches to this state if the connection is lost and reconect does
    /// still not work. This sublclass will start the reconnect and will reactivate <see cref="ConnectState"/>
    /// after 10 seconds.
    /// </summary>
    internal class ReconnectState : IState
    {
        public static ILog log = LogManager.GetLogger(typeof(ReconnectState));

        public ReconnectState(Context context)
        {
            // Runs in the constructor and blocks the calling thread for 10 seconds (10000 ms)
            // before going back to ConnectState, unless the client is already connecting or
            // connected.
            if (context.State.Current != ClientState.Connect && context.State.Current != ClientState.Connected)
            {
                log.Info(string.Format("current State {0}", Current.ToString()));
                Thread.Sleep(10000);
                context.State = new ConnectState(context);
            }
        }

        public ClientState Current
        {
            get { return ClientState.Reconnect; }
        }
    }
}
