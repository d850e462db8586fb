namespace Cyteren.MS.Outlook.AddIn
{
    /// <summary>
    /// The running add-in, set in ThisAddIn.Initialize.
    /// </summary>
    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
