using System;
using System.Windows.Forms;

namespace torvaNex.MSCRM.CTI
{
    static class Program
    {
        /// <summary>
        /// Startet mit dem Startbildschirm; er versteckt sich nach dem Start und bleibt als Tray-Symbol.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmStartScreen());
        }
    }
}
