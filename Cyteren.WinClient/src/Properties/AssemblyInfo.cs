using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("CYTEREN-WinClient")]
[assembly: AssemblyDescription("Tray client of the CYTEREN telephony server")]
[assembly: AssemblyProduct("CYTEREN WinClient")]
[assembly: AssemblyCompany("CYTEREN")]
[assembly: AssemblyVersion("2.0.0.0")]
[assembly: AssemblyFileVersion("2.0.0.0")]
[assembly: InternalsVisibleTo("WinClient.Tests")]
