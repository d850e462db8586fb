/*
 * Builds the add-in's telephony UI inside Outlook and connects it to the call notifier.
 * RequestService gives Outlook 2007 one Ribbon, created on first request. Startup2003 puts a
 * CYTEREN command bar into the active explorer and, through NewInspector, into each contact or
 * journal inspector that opens. StartupCommon creates the NotifyIcon and then the
 * UciOutlookClient, subscribes to GeneralCallHandler so service and call state changes reach the
 * command bars and SetInspectorStates, and starts the one-minute contact timer. Contact and
 * journal inspectors stay in outlookInspectorWindows from opening until Close, and
 * SetInspectorStates and GetOutlookInspector read that map.
 */
using System;
using System.Collections.Generic;
using Cyteren.MS.Outlook.CallHandling;
using Cyteren.MS.Outlook.CommonOutlook;
using Cyteren.MS.Outlook.Config;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Image = System.Drawing.Image;

namespace Cyteren.MS.Outlook.AddIn
{
    public partial class ThisAddIn
    {
        /// <summary>
        /// Ticks every 60 seconds once StartupCommon starts it, and timedAutoUpdateContacts_Tick
        /// handles each tick.
        /// </summary>
        private System.Windows.Forms.Timer timedAutoUpdateContacts;
        /// <summary>
        /// Created on Outlook's first IRibbonExtensibility request and reused after that. It stays
        /// null if Outlook never asks, and then inspectors get no InvalidateControl hookup.
        /// </summary>
        private Ribbon ribbon;
        /// <summary>
        /// Maps each open contact or journal inspector to its wrapper.
        /// outlookInspectors_NewInspector adds entries, and the wrapper's Close event removes them.
        /// </summary>
        private readonly Dictionary<Inspector, OutlookInspector> outlookInspectorWindows = new Dictionary<Inspector, OutlookInspector>();

        /// <summary>
        /// Outlook 2007 asks for the ribbon of its inspectors here.
        /// </summary>
        protected override object RequestService(Guid serviceGuid)
        {
            // Compares against the interface's COM GUID, and any other service falls through to
            // the base class.
            if (serviceGuid == typeof(IRibbonExtensibility).GUID)
            {
                if (ribbon == null)
                    ribbon = new Ribbon(this);
                return ribbon;
            }
            return base.RequestService(serviceGuid);
        }

        /// <summary>
        /// Outlook 2003: the CYTEREN command bar in the explorer, and in every contact and journal
        /// inspector that opens.
        /// </summary>
        private void Startup2003()
        {
            // Runs before the buttons below, which take DialImage and HangupImage as pictures.
            LoadImages();

            lastExplorer = Application.ActiveExplorer();
            // CommandBars.Add takes name, position, menuBar and temporary: this makes a toolbar at
            // the top, not a menu bar, marked temporary so Office does not keep it after the
            // session.
            CyterenBar = lastExplorer.CommandBars.Add("CYTEREN", MsoBarPosition.msoBarTop, false, true);
            CyterenDropDownList = AddComboBox(CyterenBar);
            CyterenDropDownList.Change += CyterenDropDownList_Change;
            CyterenCallButton = AddButton(CyterenBar, Properties.Resources.CallButtonText, DialImage);
            CyterenCallButton.Click += CyterenCallButton_Click;
            CyterenHangUpButton = AddButton(CyterenBar, Properties.Resources.HangUpButtonText, HangupImage.ToBitmap());
            CyterenHangUpButton.Click += CyterenHangUpButton_Click;
            CyterenRedialButton = AddPopup(CyterenBar);
            // A null picture leaves the Options button with its caption only.
            CyterenOptionsButton = AddButton(CyterenBar, Properties.Resources.OptionButtonText, null);
            CyterenOptionsButton.Click += CyterenOptionsButton_Click;
            CyterenBar.Visible = true;
            // Subscribed only on the stored explorer, so explorer windows opened later do not
            // raise it.
            lastExplorer.SelectionChange += ThisAddIn_SelectionChange;

            // Kept in a field so that the collection whose NewInspector is subscribed stays
            // referenced.
            outlookInspectors = Application.Inspectors;
            outlookInspectors.NewInspector += outlookInspectors_NewInspector;
        }

