using System;

namespace Cyteren.Integration.Uci.V20
{
	/// <summary>
	/// Names under which the UCI server of the tray client is reached over IPC. The port names hold
	/// the user's name, so the clients of one user reach the server that this user runs.
	/// </summary>
	public static class UciServerConstants
	{
		public static readonly string ChannelGuidToClient = "{6A1F0C0E-3B55-4C1D-9A57-0C2D7B1E4A10}";

		public static readonly string ChannelGuidToTsp = "{6A1F0C0E-3B55-4C1D-9A57-0C2D7B1E4A11}";

		public static readonly string IpcPortToClient = "Cyteren.Uci.V20.Client." + Environment.UserName;

		public static readonly string IpcPortToTsp = "Cyteren.Uci.V20.Tsp." + Environment.UserName;

		public static readonly string IpcObjectName = "UciServer";

		public static readonly string IpcUrlForClient = "ipc://" + IpcPortToClient + "/" + IpcObjectName;
	}
}
