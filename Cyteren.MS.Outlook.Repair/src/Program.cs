using System;

namespace Cyteren.MS.Outlook.Repair
{
	/// <summary>
	/// Runs the repair and shows its result; the exit code is 0 when it succeeded.
	/// </summary>
	internal static class Program
	{
		private static int Main()
		{
			string result = Repairer.RepairSFOutlookConnector();
			Console.WriteLine(result == string.Empty ? "The CYTEREN MS Outlook Connector is enabled again." : result);
			return result == string.Empty ? 0 : 1;
		}
	}
}
