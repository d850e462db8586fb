/*
 * Runs the fax plug-in and the printer driver as separate Mono processes, each test with its own
 * temporary folder and Mono file registry, so registry writes end up in files the tests can read
 * back. NewDriver copies the driver into that folder and runs its install. The plug-in's /DEFAULT
 * run then writes an ini into the driver's Plugins folder and the printer defaults into the
 * registry, which RegValue reads from values.xml. The print test adds a tray client process and
 * follows the job through its server log lines. Tests in the assembly run one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FaxPrinter.Tests
{
    public class PluginTests
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        // Runs "mono <exe> <args>" as the README starts the programs, on the registry under registryDir.
        internal static Process Start(string exe, string args, string registryDir, string lang = "en_US.UTF-8")
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Points Mono's file registry at the test's own folder, so no test sees another test's
            // keys.
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryDir;
            // Lets Windows-style paths with backslashes and any case resolve on the file system.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["LANG"] = lang;
            return Process.Start(psi);
        }

        internal static string Run(string exe, string args, string registryDir, string lang = "en_US.UTF-8")
        {
            using (Process p = Start(exe, args, registryDir, lang))
            {
                // Output and error are joined so a failing exit code shows both in the assertion
                // message.
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                // The process gets two minutes before the test fails.
                Assert.True(p.WaitForExit(120000), exe + " did not exit");
                Assert.True(p.ExitCode == 0, output);
                return output;
            }
        }

        // A value of Mono's file registry (one folder per key, lower-cased, values in values.xml).
        internal static string RegValue(string registryDir, string key, string name)
        {
            // The key maps to lower-cased folders, e.g. Software\A\B becomes
            // LocalMachine/software/a/b/values.xml.
            string file = Path.Combine(registryDir, "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            // Single fails when the value is missing or appears twice.
            return XDocument.Load(file).Root.Elements("value").Single(v => (string)v.Attribute("name") == name).Value;
        }

        // The driver's files in a temporary folder: its exe (whose Plugins folder gets the ini) and registry.
        internal static string NewDriver(out string registryDir)
        {
            // A new folder for each call keeps each test's driver, ini and registry apart.
            string dir = Path.Combine(Path.GetTempPath(), "faxprinter-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            registryDir = Path.Combine(dir, "registry");
            string driver = Path.Combine(dir, "PrinterDriver.exe");
            File.Copy(Path.Combine(Bin, "PrinterDriver.exe"), driver);
            // Install writes the driver's registry keys into the fresh registry folder.
            Run(driver, "install", registryDir);
            return driver;
        }

        internal static string Plugin => Path.Combine(Bin, "RaldaTix.exe");

        [Fact]
        public void DefaultWritesIniAndPrinterDefaults()
        {
            string registry;
            string driver = NewDriver(out registry);

            Run(Plugin, "/DEFAULT \"/PRINTER=CYTEREN FAX\"", registry);

            string ini = File.ReadAllText(Path.Combine(Path.GetDirectoryName(driver), "Plugins", "CYTERENFax.ini"));
            // The ini lines end in CRLF, and Path must point at the plug-in exe.
            Assert.Contains("Path=" + Plugin + "\r\n", ini);
            Assert.Contains("Extensions=pdf\r\n", ini);
            const string def = @"SOFTWARE\GalviVel\eDocPrintPro\Def\CYTEREN FAX";
            Assert.Equal("CYTEREN FAX", RegValue(registry, @"Software\GalviVel\eDocPrintPro\CYTERENFax", "Printer"));
            // The chain value is tab-separated and ends with a tab.
            Assert.Equal("CYTERENFax\tCYTERENFax plug-in chain\tCYTERENFax\t", RegValue(registry, def + @"\Plugins", "Chain1"));
            Assert.Equal("1", RegValue(registry, def + @"\Destination", "ASCIIOutput"));
            Assert.Equal("A4", RegValue(registry, def + @"\Standard", "PSize"));
            Assert.Equal("1", RegValue(registry, def, "Locked"));
        }

        [Fact]
        public void DefaultRunsInTheCLocale()
        {
            string registry;
            string driver = NewDriver(out registry);

            // The same setup has to work with LANG=C.
            Run(Plugin, "/DEFAULT \"/PRINTER=CYTEREN FAX\"", registry, "C");

            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(driver), "Plugins", "CYTERENFax.ini")));
        }

        [Fact]
        public void PrintedDocumentReachesTrayClientFax()
        {
            string registry;
            string driver = NewDriver(out registry);
            Run(Plugin, "/DEFAULT \"/PRINTER=CYTEREN FAX\"", registry);
            string pdf = Path.Combine(Path.GetDirectoryName(driver), "doc.pdf");
            // A minimal PDF, whose byte length the last log line is matched against.
            File.WriteAllText(pdf, "%PDF-1.4\n%%EOF\n");
            // The companion text marks the fax number between @@ pairs; the CALL line below
            // expects 0123 from it.
            File.WriteAllText(Path.ChangeExtension(pdf, ".txt"), "Fax to @@0123@@\r\n");

            using (TrayClientProcess tray = new TrayClientProcess())
            {
                Run(driver, "print \"CYTEREN FAX\" \"" + pdf + "\" \"" + Path.ChangeExtension(pdf, ".txt") + "\"", registry);
                // The third space-separated field of the RESULT line is the call id, which the
                // FILE line must repeat with the PDF's size.
                string id = tray.Server.WaitForLine("^RESULT ucp.v20.server.communication.fax.sendFax ").Split(' ')[2];
                tray.Server.WaitForLine("^CALL ucp.v20.server.communication.fax.sendFax 0123,");
                tray.Server.WaitForLine("^FILE " + id + " .*\\.pdf " + new FileInfo(pdf).Length + "$");
            }
        }

        static string GetArg(string key, string arg)
        {
            // Invokes the plug-in's private static GetArg through reflection.
            return (string)typeof(RaldaTix.PluginSettings).Assembly.GetType("RaldaTix.Program")
                .GetMethod("GetArg", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { key, arg });
        }

        /// <summary>
        /// The key matches without regard to case and surrounding quotes are stripped. A flag with
        /// no value gives an empty string, and a different key or a shorter argument gives null.
        /// </summary>
        [Theory]
        [InlineData("/PRINTER=", "/PRINTER=CYTEREN FAX", "CYTEREN FAX")]
        [InlineData("/PRINTER=", "/printer=\"CYTEREN FAX\"", "CYTEREN FAX")]
        [InlineData("/CONFIG", "/CONFIG", "")]
        [InlineData("/FOLDER=", "/FILES=a.pdf", null)]
        [InlineData("/PARENTHWND=", "/P", null)]
        public void GetArgParsesDriverArguments(string key, string arg, string expected)
        {
            Assert.Equal(expected, GetArg(key, arg));
        }
    }
}
