using System;
using System.Windows.Forms;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Cyteren.WinClient.Client;
using Cyteren.WinClient.Forms;

namespace Cyteren.WinClient
{
    internal static class Program
    {
        /// <summary>
        /// "PlaceCall &lt;number&gt; [phoneId [callId]]" dials through the running client and returns
        /// the dialer's ReturnValue; anything else starts the tray client.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // The file appender must be the first one: UciNetDialer takes GetAppenders()[0] as its
            // FileAppender and writes dialer.txt beside it.
            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            layout.ActivateOptions();
            var appender = new FileAppender();
            appender.File = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CYTEREN-WinClient\\client.txt";
            appender.AppendToFile = true;
            appender.Layout = layout;
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);

            if (args.Length > 0 && args[0] == "PlaceCall")
            {
                return (int)UciNetDialer.Execute(args);
            }

            Application.EnableVisualStyles();
            Application.Run(new MainForm());
            return (int)ReturnValue.SUCCESS;
        }
    }
}
