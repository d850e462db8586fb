using System;
using Cyteren.WinClient.Client;

namespace Cyteren.WinClient.StateMashine.Context
{
    // The events of the class States.Context, by the names UciNetServer subscribes them with.

    public delegate void ReceivedCallState(object sender, ReceivedCallStateEventArgs e);

    public delegate void ReceivedFaxState(object sender, ReceivedFaxStateEventArgs e);

    public delegate void Connected(object sender, EventArgs e);

    public delegate void Initialized(object sender, EventArgs e);

    internal delegate void Error(object sender, ErrorEventArgs e);
}
