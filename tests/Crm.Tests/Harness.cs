// Test helpers: the CRM stand-in as a child process, and the notifier's callHandling started as
// frmStartScreen starts it, on its own UI thread, with config.xml beside the exe and a recording xdg-open.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using torvaNex.MSCRM.CTI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Crm.Tests
{
    /// <summary>
    /// Runs CrmServer.exe under mono on a free loopback port and keeps every line it prints to
    /// stdout. The constructor blocks until a line matches "listening" and throws TimeoutException
    /// after 30 seconds. Stderr is redirected and read only so that the child cannot block on a
    /// full pipe.
    /// </summary>
    sealed class CrmStub : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();
        public readonly int Port = FreePort();
        public string Url { get { return "http://127.0.0.1:" + Port; } }

        public CrmStub()
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CrmServer.exe") + "\" --port " + Port + " --org sampleorg");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            process = Process.Start(psi);
            // Each line is added under the lock, and PulseAll wakes any WaitForLine that is
            // blocked in Monitor.Wait.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); Monitor.PulseAll(lines); } };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            WaitForLine("listening");
        }

        /// <summary>
        /// Scans from the first line printed, so a match printed before the call still counts. For
        /// example, with three lines and none matching, i reaches 3 and the loop waits for a
        /// fourth. The 30 seconds are one deadline for the whole call; on timeout, every line so
        /// far is put into the message.
        /// </summary>
        public Match WaitForLine(string pattern)
        {
            Regex regex = new Regex(pattern);
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            lock (lines)
            {
                for (int i = 0; ; i++)
                {
                    while (i >= lines.Count)
                    {
                        // Time left of the shared deadline. Wait gives up the lock so the output
                        // handler can add lines, and may return early on a pulse, so the loop
                        // checks again.
                        int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                        if (left <= 0)
                            throw new TimeoutException("No CrmServer line '" + pattern + "' in:\n" + string.Join("\n", lines));
                        Monitor.Wait(lines, left);
                    }
                    Match m = regex.Match(lines[i]);
                    if (m.Success)
                        return m;
                }
            }
        }

        /// <summary>Number of lines printed so far that match the pattern.</summary>
        public int Count(string pattern)
        {
            lock (lines)
                return lines.Count(l => Regex.IsMatch(l, pattern));
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port; the listener is stopped again and
        /// only the number is kept.
        /// </summary>
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited, and that
            // case is ignored.
            try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>
    /// Runs callHandling on an STA thread with its own message loop, so its forms and timers live
    /// there while the test thread waits and sends commands.
    /// </summary>
    sealed class Notifier : IDisposable
    {
        /// <summary>
        /// Static, so one folder for the whole run, shared by every Notifier: the fake xdg-open,
        /// opened.txt and the line files.
        /// </summary>
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "crm-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>Every link the program opens, one a line, written by the xdg-open on PATH.</summary>
        public static readonly string OpenedLinks = Path.Combine(Dir, "opened.txt");

        /// <summary>
        /// Puts a shell script named xdg-open first on PATH that appends its first argument to
        /// opened.txt. The script is made executable before any test runs. The PATH change is
        /// process-wide and reaches every process started afterwards.
        /// </summary>
        static Notifier()
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + OpenedLinks + "'\n");
            Process.Start("chmod", "+x \"" + Path.Combine(Dir, "xdg-open") + "\"").WaitForExit();
            Environment.SetEnvironmentVariable("PATH", Dir + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// Written to config as LocalServerPort; RequestDial connects here.
        /// </summary>
        public readonly int Port = CrmStub.FreePort();
        public readonly string LineFile = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".line");
        public callHandling Handling;
        private readonly Thread ui;
        private Form control;

        /// <summary>Writes config.xml (server, phone source, port, prefix "0" and the settings set to true, or "Tag=value") and runs the six start steps.</summary>
        public Notifier(string server, bool useTapi, params string[] trueSettings)
        {
            string xml = "<MsCrm40Server>" + server + "</MsCrm40Server><MsCrm40Org>sampleorg</MsCrm40Org><UseTAPI>" + (useTapi ? "true" : "false")
                + "</UseTAPI><LocalServerPort>" + Port + "</LocalServerPort><FirstNumberToDial>0</FirstNumberToDial><MissedPrefix>VERPASST: </MissedPrefix>";
            foreach (string setting in trueSettings)
            {
                // "=true" is appended before splitting, so a bare name becomes true:
                // "UseMissedPrefix" gives UseMissedPrefix and true. "CentralConfigPath=/x.xml"
                // gives the tag, /x.xml and a third part that is ignored. A value must not contain
                // '=', since only the part up to the next '=' is kept.
                string[] tagValue = (setting + "=true").Split('=');
                xml += "<" + tagValue[0] + ">" + tagValue[1] + "</" + tagValue[0] + ">";
            }
            // Every Notifier overwrites this one config.xml beside the test assembly and sets
            // process-wide variables. Tests run in parallel would clash, which the assembly
            // attribute above prevents.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><torvaNexMSCRMCTI>" + xml + "</torvaNexMSCRMCTI>");
            // Set before callHandling starts, so it sees this instance's file. The file is emptied
            // so that no earlier commands remain.
            Environment.SetEnvironmentVariable("TAPI3LIB_LINE_FILE", LineFile);
            File.WriteAllText(LineFile, "");

            // Set only after initializeCallHandling returns, so the constructor returns once the
            // start steps are done, or throws after 60 seconds.
            ManualResetEvent ready = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                // A main form of its own, so that closing it ends this thread's message loop
                control = new Form();
                control.ShowInTaskbar = false;
                control.StartPosition = FormStartPosition.Manual;
                control.SetBounds(-100, -100, 1, 1);
                // Reading Handle creates the window handle on this thread, so control.Invoke from
                // the test thread works even before Application.Run.
                IntPtr handle = control.Handle;
                Handling = new callHandling();
                Handling.initializeCallHandling();
                ready.Set();
                Application.Run(control);
            });
            // A background thread, so a UI thread that never ends cannot keep the test process
            // alive; Windows Forms needs STA.
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            if (!ready.WaitOne(60000))
                throw new TimeoutException("The start steps did not end");
        }

        /// <summary>A person on the TAPI stand-in's line: "ring 0301234", "answer", "hangup".</summary>
        public void Line(string command)
        {
            // One command per line; earlier commands stay in the file.
            File.AppendAllText(LineFile, command + "\n");
        }

        /// <summary>Sends a request to the click-to-dial listener as a browser would (percent-encoded); the first
        /// firstPart bytes, when given, in a packet of their own.</summary>
        public void RequestDial(string number, int firstPart = 0)
        {
            // The whole declaration and body go percent-encoded as the request path.
            string path = Uri.EscapeDataString("<?xml version=\"1.0\" encoding=\"utf-8\"?><PlaceACall><Number>" + number + "</Number></PlaceACall>");
            using (TcpClient client = new TcpClient("127.0.0.1", Port))
            {
                byte[] request = System.Text.Encoding.ASCII.GetBytes("GET /" + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                // With firstPart 0 this writes nothing and there is no sleep. Otherwise the pause
                // makes the two parts likely to arrive in separate reads.
                client.GetStream().Write(request, 0, firstPart);
                Thread.Sleep(firstPart > 0 ? 500 : 0);
                client.GetStream().Write(request, firstPart, request.Length - firstPart);
                // Blocks until the listener answers or closes, so the request has been handled
                // before the client is disposed.
                client.GetStream().ReadByte();
            }
        }

        /// <summary>Waits until a pop-up (frmNotification or frmMultiNotification) shows the text.</summary>
        public void WaitForPopup(string text)
        {
            // Polls every 200 ms for 30 seconds. The check runs on the UI thread through Invoke,
            // because the forms belong to that thread.
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            Func<bool> shown = () => Application.OpenForms.Cast<Form>().Any(f => (f is frmNotification || f is frmMultiNotification) && f.Visible && Texts(f).Any(t => t.Contains(text)));
            while (!(bool)control.Invoke(shown))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("No pop-up shows '" + text + "'");
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Depth first: the control's own text, then each child's, then the items of a ListBox.
        /// </summary>
        private static IEnumerable<string> Texts(Control c)
        {
            yield return c.Text;
            foreach (Control child in c.Controls)
                foreach (string t in Texts(child))
                    yield return t;
            if (c is ListBox)
                foreach (object item in ((ListBox)c).Items)
                    yield return item.ToString();
        }

        /// <summary>
        /// Static, because opened.txt is shared by all Notifiers. The whole file is read on every
        /// pass, so a link opened by an earlier test in the same run also matches.
        /// </summary>
        public static string WaitForOpenedLink(string pattern)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < end)
            {
                if (File.Exists(OpenedLinks))
                    foreach (string l in File.ReadAllLines(OpenedLinks))
                        if (Regex.IsMatch(l, pattern))
                            return l;
                Thread.Sleep(200);
            }
            throw new TimeoutException("No link '" + pattern + "' was opened");
        }

        public void Dispose()
        {
            // Runs on the UI thread. Closing the main form ends Application.Run, and Join then
            // waits up to 30 seconds for the thread to finish.
            control.Invoke(new MethodInvoker(() => { Handling.DisposeMe(); control.Close(); }));
            ui.Join(30000);
        }
    }
}
