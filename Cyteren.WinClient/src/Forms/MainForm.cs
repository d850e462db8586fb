/*
 * Runs the client as a tray icon with a context menu. At construction it loads settings and starts
 * a background thread. That thread builds a UcpManager and subscribes to its events, and the form
 * turns those events into tray icon state, menu item states and balloon tips. Handlers may run off
 * the UI thread, so every method that touches controls first re-enters itself on the UI thread
 * through Invoke. Settings are shared with the manager through m_AppSettings.MainSettings and
 * handed over again after each save. Closing the form disconnects and disposes the manager and
 * then ends the worker thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using jabber.connection.sasl;
using Cyteren.Integration.Uci.V20;
using Cyteren.WinClient.Client;
using Cyteren.WinClient.Logging;
using Cyteren.WinClient.Properties;
using Cyteren.WinClient.Settings;
using Cyteren.WinClient.src.forms;
using Cyteren.WinClient.StateMashine;
using Cyteren.WinClient.UcpImplementation;
using Timer = System.Windows.Forms.Timer;

namespace Cyteren.WinClient.Forms
{
    /// <summary>
    /// Zusammenfassung für MainForm.
    /// </summary>
	public class MainForm : Form
    {
        #region Konstruktor / Destruktor

        public MainForm()
        {
            // The static instance is set before InitializeComponent and Init run, so it is already
            // assigned during the rest of construction.
            instance = this;

            InitializeComponent();

            // Starts the tray in the disconnected state: disconnect hidden, connect shown, call
            // list and quick dial disabled. The handle does not exist yet at this point, so
            // InvokeRequired is false and the method runs directly.
            SetAppIcon(AppIcon.NotConnected);

            // Init rethrows any settings load failure, so an unreadable settings file makes the
            // constructor throw.
            Init();
        }

        #endregion

        #region Felder
        /// <summary>
        /// Connection states passed to SetAppIcon. Only Connected and NotConnected change anything
        /// there.
        /// </summary>
        private enum AppIcon
        {
            NotConnected,
            Connected,
            Connecting
        }

        public class LoginDataArgs
        {
            public string user;
            public string password;
        }

        private delegate bool GetLoginDataCB(LoginDataArgs data);

        private enum Notifiaction
        {
            Fax,
            Call,
            All
        }

        /// <summary>
        /// Only SetAppIcon assigns this. The connect and disconnect clicks read it to decide
        /// whether to act, and ShowSettingsDialog reads it to decide whether to ask about
        /// reconnecting.
        /// </summary>
        private bool m_Connected = false;
        /// <summary>
        /// Guards against dialing again while PlaceCall is still running from the menu click or the
        /// Enter key. It is set before the call and cleared once the menu is hidden.
        /// </summary>
        private bool m_dialing = false;
        /// <summary>
        /// Timeout in milliseconds given to every ShowBalloonTip call made by this form; 5000 is
        /// five seconds.
        /// </summary>
        private static int m_ToolTipShowMSecs = 5000;

        private ApplicationSettings m_AppSettings;
        /// <summary>
        /// Assigned on the worker thread in StartWorkerThread, so it stays null until that thread
        /// has run. SaveAppSettings and ShowSettingsDialog test for null; the menu handlers use it
        /// directly.
        /// </summary>
        private UcpManager _ucpManager;
        private ThreadStart _workerStart;
        /// <summary>
        /// Marked as a background thread in Init, so it does not keep the process alive on its own.
        /// </summary>
        private Thread _worker;
        private AboutDialog m_AboutDialog;
        private SettingsDialog m_SettingsDialog;
        private WebForm m_CallListForm;
        /// <summary>
        /// Keys read from each call-state dictionary, also used as the column headers. Their order
        /// here is the column order of the call list.
        /// </summary>
        private static readonly string[] CallListFields = { "id", "state", "callerNumber", "callerName", "calledNumber", "calledName" };

        /// <summary>
        /// Copied once from SrvSettings.ActivateClientInterface in Init, after the settings are
        /// loaded.
        /// </summary>
        public static bool RegisterTapi = false;
        /// <summary>
        /// Lets only the first non-authentication error after a successful connect show a balloon.
        /// The error handler clears it, and the connected handler sets it again.
        /// </summary>
        private bool _showErrorTip = true;

        internal static MainForm instance;
        #endregion

        #region Methoden
        public delegate void SetDisconnectToolstripMenuItemDelegate(bool b);

        /// <summary>
        /// Enabled and Visible always change together, so the item is hidden whenever it is
        /// disabled. Invoke blocks the calling thread until the UI thread has run the delegate.
        /// </summary>
        public void SetDisconnectToolstripMenuItem(bool b)
        {
            if ( InvokeRequired )
            { //diese Methode muss von dem UI-Thread ausgeführt werden, also an ihn deligieren
                SetDisconnectToolstripMenuItemDelegate cb = new SetDisconnectToolstripMenuItemDelegate(SetDisconnectToolstripMenuItem);
                Invoke(cb, new object[] { b });
                return;
            }
            disconnectToolStripMenuItem.Enabled = b;
            disconnectToolStripMenuItem.Visible = b;
        }
        public delegate void SetConnectToolstripMenuItemDelegate(bool b);
        
        /// <summary>
        /// Same pattern as the disconnect item. SetAppIcon always passes opposite values to the two
        /// items, so only one of them is shown at a time.
        /// </summary>
        public void SetConnectToolstripMenuItem(bool b)
        {
            if (InvokeRequired)
            { //diese Methode muss von dem UI-Thread ausgeführt werden, also an ihn deligieren
                SetConnectToolstripMenuItemDelegate cb = new SetConnectToolstripMenuItemDelegate(SetConnectToolstripMenuItem);
                Invoke(cb, new object[] { b });
                return;
            }
            connectToolStripMenuItem.Enabled = b;
            connectToolStripMenuItem.Visible = b;
        }

        public delegate void SetQuickDialToolstripMenuItemDelegate(bool b);
        
        /// <summary>
        /// Only Enabled changes, so the quick-dial entry stays visible but greyed out while
        /// disconnected.
        /// </summary>
        public void SetQuickDialToolstripMenuItem(bool b)
        {
            if (InvokeRequired)
            { //diese Methode muss von dem UI-Thread ausgeführt werden, also an ihn deligieren
                SetQuickDialToolstripMenuItemDelegate cb = new SetQuickDialToolstripMenuItemDelegate(SetQuickDialToolstripMenuItem);
                Invoke(cb, new object[] { b });
                return;
            }
            quickDialToolStripMenuItem.Enabled = b;
        }

        public delegate void SetCallListToolstripMenuItemDelegate(bool b);
        
        /// <summary>
        /// Like quick dial, the call list entry is only enabled or disabled, never hidden.
        /// </summary>
        public void SetCallListToolstripMenuItem(bool b)
        {
            if (InvokeRequired)
            { //diese Methode muss von dem UI-Thread ausgeführt werden, also an ihn deligieren
                SetCallListToolstripMenuItemDelegate cb = new SetCallListToolstripMenuItemDelegate(SetCallListToolstripMenuItem);
                Invoke(cb, new object[] { b });
                return;
            }
            callListToolStripMenuItem.Enabled = b;
        }

        /// <summary>
        /// Dials the text in the quick-dial box exactly as typed. The other two PlaceCall arguments
        /// are empty strings. An empty box, or a dial already in progress, makes the click do
        /// nothing.
        /// </summary>
        private void destinationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_dialing) { return; }

            if (string.IsNullOrEmpty(quickDialToolStripTextBox.Text))
            {
                return;
            }

            m_dialing = true;
            _ucpManager.PlaceCall(quickDialToolStripTextBox.Text, "", "");

            // The tray menu is hidden only after PlaceCall returns, so it stays open while the
            // call request runs.
            trayContextMenu.Hide();
            m_dialing = false;

        }

        /// <summary>
        /// Ignored until the settings have been loaded. SaveAppSettings then writes the file only
        /// if the settings report Changed; this method does not set that flag itself.
        /// </summary>
        internal void SavePassword(string password)
        {
            if (m_AppSettings.Loaded)
            {
                m_AppSettings.UsrSettings.UserPassword = password;
                SaveAppSettings();
            }
        }
        #endregion

        #region Init Stuff
        /// <summary>
        /// The order matters. The settings object must exist before CreateHandle and
        /// LoadAppSettings. The settings must be loaded before the worker starts, because
        /// StartWorkerThread hands m_AppSettings.MainSettings to the manager.
        /// </summary>
        private void Init()
        {
            m_AboutDialog = new AboutDialog();
            m_SettingsDialog = new SettingsDialog();
            m_AppSettings = new ApplicationSettings();
            // Forces the window handle now. The form is not shown in the taskbar and may never be
            // displayed, yet the Invoke calls made by manager event handlers need a handle to
            // marshal to.
            CreateHandle();
            // LoadAppSettings rethrows on failure, which leaves Init here. The worker thread is
            // then never started and RegisterTapi keeps its default.
            LoadAppSettings();
            RegisterTapi = m_AppSettings.SrvSettings.ActivateClientInterface;

            // The manager is created and started on this thread, not the UI thread. Its events may
            // therefore arrive on other threads, which is why the UI methods use Invoke.
            _workerStart = new ThreadStart(StartWorkerThread);
            _worker = new Thread(_workerStart);
            _worker.IsBackground = true;
            _worker.Name = "UcpManagerThread";
            _worker.Start();


            TransferAppSettings();
        }

        /// <summary>
        /// Every handler is attached before Settings is assigned and Start is called, so no event
        /// raised during Start is missed.
        /// </summary>
        private void StartWorkerThread()
        {
            _ucpManager = new UcpManager();
            _ucpManager.ConnectedEvent += _ucpManager_ConnectedEvent;
            _ucpManager.ErrorEvent += _ucpManager_ErrorEvent;
            _ucpManager.InitializedEvent += _ucpManager_InitializedEvent;
            _ucpManager.ReceivedCallStateEvent += _ucpManager_ReceivedCallStateEvent;
            _ucpManager.ReceivedFaxStateEvent += _ucpManager_ReceivedFaxStateEvent;
            _ucpManager.ReceivedResetEvent += _ucpManager_ReceivedResetEvent;
            _ucpManager.UcpManagerDisposedEvent += _ucpManager_UcpManagerDisposedEvent;
            _ucpManager.Settings = m_AppSettings.MainSettings;
            _ucpManager.Start();
        }

        private void _ucpManager_UcpManagerDisposedEvent(object sender, EventArgs e)
        {
        }

        private void _ucpManager_ReceivedResetEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The state is matched by comparing its string form with the FaxState string, so only exact
        /// names match. Any other value shows nothing. A missing "state" key throws
        /// KeyNotFoundException. All fax notices use the incoming-call title and go through the
        /// FaxNotification switch.
        /// </summary>
        private void _ucpManager_ReceivedFaxStateEvent(object sender, ReceivedFaxStateEventArgs e)
        {
            Dictionary<string, object> faxState = e.FaxState;
            if (faxState["state"].ToString() == FaxState.NoFile)
            {
                ShowBalloonTipFax(m_ToolTipShowMSecs, Resources.Forms_MainForm_IncomingCall_Title,
                                  Resources.FaxState_NoFile, ToolTipIcon.Error);
            }
            if (faxState["state"].ToString() == FaxState.Failed)
            {
                ShowBalloonTipFax(m_ToolTipShowMSecs, Resources.Forms_MainForm_IncomingCall_Title,
                                  Resources.FaxState_Failed, ToolTipIcon.Error);
            }
            // Sent is the only fax state shown with the Info icon. NoFile, Failed, NoAnswer and
            // Busy appear as errors.
            if (faxState["state"].ToString() == FaxState.Sent)
            {
                ShowBalloonTipFax(m_ToolTipShowMSecs, Resources.Forms_MainForm_IncomingCall_Title,
                                  Resources.FaxState_Sent, ToolTipIcon.Info);
            }
            if (faxState["state"].ToString() == FaxState.NoAnswer)
            {
                ShowBalloonTipFax(m_ToolTipShowMSecs, Resources.Forms_MainForm_IncomingCall_Title,
                                  Resources.FaxState_NoAnswer, ToolTipIcon.Error);
            }
            if (faxState["state"].ToString() == FaxState.Busy)
            {
                ShowBalloonTipFax(m_ToolTipShowMSecs, Resources.Forms_MainForm_IncomingCall_Title,
                                  Resources.FaxState_Busy, ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Shows a balloon only when CallNotification is on and the state is Offering. All four
        /// number and name keys must be present and non-null; otherwise the indexer or ToString
        /// throws.
        /// </summary>
        private void _ucpManager_ReceivedCallStateEvent(object sender, ReceivedCallStateEventArgs e)
        {
            if (m_AppSettings.UsrSettings.CallNotification &&
                e.CallState["state"].ToString() == CallState.Offering)
            {
                string callerNr = e.CallState["callerNumber"].ToString();
                string callerName = e.CallState["callerName"].ToString();
                string calledNr = e.CallState["calledNumber"].ToString();
                string calledName = e.CallState["calledName"].ToString();

                StringBuilder callerNrStr = new StringBuilder("");
                // An empty number shows the unknown-number text and the caller name is dropped.
                // For example, callerNumber "0301234" with callerName "Desk" becomes "0301234
                // (Desk)", while an empty number with "Desk" becomes just the unknown-number text.
                if (callerNr == string.Empty )
                {
                    callerNrStr.Append(Resources.Forms_MainForm_UnknownNumber);
                }
                else
                {
                    callerNrStr.Append(callerNr);
                    if (callerName != null && callerName.Length > 0)
                    {// Rufer-Name wird nach %s einsetzen an Rufer-ID angehängt
                        callerNrStr.AppendFormat(" ({0})", callerName);
                    }
                }

                // The format arguments are {0} a line break, {1} the local time, {2} the caller
                // text and {3} the called number. calledName is not passed. ShowBalloonTipCall
                // checks CallNotification again before showing.
                string text = string.Format(Resources.Forms_MainForm_IncomingCall_Text, '\n', DateTime.Now.ToLongTimeString(), callerNrStr, calledNr);
                
                ShowBalloonTipCall(m_ToolTipShowMSecs, Resources.Forms_MainForm_IncomingCall_Title,
                                   text, ToolTipIcon.Info);
            }
        }

        /// <summary>
        /// After initialization the tray shows the disconnected state until a connected event
        /// arrives.
        /// </summary>
        private void _ucpManager_InitializedEvent(object sender, EventArgs e)
        {
            SetAppIcon(AppIcon.NotConnected);
        }

        /// <summary>
        /// Authentication errors always show a balloon. Every other error kind shows one only while
        /// _showErrorTip is set, then clears it. For example, a Network error followed by an Xmpp
        /// error, with no connect between them, shows only the network balloon. Every error, shown
        /// or not, ends in the disconnected state.
        /// </summary>
        private void _ucpManager_ErrorEvent(object sender, StateMashine.ErrorEventArgs e)
        {
            switch (e.ErrorEvents)
            {
                case Errors.LogginPassword:
                    {
                        ShowBalloonTipAuth(m_ToolTipShowMSecs, Resources.Forms_MainForm_TrayIcon_ToolTip_Error,
                                           Resources.Forms_MainForm_AuthenticationFailed_Text, ToolTipIcon.Error);
                    }
                    break;
                default:
                    {
                        if (_showErrorTip)
                        {
                            // Unknown and Xmpp share the connection-broken text. An error value
                            // not listed here shows nothing but still clears _showErrorTip below.
                            switch (e.ErrorEvents)
                            {
                                case Errors.Network:
                                    {
                                        ShowBalloonTipError(m_ToolTipShowMSecs,
                                                            Resources.Forms_MainForm_TrayIcon_ToolTip_Error,
                                                            Resources.Forms_MainForm_NetworkFailureLogin,
                                                            ToolTipIcon.Error);
                                    }
                                    break;
                                case Errors.Reset:
                                    {
                                        ShowBalloonTipError(m_ToolTipShowMSecs,
                                                            Resources.Forms_MainForm_TrayIcon_ToolTip_Error,
                                                            Resources.Forms_MainForm_RceivedReset,
                                                            ToolTipIcon.Error);
                                    }
                                    break;
                                case Errors.Unknown:
                                    {
                                        ShowBalloonTipError(m_ToolTipShowMSecs,
                                                            Resources.Forms_MainForm_TrayIcon_ToolTip_Error,
                                                            Resources.Forms_MainForm_ConnectionBroken,
                                                            ToolTipIcon.Error);
                                    }
                                    break;
                                case Errors.Xmpp:
                                    {
                                        ShowBalloonTipError(m_ToolTipShowMSecs,
                                                            Resources.Forms_MainForm_TrayIcon_ToolTip_Error,
                                                            Resources.Forms_MainForm_ConnectionBroken,
                                                            ToolTipIcon.Error);
                                    }
                                    break;
                            }
                            _showErrorTip = false;
                        }
                    }
                    break;
            }
            SetAppIcon(AppIcon.NotConnected);
        }

        /// <summary>
        /// Connecting switches the menus to the connected set and re-arms the one-time error
        /// balloon.
        /// </summary>
        private void _ucpManager_ConnectedEvent(object sender, EventArgs e)
        {
            SetAppIcon(AppIcon.Connected);
            _showErrorTip = true;
        }

        /// <summary>
        /// Uses the same fax title and FaxNotification switch as the fax-state handler.
        /// </summary>
        private void m_CtrlThread_NoFaxNrEvent(object sender, EventArgs e)
        {
            ShowBalloonTipFax(m_ToolTipShowMSecs, Resources.Forms_MainForm_IncomingCall_Title,
                              Resources.FaxState_NoNumber, ToolTipIcon.Error);
        }

        private void m_CtrlThread_HangupEvent(object sender, ReceivedCallStateEventArgs e)
        {
        }

        private void m_CtrlThread_ConnectedEvent(object sender, ReceivedCallStateEventArgs e)
        {
        }

        private void m_CtrlThread_RingbackEvent(object sender, ReceivedCallStateEventArgs e)
        {
        }

        /// <summary>
        /// Builds the caller text the same way as the call-state handler, but checks
        /// CallNotification only after the four keys have been read. A missing key therefore throws
        /// even when notifications are off.
        /// </summary>
        private void m_CtrlThread_RingingEvent(object sender, ReceivedCallStateEventArgs e)
        {
            string callerNr = e.CallState["callerNumber"].ToString();
            string callerName = e.CallState["callerName"].ToString();
            string calledNr = e.CallState["calledNumber"].ToString();
            string calledName = e.CallState["calledName"].ToString();

            StringBuilder callerNrStr = new StringBuilder("");
            if (callerNr == string.Empty)
            {
                callerNrStr.Append(Resources.Forms_MainForm_UnknownNumber);
            }
            else
            {
                callerNrStr.Append(callerNr);
                if (callerName != null && callerName.Length > 0)
                {// Rufer-Name wird nach %s einsetzen an Rufer-ID angehängt
                    callerNrStr.AppendFormat(" ({0})", callerName);
                }
            }
            if (m_AppSettings.UsrSettings.CallNotification)
            {
                string text = string.Format(Resources.Forms_MainForm_IncomingCall_Text, '\n', 
                                        DateTime.Now.ToLongTimeString(), callerNrStr, calledNr);
                        ShowBalloonTipCall(m_ToolTipShowMSecs, Resources.Forms_MainForm_IncomingCall_Title,
                                text, ToolTipIcon.Info);
            }
        }

        private void m_CtrlThread_ProceedingEvent(object sender, ReceivedCallStateEventArgs e)
        {
        }

        private void m_CtrlThread_IncomingEvent(object sender, ReceivedCallStateEventArgs e)
        {
            string callerNr = e.CallState["callerNumber"].ToString();
            string callerName = e.CallState["callerName"].ToString();
            string calledNr = e.CallState["calledNumber"].ToString();
            string calledName = e.CallState["calledName"].ToString();

            StringBuilder callerNrStr = new StringBuilder("");
            if (callerNr == string.Empty)
            {
                callerNrStr.Append(Resources.Forms_MainForm_UnknownNumber);
            }
            else
            {
                callerNrStr.Append(callerNr);
                if (callerName != null && callerName.Length > 0)
                {// Rufer-Name wird nach %s einsetzen an Rufer-ID angehängt
                    callerNrStr.AppendFormat(" ({0})", callerName);
                }
            }
        }

        /// <summary>
        /// When LoadFromFile returns false, Changed is forced to true so SaveToFile writes a
        /// settings file, and then the welcome dialog opens. Both catch blocks show a message box
        /// and rethrow, so Init and the constructor see the exception. InvalidOperationException
        /// must be caught before Exception, or the general block would take it.
        /// </summary>
        private void LoadAppSettings()
        {
            try
            {
                if (!m_AppSettings.LoadFromFile())
                {
                    m_AppSettings.Changed = true;
                    m_AppSettings.SaveToFile();

                    WelcomeDialog.ShowWelcomeDialog(this);
                }
            }
            catch (InvalidOperationException e)
            {
                // Only the file name of the default settings file is shown here, not its full
                // path.
                string msg = string.Format(Resources.Forms_MainForm_SettingsFileInvalid_Text,
                                           Path.GetFileName(ApplicationSettings.DefaultCfgFile), e.Message);

                MessageBox.Show(msg, Resources.Forms_MainForm_SettingsFileInvalid_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);

                // erneut werfen, da der Aufrufer benachrichtigt werden muss, dass eine Exception eingetreten ist!
                throw;
            }
            catch (Exception e)
            {
                string msg = string.Format(Resources.Forms_MainForm_SettingsLoadError_Text,
                                           Path.GetFileName(ApplicationSettings.DefaultCfgFile), e.Message);
                MessageBox.Show(msg, Resources.Forms_MainForm_SettingsLoadError_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);

                // erneut werfen, da der Aufrufer benachrichtigt werden muss, dass eine Exception eingetreten ist!
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Keeps opening the no-config dialog until both Host and UserName are set, or the user
        /// cancels. After that, only Host decides whether a connect is requested.
        /// </summary>
        private void ConnectToServer()
        {
            while (string.IsNullOrEmpty(SessionSettings.Host) || 
                    string.IsNullOrEmpty(SessionSettings.UserName))
            {
                DialogResult res = NoConfigDialog.ShowNoConfigDialog(this);
                if (res == DialogResult.Cancel)
                {
                    break;
                }
            }
            //after connection settings have been set by the user
            if (!string.IsNullOrEmpty(SessionSettings.Host))
            {
                // The connect item is disabled at once to block a second click. SetAppIcon
                // re-enables it when the manager reports its next state. The wait cursor applies
                // only to this form.
                connectToolStripMenuItem.Enabled = false;
                trayIcon.Text = Resources.Forms_MainForm_TrayIcon_ToolTip_Connecting;
                SetAppIcon(AppIcon.Connecting);
                Cursor = Cursors.WaitCursor;

                _ucpManager.Connect();
            }
        }

        /// <summary>
        /// Disables the item and sets the tooltip before asking the manager to disconnect.
        /// SetAppIcon sets the menu state again on the next state change.
        /// </summary>
        private void DisconnectFromServer()
        {
            disconnectToolStripMenuItem.Enabled = false;
            trayIcon.Text = Resources.Forms_MainForm_TrayIcon_ToolTip_Disconnecting;
            Cursor = Cursors.WaitCursor;

            _ucpManager.Disconnect();
        }

        /// <summary>
        /// A visible dialog is only brought to the front, so a second modal copy is never opened.
        /// </summary>
        private void ShowAboutDialog()
        {
            if (m_AboutDialog.Visible)
            {
                m_AboutDialog.Activate();
            }
            else
            {
                m_AboutDialog.ShowDialog(this);
            }
        }

        private void ShowSettingsDialog()
        {
            ShowSettingsDialog(false);
        }

        /// <summary>
        /// IgnoreReconnect is set on every call, even when the dialog is only brought forward. An
        /// already visible dialog is activated, and optionally switched to the connection tab,
        /// without saving anything. Otherwise the dialog is loaded from MainSettings and shown
        /// modally, and the code below runs once it closes.
        /// </summary>
        internal void ShowSettingsDialog(bool showConnectionTab)
        {
            m_AppSettings.SrvSettings.IgnoreReconnect = true;

            if (m_SettingsDialog.Visible)
            {                
                if (showConnectionTab)
                {
                    m_SettingsDialog.SelectConnectionTab();
                }
                m_SettingsDialog.Activate();
            }
            else
            {
                m_SettingsDialog.LoadSettings(m_AppSettings.MainSettings);
                
                if (showConnectionTab)
                {
                    m_SettingsDialog.SelectConnectionTab();
                }

                DialogResult result = m_SettingsDialog.ShowDialog(this);

                // Saving needs both OK and m_AppSettings.Changed, so closing with OK and no change
                // writes nothing and leaves the connection alone.
                if (result == DialogResult.OK && m_AppSettings.Changed)
                {
                    SaveAppSettings();

                    if (_ucpManager != null)
                    {
                        _ucpManager.FirstStart = true;

                        //only reconnect when configuration is valid for reconnection
                        //must be checked before, since the response depends 
                        //on the user setting, if the client config is currently valid
                        if (m_AppSettings.ReconnectRequired)
                        {
                            // While connected, the user is asked first. Yes updates the session
                            // settings, disconnects and connects again. No leaves both the session
                            // settings and the connection unchanged. While not connected, the
                            // session settings are updated without a connect.
                            if (m_Connected)
                            {
                                result = MessageBox.Show(Resources.Forms_MainForm_ReconnectRequired_Text,
                                                         Resources.Forms_MainForm_ReconnectRequired_Title,
                                                         MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                                if (result == DialogResult.Yes)
                                {
                                    SessionSettings.UpdateSettings();
                                    _ucpManager.Disconnect();
                                    ConnectToServer();
                                }
                            }
                            else
                            {
                                SessionSettings.UpdateSettings();
                            }
                        }
                        else
                        {
                            SessionSettings.UpdateSettings();
                        }
                    }

                    // Reset to true after every accepted change, whichever path was taken above.
                    m_AppSettings.ReconnectRequired = true;
                }
            }
        }

        protected void TransferAppSettings()
        {
        }

        /// <summary>
        /// Writes only when the settings were loaded and report Changed, then hands the new
        /// MainSettings to the manager if it exists. A write failure shows the full settings path
        /// and is not rethrown, unlike a load failure.
        /// </summary>
        internal void SaveAppSettings()
        {
            try
            {
                if (m_AppSettings.Loaded && m_AppSettings.Changed)
                {
                    m_AppSettings.SaveToFile();
                    if (_ucpManager != null)
                    {
                        _ucpManager.Settings = m_AppSettings.MainSettings;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format(Resources.Forms_MainForm_SettingsWriteError_Text,
                                           ApplicationSettings.DefaultCfgFile, e.Message);
                MessageBox.Show(msg, Resources.Forms_MainForm_SettingsWriteError_Title, MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Each balloon kind has its own switch. Errors follow MainSettings.ShowNotifications,
        /// calls follow CallNotification, faxes follow FaxNotification. Authentication failures are
        /// always shown. Balloons are shown on the UI thread, as Mono's NotifyIcon needs.
        /// </summary>
        private void ShowBalloonTipError(int timeout, string title, string text, ToolTipIcon icon)
        {
            if (InvokeRequired)
            {
                // Invoke waits until the UI thread has run the balloon, so the event thread blocks
                // for that time. The same holds for the other three balloon methods.
                Invoke((MethodInvoker)delegate { ShowBalloonTipError(timeout, title, text, icon); });
                return;
            }
            if (m_AppSettings.MainSettings.ShowNotifications)
                trayIcon.ShowBalloonTip(timeout, title, text, icon);
        }

        private void ShowBalloonTipCall(int timeout, string title, string text, ToolTipIcon icon)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)delegate { ShowBalloonTipCall(timeout, title, text, icon); });
                return;
            }
            // Call handlers may have checked CallNotification already; the balloon is gated on it
            // here again.
            if (m_AppSettings.UsrSettings.CallNotification)
                trayIcon.ShowBalloonTip(timeout, title, text, icon);
        }

        private void ShowBalloonTipFax(int timeout, string title, string text, ToolTipIcon icon)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)delegate { ShowBalloonTipFax(timeout, title, text, icon); });
                return;
            }
            if (m_AppSettings.UsrSettings.FaxNotification)
                trayIcon.ShowBalloonTip(timeout, title, text, icon);
        }

        private void ShowBalloonTipAuth(int timeout, string title, string text, ToolTipIcon icon)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)delegate { ShowBalloonTipAuth(timeout, title, text, icon); });
                return;
            }
            // No setting is checked, so authentication failures reach the user even with every
            // notification switched off.
            trayIcon.ShowBalloonTip(timeout, title, text, icon);
        }

        private void OnThreadExceptionSync(Exception e)
        {
            // Closing the form runs MainForm_FormClosed, which shuts down the manager and the
            // worker.
            Close();
        }

        /// <summary>
        /// Both branches use the authentication-failed title. Authentication failures show the
        /// fixed resource text, which is always displayed. Any other exception shows its own
        /// Message and follows the ShowNotifications switch.
        /// </summary>
        private void OnClientExceptionSync(Exception e)
        {
            trayIcon.Text = Resources.Forms_MainForm_TrayIcon_ToolTip_Error;
            string msg = null;
            if (e is AuthenticationFailedException)
            {
                msg =  Resources.Forms_MainForm_AuthenticationFailed_Text;

                ShowBalloonTipAuth(m_ToolTipShowMSecs, Resources.Forms_MainForm_AuthenticationFailed_Title,
                                   msg, ToolTipIcon.Error);
            }
            else
            {
                msg = e.Message;

                ShowBalloonTipError(m_ToolTipShowMSecs, Resources.Forms_MainForm_AuthenticationFailed_Title,
                                    msg, ToolTipIcon.Error);
            }
        }

        #region Ereignisbehandlung

        private void infoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowAboutDialog();
        }

        private void quitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Quit goes through Close, so the same FormClosed cleanup runs as for any other close.
            Close();
        }

        /// <summary>
        /// For left-button presses only, mouse capture is released and a synthesized message is
        /// passed straight into the form's own WndProc.
        /// </summary>
        private void MainForm_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Capture = false;
                Message msg = Message.Create(Handle, 161, new IntPtr(2), IntPtr.Zero);
                WndProc(ref msg);
            }
        }

        /// <summary>
        /// No CloseReason changes anything; every branch breaks, and the cleanup below runs for all
        /// reasons.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            switch (e.CloseReason)
            {
                case CloseReason.None:
                    break;
                case CloseReason.WindowsShutDown:
                    break;
                case CloseReason.MdiFormClosing:
                    break;
                case CloseReason.UserClosing:
                    break;
                case CloseReason.TaskManagerClosing:
                    break;
                case CloseReason.FormOwnerClosing:
                    break;
                case CloseReason.ApplicationExitCall:
                    break;
                default:
                    break;
            }

            // Disconnect is requested before Dispose, and the worker thread is ended last, after
            // the manager is gone.
            _ucpManager.Disconnect();
            _ucpManager.Dispose();

            _worker.Abort();
        }

        /// <summary>
        /// FirstStart is set to true before each manual connect. The click is ignored while
        /// connected.
        /// </summary>
        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!m_Connected)
            {
                _ucpManager.FirstStart = true;
                ConnectToServer();
            }
        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowSettingsDialog();
        }

        /// <summary>
        /// Lists the calls the client holds on the server now, one row each with the fields of its
        /// state. The window is kept and filled again on every click.
        /// </summary>
        private void callListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A form opened with Show is disposed when the user closes it, so a disposed list form
            // is built again from scratch. Six columns of 90 pixels take 540 of the 600-pixel
            // client width.
            if (m_CallListForm == null || m_CallListForm.IsDisposed)
            {
                m_CallListForm = new WebForm();
                m_CallListForm.Text = callListToolStripMenuItem.Text;
                m_CallListForm.ClientSize = new Size(600, 200);
                ListView list = new ListView();
                list.View = View.Details;
                list.Dock = DockStyle.Fill;
                foreach (string field in CallListFields)
                {
                    list.Columns.Add(field, 90);
                }
                m_CallListForm.Controls.Add(list);
            }
            // Relies on the ListView being the first control of the list form, as added above.
            ListView calls = (ListView)m_CallListForm.Controls[0];
            calls.Items.Clear();
            foreach (string callId in _ucpManager.GetCallIds())
            {
                IDictionary<string, object> state = _ucpManager.GetCallState(callId);
                string[] row = new string[CallListFields.Length];
                for (int i = 0; i < row.Length; i++)
                {
                    // A field missing from a call's state gives an empty cell. For example, a
                    // state holding only "id" and "state" fills the first two columns and leaves
                    // four blank. A present key with a null value throws on ToString.
                    row[i] = state.ContainsKey(CallListFields[i]) ? state[CallListFields[i]].ToString() : "";
                }
                calls.Items.Add(new ListViewItem(row));
            }
            m_CallListForm.Show();
            m_CallListForm.Activate();
        }

        private void quickDialToolStripTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (m_dialing) { return; }
            
            // Enter arrives as '\r'; with an empty box it is ignored, as in the menu click. Setting
            // Handled keeps the key from being processed further by the text box.
            if (e.KeyChar == '\r' && !string.IsNullOrEmpty(quickDialToolStripTextBox.Text))  // Eingabetaste gedrückt?
            {
                m_dialing = true;

                // The same dial path as the menu click. The m_dialing guard is set just above and
                // cleared after the menu hides.
                _ucpManager.PlaceCall(quickDialToolStripTextBox.Text, "", "");

                trayContextMenu.Hide();
                m_dialing = false;
                e.Handled = true;       // Ereignis als bearbeitet markieren
            }
        }

        private void trayIcon_DoubleClick(object sender, EventArgs e)
        {
        }

        private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_Connected)
            {
                DisconnectFromServer();
            }
        }


        private void MainForm_Load(object sender, EventArgs e)
        {

        }

        #endregion


        /// <summary>
        /// Connected and NotConnected are the only states that update m_Connected, the menu items,
        /// the tray text and the tray icon. Connecting leaves everything as it is, and
        /// ConnectToServer sets the connecting tooltip itself. All of it runs on the UI thread,
        /// since Mono's NotifyIcon breaks when its icon is set from another thread.
        /// </summary>
        private void SetAppIcon(AppIcon newIcon)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)delegate { SetAppIcon(newIcon); });
                return;
            }
            switch (newIcon)
            {
                case AppIcon.Connected:
                    {
                        m_Connected = true;
                        // These setters run directly here, because SetAppIcon has already moved
                        // onto the UI thread.
                        SetDisconnectToolstripMenuItem(m_Connected);
                        SetConnectToolstripMenuItem(false);
                        SetCallListToolstripMenuItem(true);
                        SetQuickDialToolstripMenuItem(true);
                        trayIcon.Text = Resources.Forms_MainForm_TrayIcon_ToolTip_Connected;
                        trayIcon.Icon = Resources.icon_tray;
                        break;
                    }
                case AppIcon.Connecting:
                    {
                        for (int i = 0; i < 10; i++ )
                        {
                        }
                        break;
                    }
                case AppIcon.NotConnected:
                    // NotConnected reverses every change made for Connected, with its own tooltip
                    // text and icon.
                    m_Connected = false;
                    SetDisconnectToolstripMenuItem(m_Connected);
                    SetConnectToolstripMenuItem(!m_Connected);
                    SetCallListToolstripMenuItem(false);
                    SetQuickDialToolstripMenuItem(false);
                    trayIcon.Text = Resources.Forms_MainForm_TrayIcon_ToolTip_Disconnected;
                    trayIcon.Icon = Resources.Icon_Test;
                    break;
                default:
                    break;
            }
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
		private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip trayContextMenu;
        private System.Windows.Forms.ToolStripMenuItem infoToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem connectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem quickDialToolStripMenuItem;
        private System.Windows.Forms.ToolStripLabel quickDialToolStripLabel;
        private System.Windows.Forms.ToolStripTextBox quickDialToolStripTextBox;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem quitToolStripMenuItem;
        private System.Windows.Forms.NotifyIcon trayIcon;
        private System.Windows.Forms.ToolStripMenuItem callListToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem disconnectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem destinationToolStripMenuItem;



        /// <summary> 
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // trayContextMenu and trayIcon were created with the components container, so
            // disposing it also disposes them and removes the tray icon.
            if (disposing)
            {

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.trayContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.infoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.disconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.callListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.quickDialToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.destinationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.quickDialToolStripTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.quickDialToolStripLabel = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.quitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.trayContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // trayContextMenu
            // 
            this.trayContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.infoToolStripMenuItem,
            this.toolStripSeparator2,
            this.disconnectToolStripMenuItem,
            this.connectToolStripMenuItem,
            this.settingsToolStripMenuItem,
            this.toolStripSeparator3,
            this.callListToolStripMenuItem,
            this.quickDialToolStripMenuItem,
            this.toolStripSeparator1,
            this.quitToolStripMenuItem});
            this.trayContextMenu.Name = "trayContextMenu";
            resources.ApplyResources(this.trayContextMenu, "trayContextMenu");
            // 
            // infoToolStripMenuItem
            // 
            this.infoToolStripMenuItem.Name = "infoToolStripMenuItem";
            resources.ApplyResources(this.infoToolStripMenuItem, "infoToolStripMenuItem");
            this.infoToolStripMenuItem.Click += new System.EventHandler(this.infoToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // disconnectToolStripMenuItem
            // 
            this.disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
            resources.ApplyResources(this.disconnectToolStripMenuItem, "disconnectToolStripMenuItem");
            this.disconnectToolStripMenuItem.Click += new System.EventHandler(this.disconnectToolStripMenuItem_Click);
            // 
            // connectToolStripMenuItem
            // 
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            resources.ApplyResources(this.connectToolStripMenuItem, "connectToolStripMenuItem");
            this.connectToolStripMenuItem.Click += new System.EventHandler(this.connectToolStripMenuItem_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Image = global::Cyteren.WinClient.Properties.Resources.icon_prefs;
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            resources.ApplyResources(this.settingsToolStripMenuItem, "settingsToolStripMenuItem");
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // callListToolStripMenuItem
            // 
            resources.ApplyResources(this.callListToolStripMenuItem, "callListToolStripMenuItem");
            this.callListToolStripMenuItem.Name = "callListToolStripMenuItem";
            this.callListToolStripMenuItem.Click += new System.EventHandler(this.callListToolStripMenuItem_Click);
            // 
            // quickDialToolStripMenuItem
            // 
            this.quickDialToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.destinationToolStripMenuItem,
            this.quickDialToolStripTextBox,
            this.quickDialToolStripLabel});
            resources.ApplyResources(this.quickDialToolStripMenuItem, "quickDialToolStripMenuItem");
            this.quickDialToolStripMenuItem.Image = global::Cyteren.WinClient.Properties.Resources.icon_schnellwahl;
            this.quickDialToolStripMenuItem.Name = "quickDialToolStripMenuItem";
            // 
            // destinationToolStripMenuItem
            // 
            this.destinationToolStripMenuItem.Image = global::Cyteren.WinClient.Properties.Resources.icon_hoerer_gruen;
            this.destinationToolStripMenuItem.Name = "destinationToolStripMenuItem";
            resources.ApplyResources(this.destinationToolStripMenuItem, "destinationToolStripMenuItem");
            this.destinationToolStripMenuItem.Click += new System.EventHandler(this.destinationToolStripMenuItem_Click);
            // 
            // quickDialToolStripTextBox
            // 
            this.quickDialToolStripTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.quickDialToolStripTextBox, "quickDialToolStripTextBox");
            this.quickDialToolStripTextBox.Name = "quickDialToolStripTextBox";
            this.quickDialToolStripTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.quickDialToolStripTextBox_KeyPress);
            // 
            // quickDialToolStripLabel
            // 
            this.quickDialToolStripLabel.Image = global::Cyteren.WinClient.Properties.Resources.icon_hoerer_gruen;
            this.quickDialToolStripLabel.Name = "quickDialToolStripLabel";
            resources.ApplyResources(this.quickDialToolStripLabel, "quickDialToolStripLabel");
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // quitToolStripMenuItem
            // 
            this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
            resources.ApplyResources(this.quitToolStripMenuItem, "quitToolStripMenuItem");
            this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
            // 
            // trayIcon
            // 
            this.trayIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            resources.ApplyResources(this.trayIcon, "trayIcon");
            this.trayIcon.ContextMenuStrip = this.trayContextMenu;
            this.trayIcon.DoubleClick += new System.EventHandler(this.trayIcon_DoubleClick);
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseDown);
            this.trayContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
