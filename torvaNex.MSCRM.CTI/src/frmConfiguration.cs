/*
 * Builds a settings dialog entirely in code. Each addTextBox or addCheckBox call places a row at
 * nextTop, fills it from config.xml in the executable's folder and stores the element name in the
 * control's Tag. That Tag ties a control to its setting: btnOK_Click walks all controls and writes
 * back each tagged one, while labels and buttons have no Tag and are skipped. Reading opens the
 * file once per field. Saving overwrites existing elements and adds missing ones.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using torvaNex.Library.Configuration;

namespace torvaNex.MSCRM.CTI
{
    /// <summary>
    /// Bearbeitet die Einstellungen in config.xml neben der Anwendung. OK speichert und liefert
    /// DialogResult.OK, danach wird die Verbindung neu aufgebaut.
    /// </summary>
    public class frmConfiguration : Form
    {
        #region Tags der Konfigurationsdatei
        /// <summary>
        /// Element names in config.xml; each one is stored in the Tag of the control that edits it.
        /// LogPath is the log file name, combined with the executable folder by logFile.
        /// </summary>
        public static string LogPath = "cti_log.txt";
        /// <summary>
        /// Resolved against the assembly folder by configFile, not against the working directory.
        /// </summary>
        private const string ConfigPath = "config.xml";
        public static string CentralConfigPathTag = "CentralConfigPath";
        public static string MsCrm40ServerTag = "MsCrm40Server";
        public static string MsCrm40OrgTag = "MsCrm40Org";
        public static string LineNameTag = "LineName";
        public static string LocalServerPortTag = "LocalServerPort";
        public static string AutoCreateActivityIncomingMissedTag = "AutoCreateActivityIncomingMissed";
        public static string UseMissedPrefixTag = "UseMissedPrefix";
        public static string MissedPrefixTag = "MissedPrefix";
        public static string OpenActivityIncomingMissedTag = "OpenActivityIncomingMissed";
        public static string AutoCreateActivityIncomingTakenTag = "AutoCreateActivityIncomingTaken";
        public static string AutoUpdateActivityIncomingTakenTag = "AutoUpdateActivityIncomingTaken";
        public static string AutoCreateActivityOutgoingTag = "AutoCreateActivityOutgoing";
        public static string OpenActivityOutgoingTag = "OpenActivityOutgoing";
        public static string FirstNumberToDialTag = "FirstNumberToDial";
        public static string UseTAPITag = "UseTAPI";
        public static string CloseNotifierOnHangupTag = "CloseNotifierOnHangup";
        #endregion

        private string thisPath;
        private TextBox txtMsCrm40Server, txtMsCrm40Org, txtCentralConfigPath, txtLineName, txtLocalServerPort, txtFirstNumberToDial, txtMissedPrefix;
        private CheckBox chkUseTAPI, chkAutoCreateActivityIncomingMissed, chkUseMissedPrefix, chkOpenActivityIncomingMissed, chkAutoCreateActivityIncomingTaken,
            chkAutoUpdateActivityIncomingTaken, chkAutoCreateActivityOutgoing, chkOpenActivityOutgoing, chkCloseNotifierOnHangup;
        private Button btnOK, btnCancel;
        /// <summary>
        /// Running y position of the next row. It starts at 12; each text box row adds 26 and each
        /// check box row adds 24.
        /// </summary>
        private int nextTop = 12;

        public frmConfiguration()
        {
            // Directory of the executing assembly, so settings and log are found even when the
            // program is started from elsewhere.
            thisPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            this.Text = "CYTEREN MS Dynamics CRM Connector - Konfiguration";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            // Provisional size; the real height is set once all rows are placed.
            this.ClientSize = new Size(480, 100);

            // Rows appear on screen in call order. The third argument is the value shown when
            // config.xml or the element is missing.
            txtMsCrm40Server = addTextBox("CRM-Server (URL)", MsCrm40ServerTag, "");
            txtMsCrm40Org = addTextBox("Organisation", MsCrm40OrgTag, "sampleorg");
            txtCentralConfigPath = addTextBox("Zentrale Konfiguration (URL oder Datei)", CentralConfigPathTag, "");
            chkUseTAPI = addCheckBox("TAPI-Leitung statt CYTEREN-Client verwenden", UseTAPITag);
            txtLineName = addTextBox("TAPI-Leitung", LineNameTag, "X-Phone Multi Line");
            txtLocalServerPort = addTextBox("Lokaler Port (Wählen per Link)", LocalServerPortTag, "25555");
            txtFirstNumberToDial = addTextBox("Amtsholung", FirstNumberToDialTag, "0");
            chkAutoCreateActivityIncomingMissed = addCheckBox("Verpasste Anrufe: Aktivität erstellen", AutoCreateActivityIncomingMissedTag);
            chkOpenActivityIncomingMissed = addCheckBox("Verpasste Anrufe: Aktivität öffnen", OpenActivityIncomingMissedTag);
            chkUseMissedPrefix = addCheckBox("Verpasste Anrufe: Betreff mit Präfix", UseMissedPrefixTag);
            txtMissedPrefix = addTextBox("Präfix für verpasste Anrufe", MissedPrefixTag, "VERPASST: ");
            chkAutoCreateActivityIncomingTaken = addCheckBox("Angenommene Anrufe: Aktivität erstellen und öffnen", AutoCreateActivityIncomingTakenTag);
            chkAutoUpdateActivityIncomingTaken = addCheckBox("Angenommene Anrufe: Aktivität beim Auflegen aktualisieren", AutoUpdateActivityIncomingTakenTag);
            chkAutoCreateActivityOutgoing = addCheckBox("Ausgehende Anrufe: Aktivität erstellen", AutoCreateActivityOutgoingTag);
            chkOpenActivityOutgoing = addCheckBox("Ausgehende Anrufe: Aktivität öffnen", OpenActivityOutgoingTag);
            chkCloseNotifierOnHangup = addCheckBox("Benachrichtigung beim Auflegen schließen", CloseNotifierOnHangupTag);

            btnOK = new Button();
            btnOK.Text = "OK";
            // The buttons are placed after all rows so they sit below the last one.
            btnOK.Location = new Point(300, nextTop + 8);
            btnOK.Click += new EventHandler(btnOK_Click);
            btnCancel = new Button();
            btnCancel.Text = "Abbrechen";
            btnCancel.Location = new Point(390, nextTop + 8);
            // Cancel needs no handler: its DialogResult closes the dialog when it is shown
            // modally, and nothing is saved.
            btnCancel.DialogResult = DialogResult.Cancel;
            this.Controls.Add(btnOK);
            this.Controls.Add(btnCancel);
            // Enter triggers OK and Escape triggers Cancel.
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
            // Seven text boxes and nine check boxes bring nextTop to 12 + 7·26 + 9·24 = 410. The
            // buttons therefore sit at y 418, and the client height becomes 454.
            this.ClientSize = new Size(480, nextTop + 44);
        }

        private string configFile { get { return Path.Combine(thisPath, ConfigPath); } }
        private string logFile { get { return Path.Combine(thisPath, LogPath); } }

        /// <summary>
        /// Wert aus config.xml, oder Default, wenn Datei oder Tag fehlen
        /// </summary>
        private string readValue(string Tag, string Default)
        {
            // A fresh reader is created for every field, so each row reads the file on its own.
            GenericXMLConfigReader config = new GenericXMLConfigReader(configFile, logFile);
            if (config.FileExists && config.ExistsNode("//" + Tag))
                return System.Net.WebUtility.HtmlDecode(config.GetFirstElementValue(Tag));
            return Default;
        }

        private TextBox addTextBox(string Caption, string Tag, string Default)
        {
            Label label = new Label();
            label.Text = Caption;
            label.Location = new Point(12, nextTop + 3);
            label.Size = new Size(220, 20);
            TextBox box = new TextBox();
            box.Location = new Point(240, nextTop);
            box.Size = new Size(228, 20);
            box.Text = readValue(Tag, Default);
            // The element name lets btnOK_Click write this box back to the right element.
            box.Tag = Tag;
            this.Controls.Add(label);
            this.Controls.Add(box);
            nextTop += 26;
            return box;
        }

        private CheckBox addCheckBox(string Caption, string Tag)
        {
            CheckBox box = new CheckBox();
            box.Text = Caption;
            box.Location = new Point(12, nextTop);
            box.Size = new Size(456, 20);
            // Only a stored "true", in any case and with surrounding blanks, checks the box. A
            // missing element falls back to "false", and values such as "1" or "yes" leave it
            // unchecked.
            box.Checked = readValue(Tag, "false").Trim().ToLower() == "true";
            box.Tag = Tag;
            this.Controls.Add(box);
            nextTop += 24;
            return box;
        }

        /// <summary>
        /// Schreibt jeden Wert in sein Element; fehlende Elemente werden angelegt
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            GenericXMLConfigWriter config = new GenericXMLConfigWriter(configFile, logFile, "torvaNexMSCRMCTI");
            // Only direct children of the form are visited, which is where every row is added.
            foreach (Control c in this.Controls)
            {
                string tag = c.Tag as string;
                // Labels and buttons have no Tag and are skipped.
                if (tag == null)
                    continue;
                // Check boxes store "true" or "false". Text is XML-escaped because it is passed as
                // inner XML, where a raw < or & would be read as markup.
                string value = c is CheckBox ? (((CheckBox)c).Checked ? "true" : "false") : SecurityElement.Escape(c.Text);
                // An existing element is overwritten; an element not yet in the file is inserted.
                if (config.ExistsNode("//" + tag))
                    config.ReplaceElementInnerXML("//" + tag, value);
                else
                    config.InsertNewParentElement(tag, value);
            }
            // OK is reported only after every tagged control has been written.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
