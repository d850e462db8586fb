/*
 * Registers the current Windows user's client with a registry service over .NET Remoting IPC. Init
 * creates a secure IPC channel named after the user, builds a proxy to IWinClientRegistrar at a
 * fixed address, then registers a WinClientInformation record; Close unregisters that same record
 * and then removes the channel. All state lives in static fields shared between these calls, and
 * failures are logged rather than thrown, except non-remoting exceptions from the registrar calls.
 */
using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;
using log4net;
using Cyteren.Integration.Uci.V20;
using Cyteren.TspRegistry.Contract;
using Cyteren.WinClient.Settings;

namespace Cyteren.WinClient.Client
{
    /// <summary>
    ///     The WinClient's interface to the TSP registry.
    /// </summary>
    internal class RsWcClient
    {
        public static ILog log = LogManager.GetLogger(typeof (RsWcClient));
        /// <summary>
        /// Remoting proxy set by CreateProxy; used by both RegisterClient and UnregisterClient.
        /// </summary>
        private static IWinClientRegistrar server;
        /// <summary>
        /// Set by CreateChannel; if creation fails before the assignment it stays null and Close
        /// skips all cleanup.
        /// </summary>
        private static IpcChannel channel;
        /// <summary>
        /// Built once on first registration and reused, so UnregisterClient sends the same record
        /// that was registered.
        /// </summary>
        private static WinClientInformation client;

        /// <summary>
        ///     Create Channel
        /// </summary>
        private static void CreateChannel()
        {
            // Any failure while building or registering the channel is only logged, so Init
            // continues to CreateProxy and RegisterClient regardless.
            try
            {
                var clientChannelSinkProvider = new BinaryClientFormatterSinkProvider();
                var serverChannelSinkProvider = new BinaryServerFormatterSinkProvider();
                var identity = WindowsIdentity.GetCurrent();
                // The Authenticated Users SID is translated to its account name so it can be given
                // as the channel's authorized group.
                var sid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                var account = (NTAccount) sid.Translate(typeof (NTAccount));
                var properties = new Hashtable();
                properties["name"] = WinClientConstants.ChannelGuidToWinClient;
                properties["portName"] = (identity.Name.Replace("\\", ".") + "@cyteren.winclient");
                // With secure set, only members of the authorizedGroup below may connect to this
                // channel's server side.
                properties["secure"] = true;
                properties["authorizedGroup"] = account.Value;
                // Passing both sink providers lets the channel send and receive calls, each using
                // binary formatting.
                channel = new IpcChannel(properties, clientChannelSinkProvider, serverChannelSinkProvider);
                ChannelServices.RegisterChannel(channel, false);
            }
            catch (Exception ex)
            {
                log.Error("ERROR: ", ex);
            }
        }

        /// <summary>
        ///     Create Proxy
        /// </summary>
        private static void CreateProxy()
        {
            // Activator.GetObject only builds a transparent proxy without contacting the service,
            // so an unreachable registry first shows up in RegisterClient.
            server =
                (IWinClientRegistrar) Activator.GetObject(typeof (IWinClientRegistrar),
                                                                    WinClientConstants.IpcAddressForWinClient);
        }

        /// <summary>
        ///     Close Channel
        /// </summary>
        private static void CloseChannel()
        {
            try
            {
                ChannelServices.UnregisterChannel(channel);
            }
            catch (Exception ex)
            {
                log.Error("ERROR: ", ex);
            }
        }

        /// <summary>
        ///     Register the Client
        /// </summary>
        private static void RegisterClient()
        {
            // Created only on first registration; later Init calls reuse the existing record.
            if (client == null)
            {
                client = new WinClientInformation(UciServerConstants.IpcPortToClient,
                                                       WindowsIdentity.GetCurrent().Name, SessionSettings.UserName);
            }
            try
            {
                // Only RemotingException is caught here; any other exception propagates out of
                // Init.
                server.RegisterClient(client);
            }
            catch (System.Runtime.Remoting.RemotingException e)
            {
                log.Warn("Could not register at TSP Registry Service", e);
            }
        }

        /// <summary>
        ///     Unregister Client
        /// </summary>
        private static void UnregisterClient()
        {
            try
            {
                server.UnregisterClient(client);
            }
            catch (System.Runtime.Remoting.RemotingException e)
            {
                log.Warn("Could not unregister from TSP Registry Service", e);
            }
        }

        /// <summary>
        ///     Start the RS Communication
        /// </summary>
        public static void Init()
        {
            CreateChannel();
            CreateProxy();
            RegisterClient();
        }

        /// <summary>
        ///     Close RS Connection
        /// </summary>
        public static void Close()
        {
            // Cleanup runs only when Init got far enough to set all three fields.
            if (client != null && server != null && channel != null)
            {
                // Unregistering goes over the IPC channel, so it must happen before the channel is
                // removed.
                UnregisterClient();
                CloseChannel();
            }
        }
    }
}
