// Test helper shared by the test projects: starts the telephony server stand-in
// (stubs/UcpServer, UcpServer.exe beside the test assembly) as a child process on a free
// loopback port, sends it console lines and waits for the event lines it prints.
// Link it with <Compile Include="..\Shared\UcpServerProcess.cs" /> and reference
// stubs\UcpServer\UcpServer.csproj so that UcpServer.exe is copied to the output.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

public sealed class UcpServerProcess : IDisposable
{
    private readonly Process _process;
    private readonly List<string> _lines = new List<string>();
    private readonly bool _ownsFiles;

    public string Host { get { return "127.0.0.1"; } }
    public int Port { get; private set; }
    public string Domain { get; private set; }
    public string User { get; private set; }
    public string Password { get; private set; }
    /// <summary>Folder the fax files arrive in, one sub-folder per fax id.</summary>
    public string FilesDir { get; private set; }
    /// <summary>JID of the UCP endpoint, as the tray client builds it.</summary>
    public string UcpJid { get { return "cyteren.xmpp.uci@" + Domain + "/CYTEREN"; } }

    /// <summary>Starts the server; filesDir null means a new temp folder, removed on Dispose.</summary>
    public UcpServerProcess(string domain = "example.test", string user = "alice", string password = "secret",
                            string phones = "201,202", string filesDir = null)
    {
        Domain = domain;
        User = user;
        Password = password;
        _ownsFiles = filesDir == null;
        FilesDir = filesDir ?? Path.Combine(Path.GetTempPath(), "ucp-files-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(FilesDir);

        string exe = Path.Combine(BinDir, "UcpServer.exe");
        string args = "--host 127.0.0.1 --port 0 --domain " + domain + " --user " + user + ":" + password +
                      " --phones " + phones + " --files \"" + FilesDir + "\"";
        bool mono = Type.GetType("Mono.Runtime") != null;
        ProcessStartInfo psi = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args);
        psi.UseShellExecute = false;
        psi.RedirectStandardInput = true;
        psi.RedirectStandardOutput = true;
        psi.RedirectStandardError = true;
        psi.CreateNoWindow = true;
        _process = Process.Start(psi);
        _process.OutputDataReceived += (s, e) => Add(e.Data);
        _process.ErrorDataReceived += (s, e) => Add(e.Data == null ? null : "STDERR " + e.Data);
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        string listening = WaitForLine("^LISTENING ");
        Port = int.Parse(listening.Substring(listening.LastIndexOf(':') + 1));
        WaitForLine("^READY");
    }

    /// <summary>Number of lines printed so far; pass it as 'after' to wait only for newer lines.</summary>
    public int LineCount
    {
        get { lock (_lines) return _lines.Count; }
    }

    /// <summary>Types a console command, e.g. "ring 0456 Bob", "answer 3", "hangup 3", "reset", "fax 2 Busy".</summary>
    public void WriteLine(string line)
    {
        _process.StandardInput.WriteLine(line);
        _process.StandardInput.Flush();
    }

    /// <summary>Waits for the first printed line (from index 'after' on) matching the regex; throws TimeoutException.</summary>
    public string WaitForLine(string pattern, int timeoutMs = 30000, int after = 0)
    {
        Regex regex = new Regex(pattern);
        DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        lock (_lines)
        {
            for (int i = after; ; i++)
            {
                while (i >= _lines.Count)
                {
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0)
                        throw new TimeoutException("No line matching '" + pattern + "'. UcpServer printed:\n" + string.Join("\n", _lines));
                    Monitor.Wait(_lines, left);
                }
                if (regex.IsMatch(_lines[i]))
                    return _lines[i];
            }
        }
    }

    private void Add(string line)
    {
        if (line == null)
            return;
        lock (_lines)
        {
            _lines.Add(line);
            Monitor.PulseAll(_lines);
        }
    }

    /// <summary>The test assembly's folder, where the exes land (also when the test runs without an AppDomain of its own).</summary>
    internal static string BinDir
    {
        get { return Path.GetDirectoryName(new Uri(typeof(UcpServerProcess).Assembly.CodeBase).LocalPath); }
    }

    /// <summary>Kills a child process of a test fixture, if it still runs, and releases it.</summary>
    internal static void Stop(Process process)
    {
        try
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit(5000);
        }
        catch (InvalidOperationException)
        {
        }
        process.Dispose();
    }

    public void Dispose()
    {
        Stop(_process);
        if (_ownsFiles)
        {
            try { Directory.Delete(FilesDir, true); } catch (IOException) { }
        }
    }
}
