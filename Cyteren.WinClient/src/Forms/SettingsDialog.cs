/*
 * Edits a MainSettings object and the server and user settings reached through it. LoadSettings
 * has to run first. It keeps the three settings references and copies their values into the
 * controls, with m_Loading raised so the save-password and encryption handlers stay quiet while
 * the boxes are set. On OK, buttonOK_Click runs CheckValues, which reports the first problem in a
 * message box. Only when that passes does it call ApplySettings, which writes every control back
 * through the same references, and then close with DialogResult.OK. The Cancel button carries
 * DialogResult.Cancel, so it ends the dialog without ApplySettings.
 */
namespace Cyteren.WinClient.Forms
{
    #region Using Directives

    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Resources;
    using System.Globalization;
    using Settings;
    using Cyteren.WinClient.Properties;

    #endregion Using Directives

    /// <summary>
    /// Dialog containing the settings tab control.
    /// </summary>
    public class SettingsDialog : Form
    {
        #region Fields/Properties

        /// <summary>
        /// Set only while LoadSettings copies values into the controls, so the save-password
        /// warning in chkBoxSavePW_CheckedChanged is not shown for values that were already stored
        /// and chkBoxEncryption_CheckedChanged keeps the stored port.
        /// </summary>
        private bool m_Loading;

        /// <summary>
        /// Filled from the MainSettings passed to LoadSettings, and written back through by
        /// ApplySettings. ApplySettings has no check of its own, so LoadSettings must have run
        /// before OK can be clicked.
        /// </summary>
        private ServerSettings m_ServerSettings;
        private UserSettings m_UserSettings;

        /// <summary>
        /// Kept only because ShowNotifications lives on MainSettings itself, while the other flags
        /// live on the user settings.
        /// </summary>
        private MainSettings m_MainSettings;

        /// <summary>
        /// Owns the balloon tool tips created in InitializeComponent, and Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.TabPage tabPageGeneral;
        private System.Windows.Forms.CheckBox chkAutoStartFolder;
        private System.Windows.Forms.CheckBox chkBoxShowNotifications;
        private System.Windows.Forms.TabControl tabCtrlSettings;
        private System.Windows.Forms.TabPage tabPageConnection;
        private System.Windows.Forms.TextBox txtBoxNetworkHost;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtBoxServerPort;
        private System.Windows.Forms.CheckBox chkBoxEncryption;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkBoxAutoConnect;
        private System.Windows.Forms.CheckBox chkBoxSavePW;
        private System.Windows.Forms.TextBox txtBoxUserPW;
        private System.Windows.Forms.TextBox txtBoxUserName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox chkAutoReconnect;
        private System.Windows.Forms.GroupBox grpSysNotification;
        private System.Windows.Forms.CheckBox chkFaxNotification;
        private System.Windows.Forms.CheckBox chkCallNotification;
        private System.Windows.Forms.CheckBox chkCommitRequired;
        private System.Windows.Forms.CheckBox chkParseNumber;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ToolTip toolTips;

        #endregion Fields/Properties

        #region Init

        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsDialog()
        {
            this.InitializeComponent();
            // Has to follow InitializeComponent, which sets Icon to null.
            this.Icon = Resources.icon_cyteren;
        }

        #endregion Init

        /// <summary>
        /// Makes connection tab the selected tab and focuses the
        /// network adress textbox.
        /// </summary>
        public void SelectConnectionTab()
        {
            // The tab is selected first because a text box on a page that is not shown cannot take
            // focus.
            this.tabCtrlSettings.SelectedTab = this.tabPageConnection;
            this.txtBoxNetworkHost.Focus();
        }

