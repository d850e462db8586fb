/*
 * State that follows InitState. Its constructor logs the state and calls OnInitialized on the
 * shared Context, so creating this object is what signals that initialization has finished.
 */
using System;
using Cyteren.WinClient.StateMashine;
using log4net;

namespace Cyteren.WinClient.StateMashine.States
{
    internal class InitializedState : IState
    {
        public static ILog log = LogManager.GetLogger(typeof(InitializedState));

        public InitializedState(Context context)
        {
            log.Info(String.Format("current State {0}", Current));
                // When this is created from InitState, this call runs before context.State is set
                // to this instance.
                context.OnInitialized();
        }

        public ClientState Current
        {
            get { return ClientState.Initialized; }
        }
    }
}
