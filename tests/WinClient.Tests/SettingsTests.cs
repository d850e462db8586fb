/*
 * Checks the settings dialog end to end: the entries a user types into SettingsDialog are
 * validated, applied to an ApplicationSettings, saved as config.xml in a temporary folder and read
 * back by a second instance. Each test gets a fresh folder and a fresh dialog, both loaded in the
 * constructor before any control is touched. Refused entries are checked through the message box
 * the dialog opens, which a timer closes and reads so the test can go on. DialerTests runs the
 * command-line dialer without a tray client and checks its exit codes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Cyteren.WinClient.Client;
using Cyteren.WinClient.Forms;
using Cyteren.WinClient.Properties;
using Cyteren.WinClient.Settings;
using Xunit;

namespace WinClient.Tests
{
    /// <summary>
    /// The settings as the tray edits them: SettingsDialog on the loaded ApplicationSettings,
    /// written to config.xml and read back.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Temp folder named with a GUID; xUnit builds a new instance for each test, so no
        /// config.xml is shared between tests.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "winclient-" + Guid.NewGuid().ToString("N"));
        private readonly ApplicationSettings _settings = new ApplicationSettings();
        private readonly SettingsDialog _dialog = new SettingsDialog();
        /// <summary>
        /// Text of the invalid-entry message box, filled by the CheckValues helper's timer; stays
        /// null when no such box opened.
        /// </summary>
        private string _shown;

        public SettingsTests()
        {
            // Mono places the per-user config folder under XDG_CONFIG_HOME, so config.xml is read
            // from and written to _dir; it is set before LoadFromFile so the first load already
            // looks there.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
            Directory.CreateDirectory(_dir);
            _settings.LoadFromFile();
            // The password is set on the settings, not through the dialog, so
            // DialogValuesAreKeptInConfigXml can show it survives ApplySettings, the save and the
            // load untouched.
            _settings.UsrSettings.UserPassword = "secret";
            _dialog.LoadSettings(_settings.MainSettings);
        }

        public void Dispose()
        {
            _dialog.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            // A leftover or locked file must not fail the run, so IO errors during cleanup are
            // ignored.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private T Control<T>(string name) where T : Control
        {
            // Searches nested containers too; Single throws when the name matches no control or
            // several, so a renamed control fails the test at once.
            return (T)_dialog.Controls.Find(name, true).Single();
        }

        /// <summary>Runs CheckValues, closing the message box it shows and keeping its text.</summary>
        private bool CheckValues()
        {
            // The dialog's CheckValues opens a modal box and blocks; a Windows Forms timer ticks
            // on the UI thread through the box's own message loop, so every 200 ms the tick can
            // find the box and close it.
            var timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == Resources.Forms_SettingsDialog_Invalid_Title);
                if (box != null)
                {
                    // The message is read from every non-public instance string field declared on
                    // the box's type, joined with '|', so a test can search for its text whichever
                    // field holds it.
                    _shown = string.Join("|", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                                                 .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box)));
                    box.Close();
                }
            };
            timer.Start();
            try
            {
                return _dialog.CheckValues();
            }
            finally
            {
                // Disposing stops the timer, so no tick reaches into a later test.
                timer.Dispose();
            }
        }

        [Fact]
        public void DialogValuesAreKeptInConfigXml()
        {
            Control<TextBox>("txtBoxNetworkHost").Text = "pbx.example.test";
            Control<TextBox>("txtBoxUserName").Text = "bob";
            Control<CheckBox>("chkBoxEncryption").Checked = true;
            Control<CheckBox>("chkBoxAutoConnect").Checked = false;
            Control<CheckBox>("chkCallNotification").Checked = false;
            Assert.True(CheckValues());
            // ApplySettings copies the checked entries into the loaded settings and marks them
            // changed; only SaveToFile writes config.xml.
            _dialog.ApplySettings();
            Assert.True(_settings.Changed);
            Assert.True(_settings.SaveToFile());

            // A separate instance reads the file back, so the asserts below see only what reached
            // the disk.
            var loaded = new ApplicationSettings();
            Assert.True(loaded.LoadFromFile());
            Assert.Equal("pbx.example.test", loaded.SrvSettings.NetworkHost);
            // The port box was never set, yet 5223 is expected with encryption checked; the next
            // test shows a stored port with TLS stays as it was.
            Assert.Equal(5223, loaded.SrvSettings.ServerPort);
            Assert.NotEqual(ServerSettings.EncryptionMode.None, loaded.SrvSettings.EncryptMode);
            Assert.False(loaded.SrvSettings.AutoConnect);
            Assert.Equal("bob", loaded.UsrSettings.UserName);
            Assert.Equal("secret", loaded.UsrSettings.UserPassword);
            Assert.False(loaded.UsrSettings.CallNotification);
            // Fax notification was left as loaded and stays on; a freshly loaded instance reports
            // Changed as false.
            Assert.True(loaded.UsrSettings.FaxNotification);
            Assert.False(loaded.Changed);
        }

        [Fact]
        public void StoredPortWithEncryptionIsKept()
        {
            _settings.SrvSettings.EncryptMode = ServerSettings.EncryptionMode.TLS;
            _settings.SrvSettings.ServerPort = 5333;
            // Loading again after the change fills the dialog with TLS and 5333; applying those
            // unchanged entries must not replace the stored port.
            _dialog.LoadSettings(_settings.MainSettings);
            _dialog.ApplySettings();
            Assert.Equal(5333, _settings.SrvSettings.ServerPort);
        }

        [Theory]
        [InlineData("", "bob", "5222", "Forms_SettingsDialog_Invalid_ServerAddress")]
        [InlineData("pbx", "", "5222", "Forms_SettingsDialog_Invalid_LoginId")]
        [InlineData("pbx", "bob", "0", "Forms_SettingsDialog_Invalid_ServerPort")]
        [InlineData("pbx", "bob", "32767", "Forms_SettingsDialog_Invalid_ServerPort")]
        [InlineData("pbx", "bob", "port", null)]
        public void BadEntriesAreRefusedWithTheirMessage(string host, string user, string port, string message)
        {
            // Each row breaks one entry: empty host, empty login, port 0 or 32767; a port that is
            // not a number only needs some message, so its key is null.
            Control<TextBox>("txtBoxNetworkHost").Text = host;
            Control<TextBox>("txtBoxUserName").Text = user;
            Control<TextBox>("txtBoxServerPort").Text = port;
            Assert.False(CheckValues());
            Assert.NotNull(_shown);
            if (message != null)
            {
                // The key is looked up in the same resources the dialog uses, so the test checks
                // the text actually shown.
                Assert.Contains(Resources.ResourceManager.GetString(message), _shown);
            }
        }
    }

    public class DialerTests
    {
        [Theory]
        [InlineData(ReturnValue.INVALID_PARAMS, "PlaceCall")]
        [InlineData(ReturnValue.WINCLIENT_NOT_STARTED, "PlaceCall 0301234")]
        public void DialerExitCodesWithoutARunningClient(ReturnValue expected, string args)
        {
            // A fresh empty folder serves as working and config folder, so the dialer finds no
            // settings of earlier runs.
            string dir = Path.Combine(Path.GetTempPath(), "winclient-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // Without a number PlaceCall is refused as invalid parameters; with one the dialer
                // finds no running client and exits with WINCLIENT_NOT_STARTED.
                Assert.Equal((int)expected, UciTests.Dial(dir, args));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
