using System;
using System.ComponentModel;
using System.Diagnostics;

namespace torvaNex.MSCRM.CTI
{
    /// <summary>
    /// Öffnet einen Link mit dem Standardprogramm. Mono (6.8) findet unter Linux für eine URL kein
    /// Programm, auch wenn xdg-open vorhanden ist, und Process.Start(url) wirft Win32Exception;
    /// dann wird xdg-open selbst mit der URL gestartet.
    /// </summary>
    static class linkOpener
    {
        internal static void Start(string Url)
        {
            try
            {
                Process.Start(Url);
            }
            catch (Win32Exception) when (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                ProcessStartInfo xdgOpen = new ProcessStartInfo("xdg-open", "\"" + Url + "\"");
                xdgOpen.UseShellExecute = false;
                Process.Start(xdgOpen);
            }
        }
    }
}
