/*
 * Shows a borderless, topmost popup for a phone call and links the call to a contact lookup and a
 * journal entry. OpenPopup, SetInprogress, HangingUp, ClosePopup and InvokeSetBounds can be called
 * from any thread, because each re-runs itself on the form's thread through Invoke. OpenPopup
 * looks up the caller and fills the labels. According to settings that CheckConfiguredAction
 * chooses by direction and by intern or extern, it then shows the popup, opens the contact,
 * creates or opens a journal entry and starts the fade timer. SetInprogress records when talking
 * began, and HangingUp uses that time to write the journal duration before it may close the form.
 * Showing takes two steps: SetVisible records the wish, and InvokeSetBounds places the form and
 * makes it visible.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using log4net;
using Cyteren.MS.Outlook.CallHandling.Properties;
using Cyteren.MS.Outlook.CommonOutlook;
using Cyteren.MS.Outlook.Config;
using Cyteren.MS.Outlook.ErrorHandling;
using System.Runtime.InteropServices;

namespace Cyteren.MS.Outlook.CallHandling
{
    public partial class CallPopup : System.Windows.Forms.Form
    {
        #region Enums

        private static readonly ILog log = LogManager.GetLogger(typeof(CallPopup));

        /// <summary>
        /// Each value selects one group of four settings in CheckConfiguredAction: inbound or
        /// outbound, each split into intern and extern.
        /// </summary>
        private enum Action
        {
            OpenPopup,
            OpenContact,
            SaveJournal,
            OpenJournal,
            UpdateJournal
        }

        #endregion

        #region Properties

        /// <summary>
        /// True from the first shown OpenPopup until ClosePopup; a second call arriving while it is
        /// true reuses the visible form instead of opening it again.
        /// </summary>
        private bool _isOpen;

        /// <summary>
        /// Left edge of the popup's resting place, computed once in InitializeObject from the
        /// primary screen and the form size.
        /// </summary>
        public int StartX
        {
            get { return _startX; }
        }

        public int StartY
        {
            get { return _startY; }
        }

        public bool IsOpen
        {
            get { return _isOpen; }
        }

        /// <summary>
        /// True only when the current call is Inbound; it is passed to every journal helper call.
        /// </summary>
        private bool _inBound;

        #endregion

        #region CheckConfiguredAction

        /// <summary>
        /// Returns the configured flag for the given action, chosen by the stored direction and by
        /// whether the call is intern. With no call, or when reading the settings throws, the
        /// result is false. For an unknown direction every action gives false except OpenPopup,
        /// which gives true, so such a call still shows the popup.
        /// </summary>
        private bool CheckConfiguredAction(Action actionToCheckFor)
        {
            try
            {
                if (myPhoneCall == null)
                {
                    log.Warn("CheckConfiguredAction (" + actionToCheckFor + "): myPhoneCall equals NULL. Returning false though.");
                    return false; 
                }

                switch (actionToCheckFor)
                {
                    case Action.OpenContact:
                        switch (myCallBound)
                        {
                            case PhoneCall.CallBounds.Inbound:
                                if (myPhoneCall.IsIntern)
                                {
                                    return ConfigSettings.CurrentSettings.AutoOpenContactInternInbound;
                                }
                                return ConfigSettings.CurrentSettings.AutoOpenContactExternInbound;
                            case PhoneCall.CallBounds.Outbound:
                                if (myPhoneCall.IsIntern)
                                {
                                    return ConfigSettings.CurrentSettings.AutoOpenContactInternOutbound;
                                }
                                return ConfigSettings.CurrentSettings.AutoOpenContactExternOutbound;
                            default:
                                return false;
                        }
                    case Action.OpenJournal:
                        switch (myCallBound)
                        {
                            case PhoneCall.CallBounds.Inbound:
                                if (myPhoneCall.IsIntern)
                                {
                                    return ConfigSettings.CurrentSettings.AutoOpenJournalInternInbound;
                                }
                                return ConfigSettings.CurrentSettings.AutoOpenJournalExternInbound;
                            case PhoneCall.CallBounds.Outbound:
                                if (myPhoneCall.IsIntern)
                                {
                                    return ConfigSettings.CurrentSettings.AutoOpenJournalInternOutbound;
                                }
                                return ConfigSettings.CurrentSettings.AutoOpenJournalExternOutbound;
                            default:
                                return false;
                        }
                    case Action.OpenPopup:
                        switch (myCallBound)
                        {
                            case PhoneCall.CallBounds.Inbound:
                                if (myPhoneCall.IsIntern)
                                {
                                    return ConfigSettings.CurrentSettings.OpenPopupInternInbound;
                                }
                                return ConfigSettings.CurrentSettings.OpenPopupExternInbound;
                            case PhoneCall.CallBounds.Outbound:
                                if (myPhoneCall.IsIntern)
                                {
                                    return ConfigSettings.CurrentSettings.OpenPopupInternOutbound;
                                }
                                return ConfigSettings.CurrentSettings.OpenPopupExternOutbound;
                            default:
                                return true;
                        }
                    case Action.SaveJournal:
                        switch (myCallBound)
                        {
                            case PhoneCall.CallBounds.Inbound:
                                if (myPhoneCall.IsIntern)
                                {
                                    return ConfigSettings.CurrentSettings.AutoSaveJournalInternInbound;
                                }
                                return ConfigSettings.CurrentSettings.AutoSaveJournalExternInbound;
                            case PhoneCall.CallBounds.Outbound:
                                if (myPhoneCall.IsIntern)
                                {
                                    return ConfigSettings.CurrentSettings.AutoSaveJournalInternOutbound;
                                }
                                return ConfigSettings.CurrentSettings.AutoSaveJournalExternOutbound;
                            default:
                                return false;
                        }
                    case Action.UpdateJournal:
                        switch (myCallBound)
                        {
                            case PhoneCall.CallBounds.Inbound:
                                if (myPhoneCall.IsIntern)
                                {
                                    return ConfigSettings.CurrentSettings.AutoUpdateJournalInternInbound;
                                }
                                return ConfigSettings.CurrentSettings.AutoUpdateJournalExternInbound;
                            case PhoneCall.CallBounds.Outbound:
                                if (myPhoneCall.IsIntern)
                                {
                                    return ConfigSettings.CurrentSettings.AutoUpdateJournalInternOutbound;
                                }
                                return ConfigSettings.CurrentSettings.AutoUpdateJournalExternOutbound;
                            default:
                                return false;
                        }
                }
            }
            // this whole thing with this configuration object is certainly a bad idea (at least with session awareness)
            catch(Exception e){
                // The exception is only logged, and the method falls through to return false.
                log.Error("Perhaps an issue due to Terminal Server and use of static / singleton class.", e);
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Holds DateTime's default value until SetInprogress runs; JournalOnHangUp compares
        /// against that default to tell whether talking ever started.
        /// </summary>
        DateTime _startTelephone = new DateTime();

        #region Constructor, CallPopup_FormClosing

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="CallPopup"/>-Klasse.
        /// </summary>
        public CallPopup()
        {
            // Builds the controls, forces a window handle and reads opacity, position and fade
            // time from the settings.
            InitializeObject();            
        }

        private void CallPopup_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        #endregion

        #region Timer

        #region _fadeTimer_Tick

        /// <summary>
        /// The timer is stopped first so it fires once per call, then the popup is only hidden;
        /// ClosePopup still closes the form if the call has already ended.
        /// </summary>
        private void _fadeTimer_Tick(object sender, EventArgs e)
        {
            _fadeTimer.Stop();
            ClosePopup(true);
        }

        #endregion

        #endregion

        #region lblClose_Click

        private void lblClose_Click(object sender, EventArgs e)
        {
            ClosePopup(true);
        }

        #endregion

        #region SetInProgress

        /// <summary>
        /// Marshals to the form's thread and stamps the start of the conversation; the duration in
        /// JournalOnHangUp is measured from this moment.
        /// </summary>
        public void SetInprogress()
        {
            if(this.InvokeRequired) 
            {
                Invoke(new MethodInvoker(SetInprogress));
            } else 
            {
                _startTelephone = DateTime.Now;
            }
        
        }

        #endregion


        #region OpenPopup

        private delegate void OpenPopUpDeleagte(PhoneCall parentCall);

        /// <summary>
        /// Signature used to re-invoke OpenPopup on the form's thread.
        /// </summary>
        private delegate void OpenPopupFromThead(PhoneCall callToShow);

        /// <summary>
        /// Prepares the popup for a call on the form's thread. The order matters: the contact
        /// lookup fills ContactProperties before OpenContact and HandleJournal read it, and the
        /// fade timer starts last.
        /// </summary>
        public void OpenPopup(PhoneCall callToShow)
        {
            try
            {
                if (InvokeRequired)
                {
                    OpenPopupFromThead odp = OpenPopup;

                    Invoke(odp, new object[] { callToShow });
                }
                else
                {
                    myPhoneCall = callToShow;
                    // Direction is copied here because CheckConfiguredAction reads this field, not
                    // the call.
                    myCallBound = myPhoneCall.CallBound;
                    
                    // The previous call's timer is stopped with it, so it cannot hide this call's popup.
                    _fadeTimer.Dispose();
                    _fadeTimer = new Timer();

                    _inBound = callToShow.CallBound == PhoneCall.CallBounds.Inbound;

                    ConfigSettings cSettings = ConfigSettings.CurrentSettings;

                    lblName.Text = Cyteren.MS.Outlook.CommonOutlook.Properties.Resources.Unknown;
                    // Until a contact is found, the name reads as unknown and the second label
                    // shows only the remote number.
                    lblAdditionalInfo.Text = callToShow.NummerGegenstelle;

                    log.Debug("OpenPopup: Try to find Contact...");
                    ContactProperties = Helpers.FindContactByTel(callToShow.NummerGegenstelle, cSettings);

                    if (ContactProperties != null && ContactProperties.Count > 0)
                    {
                        // Builds up to three lines under the name: company, the number's label
                        // framed by dashes, then the number. With a company and a label set, the
                        // text has three lines; with neither, only the number remains.
                        lblName.Text = (ContactProperties["FullName"] != null) ? ContactProperties["FullName"].ToString() : "Ohne Name";
                        lblAdditionalInfo.Text = (ContactProperties["CompanyName"] != null) ? ContactProperties["CompanyName"].ToString() : "";
                        lblAdditionalInfo.Text = lblAdditionalInfo.Text + ((ContactProperties["CompanyName"] != null) ? System.Environment.NewLine : "");
                        lblAdditionalInfo.Text = lblAdditionalInfo.Text + ((ContactProperties["NumberName"] != null) ? "--- " + ContactProperties["NumberName"].ToString() + " ---" + System.Environment.NewLine : "");
                        lblAdditionalInfo.Text = lblAdditionalInfo.Text + callToShow.NummerGegenstelle;
                    }
                    else
                    {
                        // With no match, a fresh table carries only the remote number, which
                        // OpenContact reads as CallerNumber.
                        ContactProperties = new Hashtable();
                        ContactProperties["CallerNumber"] = callToShow.NummerGegenstelle;
                    }

                    if (CheckConfiguredAction(Action.OpenPopup))
                    {
                        // show the popup
                        if (_isOpen) // if the popup is already there, just stay visible
                        {
                            SetVisible = true;
                        }
                        else // popup not open open it as usual
                        {
                            try
                            {
                                SetVisible = true; // make the popup visible
                                // SetVisible stays true, so the next InvokeSetBounds call moves
                                // the form into place and shows it.
                                Visible = false; // do not show the form at the beginning, it shows itself when it gets a new position
                                _isOpen = true;

                            }
                            catch (COMException e)
                            {
                                log.Error("OpenPopup: Error", e);
                                new ErrorDialog(e).ShowDialog();
                            }
                            catch (Exception e)
                            {
                                log.Error("OpenPopup: Error", e);
                            }
                        }
                    }
                    else
                    {
                        if (_isOpen) // no popup, but is open. Probably because it has been opend by another call in a conference. Make it disappear at this moment
                        {
                            SetVisible = false;
                        }
                    }

                    // if open contact is active, open it
                    if (CheckConfiguredAction(Action.OpenContact))
                    {
                        OpenContact();
                    }

                    // A null id is passed here, so each call starts without a journal entry; the
                    // returned id is kept for the hang-up and the picture click.
                    journalID = Helpers.HandleJournal(null, ContactProperties, CheckConfiguredAction(Action.SaveJournal), CheckConfiguredAction(Action.OpenJournal), _inBound); 

                    // FadeTime is in seconds: a value of 5 gives an interval of 5000 ms. With
                    // FadeTime 0 the timer is never started and the popup stays until closed
                    // another way.
                    if (_fadeTimer.Interval > 0 && cSettings.FadeTime > 0)
                    {
                        _fadeTimer.Interval = cSettings.FadeTime * 1000;
                        _fadeTimer.Tick += _fadeTimer_Tick;
                        _fadeTimer.Start();
                    }
                }
            }
            catch (ObjectDisposedException e)
            {
                log.Error("OpenPopup: Error", e);
            }
        }

        #endregion

        #region OnHangUp

        /// <summary>
        /// Writes the call's journal data when the call ends. If saving is configured, the entry is
        /// created or refreshed first and then updated with start time and duration. If updating is
        /// configured and an id exists, the update is also sent, so with both settings on it runs
        /// twice.
        /// </summary>
        private void JournalOnHangUp()
        {
            if (CheckConfiguredAction(Action.SaveJournal))
            {
                journalID = Helpers.HandleJournal(journalID, ContactProperties, CheckConfiguredAction(Action.SaveJournal), false, _inBound);

                // Duration is passed in whole minutes, truncated: a call of 150 seconds gives 2.5
                // minutes and sends 2.
                TimeSpan durationTime = DateTime.Now - _startTelephone;

                // No in-progress stamp means the call was never answered; -1 is then sent instead
                // of a duration.
                if (_startTelephone == new DateTime())
                {
                    Helpers.UpdateJournal(journalID, _startTelephone, -1, _inBound);
                }
                else
                {
                    Helpers.UpdateJournal(journalID, _startTelephone, (int)durationTime.TotalMinutes, _inBound);
                }
            }

            if (CheckConfiguredAction(Action.UpdateJournal) && !string.IsNullOrEmpty(journalID))
            {
                TimeSpan durationTime = DateTime.Now - _startTelephone;

                if (_startTelephone == new DateTime())
                {
                    Helpers.UpdateJournal(journalID, _startTelephone, -1, _inBound);
                }
                else
                {
                    Helpers.UpdateJournal(journalID, _startTelephone, (int)durationTime.TotalMinutes, _inBound);
                }

            }
        }

        #endregion

        #region ClosePopup

        private delegate void ClosePopupDlg(bool hideOnly);

        /// <summary>
        /// With hideOnly false the form is always closed. With hideOnly true it is only hidden,
        /// unless the call is already ending or ended, in which case it is closed as well. Any
        /// exception, including one from a disposed form, is logged and swallowed.
        /// </summary>
        public void ClosePopup(bool hideOnly)
        {
            try
            {
                if (InvokeRequired)
                {
                    ClosePopupDlg cpdlg = ClosePopup;
                    Invoke(cpdlg, new object[] { hideOnly });
                }
                else
                {
                    _isOpen = false;
                    Visible = false;
                    // Clearing SetVisible keeps a later InvokeSetBounds from showing the popup
                    // again.
                    SetVisible = false;

                    if (hideOnly == false)
                    {
                        Close();
                    }
                    else
                    {
                        if (myPhoneCall != null && (myPhoneCall.CallState == PhoneCall.CallStates.Ended || myPhoneCall.CallState == PhoneCall.CallStates.HangingUp))
                        {
                            Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("ClosePopup: Error", e);
            }
        }

        #endregion

        #region lblName_Click

        /// <summary>
        /// Any failure while opening the contact is treated as a blocking modal dialog and shown to
        /// the user as a warning.
        /// </summary>
        private void lblName_Click(object sender, EventArgs e)
        {
            try
            {
                OpenContact();
            }
            catch (Exception ex)
            {
                log.Debug("lblName_Click: Modal dialog is already open", ex);

                MessageBox.Show(Resources.ErrorModal, "CYTEREN MS Outlook Connector", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #endregion

        #region OpenContact

        /// <summary>
        /// Opens the matched contact by its EntryID when one was found, otherwise passes only the
        /// number. CallerNumber is set only in the no-match table built by OpenPopup, so a matched
        /// contact is opened with an empty number.
        /// </summary>
        private void OpenContact()
        {
            string telNumber = String.Empty;

            if (ContactProperties != null)
            {
                if (ContactProperties["CallerNumber"] != null)
                    telNumber = ContactProperties["CallerNumber"].ToString();

                if (ContactProperties["EntryID"] != null)
                {
                    // When EntryID is present, StoreID must be present too, or ToString on its
                    // null value throws. The third argument is true unless the table has a
                    // PublicFolder key.
                    Helpers.OpenContact(ContactProperties["EntryID"].ToString(), telNumber,
                                            (!ContactProperties.Contains("PublicFolder")),
                                            ContactProperties["StoreID"].ToString());
                }
                else
                {
                    Helpers.OpenContact(null, telNumber);
                }
            }
            else
            {
                Helpers.OpenContact(null, telNumber);
            }
        }

        #endregion

        /// <summary>
        /// Result of the last contact lookup, keyed by strings such as FullName, CompanyName,
        /// NumberName, EntryID, StoreID and CallerNumber.
        /// </summary>
        private Hashtable ContactProperties = new Hashtable();
        /// <summary>
        /// Id of the journal entry for the current call; empty until HandleJournal returns one.
        /// </summary>
        private string journalID = string.Empty;
        private Timer _fadeTimer = new Timer();

        #region InitializeObject

        /// <summary>
        /// Builds the form and reads the settings that do not change per call.
        /// </summary>
        private void InitializeObject()
        {
            InitializeComponent();

            // Forcing the handle here lets InvokeRequired and Invoke work from other threads
            // before the form is ever shown.
            CreateHandle();

            ConfigSettings cSettings = ConfigSettings.CurrentSettings;
            // NotifyOpacity is a percentage: 85 becomes an Opacity of 0.85.
            this.Opacity = Math.Round(cSettings.NotifyOpacity / 100.0, 2);

            // Places the form 75 pixels from the bottom and right edges of the primary screen. On
            // a 1080-pixel-high screen with a 100-pixel form, StartY is 1080 - 75 - 100 = 905.
            this._startY = Screen.PrimaryScreen.Bounds.Bottom - 75 - this.Height;
            this._startX = Screen.PrimaryScreen.Bounds.Right - 75 - this.Width;

            if (cSettings.FadeTime > 0)
            {
                this._fadeTimer.Interval = cSettings.FadeTime * 1000;
            }

            this._fadeTimer.Tick += _fadeTimer_Tick;
        }

        #endregion

        private int _startX;
        private int _startY;
        private PhoneCall myPhoneCall;
        /// <summary>
        /// The wanted visibility, set by OpenPopup and ClosePopup; InvokeSetBounds turns it into
        /// the actual Visible state.
        /// </summary>
        internal bool SetVisible;
        private PhoneCall.CallBounds myCallBound;

        #region InvokeSetBounds

        private delegate bool InvokeSetBoundsDlg(int newX, int newY);

        /// <summary>
        /// Moves the popup to the given position and shows it only while SetVisible is true;
        /// otherwise it hides it. The result tells the caller whether the popup is now shown.
        /// </summary>
        internal bool InvokeSetBounds(int newX, int newY)
        {
            if (InvokeRequired)
            {
                InvokeSetBoundsDlg isbd = InvokeSetBounds;
                return (bool) Invoke(isbd, new object[] {newX, newY});
            }
            else
            {
                if (SetVisible)
                {
                    SetBounds(newX, newY, Width, Height);
                    Visible = true;
                    return true;
                }
                else
                {
                    Visible = false;
                    return false;
                }
            }
        }

        #endregion


        private void lblName_MouseLeave(object sender, EventArgs e)
        {
            // Leaving the name restores bold without underline, so the next MouseMove underlines
            // it again.
            lblName.Font = new Font(lblName.Font, FontStyle.Bold);
        }

        private void lblName_MouseHover(object sender, EventArgs e)
        {
            lblName.Font = new Font(lblName.Font, FontStyle.Bold | FontStyle.Underline);
        }

        private void lblName_MouseMove(object sender, MouseEventArgs e)
        {
            // The name is underlined once per visit of the mouse, and the replaced font released.
            if (!lblName.Font.Underline)
            {
                Font oldFont = lblName.Font;
                lblName.Font = new Font(lblName.Font, FontStyle.Bold | FontStyle.Underline);
                oldFont.Dispose();
            }
        }

        /// <summary>
        /// Creates or opens the call's journal entry on demand, with both save and open forced on
        /// whatever the settings say.
        /// </summary>
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty id is turned into null, the same value OpenPopup passes when it has no
                // entry yet.
                if (journalID == "")
                {
                    journalID = null;
                }
                journalID = Helpers.HandleJournal(journalID, ContactProperties, true, true, _inBound);
            }
            catch (Exception ex)
            {
                log.Debug("pictureBox1_Click: Modal dialog is already open", ex);

                MessageBox.Show(Resources.ErrorModal, "CYTEREN MS Outlook Connector", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Called when the call ends: writes the journal on the form's thread and, if CloseOnHangup
        /// is set, closes the form fully rather than just hiding it.
        /// </summary>
        internal void HangingUp()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(HangingUp));
            }
            else
            {
                JournalOnHangUp();
                if (ConfigSettings.CurrentSettings.CloseOnHangup)
                {
                    ClosePopup(false);
                }
            }
        }
    }
}
