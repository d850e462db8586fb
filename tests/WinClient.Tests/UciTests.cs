/*
 * Drives a running tray client from outside: local programs attach to it over .NET remoting IPC
 * through UciNetProxy and receive call, fax and service states, while the tray client is logged in
 * to a scripted server process. Each test starts its own tray client, and the test reads that
 * server's log lines and writes commands to it (answer, ring, reset, fax) to trigger the states
 * the attached program must see. Events and log lines are counted before a trigger so waits only
 * match what comes after. Test parallelization is switched off for the assembly, since every tray
 * client listens on the same IPC address. The dialer tests run the executable as a separate Mono
 * process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Text.RegularExpressions;
using System.Threading;
using Cyteren.Integration.Uci.V20;
using Cyteren.Integration.Uci.V20.Client;
using Cyteren.Integration.Uci.V20.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinClient.Tests
{
    /// <summary>
    /// Local programs against the running tray client: 014's UciNetProxy and the command-line
    /// dialer, with the tray client logged in to the telephony stand-in.
    /// </summary>
    public class UciTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts its own tray client
        /// process and disposes it afterwards.
        /// </summary>
        private readonly TrayClientProcess _tray = new TrayClientProcess();

        public void Dispose()
        {
            _tray.Dispose();
        }

        /// <summary>Records the callbacks UciNetProxy forwards.</summary>
        private class Client : MarshalByRefObject, UciClient
        {
            /// <summary>
            /// Also serves as the monitor that Add pulses and WaitFor waits on.
            /// </summary>
            public readonly List<string> Events = new List<string>();

            public void ReceiveServiceState(bool serviceAvailable) { Add("service " + serviceAvailable); }
            public void Reset() { Add("reset"); }
            public void ReceiveCallState(IDictionary<string, object> call) { Add("call " + call["id"] + " " + call["state"]); }
            public void ReceiveFaxState(IDictionary<string, object> fax) { Add("fax " + fax["id"] + " " + fax["state"]); }

            private void Add(string e)
            {
                // PulseAll under the lock wakes a WaitFor blocked in Monitor.Wait, which then
                // searches again.
                lock (Events) { Events.Add(e); Monitor.PulseAll(Events); }
            }

            public int Count
            {
                get { lock (Events) return Events.Count; }
            }

            /// <summary>
            /// Searches from index after, clamped to the current count, so events recorded before a
            /// saved Count are skipped: with after 3 and 2 events so far the search starts at 2 and
            /// can match only newer ones. Waits in 500 ms slices for up to 40 s, then fails with
            /// every event seen.
            /// </summary>
            public void WaitFor(string e, int after = 0)
            {
                DateTime end = DateTime.UtcNow.AddSeconds(40);
                lock (Events)
                {
                    while (Events.IndexOf(e, Math.Min(after, Events.Count)) < 0)
                    {
                        Assert.True(DateTime.UtcNow < end, "no '" + e + "' in: " + string.Join(", ", Events));
                        Monitor.Wait(Events, 500);
                    }
                }
            }
        }

        private static UciNetProxy Attach(Client client)
        {
            // Waiting for 'service True' before returning keeps calls made right after Attach from
            // being refused as out of service.
            var proxy = new UciNetProxy(client, "WinClient-Tests");
            client.WaitFor("service True");
            return proxy;
        }

        [Fact]
        public void AttachedProgramPlacesACallAndReceivesItsStates()
        {
            var client = new Client();
            using (UciNetProxy proxy = Attach(client))
            {
                Assert.Contains("201", proxy.GetPhoneIds());
                string id = proxy.PlaceCall("0301234", "", "");
                Assert.False(string.IsNullOrEmpty(id));
                // The server process logs each request it gets; the call must have reached it
                // before 'answer' with this id can refer to it.
                _tray.Server.WaitForLine("^CALL .*placeCall 0301234");
                _tray.Server.WriteLine("answer " + id);
                client.WaitFor("call " + id + " CONNECTED");
                Assert.Equal("CONNECTED", proxy.GetCallState(id)["state"]);
                Assert.True(proxy.HangupCall(id));
                client.WaitFor("call " + id + " HANGUP");
            }
        }

        [Fact]
        public void ResetTakesTheServiceDownUntilTheClientLogsInAgain()
        {
            var client = new Client();
            using (UciNetProxy proxy = Attach(client))
            {
                // Both marks are taken before the reset, so the 'service True' from Attach and the
                // first login's log line cannot satisfy the waits below.
                int after = _tray.Server.LineCount, seen = client.Count;
                _tray.Server.WriteLine("reset");
                client.WaitFor("service False", seen);
                // Between the reset and the new login, calls through the proxy throw instead of
                // being queued.
                Assert.Throws<UciOutOfServiceException>(() => proxy.PlaceCall("0301234", "", ""));
                // Auto-reconnect logs in again after its wait.
                _tray.Server.WaitForLine("^RESULT .*login", 40000, after);
                client.WaitFor("service True", seen);
                Assert.False(string.IsNullOrEmpty(proxy.PlaceCall("0301234", "", "")));
            }
        }

        [Fact]
        public void StopWhileTheReconnectTimerTicksStaysDisconnected()
        {
            var client = new Client();
            UciNetProxy proxy = Attach(client);
            int seen;
            lock (proxy)
            {
                // The timer ticks (every 10 s) while Stop runs, so the tick waits for the lock.
                Thread.Sleep(11000);
                proxy.Stop();
                client.WaitFor("service False");
                seen = client.Count;
            }
            Thread.Sleep(5000);
            // Five seconds after the lock is released no further event arrived, so the tick that
            // waited did not bring the service back after Stop.
            Assert.Equal(seen, client.Count);
        }

        [Fact]
        public void FaxWithNumberInItsTextIsSentAndItsFilesGoAfterTheSentState()
        {
            // The fax files sit in the tray client's config folder; the client deletes them once
            // the fax is reported sent.
            string dir = Path.Combine(_tray.ConfigDir, "fax");
            Directory.CreateDirectory(dir);
            string txt = Path.Combine(dir, "job.txt"), pdf = Path.Combine(dir, "job.pdf");
            // SendFax gets an empty number below; the server line expected later shows the number
            // taken from between the @@ markers in this text.
            File.WriteAllText(txt, "Offer\nFax: @@0309876@@\n");
            File.WriteAllText(pdf, "%PDF-1.4 test\n");
            var client = new Client();
            using (UciNetProxy proxy = Attach(client))
            {
                string id = proxy.SendFax("", "", txt, pdf);
                Assert.False(string.IsNullOrEmpty(id));
                _tray.Server.WaitForLine("^CALL .*sendFax 0309876");
                // Both files reach the server tagged with the fax id before the test reports
                // success for it.
                _tray.Server.WaitForLine("^FILE " + id + " .*job.txt");
                _tray.Server.WaitForLine("^FILE " + id + " .*job.pdf");
                _tray.Server.WriteLine("fax " + id + " " + FaxState.succeed);
                client.WaitFor("fax " + id + " " + FaxState.succeed);
                // Deletion follows the state on its own schedule, so the loop polls up to 100
                // times every 200 ms, about 20 s.
                for (int i = 0; i < 100 && (File.Exists(txt) || File.Exists(pdf)); i++)
                {
                    Thread.Sleep(200);
                }
                Assert.False(File.Exists(txt) || File.Exists(pdf), "the fax files are still there");
            }
        }

        /// <summary>Callback objects of programs that hear one kind of state each.</summary>
        private class CallsOnly : MarshalByRefObject, UciClientCommunicationCall
        {
            public void ReceiveCallState(IDictionary<string, object> call) { }
        }

        private class FaxesOnly : MarshalByRefObject, UciClientCommunicationFax
        {
            public void ReceiveFaxState(IDictionary<string, object> fax) { }
        }

        private class ServiceOnly : MarshalByRefObject, UciClientConnection
        {
            public void ReceiveServiceState(bool serviceAvailable) { }
            public void Reset() { }
        }

        /// <summary>Attaches the object over an IPC port of its own and closes the port, as a program that ends without detaching.</summary>
        private static void AttachEnded(MarshalByRefObject program)
        {
            // A GUID in the port name gives each ended program an IPC port of its own.
            var properties = new Hashtable();
            properties["name"] = "ended";
            properties["portName"] = "WinClient-Ended-" + Guid.NewGuid().ToString("N");
            // The binary server formatter lets the tray client's calls come in on this channel.
            var channel = new IpcChannel(properties, null, new BinaryServerFormatterSinkProvider());
            ChannelServices.RegisterChannel(channel, false);
            try
            {
                // Activator.GetObject gives a remoting proxy to the tray client's server;
                // AttachClient passes the program to it by reference over this channel.
                Assert.True(((UciServer)Activator.GetObject(typeof(UciServer), UciServerConstants.IpcUrlForClient)).AttachClient(program));
            }
            finally
            {
                // Unregistering and stopping the listener leaves the tray client holding a
                // reference it can no longer reach.
                ChannelServices.UnregisterChannel(channel);
                channel.StopListening(null);
            }
        }

        [Fact]
        public void ProgramsAttachedAfterAnEndedOneStillReceiveEachState()
        {
            string dir = Path.Combine(_tray.ConfigDir, "fax");
            Directory.CreateDirectory(dir);
            string txt = Path.Combine(dir, "job.txt"), pdf = Path.Combine(dir, "job.pdf");
            File.WriteAllText(txt, "Fax\n");
            File.WriteAllText(pdf, "%PDF-1.4 test\n");
            // Each ended program implements one callback interface, so call, fax and service state
            // delivery each meet an unreachable receiver before the live client.
            AttachEnded(new CallsOnly());
            AttachEnded(new FaxesOnly());
            AttachEnded(new ServiceOnly());
            var client = new Client();
            using (UciNetProxy proxy = Attach(client))
            {
                int after = _tray.Server.LineCount;
                _tray.Server.WriteLine("ring 0456 Bob");
                // The call id is only known from the server's CALLBACK log line after the mark,
                // taken from its id= field.
                string id = Regex.Match(_tray.Server.WaitForLine("^CALLBACK .* state=RINGING", 30000, after), "id=(\\S+)").Groups[1].Value;
                client.WaitFor("call " + id + " RINGING");

                // Here the number is given directly, and the fax reports success without a further
                // server command.
                string fax = proxy.SendFax("0309876", "", txt, pdf);
                client.WaitFor("fax " + fax + " " + FaxState.succeed);

                int seen = client.Count;
                // Counting first lets the wait ignore the 'service False' of nothing earlier and
                // match only the one this reset brings.
                _tray.Server.WriteLine("reset");
                client.WaitFor("service False", seen);
            }
        }

        [Fact]
        public void DialerPlacesTheCallOnTheRunningClient()
        {
            // Exit code 0 is success, and the number must reach the server as a placeCall.
            Assert.Equal(0, Dial(_tray.ConfigDir, "PlaceCall", "0305555"));
            _tray.Server.WaitForLine("^CALL .*placeCall 0305555");
        }

        internal static int Dial(string dir, params string[] args)
        {
            // The tray client executable also acts as the dialer; it runs under Mono with the
            // arguments after its quoted path.
            var psi = new ProcessStartInfo("mono", "\"" + TrayClientProcess.ExePath + "\" " + string.Join(" ", args));
            psi.UseShellExecute = false;
            psi.WorkingDirectory = dir;
            // The dialer looks for its config under dir; MONO_IOMAP=all makes Mono map file paths
            // without regard to case.
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = dir;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                // Draining stdout before waiting keeps the child from blocking on a full pipe; it
                // gets 60 s to exit.
                p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                return p.ExitCode;
            }
        }
    }
}