        /// <summary>
        /// Both Outlook versions: the telephony (notifier and UCI client), the contacts folder's
        /// number fields, the timers, the redial lists and the phone check.
        /// </summary>
        private void StartupCommon()
        {
            // Set before anything below can call into Helpers, such as the redial entries
            // NotifyIcon builds with Helpers.FindContactByTel.
            Helpers.OutlookApplication = Application;

            // Only the default Contacts folder's Items is watched, so edits in other contact
            // folders raise no ItemChange here.
            ContactItems = Application.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderContacts).Items;
            ContactItems.ItemChange += Items_ItemChange;

            // The notifier must exist before the UCI client, whose constructor sets
            // notifier.Client and pushes the initial service state into it.
            myNotifyIcon = new CallHandling.NotifyIcon();
            myNotifyIcon.PlaceCallFromHereHandler += myNotifyIcon_PlaceCallFromHereHandler;
            // These subscriptions come before the client is created. On this thread the client's
            // first SetServiceAvailable runs at once, so the first ServiceStateChanged already
            // reaches them.
            GeneralCallHandler.ServiceStateChanged += GeneralCallHandler_ServiceStateChanged;
            GeneralCallHandler.CallStateChanged += GeneralCallHandler_CallStateChanged;
            // These anonymous handlers cannot be unsubscribed later. They refresh the ribbon-side
            // inspector wrappers on every service or call event.
            GeneralCallHandler.ServiceStateChanged += delegate { SetInspectorStates(); };
            GeneralCallHandler.CallStateChanged += delegate { SetInspectorStates(); };
            myUciOutlookClient = new UciOutlookClient(myNotifyIcon);

            RedialListTimer = new System.Windows.Forms.Timer();
            // 500 ms interval, not started here.
            RedialListTimer.Interval = 500;
            RedialListTimer.Tick += RedialListTimer_Tick;

            timedAutoUpdateContacts = new System.Windows.Forms.Timer();
            // 60000 ms is one minute, and the timer is started right away.
            timedAutoUpdateContacts.Interval = 60000;
            timedAutoUpdateContacts.Tick += timedAutoUpdateContacts_Tick;
            timedAutoUpdateContacts.Start();

            ReloadRedialButtons();
            CheckAndSetPhone(true);
        }

