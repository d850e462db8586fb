using log4net;

namespace Cyteren.WinClient.StateMashine.States
{
    internal class ErrorState : IState
    {
        public static ILog log = LogManager.GetLogger(typeof(ErrorState));

        public ErrorState(Context context, Errors error)
        {
            if (error == Errors.None || error == Errors.NotSet)
            {
                // None and NotSet are replaced so OnError always receives a concrete error; a
                // caller passing either still gets Unknown reported.
                error = Errors.Unknown;
            }

            log.Info(string.Format("current State {0}", Current.ToString()));

            context.OnError(error);
            if (context.AutoReconnect && !context.FirstStart)
            {
                // DisconnectState runs before ReconnectState, so reconnect always starts from a
                // disconnected state.
                new DisconnectState(context);
                new ReconnectState(context);
            }
            else
            {
                new DisconnectState(context);
            }
        }

        public ClientState Current
        {
            get { return ClientState.Error; }
        }
    }
}
