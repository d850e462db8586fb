/*
 * Acts as a printer plugin executable that the command line steers into one of three jobs. With
 * /DEFAULT it writes the plugin .ini file and a default printer profile into HKLM. With no
 * arguments or /CONFIG it opens the PluginSettings form. With /FILES it hands the printed document
 * and an optional sibling .txt file in /FOLDER to a remote UciServer over an IPC remoting channel,
 * and deletes both files if that fails. Main parses arguments through GetArg, and the german flag,
 * set once at startup, picks the language that SendFax and ShowMessage use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Drawing.Printing;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Cyteren.Integration.Uci.V20;
using Cyteren.Integration.Uci.V20.Server;
using System.Runtime.Remoting;
using System.Threading;
using System.Security.Principal;
using System.Diagnostics;

namespace RaldaTix
{
    static class Program
    {
        /// <summary>
        /// Set from the UI culture at the start of Main, before any message can be shown, and read
        /// by SendFax and ShowMessage to choose German or English texts.
        /// </summary>
        static bool german = false;

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            bool showUi = false;
            bool install = false;
            long parentHwnd = 0;
            string printerName = "";
            string folder = "";
            string[] files = null;

            // Only the two-letter language code is compared, so de-DE, de-AT and de-CH all switch
            // on German.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "de")
                german = true;

            // Without arguments the configured printer name is read from the registry. A missing
            // key makes OpenSubKey return null, so GetValue throws into the empty catch, showUi
            // stays false and Main returns.
            if (args.Length == 0)
            {
                try
                {
                    using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"Software\GalviVel\eDocPrintPro\CYTERENFax"))
                    {
                        printerName = (String)regkey.GetValue("Printer", printerName);
                        regkey.Close();
                    }
                    showUi = true;
                }
                catch
                {
                }
                // The settings form only opens when a non-empty printer name was stored; otherwise
                // the program exits silently.
                if (!showUi || printerName.Length == 0)
                    return;
            }
            string argVal;
            // Every argument is tested against every key, so argument order does not matter and a
            // later duplicate overwrites an earlier value. Matching is a case-insensitive prefix
            // test, so "/printer=Fax" yields "Fax", and any argument merely starting with
            // "/CONFIG" or "/DEFAULT" sets its flag.
            foreach (String arg in args)
            {
                argVal = GetArg("/CONFIG", arg);
                if (argVal != null)
                    showUi = true;

                argVal = GetArg("/DEFAULT", arg);
                if (argVal != null)
                    install = true;

                argVal = GetArg("/PARENTHWND=", arg);
                // An unparsable handle leaves parentHwnd at 0, because TryParse writes 0 on
                // failure, so messages then show without an owner window.
                if (argVal != null && argVal.Length > 0)
                    long.TryParse(argVal, out parentHwnd);

                argVal = GetArg("/PRINTER=", arg);
                if (argVal != null)
                    printerName = argVal;

                argVal = GetArg("/JOBID=", arg);

                argVal = GetArg("/FOLDER=", arg);
                if (argVal != null)
                {
                    folder = argVal;
                    // Trailing backslashes are removed because the folder is later joined to file
                    // names with a single "\\".
                    folder = folder.TrimEnd('\\');
                }

                argVal = GetArg("/FILES=", arg);
                if (argVal != null)
                {
                    char[] separator = { '|' };
                    // The list is pipe-separated; only its first entry is used further down.
                    files = argVal.Split(separator);
                }
            }

            // Installation wins over both the settings UI and sending, since it returns before
            // either is reached.
            if (install)
            {
                WriteIni();
                if (printerName.Length == 0)
                {
                    // If no /PRINTER= was given, installed printers are searched for a fixed name,
                    // compared case-insensitively through ToUpper.
                    foreach (string p in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                    {
                        if (p.ToUpper() == "CYTEREN FAX")
                        {
                            printerName = p;
                            break;
                        }
                    }
                }
                if (printerName.Length > 0)
                {
                    using (RegistryKey regkey = Registry.LocalMachine.CreateSubKey(@"Software\GalviVel\eDocPrintPro\CYTERENFax"))
                    {
                        regkey.SetValue("Printer", printerName);
                        regkey.Close();
                    }
                    // The profile subkey is named after the printer, so a printer found by the
                    // search above gets its own default profile.
                    SetDefault(Registry.LocalMachine, @"SOFTWARE\GalviVel\eDocPrintPro\Def\" + printerName);
                }
                return;
            }

            if (showUi)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new PluginSettings(printerName));
                return;
            }

            // Without /FILES there is nothing to send.
            if (files == null)
                return;

            string docPath = files[0];
            // Swaps the extension for .txt, e.g. "job.pdf" becomes "job.txt"; a name without an
            // extension gets ".txt" appended, because GetExtension returns "".
            string txtPath = docPath.Substring(0, docPath.Length - System.IO.Path.GetExtension(docPath).Length) + ".txt";
            // With folder "C:\Out\" trimmed to "C:\Out", this gives "C:\Out\job.pdf".
            docPath = folder + "\\" + docPath;
            txtPath = folder + "\\" + txtPath;

            if (System.IO.File.Exists(docPath))
            {
                bool result = false;
                // An empty string tells SendFax there is no text file; it is passed through to the
                // server unchanged.
                if (!System.IO.File.Exists(txtPath))
                    txtPath = "";

                try
                {
                    result = SendFax(docPath, txtPath, (IntPtr)parentHwnd);
                }
                catch (Exception)
                {
                    result = false;
                }

                // On any failure both files are removed. Deleting an empty txtPath throws, and
                // that exception is swallowed like any other delete error.
                if (!result)
                {
                    try
                    {
                        System.IO.File.Delete(docPath);
                    }
                    catch
                    {
                    }
                    try
                    {
                        System.IO.File.Delete(txtPath);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reads a path from the product key, cuts it at its last backslash, appends a Plugins
        /// folder and writes the .ini there. For example, "C:\App\main.exe" leads to
        /// "C:\App\Plugins\" plus the .ini name. Path points at this executable so the host can
        /// start it.
        /// </summary>
        private static void WriteIni()
        {
            using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalviVel\eDocPrintPro"))
            {
                String eDocPrintPro = (String)(regkey.GetValue("eDocPrintPro"));

                eDocPrintPro = eDocPrintPro.Substring(0, eDocPrintPro.LastIndexOf('\\')) + "\\Plugins";
                System.IO.Directory.CreateDirectory(eDocPrintPro);
                eDocPrintPro += @"\CYTERENFax.ini";

                String inifile = "[Params]\r\nDescription=Fax Printer plugin for the VoIP PBX - CYTEREN - Fensavex software\r\n";
                inifile += "Type=exe\nPath=" + Application.ExecutablePath + "\r\nExtensions=pdf\r\nHasUI=yes\r\n";

                System.IO.File.WriteAllText(eDocPrintPro, inifile);
                regkey.Close();
            }
        }

        /// <summary>
        /// Writes a fixed profile under the given key: Action, Destination, Standard, Tiff and
        /// Plugins subkeys, plus Locked on the profile key itself. Existing values are overwritten
        /// and CreateSubKey creates missing keys.
        /// </summary>
        internal static void SetDefault(RegistryKey baseKey, string subKey)
        {
            RegistryKey regkey = baseKey.CreateSubKey(subKey + "\\Action");
            regkey.SetValue("Enabled", 0);
            regkey.SetValue("Events", 0);
            regkey.SetValue("Type", 1);
            regkey.SetValue("CmdLine", "");
            regkey.SetValue("Process", "");
            regkey.Close();

            regkey = baseKey.CreateSubKey(subKey + "\\Destination");
            regkey.SetValue("ASCIIOutput", 1);
            regkey.SetValue("DestFileType", "pdf");
            regkey.SetValue("ExistsAction", 1);
            // The temp path is stored without a trailing backslash, matching how Main trims
            // /FOLDER before joining names.
            regkey.SetValue("Folder", System.IO.Path.GetTempPath().TrimEnd('\\'));
            regkey.SetValue("Mode", 1);
            regkey.SetValue("Name", "CYTERENFax%DATE%%TIME%");
            regkey.Close();

            regkey = baseKey.CreateSubKey(subKey + "\\Standard");
            regkey.SetValue("Application", 1);
            regkey.SetValue("Color", 0);
            regkey.SetValue("Order", 0);
            regkey.SetValue("Orientation", 0);
            regkey.SetValue("PPS", 0);
            regkey.SetValue("PSize", "A4");
            regkey.SetValue("Resolution", 5);
            regkey.Close();

            regkey = baseKey.CreateSubKey(subKey + "\\Tiff");
            regkey.SetValue("BWCompression", 3);
            regkey.SetValue("BWResolution", 300);
            regkey.SetValue("SinglePage", 0);
            regkey.SetValue("Type", 0);
            regkey.Close();

            regkey = baseKey.CreateSubKey(subKey);
            regkey.SetValue("Locked", 1);
            regkey.Close();

            regkey = baseKey.CreateSubKey(subKey + "\\Plugins");
            // The chain entry is a tab-separated string that names this plugin; ChainCount and
            // "Current chain" refer to it.
            regkey.SetValue("Chain1", "CYTERENFax\tCYTERENFax plug-in chain\tCYTERENFax\t");
            regkey.SetValue("ChainCount", 1);
            regkey.SetValue("Current chain", "Chain1");
            regkey.SetValue("Delete document", 0);
            regkey.SetValue("Delete processed", "0");
            regkey.SetValue("Enabled", 1);
            regkey.Close();
        }

        /// <summary>
        /// Returns null when arg does not start with key (compared case-insensitively), "" when arg
        /// equals key, and otherwise the rest with every double quote removed. E.g. key "/FOLDER="
        /// and arg "/FOLDER=\"C:\Out\"" give C:\Out.
        /// </summary>
        private static string GetArg(String key, String arg)
        {
            String param = null;
            if (key.Length <= arg.Length && arg.Substring(0, key.Length).ToUpper() == key.ToUpper())
            {
                param = "";
                if (key.Length < arg.Length)
                {
                    param = arg.Substring(key.Length);
                    param = param.Replace("\"", "");
                }
            }
            return param;
        }

        /// <summary>
        /// Builds an IPC channel with binary formatters, registers it, gets a UciServer proxy,
        /// calls SendFax and unregisters the channel. Returns true only if no exception occurred;
        /// each catch shows a localized or raw message and returns false.
        /// </summary>
        private static bool SendFax(string docPath, string txtPath, IntPtr parent)
        {
            bool result = true;

            try
            {
                // Makes Thread.CurrentPrincipal a WindowsPrincipal, whose identity name is read
                // below to build the port name.
                AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                BinaryClientFormatterSinkProvider cProvider = new BinaryClientFormatterSinkProvider();
                BinaryServerFormatterSinkProvider sProvider = new BinaryServerFormatterSinkProvider();
                // Full type filtering lets the server side of this channel deserialize any type,
                // which callbacks from the remote object need.
                sProvider.TypeFilterLevel = TypeFilterLevel.Full;
                string currentUser;
                using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
                {
                    currentUser = currentIdentity.Name;
                }

                System.Security.Principal.IPrincipal principal = System.Threading.Thread.CurrentPrincipal;
                System.Security.Principal.IIdentity identity = principal.Identity;
                IDictionary properties = new System.Collections.Hashtable();
                properties["name"] = UciServerConstants.ChannelGuidToClient;
                properties["portName"] = identity.Name.Replace("\\", ".") + "@cyteren-fax-printer";
                // Only the current account is authorized to connect to this channel's server port.
                properties["authorizedGroup"] = currentUser;
                properties["secure"] = true;
                // Connection attempts give up after 3000 milliseconds, so an absent server fails
                // fast as a RemotingException.
                properties["connectionTimeout"] = 3000;
                properties["typeFilterLevel"] = TypeFilterLevel.Full;

                IpcChannel iChannel = new IpcChannel(properties, cProvider, sProvider);
                // false means the channel does not enforce security for registration; the secure
                // property above still applies.
                ChannelServices.RegisterChannel(iChannel, false);
                UciServer server = (UciServer)Activator.GetObject(typeof(UciServer),
                    UciServerConstants.IpcUrlForClient);

                server.SendFax("", "", txtPath, docPath);
                ChannelServices.UnregisterChannel(iChannel);
            }
            catch (UciOutOfServiceException)
            {
                result = false;
                ShowMessage(parent, german ? "Der CYTEREN WinClient ist nicht mit CYTEREN verbunden. "
                    + "Dies ist erforderlich, um die Faxfunktion zu verwenden." :
                    "CYTEREN WinClient is not connected to CYTEREN. The connection is required to use fax functionality.");
            }
            catch (RemotingException)
            {
                result = false;
                ShowMessage(parent, german ? "Es konnte keine Verbindung mit CYTEREN WinClient hergestellt werden. "
                    + "Bitte starten Sie den CYTEREN WinClient und drucken sie das Fax erneut."
                    : "Could not connect to CYTEREN WinClient. Please start"
                    + " CYTEREN WinClient and retry printing the fax.");
            }
            catch (Exception ex)
            {
                result = false;
                // Unexpected errors show the innermost exception's message rather than a
                // wrapper's.
                ShowMessage(parent, ex.GetBaseException().Message);
            }

            return result;
        }

        private static System.Windows.Forms.DialogResult ShowMessage(IntPtr parent, string text)
        {
            string caption = "error";
            if (german)
                caption = "Fehler";

            // With a handle from /PARENTHWND the box is owned by that window; otherwise it is
            // shown unowned.
            if (parent != IntPtr.Zero)
                return System.Windows.Forms.MessageBox.Show(Control.FromHandle(parent), text, "CYTEREN Fax: " + caption);
            else
                return System.Windows.Forms.MessageBox.Show(text, "CYTEREN Fax: " + caption);
        }

    }
}