        /// <summary>
        /// Only contact and journal inspectors get a wrapper, a command bar and button states. Any
        /// other item type reaches the final else and returns without touching them.
        /// </summary>
        private void outlookInspectors_NewInspector(Inspector Inspector)
        {
            if (Inspector.CurrentItem is ContactItem || Inspector.CurrentItem is JournalItem)
            {
                OutlookInspector outlookInspector = new OutlookInspector(Inspector);
                outlookInspectorWindows[Inspector] = outlookInspector;
                // The closure captures this Inspector, so each wrapper removes only its own entry
                // on close.
                outlookInspector.Close += delegate { outlookInspectorWindows.Remove(Inspector); };
                // Wired only when Outlook has already requested the ribbon. An inspector opened
                // before that never forwards InvalidateControl.
                if (ribbon != null)
                    outlookInspector.InvalidateControl += ribbon.Invalidate;
                SetInspectorStates();
            }
            if (Inspector.CurrentItem is ContactItem)
            {
                // Each new contact inspector points InspectedContact and the CyterenInspector
                // controls at its own item and bar.
                InspectedContact = (ContactItem)Inspector.CurrentItem;
                InspectedContact.Write += InspectedContact_Write;
                CyterenInspectorBar = Inspector.CommandBars.Add("CYTEREN", MsoBarPosition.msoBarTop, false, true);
                CyterenInspectorDropDownList = AddComboBox(CyterenInspectorBar);
                CyterenInspectorDropDownList.Change += CyterenInspectorDropDownList_Change;
                CyterenInspectorCallButton = AddButton(CyterenInspectorBar, Properties.Resources.CallButtonText, DialImage);
                CyterenInspectorCallButton.Click += CyterenInspectorCallButton_Click;
                CyterenInspectorHangUpButton = AddButton(CyterenInspectorBar, Properties.Resources.HangUpButtonText, HangupImage.ToBitmap());
                CyterenInspectorHangUpButton.Click += CyterenInspectorHangUpButton_Click;
                CyterenInspectorRedialButton = AddPopup(CyterenInspectorBar);
                CyterenInspectorOptionsButton = AddButton(CyterenInspectorBar, Properties.Resources.OptionButtonText, null);
                // Contact and journal bars share the explorer's CyterenOptionsButton_Click
                // handler.
                CyterenInspectorOptionsButton.Click += CyterenOptionsButton_Click;
                CyterenInspectorBar.Visible = true;
                // Fills the combo box from the inspected item and the redial popup from the shared
                // redial list.
                reloadDropDown(InspectedContact, CyterenInspectorDropDownList);
                ReloadRedialButton(CyterenInspectorRedialButton);
            }
            else if (Inspector.CurrentItem is JournalItem)
            {
                InspectedJournal = (JournalItem)Inspector.CurrentItem;
                CyterenJInspectorBar = Inspector.CommandBars.Add("CYTEREN", MsoBarPosition.msoBarTop, false, true);
                CyterenJInspectorDropDownList = AddComboBox(CyterenJInspectorBar);
                CyterenJInspectorDropDownList.Change += CyterenJInspectorDropDownList_Change;
                CyterenJInspectorCallButton = AddButton(CyterenJInspectorBar, Properties.Resources.CallButtonText, DialImage);
                CyterenJInspectorCallButton.Click += CyterenJInspectorCallButton_Click;
                CyterenJInspectorHangUpButton = AddButton(CyterenJInspectorBar, Properties.Resources.HangUpButtonText, HangupImage.ToBitmap());
                // The journal bar's hang-up reuses the contact inspector's handler.
                CyterenJInspectorHangUpButton.Click += CyterenInspectorHangUpButton_Click;
                CyterenJInspectorRedialButton = AddPopup(CyterenJInspectorBar);
                CyterenJInspectorOptionsButton = AddButton(CyterenJInspectorBar, Properties.Resources.OptionButtonText, null);
                CyterenJInspectorOptionsButton.Click += CyterenOptionsButton_Click;
                CyterenJInspectorBar.Visible = true;
                reloadDropDown(InspectedJournal, CyterenJInspectorDropDownList);
                ReloadRedialButton(CyterenJInspectorRedialButton);
            }
            else
            {
                return;
            }
            // Reached only for contact and journal items, and sets the new bar's buttons from the
            // current service state.
            CheckButtonStates(myNotifyIcon.ServiceAvailable);
        }

        private CommandBarComboBox AddComboBox(CommandBar bar)
        {
            // CommandBarControls.Add takes type, id, parameter, before and temporary. missing
            // leaves id, parameter and position to Office's defaults, which appends the control,
            // and true makes it temporary.
            CommandBarComboBox comboBox = (CommandBarComboBox)bar.Controls.Add(MsoControlType.msoControlComboBox, missing, missing, missing, true);
            comboBox.Caption = "CYTEREN";
            // Width is in pixels.
            comboBox.Width = 300;
            comboBox.TooltipText = Properties.Resources.ChooseContactEnterNumber;
            return comboBox;
        }

