// Loads the Outlook add-in into the Outlook stand-in (stubs/Outlook) as Outlook loads a VSTO add-in:
// only when HKCU\Software\Microsoft\Office\Outlook\AddIns\Cyteren.MS.Outlook.AddIn has LoadBehavior 3,
// through IStartup, then shows the explorer until it is closed.
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Win32;

/// <summary>
/// Program acts both as the service provider handed to the add-in's constructor and as the host
/// item provider the add-in obtains from it. GetService answers IHostItemProvider with this object
/// and anything else with null.
/// </summary>
class Program : IRuntimeServiceProvider, IHostItemProvider
{
    const string AddInKey = @"Software\Microsoft\Office\Outlook\AddIns\Cyteren.MS.Outlook.AddIn";
    readonly Application app = new Application();

    public object GetService(Type serviceType) { return serviceType == typeof(IHostItemProvider) ? this : null; }

    /// <summary>
    /// Every host item request receives the one Application, whatever its type or cookie.
    /// </summary>
    public void GetHostObject(string primaryType, string primaryCookie, out object hostObject) { hostObject = app; }

    [STAThread]
    static void Main()
    {
        new Program().Run();
    }

    void Run()
    {
        app.ShowWindows = true;
        object loadBehavior;
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddInKey))
            loadBehavior = key == null ? null : key.GetValue("LoadBehavior");
        IStartup addIn = null;
        if (Convert.ToInt32(loadBehavior) == 3)
        {
            // The startup class is the first type carrying StartupObjectAttribute.
            Type type = Assembly.Load("Cyteren.MS.Outlook.AddIn").GetTypes()
                .First(t => t.GetCustomAttributes(typeof(StartupObjectAttribute), false).Length > 0);
            addIn = (IStartup)Activator.CreateInstance(type, (IRuntimeServiceProvider)this);
            addIn.Initialize();
            // The ribbon is requested between Initialize and FinishInitialization; an add-in
            // offering none leaves Ribbon null.
            app.Ribbon = ((IAddInServiceRequest)addIn).RequestService(typeof(IRibbonExtensibility).GUID) as IRibbonExtensibility;
            addIn.FinishInitialization();
            addIn.InitializeDataBindings();
            Console.WriteLine("add-in Cyteren.MS.Outlook.AddIn loaded");
        }
        else
        {
            Console.WriteLine("add-in Cyteren.MS.Outlook.AddIn not loaded: LoadBehavior is " + (loadBehavior ?? "not set"));
        }
        Explorer explorer = app.ActiveExplorer();
        explorer.Display();
        // Blocks until the explorer window closes; OnShutdown runs only after that, and only for a
        // loaded add-in.
        System.Windows.Forms.Application.Run(explorer.Window);
        if (addIn != null)
            addIn.OnShutdown();
    }
}
