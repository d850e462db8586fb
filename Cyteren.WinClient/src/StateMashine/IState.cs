namespace Cyteren.WinClient.StateMashine
{
    /// <summary>
    /// Errors a state hands to Context.OnError. NotSet means no error has been found yet.
    /// </summary>
    public enum Errors
    {
        NotSet,
        None,
        Unknown,
        Xmpp,
        Network,
        LogginPassword,
        Reset
    }

    public enum ClientState
    {
        Init,
        Initialized,
        Connect,
        Connected,
        Disconnect,
        Error,
        Reconnect
    }

    internal interface IState
    {
        ClientState Current { get; }
    }
}
