namespace Cyteren.WinClient.Client
{
    /// <summary>
    /// The IPC channels UciNetServer serves: local programs, the TSP, or both.
    /// </summary>
    public enum UciServerChannel
    {
        Client,
        Tsp,
        ClientAndTsp
    }

    /// <summary>
    /// Exit codes of the command-line dialer.
    /// </summary>
    public enum ReturnValue
    {
        SUCCESS = 0,
        OPERATION_FAILED,
        INVALID_PARAMS,
        WINCLIENT_NOT_CONNECTED,
        WINCLIENT_NOT_STARTED
    }
}
