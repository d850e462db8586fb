// Stand-in for the PDF printer driver (eDocPrintPro style) whose plug-in is 013 RaldaTix. It does the
// driver's part and no more:
//   PrinterDriver.exe install
//       stores the driver's path in HKLM\SOFTWARE\GalviVel\eDocPrintPro!eDocPrintPro, in the
//       driver's backslash form (the plug-in puts its ini in that folder's Plugins; MONO_IOMAP=all
//       maps the backslashes).
//   PrinterDriver.exe print <printer> <document.pdf> [<text.txt>]
//       "prints" the document (and its text) into the printer's spool folder under the printer's
//       file name (Def\<printer>\Destination), then starts the plug-in of the printer's current
//       chain (Def\<printer>\Plugins, Plugins\<name>.ini!Path) with the driver's job arguments,
//       and waits for it.
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

static class Program
{
    const string DriverKey = @"SOFTWARE\GalviVel\eDocPrintPro";

    static int Main(string[] args)
    {
        string exe = typeof(Program).Assembly.Location;
        if (args.Length == 1 && args[0] == "install")
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DriverKey))
                key.SetValue("eDocPrintPro", exe.Replace('/', '\\'));
            Console.WriteLine("installed: " + exe);
            return 0;
        }
        if (args.Length < 3 || args[0] != "print")
        {
            Console.Error.WriteLine("usage: PrinterDriver.exe install | print <printer> <document.pdf> [<text.txt>]");
            return 2;
        }

        string printer = args[1];
        string def = DriverKey + @"\Def\" + printer;
        string folder, name, plugin;
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(def + @"\Destination"))
        {
            if (key == null)
            {
                Console.Error.WriteLine("printer not set up: HKLM\\" + def);
                return 1;
            }
            folder = (string)key.GetValue("Folder");
            name = ((string)key.GetValue("Name")).Replace("%DATE%", DateTime.Now.ToString("yyyyMMdd"))
                .Replace("%TIME%", DateTime.Now.ToString("HHmmssfff"));
        }
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(def + @"\Plugins"))
        {
            // A chain is "name<TAB>description<TAB>plug-in<TAB>"
            string chain = (string)key.GetValue((string)key.GetValue("Current chain"));
            plugin = chain.Split('\t')[2];
        }

        string pluginPath = null;
        string ini = Path.Combine(Path.GetDirectoryName(exe), "Plugins", plugin + ".ini");
        foreach (string line in File.ReadAllLines(ini))
            if (line.StartsWith("Path="))
                pluginPath = line.Substring(5).Trim();

        Directory.CreateDirectory(folder);
        File.Copy(args[2], Path.Combine(folder, name + ".pdf"), true);
        if (args.Length > 3)
            File.Copy(args[3], Path.Combine(folder, name + ".txt"), true);

        int jobId = Process.GetCurrentProcess().Id;
        string arguments = "\"" + pluginPath + "\" \"/PRINTER=" + printer + "\" /JOBID=" + jobId
            + " \"/FOLDER=" + folder + "\" \"/FILES=" + name + ".pdf\"";
        Console.WriteLine("printed job " + jobId + " to " + Path.Combine(folder, name + ".pdf"));
        Console.WriteLine("starting plug-in: mono " + arguments);
        using (Process p = Process.Start(new ProcessStartInfo("mono", arguments) { UseShellExecute = false }))
        {
            p.WaitForExit();
            Console.WriteLine("plug-in exited: " + p.ExitCode);
            return p.ExitCode;
        }
    }
}
