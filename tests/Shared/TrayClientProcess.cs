// Test helper shared by the test projects: starts the tray client CYTEREN-WinClient.exe (mono, under
// the current DISPLAY, so run the tests with .ci/desktop) logged in to a telephony stand-in.
// Link it together with UcpServerProcess.cs:
//   <Compile Include="..\Shared\UcpServerProcess.cs" />  <Compile Include="..\Shared\TrayClientProcess.cs" />
// and reference Cyteren.WinClient\CYTEREN-WinClient.csproj and stubs\UcpServer\UcpServer.csproj
// (both exes land beside the test assembly). Only one tray client can serve UCI per user: add
// [assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)] to the test project.
//
// API:
//   new TrayClientProcess(UcpServerProcess server = null)
//       Starts UcpServerProcess (when null; ended on Dispose) and the tray client with a temp
//       XDG_CONFIG_HOME whose config.xml holds host 127.0.0.1, the stand-in's port, its user and
//       password (saved), auto-connect and auto-reconnect on, notifications on, fax number taken
//       from @@number@@ without asking; no welcome dialog. Returns once the client is logged in
//       (its UCI server, UciServerConstants.IpcUrlForClient, then reports the service as up).
//   UcpServerProcess Server   the stand-in ("ring 0456 Bob", "reset", "fax <id> succeed", ...)
//   string ConfigDir          the temp XDG_CONFIG_HOME (config and log under CYTEREN-WinClient/)
//   string ExePath            CYTEREN-WinClient.exe beside the test assembly
//   void Dispose()            ends the tray client (and the stand-in it started), removes ConfigDir
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

public sealed class TrayClientProcess : IDisposable
{
    private readonly Process _process;
    private readonly bool _ownsServer;

    public UcpServerProcess Server { get; private set; }
    public string ConfigDir { get; private set; }

    public static string ExePath
    {
        get { return Path.Combine(UcpServerProcess.BinDir, "CYTEREN-WinClient.exe"); }
    }

    public TrayClientProcess(UcpServerProcess server = null)
    {
        _ownsServer = server == null;
        Server = server ?? new UcpServerProcess();
        ConfigDir = Path.Combine(Path.GetTempPath(), "winclient-" + Guid.NewGuid().ToString("N"));
        string dir = Path.Combine(ConfigDir, "CYTEREN-WinClient");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "config.xml"),
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<cyteren-WinClient>\n" +
            "  <UserSettings xmlns=\"cyteren:v1:UserConfiguration\"><UserName>" + Server.User + "</UserName>" +
            "<UserPassword>" + Server.Password + "</UserPassword><AutoReconnect>true</AutoReconnect>" +
            "<CallNotification>true</CallNotification><FaxNotification>true</FaxNotification><AutoStartFolder>false</AutoStartFolder>" +
            "<FaxParseNumber>true</FaxParseNumber><FaxCommitRequired>false</FaxCommitRequired></UserSettings>\n" +
            "  <ServerSettings xmlns=\"cyteren:v1:ServerConfiguration\"><AutoConnect>true</AutoConnect><ServerPort>" + Server.Port +
            "</ServerPort><NetworkHost>" + Server.Host + "</NetworkHost><EncryptMode>None</EncryptMode>" +
            "<ActivateClientInterface>false</ActivateClientInterface></ServerSettings>\n" +
            "  <ShowNotifications>true</ShowNotifications>\n</cyteren-WinClient>\n");

        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + ExePath + "\"");
        psi.UseShellExecute = false;
        psi.WorkingDirectory = ConfigDir;
        psi.EnvironmentVariables["XDG_CONFIG_HOME"] = ConfigDir;
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        psi.EnvironmentVariables["LANG"] = "en_US.UTF-8";
        psi.RedirectStandardOutput = true;
        psi.RedirectStandardError = true;
        _process = Process.Start(psi);
        _process.OutputDataReceived += delegate { };
        _process.ErrorDataReceived += delegate { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        // ConnectedState logs this line once the client is logged in and its UCI service is up.
        string log = Path.Combine(dir, "client.txt");
        DateTime end = DateTime.UtcNow.AddSeconds(60);
        while (!(File.Exists(log) && ReadShared(log).Contains("current State Connected")))
        {
            if (_process.HasExited || DateTime.UtcNow > end)
            {
                string text = File.Exists(log) ? ReadShared(log) : "(no log)";
                Dispose();
                throw new TimeoutException("The tray client did not log in. Its log:\n" + text);
            }
            Thread.Sleep(200);
        }
    }

    private static string ReadShared(string path)
    {
        using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            return reader.ReadToEnd();
        }
    }

    public void Dispose()
    {
        UcpServerProcess.Stop(_process);
        if (_ownsServer)
        {
            Server.Dispose();
        }
        try { Directory.Delete(ConfigDir, true); } catch (IOException) { }
    }
}
