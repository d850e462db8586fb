/*
 * Runs the add-in's lifetime and its call placing. The static constructor configures log4net from
 * an embedded resource. InternalStartup wires Startup and Shutdown. Shutdown closes the client and
 * notifier, stops the timer and aborts the background threads. CallString is the one path for
 * dialling from dropdowns, redial items and the notify icon. It parses "type [name]: number" text,
 * rejects incomplete numbers and skips a repeat while the same call is active. It then places the
 * call, records a redial entry and starts RedialListTimer to refresh the redial buttons. Selecting
 * contacts in the explorer refills the main dropdown. Timer and config actions run the contact
 * field fills on background threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Microsoft.Office.Interop.Outlook;

using Microsoft.Office.Core;

using Cyteren.MS.Outlook.CommonOutlook;
using Cyteren.MS.Outlook.ErrorHandling;
using Cyteren.MS.Outlook.Config;
using Cyteren.MS.Outlook.CallHandling;
using Configuration = Cyteren.MS.Outlook.Config.ConfigurationManager;
using Exception = System.Exception;
using UciHelpers = Cyteren.MS.Outlook.Config.Helpers;
using Thread = System.Threading.Thread;
using System.Windows.Forms;
using System.Diagnostics;

using System.IO;
using System.Reflection;

using log4net;

namespace Cyteren.MS.Outlook.AddIn
{
    public partial class ThisAddIn
    {
        /// <summary>
        /// Set by initializeLogging even when configuration failed, because GetLogger runs after
        /// the try/catch.
        /// </summary>
        private static ILog log;
        /// <summary>
        /// Static lock shared by all three call-button handlers. CallString runs inside it when
        /// called from those handlers.
        /// </summary>
        private static readonly object padlock = new object();

        private System.Drawing.Icon HangupImage;
        private System.Drawing.Image OutboundOkImage;
        private System.Drawing.Image InboundOkImage;
        private System.Drawing.Image InboundMissedImage;
        private System.Drawing.Image DialImage;

        /// <summary>
        /// Set by a call button under padlock. It is cleared by CallString on an invalid number or
        /// a failed call, and by CheckButtonStates when disconnected or idle.
        /// </summary>
        private bool IsCallPlacing;
        /// <summary>
        /// While true, clicks on redial list items place no call.
        /// </summary>
        private bool bReloadRedialButtons;
        /// <summary>
        /// Started after each call is placed. Its tick stops it before reloading, so each start
        /// gives exactly one refresh.
        /// </summary>
        private System.Windows.Forms.Timer RedialListTimer;
        private bool contextMenuButtonSet;

        private CommandBarButton CyterenContextCallButton;
        private CommandBar CyterenBar;
        private CommandBarButton CyterenCallButton;
        private CommandBarButton CyterenHangUpButton;
        private CommandBarButton CyterenOptionsButton;
        private CommandBarPopup CyterenRedialButton;
        private CommandBarComboBox CyterenDropDownList;

        private Items ContactItems;
        private Explorer lastExplorer;
        private ContactItem selectedContact;

        /// <summary>
        /// Kept so that ShutdownCommon can abort them. The first is started from the config dialog,
        /// the second from timedAutoUpdateContacts_Tick.
        /// </summary>
        private Thread bgThreadCustomFields;
        private Thread bgThreadEmptyCustomFields;

        private CallHandling.NotifyIcon myNotifyIcon;
        private UciOutlookClient myUciOutlookClient;

        static ThisAddIn()
        {
            initializeLogging("Cyteren.MS.Outlook.AddIn");
        }

        // initializes the logging framework from the embedded log.config of the given default namespace
        private static void initializeLogging(string defaultNamespace)
        {
            try
            {
                // Example: "Cyteren.MS.Outlook.AddIn" gives the resource name
                // "Cyteren.MS.Outlook.AddIn.log.config".
                string res = defaultNamespace + ".log.config";
                Stream resStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(res);
                // A missing resource, or any exception while configuring, is only written to the
                // console and the add-in keeps running.
                if (resStream != null)
                {
                    log4net.Config.XmlConfigurator.Configure(resStream);
                    resStream.Close();
                }
                else
                {
                    Console.WriteLine("Error configuring logging framework:");
                    Console.WriteLine("Embedded resource '" + res + "' not found in assembly '" + Assembly.GetExecutingAssembly().GetName().Name + "'.");
                }
            }
            catch (Exception E)
            {
                Console.WriteLine("Error configuring logging framework:");
                Console.WriteLine(E.ToString());
                /* error loading logger: the appender is not configured */
            }

            log = LogManager.GetLogger(typeof(ThisAddIn));
        }



        

       

        /// <summary>
        /// Uses myNotifyIcon, myUciOutlookClient and RedialListTimer without null checks, so all
        /// three must exist when shutdown runs. Helpers.closing and ShuttingDown are set first. The
        /// client is then closed and the code waits one second before the notifier is closed. Last,
        /// the timer is stopped and both background threads are aborted.
        /// </summary>
        private void ShutdownCommon()
        {


            Helpers.closing = true;
            myNotifyIcon.ShuttingDown = true;
            myUciOutlookClient.Close(); //Close the Outlook.Client
            Thread.Sleep(1000);
            myUciOutlookClient = null;
            myNotifyIcon.CloseNotifier(); //close the NotifyIcon

            myNotifyIcon = null;
            RedialListTimer.Stop();
            RedialListTimer = null;
            if (bgThreadCustomFields != null)
            {
                bgThreadCustomFields.Abort();
            }
            if (bgThreadEmptyCustomFields != null)
            {
                bgThreadEmptyCustomFields.Abort();
            }
            bgThreadEmptyCustomFields=null;
            bgThreadCustomFields = null;
        }

        /// <summary>
        /// Entries are cleared only when the roaming redial file exists, and a failure is shown in
        /// an ErrorDialog. The redial buttons are reloaded in every case, so the bars match the
        /// list.
        /// </summary>
        private void ConfigurationGUI_DeleteAllRedialEntries()
        {
            if (File.Exists(RedialEntries.userAppDataRoamingRedailList))
            {
                try
                {
                    RedialEntries.Clear();
                }
                catch (Exception ex)
                {
                    ErrorDialog errdial = new ErrorDialog(ex);
                    errdial.ShowDialog();
                    errdial = null;
                }
            }
            ReloadRedialButtons();

        }

        

        /// <summary>
        /// Passes true as the parameter of Helpers.FillAllCustomNumberFields. A second run replaces
        /// the reference, and ShutdownCommon aborts only the thread referenced last.
        /// </summary>
        private void ConfigurationGUI_InitializeAllContactsExecute()
        {
            bgThreadCustomFields = new Thread(Helpers.FillAllCustomNumberFields);
            bgThreadCustomFields.Name = "FillAllCustomFields";
            bgThreadCustomFields.Start(true);
        }

        private void HangUp()
        {
            if (myNotifyIcon.MainCall != null)
            {
                myNotifyIcon.MainCall.HangUp();
            }
            else
            {
                ReloadRedialButtons();
            }
        }

        private object missing = System.Type.Missing;

        /// <summary>
        /// Id returned by the last PlaceCall, or the Guid string used after a failure. It is
        /// compared with MainCall.CallId so that the same active call is not placed again.
        /// </summary>
        private string lastCallId = string.Empty;

        /// <summary>
        /// contactid keeps only what follows its first '?', or the whole string when there is none.
        /// The number is the trimmed text after the first ':' of numberToDial, passed through
        /// FormatNumber. Example: "Work [Name]: 0301234" gives number FormatNumber("0301234"),
        /// contact name "Name" and number type "Work".
        /// </summary>
        private void CallString(string numberToDial, string contactid)
        {


            if (!String.IsNullOrEmpty(contactid))
            {
                int tmpPos = contactid.IndexOf('?');
                contactid = contactid.Substring(tmpPos + 1).Trim();
            }
            int pos = numberToDial.IndexOf(':');
            string number = numberToDial.Substring(pos + 1).Trim();
            ConfigSettings userSettings = ConfigSettings.CurrentSettings;
            number = Helpers.FormatNumber(number, userSettings);

            // Rejects a number equal to the country code alone, the country code plus area code,
            // or the formatted form of the fixed literal. IsCallPlacing is cleared so the user can
            // try again.
            if (number == userSettings.CountryCode || number == userSettings.CountryCode + userSettings.AreaCode || number == Helpers.FormatNumber("keinenummer", userSettings))
            {
                MessageBox.Show(Properties.Resources.PleaseEnterCorrectNumber, "CYTEREN MS Outlook Connector", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                IsCallPlacing = false;
                return;
            }

            string tmpContactName = string.Empty;
            string tmpNumberType = string.Empty;


            // Name and type are parsed only when ':' is not the first character and '[' is not at
            // index 0. Substring(0, name_start - 1) drops the character just before '['.
            if (pos > 0)
            {

                int name_start = numberToDial.IndexOf('[');
                int name_end = numberToDial.IndexOf(']');
                if (name_start > 0 && name_end > 0)
                {

                    tmpContactName = numberToDial.Substring(name_start + 1, name_end - name_start - 1).Trim();
                    tmpNumberType = numberToDial.Substring(0, (name_start - 1)).Trim();
                }
            }
            // The call is skipped when the main call is still active (neither call_none nor
            // call_clearconnection) and is the call this method placed last.
            if (myNotifyIcon.MainCall != null && myNotifyIcon.MainCall.CallState != PhoneCall.CallStates.call_none && myNotifyIcon.MainCall.CallState != PhoneCall.CallStates.call_clearconnection && lastCallId == myNotifyIcon.MainCall.CallId)
            {
                return;
            }
            // An empty or null id from PlaceCall means placing failed.
            string callId = myNotifyIcon.PlaceCall(number);
            lastCallId = callId;

            RedailEntry redialEntry = new RedailEntry(number, tmpContactName, tmpNumberType, contactid);
            redialEntry.CallStateEntry = RedailEntry.CallState.CSE_NotConnected;

            if (String.IsNullOrEmpty(callId))
            {
                MessageBox.Show(string.Format(Properties.Resources.CallFailed, number), "CYTEREN MS Outlook Connector", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                IsCallPlacing = false;
                // A failed call still gets a redial entry, with a Guid string as its id instead of
                // an empty one.
                callId = new Guid().ToString();
            }
            redialEntry.Callid = callId;
            // Every attempt that gets this far is saved to the redial list, whether it succeeded
            // or failed.
            RedialEntries.GetInstance().AddItem(redialEntry);
            RedialEntries.SaveRedialList();

            RedialListTimer.Start();
        }

        /// <summary>
        /// Checks the configured phone id against the client's phone ids. The appended "" lets an
        /// empty configured id count as a match. On a match MainPhone is set; otherwise the config
        /// dialog opens when openConfig is true. Button states are refreshed in every case.
        /// </summary>
        private void CheckAndSetPhone(bool openConfig)
        {
            bool anyCorrect = false;

            ConfigSettings userSettings = ConfigSettings.CurrentSettings;
            if (userSettings.UsedPhoneId != null)
            {
                List<string> avPhIds = myUciOutlookClient.GetPhoneIds();
                avPhIds.Add("");
                for (int i = 0; i < avPhIds.Count; i++)
                {
                    if (avPhIds[i] == userSettings.UsedPhoneId)
                    {
                        myNotifyIcon.MainPhone = userSettings.UsedPhoneId;
                        anyCorrect = true;
                        break;
                    }
                }
            }

            if (anyCorrect == false)
            {
                if (openConfig == true)
                {
                    OpenConfig();
                }
            }
            CheckButtonStates(myNotifyIcon.ServiceAvailable);
        }

        private void RedialListTimer_Tick(object sender, EventArgs e)
        {
            // Stopped before reloading, which makes each Start a single delayed refresh.
            RedialListTimer.Stop();
            ReloadRedialButtons();
        }

        private void LoadImages()
        {
            // Loads the icons from the CommonOutlook assembly's manifest resources by fixed names.
            // GetManifestResourceStream returns null for a missing name, and the Bitmap or Icon
            // constructor then throws.
            Stream tmpStream = Assembly.GetAssembly(typeof(ConvertImage)).GetManifestResourceStream("Cyteren.MS.Outlook.CommonOutlook.Resources.anrufen_icon_16x16x32.png");
            DialImage = new Bitmap(tmpStream);
            tmpStream = Assembly.GetAssembly(typeof(ConvertImage)).GetManifestResourceStream("Cyteren.MS.Outlook.CommonOutlook.Resources.icon-ausgehend_16x16.png");
            OutboundOkImage = new Bitmap(tmpStream);
            tmpStream = Assembly.GetAssembly(typeof(ConvertImage)).GetManifestResourceStream("Cyteren.MS.Outlook.CommonOutlook.Resources.icon-eingehend_16x16.png");
            InboundOkImage = new Bitmap(tmpStream);
            tmpStream = Assembly.GetAssembly(typeof(ConvertImage)).GetManifestResourceStream("Cyteren.MS.Outlook.CommonOutlook.Resources.icon-verpasst_16x16.png");
            InboundMissedImage = new Bitmap(tmpStream);
            tmpStream = Assembly.GetAssembly(typeof(ConvertImage)).GetManifestResourceStream("Cyteren.MS.Outlook.CommonOutlook.Resources.auflegen_icon.ico");
            HangupImage = new Icon(tmpStream);
        }

        private void myNotifyIcon_PlaceCallFromHereHandler(string numberToDial)
        {
            // No contact id is passed, and IsCallPlacing is neither checked nor set on this path.
            CallString(numberToDial, null);
        }

        private void GeneralCallHandler_ServiceStateChanged(bool serviceAvailable)
        {
            CheckButtonStates(serviceAvailable);
        }

        private void GeneralCallHandler_CallStateChanged(PhoneCall.CallStates callState)
        {
            // Any change of call state refreshes the buttons as if connected, then reloads the
            // redial lists.
            CheckButtonStates(true);
            ReloadRedialButtons();
        }

        private void OpenConfig()
        {
                log.Debug("OpenConfig: invoked");
                ConfiGui confGuiForm = new ConfiGui();

                log.Debug("OpenConfig: Load Avail Fields...");
                // The localized field list is read from a newly created contact item.
                confGuiForm.LoadAvailFields(Helpers.GetAllContactFieldsLocalized(Application.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olContactItem), false));
                log.Debug("OpenConfig: Load Avail Phones...");
                confGuiForm.LoadAvailPhoneIds(myUciOutlookClient.GetPhoneIds().ToArray());
                log.Debug("OpenConfig: LoadDefaultUserSettings...");
                confGuiForm.LoadConfig();

                confGuiForm.DeleteAllRedialEntries += ConfigurationGUI_DeleteAllRedialEntries;
                confGuiForm.InitializeAllContactsExecute += ConfigurationGUI_InitializeAllContactsExecute;
                confGuiForm.ShowDialog();
                confGuiForm.Dispose();
                confGuiForm = null;
                ReloadRedialButtons();
                // Passing false stops a still-invalid phone from reopening this dialog.
                CheckAndSetPhone(false);
        }

       




        private void CyterenRedialListItem_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            if (!bReloadRedialButtons)
            {
                // Caption supplies the number text and Tag the contact id. This path does not take
                // padlock and does not check IsCallPlacing.
                CallString(Ctrl.Caption, Ctrl.Tag);
            }
        }



        private void CyterenDropDownList_Change(CommandBarComboBox Ctrl)
        {
            string tmpText=CyterenDropDownList.Text;

            // Text containing "]:" is in the "[name]: number" form this handler writes, so it is
            // not looked up again and its Tag is kept.
            if (!String.IsNullOrEmpty(tmpText) && !tmpText.Contains("]:"))
            {

                int pos = tmpText.IndexOf(':');
                string number = tmpText.Substring(pos + 1).Trim();
                ConfigSettings userSettings = ConfigSettings.CurrentSettings;
                number = Helpers.FormatNumber(number, userSettings);

                System.Collections.Hashtable foundContact = Helpers.FindContactByTel(number, userSettings);
                if (foundContact != null)
                {
                    // Writes the same "NumberName [FullName]: number" form as the inspector
                    // handlers.
                    CyterenDropDownList.Text = foundContact["NumberName"] + " " + "[" + foundContact["FullName"] + "]" + ": " + number;
                    CyterenDropDownList.Tag = foundContact["EntryID"].ToString();
                }
                else
                {
                    // No match: Tag is emptied so CallString receives no contact id.
                    CyterenDropDownList.Tag = String.Empty;
                }
            }
        }

        private void CyterenHangUpButton_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            HangUp();
        }

        private void CyterenOptionsButton_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            OpenConfig();
        }

        private void CyterenCallButton_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            lock (padlock)
            {
                if (IsCallPlacing==true)
                {
                    return;
                }
                IsCallPlacing = true;

                CallString(CyterenDropDownList.Text, CyterenDropDownList.Tag);
            }
        }



        private void ThisAddIn_SelectionChange()
        {
            // Reads the selection of the active explorer.
            Selection currentSelection = Application.ActiveExplorer().Selection;
            bool changed = false;
            // When the selection has several contacts the last one wins; items of other types are
            // skipped.
            foreach (ContactItem selectedContactItem in currentSelection.OfType<ContactItem>())
            {
                selectedContact = selectedContactItem;
                changed = true;
            }
            // A selection without contacts leaves the dropdown showing the previous contact.
            if (changed)
            {
                reloadDropDown(selectedContact, CyterenDropDownList);
            }
        }

        public void Items_ItemChange(object Item)
        {
            log.Debug("Items_ItemChange: Raised");
           // Fills the changed item's settings-driven user properties.
           Helpers.fillUserProperties(Item, ConfigSettings.CurrentSettings);
        }

        /// <summary>
        /// Lists every number of every contact GetContacts returns, using the same entry format as
        /// the journal variant. When entries exist, the first is selected and Tag gets the
        /// contact's EntryID if it has one. Otherwise one "&lt;name&gt; HasNoNumber" entry is
        /// added. tmpName holds the last contact's full name, and "" when none was found.
        /// </summary>
        private void reloadDropDown(ContactItem ContactToGetInfo, CommandBarComboBox TargetBox)
        {
            while (TargetBox.ListCount > 0)
            {
                TargetBox.RemoveItem(1);
            }

            TargetBox.Tag = ""; //Wird die Id des Kontaktes sein, falls dann tatsächlich gewählt wird.
            ConfigSettings userSettings = Config.ConfigSettings.CurrentSettings;
            OutlookContact[] foundOutlookContacts = OutlookContact.GetContacts(ContactToGetInfo, userSettings);

            string tmpName = "";
            for (int j = 0; j < foundOutlookContacts.Length; j++)
            {
                tmpName = foundOutlookContacts[j].FullName;
                foreach (string key in foundOutlookContacts[j].ContactNumbers.Keys)
                {

                    TargetBox.AddItem(Helpers.FormatRedialNumbers(new string[] { tmpName }, new string[] { foundOutlookContacts[j].ContactNumbers[key][0] }, new string[] { foundOutlookContacts[j].ContactNumbers[key][1] })[0], Missing.Value);
                }
            }
            if (TargetBox.ListCount > 0)
            {
                TargetBox.ListIndex = 1;
                if (!String.IsNullOrEmpty(ContactToGetInfo.EntryID))
                {
                    TargetBox.Tag = ContactToGetInfo.EntryID;
                }
            }
            else
            {
                TargetBox.AddItem(tmpName + " "+Properties.Resources.HasNoNumber, Missing.Value);
                TargetBox.ListIndex = 1;
            }
            TargetBox.Visible = true;
        }


        /// <summary>
        /// Starts Helpers.FillEmptyCustomNumberFields at lowest priority, but only when no earlier
        /// fill thread exists or the earlier one is Stopped. A thread still running means this tick
        /// starts nothing.
        /// </summary>
        private void timedAutoUpdateContacts_Tick(object sender, System.EventArgs e)
        {
            bool bUpdateEmptyFields = false;
            if (bgThreadEmptyCustomFields != null)
            {
                if (bgThreadEmptyCustomFields.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    try
                    {
                        // Aborting a stopped thread is wrapped, and any exception is ignored
                        // before the reference is dropped.
                        bgThreadEmptyCustomFields.Abort();
                    }
                    catch
                    {
                    }
                    bgThreadEmptyCustomFields = null;
                    bUpdateEmptyFields = true;
                }
            }
            else
            {
                bUpdateEmptyFields = true;
            }

            if (bUpdateEmptyFields)
            {
                bgThreadEmptyCustomFields = new System.Threading.Thread(Helpers.FillEmptyCustomNumberFields);
                bgThreadEmptyCustomFields.Priority = System.Threading.ThreadPriority.Lowest;
                bgThreadEmptyCustomFields.Name = "UpdateAllModifiedContacts";
                bgThreadEmptyCustomFields.Start();
            }
        }

       

        /// <summary>
        /// Hides the first command bar of the active explorer whose Name or NameLocal is "CYTEREN".
        /// The index and names of each bar checked on the way are logged.
        /// </summary>
        public void CloseCommandBar()
        {
            CommandBars commandBars = Application.ActiveExplorer().CommandBars;
            int i = 0;
            foreach (CommandBar commandBar in commandBars)
            {
                log.DebugFormat("CloseCommandBar: {0}: {1} {2}", i++, commandBar.Name, commandBar.NameLocal);
                if (commandBar.Name == "CYTEREN" || commandBar.NameLocal=="CYTEREN")
                {
                    commandBar.Visible = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Startup2003 runs before StartupCommon. Any exception is logged and shown in an
        /// ErrorDialog, and the add-in stays loaded.
        /// </summary>
        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            try
            {
                Startup2003();

                StartupCommon(); //Startup in both versions of Outlook is the same
            }
            catch (Exception ex)
            {
                log.Error("ThisAddIn_Startup: Error", ex);
                ErrorDialog errdial = new ErrorDialog(ex);
                errdial.ShowDialog();
                errdial = null;
            }
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            // Common cleanup runs before Shutdown2003.
            ShutdownCommon(); //Shutdown in both versions of Outlook is the same
            Shutdown2003(); //Shutdown for Outlook 2003
        }

        #region VSTO generiert

        /// <summary>
        /// Die vom Designer untersttzte Methode darf nicht mit dem Code-Editor modifiziert werden.
        /// </summary>
        private void InternalStartup()
        {
            // FinishInitialization calls this before OnStartup, so the Startup handler is attached
            // before the event is raised.
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
