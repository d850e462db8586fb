/*
 * Runs the tray client's MainForm on an STA thread and shares one Session, with its UcpManager and
 * telephony server process, across all SessionTests. Session records the manager's events as
 * strings under the list's monitor. Connect and Disconnect wait for a new "connected" or
 * "initialized" event counted from beforehand, and Connect does nothing while the manager is
 * authenticated. Because the tests share one manager and may run in any order, each first brings
 * it to the state it needs. The wrong-password test restores the right password in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Cyteren.Integration.Uci.V20;
using Cyteren.WinClient.Client;
using Cyteren.WinClient.Forms;
using Cyteren.WinClient.Settings;
using Cyteren.WinClient.StateMashine;
using Cyteren.WinClient.UcpImplementation;
using Xunit;

namespace WinClient.Tests
{
    /// <summary>
    /// MainForm, run on a UI thread of its own as Program runs it, and the UcpManager its worker
    /// creates, against the telephony stand-in, with its settings in a temp config folder. A
    /// process can register UCI only once, so this is the one UcpManager of the test process.
    /// </summary>
    public sealed class Session : IDisposable
    {
        /// <summary>
        /// Initialised before the constructor body runs, so the server's port is known when
        /// WriteConfig saves it.
        /// </summary>
        public readonly UcpServerProcess Server = new UcpServerProcess();
        public MainForm Form;
        internal readonly UcpManager Manager;
        private readonly Thread _ui;
        public readonly List<string> Events = new List<string>();
        /// <summary>
        /// Set from the manager's event before the "call" line is added, so a waiter woken by that
        /// line sees this call's fields.
        /// </summary>
        public IDictionary<string, object> LastCall;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "winclient-" + Guid.NewGuid().ToString("N"));

        public Session()
        {
            // Process-wide, and set before MainForm is created so that its settings load from the
            // temp folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
            Directory.CreateDirectory(_dir);
            WriteConfig(Server.Password);
            var created = new ManualResetEvent(false);
            // created is set once the form exists and before Application.Run, so the reflection
            // below finds its fields. Run then keeps this thread in the form's message loop.
            _ui = new Thread(() => { Form = new MainForm(); created.Set(); Application.Run(Form); });
            _ui.IsBackground = true;
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.Start();
            created.WaitOne();
            // The worker thread ends once it has created and started the UcpManager.
            ((Thread)typeof(MainForm).GetField("_worker", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form)).Join();
            // Both private fields are read by name, so renaming _worker or _ucpManager in MainForm
            // breaks the session.
            Manager = (UcpManager)typeof(MainForm).GetField("_ucpManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
            // Each handler appends one event string. WaitFor matches the exact string, for example
            // "error " followed by the Errors value.
            Manager.ConnectedEvent += (s, e) => Add("connected");
            Manager.ErrorEvent += (s, e) => Add("error " + e.ErrorEvents);
            Manager.InitializedEvent += (s, e) => Add("initialized");
            Manager.ReceivedCallStateEvent += (s, e) => { LastCall = e.CallState; Add("call " + e.CallState["state"]); };
        }

        /// <summary>
        /// Loads the saved settings and overwrites only the login and server fields. Auto-connect
        /// and auto-reconnect are off, so the manager connects only when a test calls Connect.
        /// </summary>
        public void WriteConfig(string password)
        {
            var settings = new ApplicationSettings();
            settings.LoadFromFile();
            settings.UsrSettings.UserName = Server.User;
            settings.UsrSettings.UserPassword = password;
            settings.UsrSettings.AutoReconnect = false;
            settings.SrvSettings.NetworkHost = Server.Host;
            settings.SrvSettings.ServerPort = Server.Port;
            settings.SrvSettings.AutoConnect = false;
            settings.SaveToFile();
        }

        private void Add(string e)
        {
            lock (Events) { Events.Add(e); Monitor.PulseAll(Events); }
        }

        public int Count
        {
            get { lock (Events) return Events.Count; }
        }

        /// <summary>
        /// Looks for an exact event string at or after index after. Math.Min clamps a start beyond
        /// the list so IndexOf does not throw; for example, after 5 with 3 events searches from 3.
        /// It waits in 500 ms steps and fails the test after 40 s.
        /// </summary>
        public void WaitFor(string e, int after)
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

        public void Disconnect()
        {
            // The count is taken before Disconnect so that an older "initialized" event cannot
            // satisfy the wait.
            int after = Count;
            Manager.Disconnect();
            WaitFor("initialized", after);
        }

        public void Connect()
        {
            // Skipped when already authenticated, so tests may call it at any time. Otherwise it
            // sets FirstStart, connects and waits for a new "connected" event.
            if (!Manager.Authenticated)
            {
                int after = Count;
                Manager.FirstStart = true;
                Manager.Connect();
                WaitFor("connected", after);
            }
        }

        public void Dispose()
        {
            // The manager is disconnected and disposed before the form's thread ends and before
            // the server it talks to is stopped. The environment variable and the temp folder are
            // cleared last.
            Disconnect();
            Manager.Dispose();
            Form.Invoke((MethodInvoker)Form.Close);
            _ui.Join(30000);
            Server.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }
    }

    public class SessionTests : IClassFixture<Session>
    {
        private readonly Session _session;

        public SessionTests(Session session)
        {
            _session = session;
        }

        [Fact]
        public void ConnectLogsInAndQuickDialReachesPlaceCall()
        {
            // Disconnecting first forces a fresh login, whose server lines come after the
            // LineCount taken next.
            _session.Disconnect();
            int after = _session.Server.LineCount;
            _session.Connect();
            _session.Server.WaitForLine("^RESULT ucp.v20.server.connection.login true", 30000, after);
            // Once logged in, PlaceCall is expected to return a non-empty id, and the server
            // prints a placeCall carrying the dialled number.
            Assert.False(string.IsNullOrEmpty(_session.Manager.PlaceCall("0301234", "", "")));
            _session.Server.WaitForLine("^CALL .*placeCall 0301234", 30000, after);
        }

        [Fact]
        public void IncomingCallRaisesItsStateWithTheCallersFields()
        {
            _session.Connect();
            int after = _session.Count;
            _session.Server.WriteLine("ring 0456 Bob");
            _session.WaitFor("call " + CallState.Offering, after);
            Assert.Equal("0456", _session.LastCall["callerNumber"]);
            Assert.Equal("Bob", _session.LastCall["callerName"]);
            // "201" is the first of the phones the server is started with by default.
            Assert.Equal("201", _session.LastCall["calledNumber"]);
        }

        [Fact]
        public void WrongPasswordEndsInLoginError()
        {
            _session.Disconnect();
            // The wrong password goes only into the saved settings. The finally block writes the
            // right one back so later tests can log in.
            _session.WriteConfig("wrong");
            try
            {
                int after = _session.Count;
                _session.Manager.FirstStart = true;
                _session.Manager.Connect();
                _session.WaitFor("error " + Errors.LogginPassword, after);
                Assert.False(_session.Manager.Authenticated);
                // Once the connect's transition is over, the client without reconnect stays where
                // DisconnectState hands it over.
                lock (typeof(UcpManager).BaseType.GetField("_transition", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_session.Manager))
                {
                    Assert.Equal(ClientState.Init, _session.Manager.State.Current);
                }
                // Without a login, PlaceCall throws UciOutOfServiceException instead of returning
                // an id.
                Assert.Throws<UciOutOfServiceException>(() => _session.Manager.PlaceCall("0301234", "", ""));
            }
            finally
            {
                _session.WriteConfig(_session.Server.Password);
            }
        }

        [Fact]
        public void CallListShowsTheRingingAndConnectedCallsButNotAHungUpOne()
        {
            _session.Connect();
            string[] ids = new string[3];
            string[] rings = { "0456 Bob", "0711999 Eve", "0300 Ann" };
            for (int i = 0; i < 3; i++)
            {
                // LineCount is taken before each ring, so each wait returns that ring's own
                // callback and its id.
                int after = _session.Server.LineCount;
                _session.Server.WriteLine("ring " + rings[i]);
                ids[i] = Regex.Match(_session.Server.WaitForLine("^CALLBACK .* state=RINGING", 30000, after), "id=(\\S+)").Groups[1].Value;
            }
            _session.Server.WriteLine("answer " + ids[1]);
            _session.Server.WriteLine("hangup " + ids[2]);
            // The hang-up callback is awaited before the list is read, so the hung-up call has
            // already been reported.
            _session.Server.WaitForLine("^CALLBACK .* id=" + ids[2] + " state=HANGUP");

            var item = (ToolStripMenuItem)typeof(MainForm).GetField("callListToolStripMenuItem", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_session.Form);
            // PerformClick, the WebForm lookup and the reading of the list all run on the form's
            // UI thread through Invoke. Single expects exactly one open WebForm.
            string[] rows = (string[])_session.Form.Invoke((Func<string[]>)(() =>
            {
                item.PerformClick();
                WebForm window = Application.OpenForms.OfType<WebForm>().Single();
                ListView list = window.Controls.OfType<ListView>().Single();
                string[] shown = list.Items.Cast<ListViewItem>().Select(r => string.Join(" ", r.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text))).ToArray();
                window.Close();
                return shown;
            }));
            // Each row is its cells joined by spaces: id, state, caller number, caller name,
            // called number and an empty last cell, hence the trailing space.
            Assert.Contains(ids[0] + " RINGING 0456 Bob 201 ", rows);
            Assert.Contains(ids[1] + " CONNECTED 0711999 Eve 201 ", rows);
            Assert.DoesNotContain(rows, r => r.StartsWith(ids[2] + " "));
        }
    }
}
