using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cyteren.Integration.Uci.V20;
using Cyteren.WinClient.Client;
using Cyteren.WinClient.Settings;
using Cyteren.WinClient.StateMashine;
using Cyteren.WinClient.UcpImplementation;
using Xunit;

namespace WinClient.Tests
{
    /// <summary>
    /// One UcpManager, as MainForm's worker creates it, against the telephony stand-in, with its
    /// settings in a temp config folder.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public readonly UcpServerProcess Server = new UcpServerProcess();
        internal readonly UcpManager Manager;
        public readonly List<string> Events = new List<string>();
        public IDictionary<string, object> LastCall;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "winclient-" + Guid.NewGuid().ToString("N"));

        public Session()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
            Directory.CreateDirectory(_dir);
            WriteConfig(Server.Password);
            Manager = new UcpManager();
            Manager.ConnectedEvent += (s, e) => Add("connected");
            Manager.ErrorEvent += (s, e) => Add("error " + e.ErrorEvents);
            Manager.InitializedEvent += (s, e) => Add("initialized");
            Manager.ReceivedCallStateEvent += (s, e) => { LastCall = e.CallState; Add("call " + e.CallState["state"]); };
            Manager.Start();
        }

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
            int after = Count;
            Manager.Disconnect();
            WaitFor("initialized", after);
        }

        public void Connect()
        {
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
            Disconnect();
            Manager.Dispose();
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
            _session.Disconnect();
            int after = _session.Server.LineCount;
            _session.Connect();
            _session.Server.WaitForLine("^RESULT ucp.v20.server.connection.login true", 30000, after);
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
            Assert.Equal("201", _session.LastCall["calledNumber"]);
        }

        [Fact]
        public void WrongPasswordEndsInLoginError()
        {
            _session.Disconnect();
            _session.WriteConfig("wrong");
            try
            {
                int after = _session.Count;
                _session.Manager.FirstStart = true;
                _session.Manager.Connect();
                _session.WaitFor("error " + Errors.LogginPassword, after);
                Assert.False(_session.Manager.Authenticated);
                Assert.Throws<UciOutOfServiceException>(() => _session.Manager.PlaceCall("0301234", "", ""));
            }
            finally
            {
                _session.WriteConfig(_session.Server.Password);
            }
        }
    }
}