        /// <summary>
        /// Copy settings to dialog.
        /// </summary>
        /// <remarks>
        ///	<para>
        ///		Load an ServerSettings object into form
        ///		and fill GUI elements with it.
        ///	</para>
        /// </remarks>
        /// <param name="mainSettings">MainSettings object to copy.</param>
        public void LoadSettings(MainSettings mainSettings)
        {
            // Raised before any checkbox is set, because setting chkBoxSavePW.Checked below raises
            // its CheckedChanged handler.
            this.m_Loading = true;
            // All three references are stored before any control is touched, so handlers raised by
            // the assignments below already see them.
            this.m_MainSettings = mainSettings;
            this.m_UserSettings = mainSettings.userSett;
            this.m_ServerSettings = mainSettings.serverSett;
            // start connection grp
            this.chkBoxAutoConnect.Checked = this.m_ServerSettings.AutoConnect;
            // The port is written before the encryption box is set. The encryption handler returns
            // early under m_Loading, so this stored value survives even when the box becomes
            // checked.
            this.txtBoxServerPort.Text = this.m_ServerSettings.ServerPort.ToString();
            // A null host is shown as an empty box; ApplySettings turns an empty box back into
            // null.
            if (this.m_ServerSettings.NetworkHost == null)
            {
                this.txtBoxNetworkHost.Text = "";
            }
            else
            {
                this.txtBoxNetworkHost.Text = this.m_ServerSettings.NetworkHost;
            }

            // Both SSL and TLS show as checked, but ApplySettings writes TLS for a checked box, so
            // a stored SSL is saved back as TLS.
            this.chkBoxEncryption.Checked = this.m_ServerSettings.EncryptMode == ServerSettings.EncryptionMode.SSL ||
				this.m_ServerSettings.EncryptMode == ServerSettings.EncryptionMode.TLS;
            // end connection grp
            this.txtBoxUserName.Text = this.m_UserSettings.UserName;
            // A null password means none is saved. An empty string still counts as saved and
            // checks the box.
            if (this.m_UserSettings.UserPassword != null)
            {
                // Checked starts out false, so setting it true raises chkBoxSavePW_CheckedChanged.
                // That handler skips the warning under m_Loading but still enables the password
                // box. When no password is stored, the box is left as it was.
                this.chkBoxSavePW.Checked = true;
                this.txtBoxUserPW.Text = this.m_UserSettings.UserPassword;
            }

            // The remaining flags are plain copies, and ApplySettings writes each one back to the
            // same object it came from.
            this.chkBoxShowNotifications.Checked = this.m_MainSettings.ShowNotifications;
            this.chkAutoReconnect.Checked = this.m_UserSettings.AutoReconnect;
            this.chkCallNotification.Checked = this.m_UserSettings.CallNotification;
            this.chkFaxNotification.Checked = this.m_UserSettings.FaxNotification;
            this.chkAutoStartFolder.Checked = this.m_UserSettings.AutoStartFolder;

            // The two fax options in the second group box on the general tab.
            this.chkParseNumber.Checked = this.m_UserSettings.FaxParseNumber;
            this.chkCommitRequired.Checked = this.m_UserSettings.FaxCommitRequired;

            // Cleared only after every control is filled, so later user clicks on the
            // save-password box show the warning again.
            this.m_Loading = false;
        }

