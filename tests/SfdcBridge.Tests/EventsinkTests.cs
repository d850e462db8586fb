/*
 * Records each Eventsink event as a line of text in a list and waits for those lines by regex.
 * Most tests run the sink against a tray client started by TrayClientProcess and drive calls
 * through the server's console commands. Add and WaitFor share the list's monitor: Add pulses
 * after each append, and WaitFor sleeps until a new line arrives or 30 s pass. Tests that connect
 * call Disconnect in finally, and two tests use no tray client at all.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Cyteren4SFDCBridge;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SfdcBridge.Tests
{
    /// <summary>
    /// The Salesforce adapter's view: Eventsink attached to the tray client's UCI server, which is
    /// logged in to the telephony stand-in.
    /// </summary>
    public class EventsinkTests
    {
        /// <summary>
        /// xUnit builds a new test-class instance per test, so each test starts with an empty list.
        /// </summary>
        readonly List<string> events = new List<string>();

        Eventsink NewSink()
        {
            Eventsink sink = new Eventsink();
            sink.IncomingCallEvent += (id, number, name) => Add("Incoming " + id + " " + number + " " + name);
            // The outgoing line omits the name, so patterns for it end at the number.
            sink.OutgoingCallEvent += (id, number, name) => Add("Outgoing " + id + " " + number);
            sink.CallConnectedEvent += id => Add("Connected " + id);
            sink.HangupCallEvent += id => Add("Hangup " + id);
            sink.DisconnectedEvent += () => Add("Disconnected");
            sink.LogEvent += (severity, text) => Add("Log " + severity + " " + text);
            return sink;
        }

        void Add(string e)
        {
            lock (events)
            {
                events.Add(e);
                Monitor.PulseAll(events);
            }
        }

        /// <summary>
        /// Scans from index 0 on every call, so an event already matched by an earlier WaitFor can
        /// match again. Monitor.Wait releases the lock so Add can append meanwhile. The deadline
        /// covers the whole call, not each single wait.
        /// </summary>
        string WaitFor(string pattern)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            lock (events)
            {
                for (int i = 0; ; i++)
                {
                    while (i >= events.Count)
                    {
                        TimeSpan left = end - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero)
                            throw new TimeoutException("No event '" + pattern + "' in:\n" + string.Join("\n", events));
                        Monitor.Wait(events, left);
                    }
                    if (Regex.IsMatch(events[i], pattern))
                        return events[i];
                }
            }
        }

        [Fact]
        public void OutgoingCallEvents()
        {
            using (TrayClientProcess tray = new TrayClientProcess())
            {
                Eventsink sink = NewSink();
                // The recorded events serve as the failure message, so a failed connect shows the
                // sink's log lines.
                Assert.True(sink.Connect(), string.Join("\n", events));
                try
                {
                    string id = sink.PlaceCall("123");
                    Assert.NotEqual("", id);
                    WaitFor("^Outgoing " + id + " 123$");
                    tray.Server.WriteLine("answer " + id);
                    WaitFor("^Connected " + id + "$");
                    // HangupCall's result is asserted true, and the Hangup event is then awaited
                    // separately.
                    Assert.True(sink.HangupCall(id));
                    WaitFor("^Hangup " + id + "$");
                }
                finally
                {
                    sink.Disconnect();
                }
            }
        }

        [Fact]
        public void IncomingCallEvent()
        {
            using (TrayClientProcess tray = new TrayClientProcess())
            {
                Eventsink sink = NewSink();
                Assert.True(sink.Connect(), string.Join("\n", events));
                try
                {
                    tray.Server.WriteLine("ring 0456 Bob");
                    WaitFor("^Incoming \\S+ 0456 Bob$");
                }
                finally
                {
                    sink.Disconnect();
                }
            }
        }

        [Fact]
        public void ResetDisconnects()
        {
            using (TrayClientProcess tray = new TrayClientProcess())
            {
                Eventsink sink = NewSink();
                Assert.True(sink.Connect(), string.Join("\n", events));
                // The reset command is expected to produce both a Disconnected event and a
                // severity-1 log line from Disconnect().
                tray.Server.WriteLine("reset");
                WaitFor("^Disconnected$");
                WaitFor("^Log 1 Cyteren4SFDCBridge: Disconnect\\(\\)$");
            }
        }

        [Fact]
        public void CallStateWithANullValueReachesTheHost()
        {
            Eventsink sink = NewSink();
            // Calls the callback directly, with no connection. The null callerName must still
            // reach IncomingCallEvent as an empty name, so the line ends in "0456 ".
            sink.ReceiveCallState(new Dictionary<string, object> { { "id", "7" }, { "state", "RINGING" }, { "callerNumber", "0456" }, { "callerName", null } });
            WaitFor("^Incoming 7 0456 $");
        }

        [Fact]
        public void NoTrayClientConnectFails()
        {
            Eventsink sink = NewSink();
            // With no tray client running, Connect returns false and logs a severity-3 remoting
            // error. Disconnect is still called afterwards.
            Assert.False(sink.Connect());
            WaitFor("^Log 3 Cyteren4SFDCBridge: ERROR: Remoting broken: ");
            sink.Disconnect();
        }
    }
}
