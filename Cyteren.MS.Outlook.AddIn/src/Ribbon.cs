/*
 * Supplies the ribbon XML for Outlook contact and journal inspectors and answers the callbacks
 * that XML names. Office passes an IRibbonControl whose Context is the inspector; Inspector maps
 * it to the add-in's OutlookInspector, which holds the call text, the recent-call list and the
 * button states. Actions are handed to ThisAddIn. State changes reach Office only through
 * Invalidate, which needs the IRibbonUI kept by Ribbon_Load.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Cyteren.MS.Outlook.CommonOutlook;

namespace Cyteren.MS.Outlook.AddIn
{
    /// <summary>
    /// The Outlook 2007 ribbon of contact and journal inspectors: the CYTEREN group with the call field,
    /// Dial, Hang Up, the recent-calls menu and Options. Every callback reads or acts on the
    /// OutlookInspector of the inspector it is called for.
    /// </summary>
    [ComVisible(true)]
    public class Ribbon : IRibbonExtensibility
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Ribbon));

        private readonly ThisAddIn addIn;
        /// <summary>
        /// Null until Office calls Ribbon_Load; Invalidate skips refreshing while it is null.
        /// </summary>
        private IRibbonUI ribbonUI;

        internal Ribbon(ThisAddIn addIn)
        {
            this.addIn = addIn;
        }

        /// <summary>
        /// Any other ribbon ID, such as a mail inspector's, gets null and so no custom group.
        /// </summary>
        public string GetCustomUI(string RibbonID)
        {
            string tab;
            if (RibbonID == "Microsoft.Outlook.Contact")
                tab = "TabContact";
            else if (RibbonID == "Microsoft.Outlook.Journal")
                tab = "TabJournal";
            else
                return null;

            StringBuilder xml = new StringBuilder();
            // Every onLoad, get and on attribute names a public method of this class by its exact
            // name, so renaming one of them breaks the matching callback.
            xml.Append("<customUI xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" onLoad=\"Ribbon_Load\"><ribbon><tabs>");
            xml.Append("<tab idMso=\"" + tab + "\"><group id=\"CYTERENConnectorGroup\" label=\"CYTEREN\">");
            // Resource text goes into an XML attribute, so Escape turns characters such as quotes
            // and ampersands into entities; sizeString fixes the box width at thirty W's.
            xml.Append("<comboBox id=\"CallField\" label=\" \" sizeString=\"WWWWWWWWWWWWWWWWWWWWWWWWWWWWWW\" screentip=\"" + Escape(Properties.Resources.ChooseContactEnterNumberRibbon) + "\" getText=\"GetText\" onChange=\"OnChange\" getItemCount=\"GetItemCount\" getItemLabel=\"GetItemLabel\" />");
            // The control ids Anrufen, Auflegen, Rufliste and Optionen are matched literally in
            // GetLabel, GetEnabled and OnAction.
            xml.Append("<button id=\"Anrufen\" size=\"large\" getLabel=\"GetLabel\" getEnabled=\"GetEnabled\" onAction=\"OnAction\" supertip=\"" + Escape(string.Format(Properties.Resources.WelcomeTextValue, typeof(Ribbon).Assembly.GetName().Version)) + "\" />");
            xml.Append("<button id=\"Auflegen\" size=\"large\" getLabel=\"GetLabel\" getEnabled=\"GetEnabled\" onAction=\"OnAction\" />");
            xml.Append("<dynamicMenu id=\"Rufliste\" size=\"large\" getLabel=\"GetLabel\" getEnabled=\"GetEnabled\" getContent=\"GetContent\" />");
            // Options has no getEnabled, so Office always shows it enabled.
            xml.Append("<button id=\"Optionen\" getLabel=\"GetLabel\" onAction=\"OnAction\" />");
            xml.Append("</group></tab></tabs></ribbon></customUI>");
            return xml.ToString();
        }

        private static string Escape(string text)
        {
            return SecurityElement.Escape(text);
        }

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            this.ribbonUI = ribbonUI;
        }

        /// <summary>
        /// Passes an OutlookInspector's InvalidateControl on to the ribbon.
        /// </summary>
        internal void Invalidate(object sender, OutlookInspector.InvalidateEventArgs e)
        {
            if (ribbonUI != null)
                ribbonUI.InvalidateControl(e.ControlID);
        }

        private OutlookInspector Inspector(IRibbonControl control)
        {
            return addIn.GetOutlookInspector(control.Context as Inspector);
        }

        public string GetLabel(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "Anrufen": return Properties.Resources.CallButtonText;
                case "Auflegen": return Properties.Resources.HangUpButtonText;
                case "Rufliste": return Properties.Resources.DialListText;
                // The default branch serves Optionen and any id not listed above.
                default: return Properties.Resources.OptionButtonText;
            }
        }

        public bool GetEnabled(IRibbonControl control)
        {
            OutlookInspector inspector = Inspector(control);
            // Without an OutlookInspector every button that asks is shown disabled.
            if (inspector == null)
                return false;
            switch (control.Id)
            {
                case "Anrufen": return inspector.AnrufenButtonEnabled;
                case "Auflegen": return inspector.AuflegenButtonEnabled;
                // Only Rufliste reaches this default, since Optionen declares no getEnabled.
                default: return inspector.RuflisteButtonEnabled;
            }
        }

        public string GetText(IRibbonControl control)
        {
            OutlookInspector inspector = Inspector(control);
            // Office receives an empty box when the inspector is unknown.
            return inspector == null ? "" : inspector.CallString;
        }

        public void OnChange(IRibbonControl control, string text)
        {
            OutlookInspector inspector = Inspector(control);
            if (inspector != null)
                inspector.CallString = text;
        }

        public int GetItemCount(IRibbonControl control)
        {
            OutlookInspector inspector = Inspector(control);
            // A count of zero keeps Office from asking GetItemLabel for entries.
            return inspector == null ? 0 : inspector.CallStringList.Count;
        }

        public string GetItemLabel(IRibbonControl control, int index)
        {
            // Office asks with index 0 up to GetItemCount minus one.
            return Inspector(control).CallStringList[index];
        }

        public void OnAction(IRibbonControl control)
        {
            OutlookInspector inspector = Inspector(control);
            try
            {
                switch (control.Id)
                {
                    case "Anrufen":
                        // A contact inspector passes its contact's EntryID along; a journal
                        // inspector has no contact item and passes null.
                        addIn.RibbonCall(inspector.CallString, inspector.CurrentContactItem != null ? inspector.CurrentContactItem.EntryID : null);
                        break;
                    case "Auflegen":
                        addIn.RibbonHangUp();
                        break;
                    // Optionen is the only other id wired to OnAction.
                    default:
                        addIn.RibbonOptions();
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and not rethrown, so they do not propagate back into Office.
                log.Error("OnAction: Error", ex);
            }
        }

        /// <summary>
        /// The recent-calls menu: one button per entry, its tag the entry's index, its image its call state.
        /// </summary>
        public string GetContent(IRibbonControl control)
        {
            // Office calls this each time the menu opens, so the list is rebuilt from the current
            // RedialList.
            OutlookInspector inspector = Inspector(control);
            StringBuilder xml = new StringBuilder("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\">");
            List<OutlookInspector.RibbonDynamicMenuItem> items = inspector == null ? new List<OutlookInspector.RibbonDynamicMenuItem>() : inspector.RedialList;
            for (int i = 0; i < items.Count; i++)
            {
                // Entries without a number are shown disabled, with no action and no image.
                bool empty = string.IsNullOrEmpty(items[i].number);
                // For the third entry, i is 2, giving id Rufliste2 and tag 2; OnRedial and
                // GetRedialImage parse the tag back into that RedialList index.
                xml.Append("<button id=\"Rufliste" + i + "\" tag=\"" + i + "\" label=\"" + Escape(items[i].label) + "\"" + (empty ? " enabled=\"false\"" : " onAction=\"OnRedial\" getImage=\"GetRedialImage\"") + " />");
            }
            xml.Append("</menu>");
            return xml.ToString();
        }

        public void OnRedial(IRibbonControl control)
        {
            OutlookInspector.RibbonDynamicMenuItem item = Inspector(control).RedialList[int.Parse(control.Tag)];
            // Dials the entry's label rather than its number field, and passes no contact EntryID.
            addIn.RibbonCall(item.label, null);
        }

        public Image GetRedialImage(IRibbonControl control)
        {
            // The image follows the call state stored with the same entry.
            return addIn.CallStateImage(Inspector(control).RedialList[int.Parse(control.Tag)].callstate);
        }
    }
}