        /// <summary>
        /// Copy settings to settings object.
        /// </summary>
        /// <remarks>
        ///	<para>
        ///		This is a copy methode. The settings from dialog
        ///		GUI elements are copied into ServerSettings object.
        ///	</para>
        /// </remarks>
        public void ApplySettings()
        {
            // Copies every control back without validating any of them. Reaching this through
            // buttonOK_Click guarantees CheckValues passed first.
            this.m_ServerSettings.AutoConnect = this.chkBoxAutoConnect.Checked;
            // Convert.ToInt32 throws on text that is not a number, so this relies on CheckValues
            // having passed first, as buttonOK_Click does.
            this.m_ServerSettings.ServerPort = Convert.ToInt32(this.txtBoxServerPort.Text);
            // Mirrors LoadSettings, where an empty box came from a null host. Through the OK path
            // CheckValues has already rejected an empty host, so null is stored only when this
            // method is called directly. Text made of spaces passes the length check and is stored
            // as typed.
            if (this.txtBoxNetworkHost.Text == string.Empty)
            {
                this.m_ServerSettings.NetworkHost = null;
            }
            else
            {
                this.m_ServerSettings.NetworkHost = this.txtBoxNetworkHost.Text;
            }

            // A checked box always maps to TLS and an unchecked one to None; no other mode is
            // produced here.
            if (this.chkBoxEncryption.Checked)
            {
                this.m_ServerSettings.EncryptMode = ServerSettings.EncryptionMode.TLS;
            }
            else
            {
                this.m_ServerSettings.EncryptMode = ServerSettings.EncryptionMode.None;
            }

            // Stored as typed. CheckValues only rejects an empty name, so surrounding spaces are
            // kept.
            this.m_UserSettings.UserName = this.txtBoxUserName.Text;
            // When the box is unchecked, the stored password is cleared to null even if the text
            // box still holds text.
            if (this.chkBoxSavePW.Checked)
            {
                this.m_UserSettings.UserPassword = this.txtBoxUserPW.Text;
            }
            else
            {
                this.m_UserSettings.UserPassword = null;
            }

            // Plain copies, field for field, matching the assignments at the end of LoadSettings.
            this.m_MainSettings.ShowNotifications = this.chkBoxShowNotifications.Checked;
            this.m_UserSettings.AutoReconnect = this.chkAutoReconnect.Checked;
            this.m_UserSettings.CallNotification = this.chkCallNotification.Checked;
            this.m_UserSettings.FaxNotification = this.chkFaxNotification.Checked;
            this.m_UserSettings.AutoStartFolder = this.chkAutoStartFolder.Checked;

            this.m_UserSettings.FaxCommitRequired = this.chkCommitRequired.Checked;
            this.m_UserSettings.FaxParseNumber = this.chkParseNumber.Checked;
        }

