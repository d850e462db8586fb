// Test fixture: runs the add-in in the Outlook stand-in on its own UI thread, started through IStartup
// as the example host does, with the settings and redial list in a temp folder (XDG_CONFIG_HOME).
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Cyteren.MS.Outlook.AddIn;
using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Outlook = Microsoft.Office.Interop.Outlook;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test class in the "Outlook" collection shares one OutlookFixture, created before the first
/// of them and disposed after the last.
/// </summary>
[Xunit.CollectionDefinition("Outlook")]
public class OutlookCollection : Xunit.ICollectionFixture<OutlookFixture> { }

/// <summary>
/// Serves as the add-in's runtime service provider. It answers only IHostItemProvider, with itself,
/// and hands out App as every host object.
/// </summary>
public sealed class OutlookFixture : IDisposable, IRuntimeServiceProvider, IHostItemProvider
{
    private readonly Thread thread;
    private Form ui;
    private Exception failure;
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "outlook-tests-" + Guid.NewGuid().ToString("N"));
    public Outlook.Application App;
    public IStartup AddIn;

    /// <summary>
    /// Sets XDG_CONFIG_HOME before the add-in starts, so its settings and redial list go to Dir.
    /// The constructor blocks up to 60 s and rethrows any start failure as the inner exception.
    /// </summary>
    public OutlookFixture()
    {
        Directory.CreateDirectory(Dir);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
        ManualResetEvent ready = new ManualResetEvent(false);
        thread = new Thread(() =>
        {
            try
            {
                ui = new Form();
                // Reading Handle creates the window, which Invoke needs in order to marshal calls
                // onto this thread.
                IntPtr h = ui.Handle;
                App = new Outlook.Application();
                AddIn = new ThisAddIn(this);
                AddIn.Initialize();
                AddIn.FinishInitialization();
                AddIn.InitializeDataBindings();
            }
            catch (Exception e) { failure = e; }
            // Signalled after a failure too, so the constructor reports it at once instead of
            // waiting out the timeout.
            ready.Set();
            Application.Run();
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        if (!ready.WaitOne(60000) || failure != null)
            throw new InvalidOperationException("add-in did not start", failure);
    }

    public object GetService(Type serviceType) { return serviceType == typeof(IHostItemProvider) ? this : null; }
    public void GetHostObject(string primaryType, string primaryCookie, out object hostObject) { hostObject = App; }

    /// <summary>
    /// Runs the delegate synchronously on the UI thread, where App and the add-in were created.
    /// </summary>
    public T Ui<T>(Func<T> f) { return (T)ui.Invoke(f); }
    public void Ui(Action a) { ui.Invoke(a); }

    public CommandBar Bar { get { return Ui(() => App.ActiveExplorer().CommandBars["CYTEREN"]); } }

    /// <summary>
    /// Returns the first contact whose FullName matches exactly, and throws ArgumentException
    /// naming it when none does.
    /// </summary>
    public Outlook.ContactItem Contact(string name)
    {
        return Ui(() =>
        {
            foreach (Outlook.ContactItem c in App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Items)
                if (c.FullName == name) return c;
            throw new ArgumentException(name);
        });
    }

    /// <summary>Polls (on the UI thread) until the condition holds, up to 30 s.</summary>
    public void WaitFor(Func<bool> condition, string what)
    {
        // The condition is checked on the UI thread, but the 100 ms sleep happens on the caller's
        // thread, so the UI thread keeps serving.
        DateTime end = DateTime.UtcNow.AddSeconds(30);
        while (!Ui(condition))
        {
            if (DateTime.UtcNow > end) throw new TimeoutException(what);
            Thread.Sleep(100);
        }
    }

    public void Dispose()
    {
        // Shutdown errors are ignored so that Dir is still deleted, and Join waits at most 15 s.
        try { Ui(() => { AddIn.OnShutdown(); Application.ExitThread(); }); } catch (Exception) { }
        thread.Join(15000);
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
