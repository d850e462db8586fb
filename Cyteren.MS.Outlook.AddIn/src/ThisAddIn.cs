/*
 * Keeps the toolbar controls for two item windows, a contact inspector set and a second "J" set,
 * next to the main bar controls declared in ThisAddIn_Main.cs. CheckButtonStates sets the call,
 * hang-up and redial controls of all three bars from two inputs: whether the service is connected,
 * and the state of myNotifyIcon.MainCall. Dropdown change handlers turn typed numbers into "type
 * [name]: number" text and store the contact EntryID in Tag. The call buttons pass that Text and
 * Tag to CallString. Every control may be null until its bar exists, so each access is
 * null-checked. A click starts a call only while the IsCallPlacing flag is clear; the flag is
 * checked and set under padlock.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Cyteren.MS.Outlook.CallHandling;
using Cyteren.MS.Outlook.Config;
using Microsoft.Office.Interop.Outlook;
using Missing = System.Reflection.Missing;


using Microsoft.Office.Core;
using Exception = System.Exception;

using Cyteren.MS.Outlook.CommonOutlook;
using Cyteren.MS.Outlook.ErrorHandling;
using Configuration = Cyteren.MS.Outlook.Config.ConfigurationManager;
using UciHelpers = Cyteren.MS.Outlook.Config.Helpers;
using Thread = System.Threading.Thread;
using System.Windows.Forms;
using log4net;
using System.Reflection;

namespace Cyteren.MS.Outlook.AddIn
{
    public partial class ThisAddIn
    {
        /// <summary>
        /// Cleared by Shutdown2003, which ThisAddIn_Shutdown runs after ShutdownCommon.
        /// </summary>
        private Inspectors outlookInspectors;


        /// <summary>
        /// Controls of the first inspector bar. Any of them may be null, and every use below checks
        /// for that. InspectedContact_Write reloads this set's dropdown from InspectedContact.
        /// </summary>
        private CommandBar CyterenInspectorBar;
        private CommandBarButton CyterenInspectorCallButton;
        private CommandBarButton CyterenInspectorHangUpButton;
        private CommandBarComboBox CyterenInspectorDropDownList;
        private CommandBarPopup CyterenInspectorRedialButton;
        private CommandBarButton CyterenInspectorOptionsButton;
        private System.Collections.Generic.List<Microsoft.Office.Core.CommandBarButton> CyterenInspectorRedialList = new System.Collections.Generic.List<Microsoft.Office.Core.CommandBarButton>();


        /// <summary>
        /// Second inspector bar set with the same roles as the first. CheckButtonStates and
        /// ReloadRedialButtons treat it exactly like the first set.
        /// </summary>
        private CommandBar CyterenJInspectorBar;
        private CommandBarButton CyterenJInspectorCallButton;
        private CommandBarButton CyterenJInspectorHangUpButton;
        private CommandBarComboBox CyterenJInspectorDropDownList;
        private CommandBarPopup CyterenJInspectorRedialButton;
        private Microsoft.Office.Core.CommandBarButton CyterenJInspectorOptionsButton;
        private System.Collections.Generic.List<Microsoft.Office.Core.CommandBarButton> CyterenJInspectorRedialList = new System.Collections.Generic.List<Microsoft.Office.Core.CommandBarButton>();

        /// <summary>
        /// Read by InspectedContact_Write, so it must be set before that handler can fire.
        /// </summary>
        private ContactItem InspectedContact;
        private JournalItem InspectedJournal;


        /// <summary>
        /// Only drops the inspectors reference; all other cleanup is done in ShutdownCommon.
        /// </summary>
        private void Shutdown2003()
        {
            outlookInspectors = null;
        }


        /// <summary>
        /// Runs when the inspected contact is written. fillUserProperties updates its
        /// settings-driven properties, and the dropdown is rebuilt so it lists the saved numbers.
        /// Cancel is never set, so the write always goes ahead.
        /// </summary>
        public void InspectedContact_Write(ref bool Cancel)
        {
            Helpers.fillUserProperties(InspectedContact, ConfigSettings.CurrentSettings);
            // With no inspector bar, only the properties are filled.
            if (CyterenInspectorDropDownList != null)
                reloadDropDown(InspectedContact, CyterenInspectorDropDownList);
        }

        /// <summary>
        /// Sets Enabled on the call, hang-up and redial controls of the main, inspector and J bars,
        /// then makes all nine visible. Each property set has its own empty catch, so an exception
        /// from one control does not stop the rest from being updated. Example: connected = true
        /// with MainCall in call_ringing gives call off, hang-up on and redial off.
        /// </summary>
        private void CheckButtonStates(bool connected)
        {
            // Not connected: every control is disabled. IsCallPlacing is cleared so that a later
            // click is not blocked after the service returns.
            if (!connected)
            {
                IsCallPlacing = false;

                if (CyterenCallButton != null)
                {
                    try
                    {
                        CyterenCallButton.Enabled = false;
                    }
                    catch { }
                }
                if (CyterenInspectorCallButton != null)
                {
                    try
                    {
                        CyterenInspectorCallButton.Enabled = false;
                    }
                    catch { }
                }
                if (CyterenJInspectorCallButton != null)
                {
                    try
                    {
                        CyterenJInspectorCallButton.Enabled = false;
                    }
                    catch { }
                }
                if (CyterenJInspectorHangUpButton != null)
                {
                    try
                    {
                        CyterenJInspectorHangUpButton.Enabled = false;
                    }
                    catch { }
                }
                if (CyterenHangUpButton != null)
                {
                    try
                    {
                        CyterenHangUpButton.Enabled = false;
                    }
                    catch { }
                }
                if (CyterenInspectorHangUpButton != null)
                {
                    try
                    {
                        CyterenInspectorHangUpButton.Enabled = false;
                    }
                    catch { }
                }
                if (CyterenRedialButton != null)
                {
                    try
                    {
                        CyterenRedialButton.Enabled = false;
                    }
                    catch { }
                }
                if (CyterenInspectorRedialButton != null)
                {
                    try
                    {
                        CyterenInspectorRedialButton.Enabled = false;
                    }
                    catch { }
                }
                if (CyterenJInspectorRedialButton != null)
                {
                    try
                    {
                        CyterenJInspectorRedialButton.Enabled = false;
                    }
                    catch { }
                }
            }
            else {
                // Idle case: there is no call, or the call is in call_none or
                // call_clearconnection. Call and redial are enabled and hang-up is disabled.
                // IsCallPlacing is cleared here, which allows the next call.
                if (myNotifyIcon.MainCall == null || myNotifyIcon.MainCall.CallState == PhoneCall.CallStates.call_none || myNotifyIcon.MainCall.CallState == PhoneCall.CallStates.call_clearconnection)
                {
                    IsCallPlacing = false;
                    if (CyterenCallButton != null)
                    {
                        try
                        {
                            CyterenCallButton.Enabled = true;
                        }
                        catch { }
                    }
                    if (CyterenInspectorCallButton != null)
                    {
                        try
                        {
                            CyterenInspectorCallButton.Enabled = true;
                        }
                        catch { }
                    }

                    if (CyterenJInspectorCallButton != null)
                    {
                        try
                        {
                            CyterenJInspectorCallButton.Enabled = true;
                        }
                        catch { }
                    }

                    if (CyterenHangUpButton != null)
                    {
                        try
                        {
                            CyterenHangUpButton.Enabled = false;
                        }
                        catch { }
                    }
                    if (CyterenInspectorHangUpButton != null)
                    {
                        try
                        {
                            CyterenInspectorHangUpButton.Enabled = false;
                        }
                        catch { }
                    }

                    if (CyterenJInspectorHangUpButton != null)
                    {
                        try
                        {
                            CyterenJInspectorHangUpButton.Enabled = false;
                        }
                        catch { }
                    }

                    if (CyterenRedialButton != null)
                    {
                        try
                        {
                            CyterenRedialButton.Enabled = true;
                        }
                        catch { }
                    }
                    if (CyterenInspectorRedialButton != null)
                    {
                        try
                        {
                            CyterenInspectorRedialButton.Enabled = true;
                        }
                        catch { }
                    }
                    if (CyterenJInspectorRedialButton != null)
                    {
                        try
                        {
                            CyterenJInspectorRedialButton.Enabled = true;
                        }
                        catch { }
                    }

                }
                else if (myNotifyIcon.MainCall.CallState == PhoneCall.CallStates.call_ringing)
                {
                    // Ringing: only hang-up is enabled. IsCallPlacing is left as it is, so call
                    // clicks stay ignored.
                    if (CyterenCallButton != null)
                    {
                        try
                        {
                            CyterenCallButton.Enabled = false;
                        }
                        catch { }
                    }
                    if (CyterenInspectorCallButton != null)
                    {
                        try
                        {
                            CyterenInspectorCallButton.Enabled = false;
                        }
                        catch { }
                    }

                    if (CyterenJInspectorCallButton != null)
                    {
                        try
                        {
                            CyterenJInspectorCallButton.Enabled = false;
                        }
                        catch { }
                    }

                    if (CyterenHangUpButton != null)
                    {
                        try
                        {
                            CyterenHangUpButton.Enabled = true;
                        }
                        catch { }
                    }
                    if (CyterenInspectorHangUpButton != null)
                    {
                        try
                        {
                            CyterenInspectorHangUpButton.Enabled = true;
                        }
                        catch { }
                    }
                    if (CyterenJInspectorHangUpButton != null)
                    {
                        try
                        {
                            CyterenJInspectorHangUpButton.Enabled = true;
                        }
                        catch { }
                    }

                    if (CyterenRedialButton != null)
                    {
                        try
                        {
                            CyterenRedialButton.Enabled = false;
                        }
                        catch { }
                    }
                    if (CyterenInspectorRedialButton != null)
                    {
                        try
                        {
                            CyterenInspectorRedialButton.Enabled = false;
                        }
                        catch { }
                    }
                    if (CyterenJInspectorRedialButton != null)
                    {
                        try
                        {
                            CyterenJInspectorRedialButton.Enabled = false;
                        }
                        catch { }
                    }
                }
                else
                {
                    // Every other call state gets the same settings as ringing: only hang-up is
                    // enabled.
                    if (CyterenCallButton != null)
                    {
                        try
                        {
                            CyterenCallButton.Enabled = false;
                        }
                        catch { }
                    }
                    if (CyterenInspectorCallButton != null)
                    {
                        try
                        {
                            CyterenInspectorCallButton.Enabled = false;
                        }
                        catch { }
                    }
                    if (CyterenJInspectorCallButton != null)
                    {
                        try
                        {
                            CyterenJInspectorCallButton.Enabled = false;
                        }
                        catch { }
                    }

                    if (CyterenHangUpButton != null)
                    {
                        try
                        {
                            CyterenHangUpButton.Enabled = true;
                        }
                        catch { }
                    }
                    if (CyterenInspectorHangUpButton != null)
                    {
                        try
                        {
                            CyterenInspectorHangUpButton.Enabled = true;
                        }
                        catch { }
                    }
                    if (CyterenJInspectorHangUpButton != null)
                    {
                        try
                        {
                            CyterenJInspectorHangUpButton.Enabled = true;
                        }
                        catch { }
                    }

                    if (CyterenRedialButton != null)
                    {
                        try
                        {
                            CyterenRedialButton.Enabled = false;
                        }
                        catch { }
                    }
                    if (CyterenInspectorRedialButton != null)
                    {
                        try
                        {
                            CyterenInspectorRedialButton.Enabled = false;
                        }
                        catch { }
                    }
                    if (CyterenJInspectorRedialButton != null)
                    {
                        try
                        {
                            CyterenJInspectorRedialButton.Enabled = false;
                        }
                        catch { }
                    }
                }

             }
            // Visibility does not depend on connection or call state; every existing control is
            // shown after each update.
            if (CyterenCallButton != null)
            {
                try
                {
                    CyterenCallButton.Visible = true;
                }
                catch { }
            }
            if (CyterenInspectorCallButton != null)
            {
                try
                {
                    CyterenInspectorCallButton.Visible = true;
                }
                catch { }
            }
            if (CyterenJInspectorCallButton != null)
            {
                try
                {
                    CyterenJInspectorCallButton.Visible = true;
                }
                catch { }
            }
            if (CyterenHangUpButton != null)
            {
                try
                {
                    CyterenHangUpButton.Visible = true;
                }
                catch { }
            }
            if (CyterenInspectorHangUpButton != null)
            {
                try
                {
                    CyterenInspectorHangUpButton.Visible = true;
                }
                catch { }
            }
            if (CyterenJInspectorHangUpButton != null)
            {
                try
                {
                    CyterenJInspectorHangUpButton.Visible = true;
                }
                catch { }
            }

            if (CyterenRedialButton != null)
            {
                try
                {
                    CyterenRedialButton.Visible = true;
                }
                catch { }
            }
            if (CyterenInspectorRedialButton != null)
            {
                try
                {
                    CyterenInspectorRedialButton.Visible = true;
                }
                catch { }
            }
            if (CyterenJInspectorRedialButton != null)
            {
                try
                {
                    CyterenJInspectorRedialButton.Visible = true;
                }
                catch { }
            }
        }

        /// <summary>
        /// Hands each existing redial popup of the three bars to ReloadRedialButton. It is called
        /// after hang-up with no call, state changes, config changes, deleting redial entries and
        /// the redial timer tick.
        /// </summary>
        private void ReloadRedialButtons()
        {
            if (CyterenRedialButton != null)
            {
                ReloadRedialButton(CyterenRedialButton);
            }
            if (CyterenInspectorRedialButton != null)
            {
                ReloadRedialButton(CyterenInspectorRedialButton);
            }
            if (CyterenJInspectorRedialButton != null)
            {
                ReloadRedialButton(CyterenJInspectorRedialButton);
            }

        }


        /// <summary>
        /// Fills a dropdown from the contacts linked to a journal item. It clears the box, then
        /// walks Links from 1 to Count and adds one entry for each number of the first contact
        /// GetContacts returns for each link. If nothing was added, a NoNumber entry is added
        /// instead, so the box is never empty. The first entry is selected.
        /// </summary>
        private void reloadDropDown(JournalItem JournalToGetInfo, CommandBarComboBox TargetBox)
        {

            // Combo box items are 1-based, so removing item 1 until ListCount reaches 0 empties
            // the list.
            while (TargetBox.ListCount > 0)
            {
                TargetBox.RemoveItem(1);
            }

            TargetBox.Tag = ""; //Wird die Id des Kontaktes sein, falls dann tatsächlich gewählt wird.
            ConfigSettings userSettings = ConfigSettings.CurrentSettings;

            for (int i = 1; i <= JournalToGetInfo.Links.Count; i++)
            {
                try
                {
                    // The cast throws when a link is not a contact. The empty catch below then
                    // skips that link, as it does for any other exception while reading it.
                    ContactItem linkedContact = (ContactItem)JournalToGetInfo.Links[i].Item;
                    OutlookContact[] foundOutlookContacts = OutlookContact.GetContacts(linkedContact, userSettings);
                    if (foundOutlookContacts != null)
                    {
                        if (foundOutlookContacts.Length > 0)
                        {
                            string tmpName = foundOutlookContacts[0].FullName;
                            // Only the first found contact is used. Its ContactNumbers value at
                            // [0] and [1] goes into FormatRedialNumbers as one-element arrays, and
                            // element [0] of the result is added.
                            foreach (string key in foundOutlookContacts[0].ContactNumbers.Keys)
                            {

                                TargetBox.AddItem(Helpers.FormatRedialNumbers(new string[] { tmpName }, new string[] { foundOutlookContacts[0].ContactNumbers[key][0] }, new string[] { foundOutlookContacts[0].ContactNumbers[key][1] })[0]);
                                
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            
            // ListIndex 1 selects the first entry. Tag stays "", so a call from this box carries
            // no contact id.
            if (TargetBox.ListCount > 0)
            {
                TargetBox.ListIndex = 1;
            }
            else
            {
                // Placeholder entry used when no link gave a number.
                TargetBox.AddItem(Properties.Resources.NoNumber);
                TargetBox.ListIndex = 1;
            }
            TargetBox.Visible = true;
        }


        /// <summary>
        /// After a number is typed, looks up its contact and rewrites the text as "number type [name]:
        /// number", storing the contact id in Tag. The number is the part after the first ':', or
        /// the whole text when there is none (IndexOf returns -1, so Substring starts at 0).
        /// </summary>
        private void CyterenJInspectorDropDownList_Change(CommandBarComboBox Ctrl)
        {
            // Empty text is ignored. Text already in the "[name]: number" form is parsed again,
            // using the part after its first ':' as the number.
            if (CyterenJInspectorDropDownList.Text != "")
            {
                int pos = CyterenJInspectorDropDownList.Text.IndexOf(':');
                string number = CyterenJInspectorDropDownList.Text.Substring(pos + 1).Trim();
                ConfigSettings userSettings = ConfigSettings.CurrentSettings;
                number = Helpers.FormatNumber(number, userSettings);

                // FindContactByTel returns a Hashtable read through the keys NumberName, FullName
                // and EntryID, or null when no contact has the number. Example: typed text
                // "0301234" that matches a contact becomes "NumberName [FullName]: " followed by
                // the formatted number.
                System.Collections.Hashtable foundContact = Helpers.FindContactByTel(number, userSettings);
                if (foundContact != null)
                {
                    CyterenJInspectorDropDownList.Text = foundContact["NumberName"] + " " + "[" + foundContact["FullName"] + "]" + ": " + number;
                    // The EntryID stored in Tag reaches CallString as contactid when the J call
                    // button is clicked.
                    CyterenJInspectorDropDownList.Tag = foundContact["EntryID"].ToString();
                }
                else
                {
                    // No match: Tag is cleared so the call is not tied to a contact found for
                    // earlier text.
                    CyterenJInspectorDropDownList.Tag = "";
                }

            }

        }



        /// <summary>
        /// The check and set of IsCallPlacing happen under padlock, so a second click is ignored
        /// while a call is being placed. CallString clears the flag on an invalid number or a
        /// failed call. Otherwise CheckButtonStates clears it when the call ends or the service
        /// goes away.
        /// </summary>
        private void CyterenJInspectorCallButton_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            lock (padlock)
            {
                if (IsCallPlacing == true)
                {
                    return;
                }
                IsCallPlacing = true;

                // CallString takes the number after the first ':' of Text and the contact id from
                // Tag (an EntryID or empty).
                CallString(CyterenJInspectorDropDownList.Text, CyterenJInspectorDropDownList.Tag);
            }
        }

        /// <summary>
        /// Same guard as the J call button, using the first inspector bar's dropdown.
        /// </summary>
        private void CyterenInspectorCallButton_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            lock (padlock)
            {

                if (IsCallPlacing == true)
                {
                    return;
                }
                IsCallPlacing = true;

                CallString(CyterenInspectorDropDownList.Text, CyterenInspectorDropDownList.Tag);
            }
        }

        /// <summary>
        /// Same lookup and rewrite as the J dropdown handler, applied to the first inspector bar's
        /// dropdown.
        /// </summary>
        private void CyterenInspectorDropDownList_Change(CommandBarComboBox Ctrl)
        {
            if (CyterenInspectorDropDownList.Text != "")
            {
                int pos = CyterenInspectorDropDownList.Text.IndexOf(':');
                string number = CyterenInspectorDropDownList.Text.Substring(pos + 1).Trim();
                ConfigSettings userSettings = ConfigSettings.CurrentSettings;
                number = Helpers.FormatNumber(number, userSettings);

                System.Collections.Hashtable foundContact = Helpers.FindContactByTel(number, userSettings);
                if (foundContact != null)
                {
                    CyterenInspectorDropDownList.Text = foundContact["NumberName"] + " " + "[" + foundContact["FullName"] + "]" + ": " + number;
                    CyterenInspectorDropDownList.Tag = foundContact["EntryID"].ToString();
                }
                else
                {
                    CyterenInspectorDropDownList.Tag = "";
                }

            }
        }

        /// <summary>
        /// HangUp ends myNotifyIcon.MainCall. When there is no main call it only reloads the redial
        /// buttons.
        /// </summary>
        private void CyterenInspectorHangUpButton_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            HangUp();
        }

    }
}
