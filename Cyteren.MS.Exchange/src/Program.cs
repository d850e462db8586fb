/*
 * Opens the configuration window only when this process owns the named mutex, so only one instance
 * runs at a time; a second launch just shows a message.
 */
using System;
using System.Windows.Forms;
using System.Threading;


namespace Cyteren.MS.Exchange
{
    static class Program
    {
        private static Mutex s_Mutex;

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            s_Mutex = new Mutex(true, "CYTERENConfigGUIMutex");

            // A zero timeout returns at once: true in the first instance, which already owns the
            // mutex, and false when another process holds it.
            if (s_Mutex.WaitOne(0, false))
            {
                Application.Run(new ConfigGUI());
            }
            else
            {
                MessageBox.Show("Die Konfiguration läuft bereits.");
            }
        }
    }
}
