// Stands in for Cyteren.TspRegistry.Contract, the contract of the Windows telephony (TSP) service
// at which the tray client registers itself (005 RsWcClient).
using System;

namespace Cyteren.TspRegistry.Contract
{
    /// <summary>
    /// The registrar the tray client calls when it logs in and out.
    /// </summary>
    public interface IWinClientRegistrar
    {
        void RegisterClient(WinClientInformation client);
        void UnregisterClient(WinClientInformation client);
    }

    /// <summary>
    /// Who registers: the IPC port of the client's UCI server, the Windows user and the CYTEREN user.
    /// </summary>
    [Serializable]
    public class WinClientInformation
    {
        public WinClientInformation(string ipcPort, string winUser, string cyterenUser)
        {
            IpcPort = ipcPort;
            WinUser = winUser;
            CyterenUser = cyterenUser;
        }

        public string IpcPort { get; private set; }
        public string WinUser { get; private set; }
        public string CyterenUser { get; private set; }

        public override string ToString()
        {
            return IpcPort + " " + WinUser + " " + CyterenUser;
        }
    }

    public static class WinClientConstants
    {
        public static readonly string ChannelGuidToWinClient = "{0C6B7E52-5A7B-4E0B-8F0B-2B6F7C1D9E31}";

        public static readonly string IpcPortOfRegistrar = "Cyteren.TspRegistry";

        public static readonly string IpcObjectName = "WinClientRegistrar";

        public static readonly string IpcAddressForWinClient = "ipc://" + IpcPortOfRegistrar + "/" + IpcObjectName;
    }
}
