/*
 * Starting state of the client state machine. Its constructor logs the state and at once replaces
 * the context's state with an InitializedState, so this state never stays current.
 */
using System;
using log4net;

namespace Cyteren.WinClient.StateMashine.States
{
    class InitState : IState
    {
        public static ILog log = LogManager.GetLogger(typeof(InitState));

        public InitState(Context context)
        {
            log.Info(String.Format("current State {0}", Current));
            // The InitializedState constructor, and with it the context's OnInitialized call, runs
            // before this assignment takes place.
            context.State = new InitializedState(context);
        }

        public ClientState Current
        {
            get { return ClientState.Init; }
        }
    }
}
