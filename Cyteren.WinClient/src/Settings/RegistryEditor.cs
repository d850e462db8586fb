/*
 * Keeps a per-user Windows autostart entry for the running program in the current user's Run
 * registry key. WinClientAutostart opens that key for writing. When autostart is requested, it
 * stores the executing assembly's path under a fixed value name; otherwise it removes that value.
 * Registry failures are logged as warnings instead of being thrown.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Reflection;
using log4net;

namespace Cyteren.WinClient.Settings
{
    class RegistryEditor
    {
        private static string keyName = "CYTEREN-WinClient";

        public static ILog log = LogManager.GetLogger(typeof(SessionSettings));

        public static void WinClientAutostart(bool autoStart)
        {
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;

            try
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (rk != null)
                    {
                        try
                        {
                            if (autoStart == true)
                            {
                                object keyValue = rk.GetValue(keyName);

                                // The value is rewritten only when it is missing or holds a
                                // different path, for example after the executable has moved; a
                                // correct entry is left untouched.
                                if (keyValue == null || keyValue.Equals(assemblyLocation) == false)
                                {
                                    rk.SetValue(keyName, assemblyLocation);
                                }
                            }
                            else if (rk.GetValue(keyName) != null)
                            {
                                // The value is deleted only if it exists, so that DeleteValue is
                                // never called for a missing name, which would throw.
                                rk.DeleteValue(keyName);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Warn("Error reading or writing value of registry key CYTEREN-WinClient.", ex);
                        }
                    }
                    else
                    {
                        log.WarnFormat(@"Registry key HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run does not exist.");
                    }
                }
            }
            catch (System.Security.SecurityException ex)
            {
                // Only a SecurityException raised while opening the key is caught here; any other
                // exception from opening the key reaches the caller.
                log.WarnFormat(@"Cannot open registry key HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run for writing.", ex);
            }
        }
    }
}
