/*
 * Exercises the configuration library end to end. It writes an Auth element and a MainWindow size
 * into the XML file, opens both again through fresh objects and prints them, then logs one Info
 * line to the library's default log file. The config path is the first argument or config.xml,
 * made absolute against the current folder.
 */
using System;
using System.IO;
using torvaNex.Library.Configuration;
using torvaNex.Library.Logger;

namespace ConfigLibrary
{
    /// <summary>
    /// Uses 001 and 002 as a caller would: writes a config file, edits it, reads it back and logs.
    /// Usage: ConfigLibrary [config file]   (default: config.xml in the current folder)
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string cfg = Path.GetFullPath(args.Length > 0 ? args[0] : "config.xml");
            // This one log path is handed to every reader and writer below.
            string log = new torvaNex.Library.Helper.Helper().GetDefaultLogFilePath();
            Console.WriteLine("config: " + cfg);
            Console.WriteLine("log:    " + log);

            var writer = new GenericXMLConfigWriter(cfg, log, "settings");
            // Removing existing Auth elements first keeps a single one in the file across repeated
            // runs.
            writer.DeleteAllElements("Auth");
            writer.InsertNewParentElement("Auth", "<Login>DOMAIN\\alice</Login><Pwd>secret</Pwd><Domain>DOMAIN</Domain>");
            writer.SetAttributeForXPath("//Auth", "kind", "windows");

            WindowParameter window = WindowParameter.ObtainFromConfig(cfg, log, "MainWindow");
            window.FormHeight = 480;
            window.FormWidth = 640;
            window.SplitterDistance = 200;
            window.Save();

            var reader = new GenericXMLConfigReader(cfg, log);
            AuthenticationStrings auth = AuthenticationStrings.ObtainFromConfig(cfg, log, "Auth");
            WindowParameter loaded = WindowParameter.ObtainFromConfig(cfg, log, "MainWindow");
            Console.WriteLine("auth kind: " + reader.GetFirstElementAttribute("Auth", "kind"));
            Console.WriteLine("login: " + auth.login + ", domain: " + auth.domain + ", valid: " + auth.valid);
            Console.WriteLine("window: " + loaded.FormWidth + "x" + loaded.FormHeight + ", splitter " + loaded.SplitterDistance);

            new Logging(log).LogError("ConfigLibrary example read " + cfg, LogMessageLevel.Info);
        }
    }
}
