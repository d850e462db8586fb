// Stands in for the Windows TSP registry service: an IPC remoting server implementing
// IWinClientRegistrar that prints each registration and unregistration. Runs until stdin closes
// or "quit" is typed.
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using Cyteren.TspRegistry.Contract;

namespace Cyteren.TspRegistry
{
    public class WinClientRegistrar : MarshalByRefObject, IWinClientRegistrar
    {
        public void RegisterClient(WinClientInformation client)
        {
            Console.WriteLine("register " + client);
        }

        public void UnregisterClient(WinClientInformation client)
        {
            Console.WriteLine("unregister " + client);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            var serverProvider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            IDictionary properties = new Hashtable();
            properties["portName"] = WinClientConstants.IpcPortOfRegistrar;
            ChannelServices.RegisterChannel(new IpcChannel(properties, null, serverProvider), false);
            RemotingServices.Marshal(new WinClientRegistrar(), WinClientConstants.IpcObjectName);
            Console.WriteLine("TSP registry listening on " + WinClientConstants.IpcAddressForWinClient);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
            }
            return 0;
        }
    }
}
