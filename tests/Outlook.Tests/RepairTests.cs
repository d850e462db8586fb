/*
 * Runs the repair executable under mono with HOME pointed at a temp folder whose Mono registry
 * files are written by hand. It then checks the exit code, the printed output and the LoadBehavior
 * values left behind. Each add-in key is a values.xml file in a folder path that spells out the
 * registry key. Dispose removes the temp home after each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>The repair program (011) on a private Mono registry (HOME and MONO_REGISTRY_PATH in a temp folder).</summary>
public class RepairTests : IDisposable
{
    private readonly string home = Path.Combine(Path.GetTempPath(), "outlook-repair-" + Guid.NewGuid().ToString("N"));

    private string AddInKey(string name)
    {
        // The folder path follows the key below CurrentUser, one folder per segment, ending in the
        // add-in's name.
        return Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "microsoft", "office", "outlook", "addins", name, "values.xml");
    }

    private void SetLoadBehavior(string name, int value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(AddInKey(name)));
        // Writes a single int value named LoadBehavior. The assertions later match its text as
        // type="int">N<.
        File.WriteAllText(AddInKey(name), "<values>\n<value name=\"LoadBehavior\"\ntype=\"int\">" + value + "</value>\n</values>\n");
    }

    private int Repair(out string output)
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cyteren.MS.Outlook.Repair.exe");
        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
        psi.EnvironmentVariables["HOME"] = home;
        // MONO_REGISTRY_PATH moves the machine-wide hive under the temp home as well.
        psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "machine");
        using (Process p = Process.Start(psi))
        {
            // Output is read to the end before WaitForExit, so a full stdout pipe cannot block the
            // child while the test waits.
            output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(60000));
            return p.ExitCode;
        }
    }

    [Fact]
    public void TheRepairReEnablesTheDisabledAddInAndLeavesOtherAddInsAlone()
    {
        SetLoadBehavior("cyteren.ms.outlook.addin", 2);
        SetLoadBehavior("other.addin", 2);
        string output;
        // Expects exit code 0 and the add-in's LoadBehavior raised from 2 to 3, while the other
        // add-in's value stays at 2.
        Assert.Equal(0, Repair(out output));
        Assert.Contains("type=\"int\">3<", File.ReadAllText(AddInKey("cyteren.ms.outlook.addin")));
        Assert.Contains("type=\"int\">2<", File.ReadAllText(AddInKey("other.addin")));
    }

    [Fact]
    public void WithoutTheAddInsKeyTheRepairSaysItFoundNothing()
    {
        SetLoadBehavior("other.addin", 2);
        string output;
        // When only another add-in's key exists, the exit code is 1 and the output says no
        // registration was found.
        Assert.Equal(1, Repair(out output));
        Assert.Contains("No registration", output);
    }

    public void Dispose()
    {
        try { Directory.Delete(home, true); } catch (IOException) { }
    }
}