        /// <summary>
        /// Check settings GUI values.
        /// </summary>
        /// <returns>TRUE if settings are OK.</returns>
        /// <returns>FALSE if settings are not OK.</returns>
        public bool CheckValues()
        {
            // Holds the message of whichever check fails; it becomes the text of the thrown
            // FormatException.
            string strMsg = "";
            // Starts as true so that every exception path returns false; only the end of the try
            // block clears it.
            bool error = true;
            try
            {
                // Checks run in order: host, then login name, then port. Only the first failure is
                // reported.
                if (this.txtBoxNetworkHost.Text.Length == 0)
                {
                    // Each message is the field-specific resource text, a line break, then the
                    // shared request to repeat the action.
                    strMsg = Resources.Forms_SettingsDialog_Invalid_ServerAddress + "\n" +
                        Resources.Forms_SettingsDialog_RepeatAction;
                    // Thrown instead of returning, so all failures reach the same catch and
                    // message box path as the parse errors below.
                    throw new FormatException(strMsg);
                }

                if (this.txtBoxUserName.Text.Length == 0)
                {
                    strMsg = Resources.Forms_SettingsDialog_Invalid_LoginId + "\n" +
                        Resources.Forms_SettingsDialog_RepeatAction;
                    throw new FormatException(strMsg);
                }

                // Non-numeric or empty text throws FormatException, and values outside the Int32
                // range throw OverflowException. Both are caught below and their framework message
                // is shown.
                int nPort = Convert.ToInt32(this.txtBoxServerPort.Text);
                // Only 1 to 32766 is accepted. For example, "5222" passes, while "0" and "32767"
                // fail.
                if ((nPort <= 0) || (nPort >= 32767))
                {
                    strMsg = Resources.Forms_SettingsDialog_Invalid_ServerPort + "\n" +
                        Resources.Forms_SettingsDialog_RepeatAction;
                    throw new FormatException(strMsg);
                }

                // Reached only when all three checks pass; an exception anywhere above skips it
                // and leaves error true.
                error = false;
            }
            catch (FormatException exc)
            {
                // Catches both the FormatExceptions thrown above, carrying the resource messages,
                // and the one Convert.ToInt32 raises for text such as "abc" or an empty box.
                MessageBox.Show(exc.Message,
                                Resources.Forms_SettingsDialog_Invalid_Title,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
            catch (OverflowException exc)
            {
                // Raised by Convert.ToInt32 for digits beyond the Int32 range, for example
                // "99999999999". The port range check never sees such values.
                MessageBox.Show(exc.Message,
                                Resources.Forms_SettingsDialog_Invalid_Title,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
            catch (Exception exception)
            {
                // Any other exception is also shown to the user rather than escaping, and the
                // method still returns false.
                MessageBox.Show(exception.Message,
                                Resources.Forms_SettingsDialog_Invalid_Title,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            // The flag is inverted, so true means every check passed.
            return !error;
        }

        #region GUI-Events

        /// <summary>
        /// Also runs when Enter is pressed, because InitializeComponent makes buttonOK the form's
        /// AcceptButton.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // If validation fails, the message box has already been shown and the dialog stays
            // open with the settings object unchanged.
            if (this.CheckValues())
            {
                // Must come after CheckValues, because ApplySettings parses the port without
                // handling errors.
                this.ApplySettings();
                // Lets the caller see OK as the result. Cancel instead yields DialogResult.Cancel
                // with the settings untouched.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Raised both by user clicks and by the assignment in LoadSettings. m_Loading tells the
        /// two apart.
        /// </summary>
        private void chkBoxSavePW_CheckedChanged(object sender, EventArgs e)
        {
            // While LoadSettings is running, the prompt is skipped. Unchecking never prompts.
            if (!this.m_Loading && this.chkBoxSavePW.Checked)
            {
                // show alert -> unencrypted password is saved, ok?
                DialogResult dialogResult = MessageBox.Show(
                    Resources.Forms_SettingsDialog_SavePassword_Text,
                    Resources.Forms_SettingsDialog_SavePassowrd_Title,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);

                // Setting Checked to false raises this handler again. The box is then unchecked,
                // so no prompt appears and the password box is disabled.
                if (dialogResult == DialogResult.No)
                {
                    // use does not want to save password
                    this.chkBoxSavePW.Checked = false;
                }
            }

            // Runs on every path, including during loading, so the password box is enabled exactly
            // when saving is on.
            this.txtBoxUserPW.Enabled = this.chkBoxSavePW.Checked;
        }

        /// <summary>
        /// Raised when LoadSettings sets the box, and on every user toggle.
        /// </summary>
        private void chkBoxEncryption_CheckedChanged(object sender, EventArgs e)
        {
            // Read before the loading check, but only used after it. During LoadSettings the port
            // text stays as loaded.
            bool encrypt = this.chkBoxEncryption.Checked;
            if (this.m_Loading)
            {
                return;
            }
            if (encrypt)
            {
                // Every toggle by the user overwrites whatever port is in the box. 5223 is used
                // with encryption and 5222 without. InvariantCulture keeps the digits in the form
                // Convert.ToInt32 parses.
                this.txtBoxServerPort.Text = 5223.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                this.txtBoxServerPort.Text = 5222.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Attached to the host box's TextChanged in InitializeComponent and does nothing. The host
        /// is checked only in CheckValues.
        /// </summary>
        private void txtBoxNetworkHost_TextChanged(object sender, EventArgs e)
        {
        }

        private void chkBoxAutoConnect_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void label3_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Attached to the port box's TextChanged and does nothing. It also fires when LoadSettings
        /// or the encryption handler rewrites the port.
        /// </summary>
        private void txtBoxServerPort_TextChanged(object sender, EventArgs e)
        {
        }

        private void txtBoxClientCert_TextChanged(object sender, EventArgs e)
        {
        }

        private void lblClientCert_Click(object sender, EventArgs e)
        {
        }

        private void label2_Click(object sender, EventArgs e)
        {
        }

        private void chkAutoReconnect_CheckedChanged(object sender, EventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container holds the tool tips, so it is disposed here along with the
            // form.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            // Runs for both values of disposing, so the base form always releases its own
            // resources.
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsDialog));
            this.buttonCancel = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.buttonOK = new System.Windows.Forms.Button();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkCommitRequired = new System.Windows.Forms.CheckBox();
            this.chkParseNumber = new System.Windows.Forms.CheckBox();
            this.grpSysNotification = new System.Windows.Forms.GroupBox();
            this.chkFaxNotification = new System.Windows.Forms.CheckBox();
            this.chkCallNotification = new System.Windows.Forms.CheckBox();
            this.chkBoxShowNotifications = new System.Windows.Forms.CheckBox();
            this.chkAutoStartFolder = new System.Windows.Forms.CheckBox();
            this.tabCtrlSettings = new System.Windows.Forms.TabControl();
            this.tabPageConnection = new System.Windows.Forms.TabPage();
            this.chkBoxSavePW = new System.Windows.Forms.CheckBox();
            this.chkAutoReconnect = new System.Windows.Forms.CheckBox();
            this.txtBoxUserPW = new System.Windows.Forms.TextBox();
            this.txtBoxNetworkHost = new System.Windows.Forms.TextBox();
            this.chkBoxAutoConnect = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtBoxUserName = new System.Windows.Forms.TextBox();
            this.txtBoxServerPort = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.chkBoxEncryption = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.tabPageGeneral.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.grpSysNotification.SuspendLayout();
            this.tabCtrlSettings.SuspendLayout();
            this.tabPageConnection.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleDescription = null;
            this.buttonCancel.AccessibleName = null;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.BackgroundImage = null;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Font = null;
            this.buttonCancel.Name = "buttonCancel";
            this.toolTips.SetToolTip(this.buttonCancel, resources.GetString("buttonCancel.ToolTip"));
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // openFileDialog
            // 
            this.openFileDialog.AddExtension = false;
            this.openFileDialog.FileName = "client.cer";
            resources.ApplyResources(this.openFileDialog, "openFileDialog");
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleDescription = null;
            this.buttonOK.AccessibleName = null;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.BackgroundImage = null;
            this.buttonOK.Font = null;
            this.buttonOK.Name = "buttonOK";
            this.toolTips.SetToolTip(this.buttonOK, resources.GetString("buttonOK.ToolTip"));
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.AccessibleDescription = null;
            this.tabPageGeneral.AccessibleName = null;
            resources.ApplyResources(this.tabPageGeneral, "tabPageGeneral");
            this.tabPageGeneral.BackgroundImage = null;
            this.tabPageGeneral.Controls.Add(this.groupBox1);
            this.tabPageGeneral.Controls.Add(this.grpSysNotification);
            this.tabPageGeneral.Controls.Add(this.chkAutoStartFolder);
            this.tabPageGeneral.Font = null;
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.toolTips.SetToolTip(this.tabPageGeneral, resources.GetString("tabPageGeneral.ToolTip"));
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.groupBox1.Controls.Add(this.chkCommitRequired);
            this.groupBox1.Controls.Add(this.chkParseNumber);
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            this.toolTips.SetToolTip(this.groupBox1, resources.GetString("groupBox1.ToolTip"));
            // 
            // chkCommitRequired
            // 
            this.chkCommitRequired.AccessibleDescription = null;
            this.chkCommitRequired.AccessibleName = null;
            resources.ApplyResources(this.chkCommitRequired, "chkCommitRequired");
            this.chkCommitRequired.BackgroundImage = null;
            this.chkCommitRequired.Font = null;
            this.chkCommitRequired.Name = "chkCommitRequired";
            this.toolTips.SetToolTip(this.chkCommitRequired, resources.GetString("chkCommitRequired.ToolTip"));
            this.chkCommitRequired.UseVisualStyleBackColor = true;
            // 
            // chkParseNumber
            // 
            this.chkParseNumber.AccessibleDescription = null;
            this.chkParseNumber.AccessibleName = null;
            resources.ApplyResources(this.chkParseNumber, "chkParseNumber");
            this.chkParseNumber.BackgroundImage = null;
            this.chkParseNumber.Font = null;
            this.chkParseNumber.Name = "chkParseNumber";
            this.toolTips.SetToolTip(this.chkParseNumber, resources.GetString("chkParseNumber.ToolTip"));
            this.chkParseNumber.UseVisualStyleBackColor = true;
            // 
            // grpSysNotification
            // 
            this.grpSysNotification.AccessibleDescription = null;
            this.grpSysNotification.AccessibleName = null;
            resources.ApplyResources(this.grpSysNotification, "grpSysNotification");
            this.grpSysNotification.BackgroundImage = null;
            this.grpSysNotification.Controls.Add(this.chkFaxNotification);
            this.grpSysNotification.Controls.Add(this.chkCallNotification);
            this.grpSysNotification.Controls.Add(this.chkBoxShowNotifications);
            this.grpSysNotification.Font = null;
            this.grpSysNotification.Name = "grpSysNotification";
            this.grpSysNotification.TabStop = false;
            this.toolTips.SetToolTip(this.grpSysNotification, resources.GetString("grpSysNotification.ToolTip"));
            // 
            // chkFaxNotification
            // 
            this.chkFaxNotification.AccessibleDescription = null;
            this.chkFaxNotification.AccessibleName = null;
            resources.ApplyResources(this.chkFaxNotification, "chkFaxNotification");
            this.chkFaxNotification.BackgroundImage = null;
            this.chkFaxNotification.Font = null;
            this.chkFaxNotification.Name = "chkFaxNotification";
            this.toolTips.SetToolTip(this.chkFaxNotification, resources.GetString("chkFaxNotification.ToolTip"));
            this.chkFaxNotification.UseVisualStyleBackColor = true;
            // 
            // chkCallNotification
            // 
            this.chkCallNotification.AccessibleDescription = null;
            this.chkCallNotification.AccessibleName = null;
            resources.ApplyResources(this.chkCallNotification, "chkCallNotification");
            this.chkCallNotification.BackgroundImage = null;
            this.chkCallNotification.Font = null;
            this.chkCallNotification.Name = "chkCallNotification";
            this.toolTips.SetToolTip(this.chkCallNotification, resources.GetString("chkCallNotification.ToolTip"));
            this.chkCallNotification.UseVisualStyleBackColor = true;
            // 
            // chkBoxShowNotifications
            // 
            this.chkBoxShowNotifications.AccessibleDescription = null;
            this.chkBoxShowNotifications.AccessibleName = null;
            resources.ApplyResources(this.chkBoxShowNotifications, "chkBoxShowNotifications");
            this.chkBoxShowNotifications.BackgroundImage = null;
            this.chkBoxShowNotifications.Font = null;
            this.chkBoxShowNotifications.Name = "chkBoxShowNotifications";
            this.toolTips.SetToolTip(this.chkBoxShowNotifications, resources.GetString("chkBoxShowNotifications.ToolTip"));
            this.chkBoxShowNotifications.UseVisualStyleBackColor = true;
            // 
            // chkAutoStartFolder
            // 
            this.chkAutoStartFolder.AccessibleDescription = null;
            this.chkAutoStartFolder.AccessibleName = null;
            resources.ApplyResources(this.chkAutoStartFolder, "chkAutoStartFolder");
            this.chkAutoStartFolder.BackgroundImage = null;
            this.chkAutoStartFolder.Font = null;
            this.chkAutoStartFolder.Name = "chkAutoStartFolder";
            this.toolTips.SetToolTip(this.chkAutoStartFolder, resources.GetString("chkAutoStartFolder.ToolTip"));
            this.chkAutoStartFolder.UseVisualStyleBackColor = true;
            // 
            // tabCtrlSettings
            // 
            this.tabCtrlSettings.AccessibleDescription = null;
            this.tabCtrlSettings.AccessibleName = null;
            resources.ApplyResources(this.tabCtrlSettings, "tabCtrlSettings");
            this.tabCtrlSettings.BackgroundImage = null;
            this.tabCtrlSettings.Controls.Add(this.tabPageGeneral);
            this.tabCtrlSettings.Controls.Add(this.tabPageConnection);
            this.tabCtrlSettings.Font = null;
            this.tabCtrlSettings.Name = "tabCtrlSettings";
            this.tabCtrlSettings.SelectedIndex = 0;
            this.toolTips.SetToolTip(this.tabCtrlSettings, resources.GetString("tabCtrlSettings.ToolTip"));
            // 
            // tabPageConnection
            // 
            this.tabPageConnection.AccessibleDescription = null;
            this.tabPageConnection.AccessibleName = null;
            resources.ApplyResources(this.tabPageConnection, "tabPageConnection");
            this.tabPageConnection.BackgroundImage = null;
            this.tabPageConnection.Controls.Add(this.chkBoxSavePW);
            this.tabPageConnection.Controls.Add(this.chkAutoReconnect);
            this.tabPageConnection.Controls.Add(this.txtBoxUserPW);
            this.tabPageConnection.Controls.Add(this.txtBoxNetworkHost);
            this.tabPageConnection.Controls.Add(this.chkBoxAutoConnect);
            this.tabPageConnection.Controls.Add(this.label3);
            this.tabPageConnection.Controls.Add(this.txtBoxUserName);
            this.tabPageConnection.Controls.Add(this.txtBoxServerPort);
            this.tabPageConnection.Controls.Add(this.label4);
            this.tabPageConnection.Controls.Add(this.chkBoxEncryption);
            this.tabPageConnection.Controls.Add(this.label2);
            this.tabPageConnection.Font = null;
            this.tabPageConnection.Name = "tabPageConnection";
            this.toolTips.SetToolTip(this.tabPageConnection, resources.GetString("tabPageConnection.ToolTip"));
            this.tabPageConnection.UseVisualStyleBackColor = true;
            // 
            // chkBoxSavePW
            // 
            this.chkBoxSavePW.AccessibleDescription = null;
            this.chkBoxSavePW.AccessibleName = null;
            resources.ApplyResources(this.chkBoxSavePW, "chkBoxSavePW");
            this.chkBoxSavePW.BackgroundImage = null;
            this.chkBoxSavePW.Font = null;
            this.chkBoxSavePW.Name = "chkBoxSavePW";
            this.toolTips.SetToolTip(this.chkBoxSavePW, resources.GetString("chkBoxSavePW.ToolTip"));
            this.chkBoxSavePW.UseVisualStyleBackColor = true;
            this.chkBoxSavePW.CheckedChanged += new System.EventHandler(this.chkBoxSavePW_CheckedChanged);
            // 
            // chkAutoReconnect
            // 
            this.chkAutoReconnect.AccessibleDescription = null;
            this.chkAutoReconnect.AccessibleName = null;
            resources.ApplyResources(this.chkAutoReconnect, "chkAutoReconnect");
            this.chkAutoReconnect.BackgroundImage = null;
            this.chkAutoReconnect.Font = null;
            this.chkAutoReconnect.Name = "chkAutoReconnect";
            this.toolTips.SetToolTip(this.chkAutoReconnect, resources.GetString("chkAutoReconnect.ToolTip"));
            this.chkAutoReconnect.UseVisualStyleBackColor = true;
            this.chkAutoReconnect.CheckedChanged += new System.EventHandler(this.chkAutoReconnect_CheckedChanged);
            // 
            // txtBoxUserPW
            // 
            this.txtBoxUserPW.AccessibleDescription = null;
            this.txtBoxUserPW.AccessibleName = null;
            resources.ApplyResources(this.txtBoxUserPW, "txtBoxUserPW");
            this.txtBoxUserPW.BackgroundImage = null;
            this.txtBoxUserPW.Font = null;
            this.txtBoxUserPW.Name = "txtBoxUserPW";
            this.toolTips.SetToolTip(this.txtBoxUserPW, resources.GetString("txtBoxUserPW.ToolTip"));
            this.txtBoxUserPW.UseSystemPasswordChar = true;
            // 
            // txtBoxNetworkHost
            // 
            this.txtBoxNetworkHost.AccessibleDescription = null;
            this.txtBoxNetworkHost.AccessibleName = null;
            resources.ApplyResources(this.txtBoxNetworkHost, "txtBoxNetworkHost");
            this.txtBoxNetworkHost.BackgroundImage = null;
            this.txtBoxNetworkHost.Font = null;
            this.txtBoxNetworkHost.Name = "txtBoxNetworkHost";
            this.toolTips.SetToolTip(this.txtBoxNetworkHost, resources.GetString("txtBoxNetworkHost.ToolTip"));
            this.txtBoxNetworkHost.TextChanged += new System.EventHandler(this.txtBoxNetworkHost_TextChanged);
            // 
            // chkBoxAutoConnect
            // 
            this.chkBoxAutoConnect.AccessibleDescription = null;
            this.chkBoxAutoConnect.AccessibleName = null;
            resources.ApplyResources(this.chkBoxAutoConnect, "chkBoxAutoConnect");
            this.chkBoxAutoConnect.BackgroundImage = null;
            this.chkBoxAutoConnect.Font = null;
            this.chkBoxAutoConnect.Name = "chkBoxAutoConnect";
            this.toolTips.SetToolTip(this.chkBoxAutoConnect, resources.GetString("chkBoxAutoConnect.ToolTip"));
            this.chkBoxAutoConnect.UseVisualStyleBackColor = true;
            this.chkBoxAutoConnect.CheckedChanged += new System.EventHandler(this.chkBoxAutoConnect_CheckedChanged);
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            this.toolTips.SetToolTip(this.label3, resources.GetString("label3.ToolTip"));
            this.label3.Click += new System.EventHandler(this.label3_Click);
            // 
            // txtBoxUserName
            // 
            this.txtBoxUserName.AccessibleDescription = null;
            this.txtBoxUserName.AccessibleName = null;
            resources.ApplyResources(this.txtBoxUserName, "txtBoxUserName");
            this.txtBoxUserName.BackgroundImage = null;
            this.txtBoxUserName.Font = null;
            this.txtBoxUserName.Name = "txtBoxUserName";
            this.toolTips.SetToolTip(this.txtBoxUserName, resources.GetString("txtBoxUserName.ToolTip"));
            // 
            // txtBoxServerPort
            // 
            this.txtBoxServerPort.AccessibleDescription = null;
            this.txtBoxServerPort.AccessibleName = null;
            resources.ApplyResources(this.txtBoxServerPort, "txtBoxServerPort");
            this.txtBoxServerPort.BackgroundImage = null;
            this.txtBoxServerPort.Font = null;
            this.txtBoxServerPort.Name = "txtBoxServerPort";
            this.toolTips.SetToolTip(this.txtBoxServerPort, resources.GetString("txtBoxServerPort.ToolTip"));
            this.txtBoxServerPort.TextChanged += new System.EventHandler(this.txtBoxServerPort_TextChanged);
            // 
            // label4
            // 
            this.label4.AccessibleDescription = null;
            this.label4.AccessibleName = null;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Font = null;
            this.label4.Name = "label4";
            this.toolTips.SetToolTip(this.label4, resources.GetString("label4.ToolTip"));
            // 
            // chkBoxEncryption
            // 
            this.chkBoxEncryption.AccessibleDescription = null;
            this.chkBoxEncryption.AccessibleName = null;
            resources.ApplyResources(this.chkBoxEncryption, "chkBoxEncryption");
            this.chkBoxEncryption.BackgroundImage = null;
            this.chkBoxEncryption.Font = null;
            this.chkBoxEncryption.Name = "chkBoxEncryption";
            this.toolTips.SetToolTip(this.chkBoxEncryption, resources.GetString("chkBoxEncryption.ToolTip"));
            this.chkBoxEncryption.UseVisualStyleBackColor = true;
            this.chkBoxEncryption.CheckedChanged += new System.EventHandler(this.chkBoxEncryption_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            this.toolTips.SetToolTip(this.label2, resources.GetString("label2.ToolTip"));
            this.label2.Click += new System.EventHandler(this.label2_Click);
            // 
            // toolTips
            // 
            this.toolTips.IsBalloon = true;
            // 
            // SettingsDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.tabCtrlSettings);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsDialog";
            this.toolTips.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.grpSysNotification.ResumeLayout(false);
            this.grpSysNotification.PerformLayout();
            this.tabCtrlSettings.ResumeLayout(false);
            this.tabPageConnection.ResumeLayout(false);
            this.tabPageConnection.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