        private CommandBarButton AddButton(CommandBar bar, string caption, System.Drawing.Image picture)
        {
            CommandBarButton button = (CommandBarButton)bar.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, true);
            // Shows both icon and caption, so with a null picture only the caption remains.
            button.Style = MsoButtonStyle.msoButtonIconAndCaption;
            button.Caption = caption;
            button.Picture = picture;
            return button;
        }

        private CommandBarPopup AddPopup(CommandBar bar)
        {
            CommandBarPopup popup = (CommandBarPopup)bar.Controls.Add(MsoControlType.msoControlPopup, missing, missing, missing, true);
            popup.Caption = Properties.Resources.DialListText;
            return popup;
        }

        /// <summary>
        /// Rebuilds a redial popup: one button per redial entry, newest first, captioned as CallString
        /// reads it, with the contact id in Tag and the call state as its icon; clicks are ignored
        /// while it is rebuilt.
        /// </summary>
        private void ReloadRedialButton(CommandBarPopup redialButton)
        {
            // Set before the old controls are deleted and reset in finally, so it returns to false
            // even when Office throws during the rebuild.
            bReloadRedialButtons = true;
            try
            {
                foreach (CommandBarControl control in redialButton.Controls)
                {
                    control.Delete(true);
                }
                // ToArray takes a snapshot, so changes to the redial list during the loop do not
                // disturb the enumeration.
                foreach (RedailEntry entry in RedialEntries.GetInstance().Items.ToArray())
                {
                    CommandBarButton item = (CommandBarButton)redialButton.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, true);
                    item.Style = MsoButtonStyle.msoButtonIconAndCaption;
                    // FormatRedialNumbers works on parallel arrays. Here each array has one
                    // element, and element 0 is this entry's caption.
                    item.Caption = Helpers.FormatRedialNumbers(new string[] { entry.Contactname }, new string[] { entry.Numbername }, new string[] { entry.Callednumber })[0];
                    // The Tag carries the contact id for CyterenRedialListItem_Click. Inbound
                    // entries for unknown numbers carry null.
                    item.Tag = entry.Contactid;
                    item.Picture = CallStateImage(entry.CallStateEntry);
                    item.Click += CyterenRedialListItem_Click;
                }
                // A count of 0 after the loop means the redial list was empty, so a disabled
                // placeholder is added and the popup never opens blank.
                if (redialButton.Controls.Count == 0)
                {
                    CommandBarButton empty = (CommandBarButton)redialButton.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, true);
                    empty.Caption = Properties.Resources.EmptyDialList;
                    empty.Enabled = false;
                }
            }
            finally
            {
                bReloadRedialButtons = false;
            }
        }

        internal Image CallStateImage(RedailEntry.CallState callState)
        {
            // OutboundMissed and any other state fall to DialImage. For example, an outbound call
            // that never connected shows the dial icon.
            switch (callState)
            {
                case RedailEntry.CallState.InboundOK:
                    return InboundOkImage;
                case RedailEntry.CallState.InboundMissed:
                    return InboundMissedImage;
                case RedailEntry.CallState.OutboundOK:
                    return OutboundOkImage;
                default:
                    return DialImage;
            }
        }

        internal OutlookInspector GetOutlookInspector(Inspector inspector)
        {
            OutlookInspector outlookInspector;
            // Returns null for a null inspector and for one not in the map, such as a mail
            // inspector or one already closed.
            return inspector != null && outlookInspectorWindows.TryGetValue(inspector, out outlookInspector) ? outlookInspector : null;
        }

        /// <summary>
        /// The ribbon's buttons follow the service and call state as the command bars do, and its
        /// recent-calls menu the redial list.
        /// </summary>
        private void SetInspectorStates()
        {
            // A missing notifier counts as disconnected.
            bool connected = myNotifyIcon != null && myNotifyIcon.ServiceAvailable;
            // Idle means there is no notifier or no MainCall, or the main call is in call_none or
            // call_clearconnection. NotifyIcon clears MainCall on HANGUP, so an ended call leaves
            // the buttons idle.
            bool idle = myNotifyIcon == null || myNotifyIcon.MainCall == null || myNotifyIcon.MainCall.CallState == PhoneCall.CallStates.call_none || myNotifyIcon.MainCall.CallState == PhoneCall.CallStates.call_clearconnection;
            foreach (OutlookInspector outlookInspector in outlookInspectorWindows.Values)
            {
                // Example: with the service up and MainCall connected, connected is true and idle
                // is false, so Call and the redial list are disabled and Hang up is enabled. With
                // the service down, all three are disabled.
                outlookInspector.AnrufenButtonEnabled = connected && idle;
                outlookInspector.AuflegenButtonEnabled = connected && !idle;
                outlookInspector.RuflisteButtonEnabled = connected && idle;
                outlookInspector.ReloadRedialButtons();
                outlookInspector.InvalidateCallButtons();
            }
        }

        /// <summary>
        /// The ribbon's Dial, with the same guard as the command bar buttons.
        /// </summary>
        internal void RibbonCall(string callString, string contactId)
        {
            // The lock makes checking and setting IsCallPlacing one step, so two requests cannot
            // both pass. A request that arrives while IsCallPlacing is true is dropped without
            // notice.
            lock (padlock)
            {
                if (IsCallPlacing == true)
                {
                    return;
                }
                IsCallPlacing = true;
                CallString(callString, contactId);
            }
        }

        internal void RibbonHangUp()
        {
            HangUp();
        }

        internal void RibbonOptions()
        {
            OpenConfig();
        }
    }
}
