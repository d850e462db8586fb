/*
 * Holds the client's session settings as static fields that the rest of the client reads directly.
 * UpdateSettings loads the stored application settings from file and copies them into these fields
 * under a lock. It must run before GetPassword, which reads the same loaded object and either
 * takes the stored password or asks the user for one through a login dialog. The connection
 * resource name is built from the first network adapter MAC address found through WMI. The
 * security mode is derived from the configured encryption mode.
 */
using System;
using System.Management;
using System.Security.Principal;
using log4net;
using JabberNetExtensions;
using ServerSecurity = JabberNetExtensions.XmppConnection.ServerSecurity;
using Cyteren.WinClient.Forms;

namespace Cyteren.WinClient.Settings
{
    public class SessionSettings
    {
        public static string UserName;
        public static string Host;
        public static string Resource;
        /// <summary>
        /// Set only by GetPassword, never by UpdateSettings, so it stays null until GetPassword has
        /// run at least once.
        /// </summary>
        public static string Password;
        public static int Port;
        public static ServerSecurity Security;

        public static bool CallNotification;
        public static bool FaxNotification;
        public static bool AutoReconnect;
        public static bool AutoLogin;
        public static bool AutoStartFolder;
        public static bool ConnectTapi;
        /// <summary>
        /// Last loaded settings object; GetPassword and GetSecurity both read it, so they depend on
        /// UpdateSettings having assigned it first.
        /// </summary>
        private static ApplicationSettings _settings;
        public static bool FaxCommitRequired;
        public static bool FaxParseNumber;

        public static ILog log = LogManager.GetLogger(typeof (SessionSettings));

        public static void UpdateSettings()
        {
            // Reloads every field under one lock so parallel updates do not mix values from two
            // loads.
            lock (typeof (SessionSettings))
            {
                // A fresh object replaces the old one on every call, so a password typed in
                // GetPassword but not saved is dropped from it, though the Password field keeps
                // its value.
                _settings = new ApplicationSettings();
                _settings.LoadFromFile();

                UserName = _settings.UsrSettings.UserName;
                Host = _settings.SrvSettings.NetworkHost;
                // The resource is made unique per machine by the first MAC address found; if none
                // is found, it ends with "-".
                Resource = "CYTEREN_WinClient" + "-" + GetMac(); 
                Port = _settings.SrvSettings.ServerPort;
                // GetSecurity reads _settings, so this call must stay after the load above.
                Security = GetSecurity();
                CallNotification = _settings.UsrSettings.CallNotification;
                FaxNotification = _settings.UsrSettings.FaxNotification;
                // AutoLogin comes from the server settings' AutoConnect flag, while AutoReconnect
                // comes from the user settings.
                AutoLogin = _settings.SrvSettings.AutoConnect;
                AutoReconnect = _settings.UsrSettings.AutoReconnect;
                AutoStartFolder = _settings.UsrSettings.AutoStartFolder;
                ConnectTapi = _settings.SrvSettings.ActivateClientInterface;
                FaxCommitRequired = _settings.UsrSettings.FaxCommitRequired;
                FaxParseNumber = _settings.UsrSettings.FaxParseNumber;

                log.Info("Settings updated");
            }
        }

        /// <summary>
        /// Returns whether Password ends up non-empty; a cancelled dialog or an empty entry leaves
        /// the stored password empty and gives false.
        /// </summary>
        public static bool GetPassword()
        {
                // A null _settings, before UpdateSettings has run, is caught here, logs an error
                // and leaves Password unchanged.
                try
                {
                    if (string.IsNullOrEmpty(_settings.UsrSettings.UserPassword))
                    {
                        var loginDialog = new LoginDialog(UserName);
                        loginDialog.ShowDialog();

                        if (loginDialog.DialogResult == System.Windows.Forms.DialogResult.OK)
                        {
                            // The typed password is kept for this session in any case, but is
                            // saved only when the user asks for it.
                            _settings.UsrSettings.UserPassword = loginDialog.Password;

                            if (!string.IsNullOrEmpty(_settings.UsrSettings.UserPassword) && loginDialog.SavePassword)
                            {
                                MainForm.instance.SavePassword(_settings.UsrSettings.UserPassword);
                            }
                        }
                    }

                    Password = _settings.UsrSettings.UserPassword;
                }
                catch (NullReferenceException err)
                {
                    log.Error("ERROR: ", err);
                }
            
            return !string.IsNullOrEmpty(Password);
        }


        private static ServerSecurity GetSecurity()
        {
            string enc = _settings.SrvSettings.EncryptMode.ToString();
            // Any encryption mode other than "None" is treated as SSL.
            if (enc == "None")
            {
                log.Info("Security set to None");
                return ServerSecurity.NONE;
            }
            log.Info("Security set to SSL");
            return ServerSecurity.SSL;
        }

        /// <summary>
        /// Returns "" when no adapter reports an address or the WMI query fails; the failure is
        /// only logged.
        /// </summary>
        private static string GetMac()
        {
            string mac = "";
            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection result = null;
            try
            {
                searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration");
                result = searcher.Get();
                // Returns the first adapter that reports a MAC address; adapters without one are
                // skipped.
                foreach (var obj in result)
                {
                    if (obj["MacAddress"] != null)
                    {
                        // WMI reports the address as text such as 00:11:22:33:44:55, which then
                        // becomes the resource suffix unchanged.
                        mac = obj["MacAddress"].ToString();
                        return mac;
                    }
                }
            }
            catch (Exception err)
            {
                log.Error("ERROR ", err);
            }
            finally
            {
                // Both objects are disposed here, which also runs on the early return from inside
                // the loop.
                if (result != null)
                {
                    result.Dispose();
                }
                if (searcher != null)
                {
                    searcher.Dispose();
                }
            }
            return mac;

        }

        private static string GetUser()
        {
            return WindowsIdentity.GetCurrent().Name;
        }
    }
}
