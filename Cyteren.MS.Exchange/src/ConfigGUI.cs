/*
 * Binds the form to the ConfigSettings instance: the constructor fills every control from it, and
 * each button handler first copies the controls back with ApplySettings, so folder loading, the
 * connection test and the sync all run on the values as typed. The public folder tree is fetched
 * when the form is first shown and again on request, and its checked nodes become
 * SelectedWebDAVFolders. Saving also writes each listed folder's synced flag to the server before
 * the settings are persisted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;

namespace Cyteren.MS.Exchange
{
    /// <summary>
    /// Konfigurationsfenster: zeigt und speichert die ConfigSettings, waehlt die oeffentlichen
    /// Ordner und Suchfelder und startet Verbindungstest und Synchronisation von Hand. Das
    /// Sync-Intervall wird nur gespeichert; einen Zeitgeber dafuer gibt es hier nicht.
    /// </summary>
    public partial class ConfigGUI : Form
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ConfigGUI));

        private ConfigSettings settings = ConfigSettings.GetInstance();

        public ConfigGUI()
        {
            InitializeComponent();

            // Message boxes below use Text as their caption, so they carry this version suffix
            // too.
            this.Text += " " + AssemblyConstants.MS_EXCHANGE_CONNECTOR_VERSION;

            txtPublicFolderURI.Text = settings.PublicFolderURI;
            txtUsername.Text = settings.Username;
            // Das Kennwort wird verschluesselt angezeigt; SetPassword uebergeht unveraenderten Text.
            txtPassword.Text = settings.Password;
            txtDomain.Text = settings.Domain;
            txtCountryCode.Text = settings.CountryCode;
            txtAreaCode.Text = settings.AreaCode;
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum;
            // nudInternalNumberLength keeps the default range 0 to 100 and nudSyncInterval allows
            // 0 to 10080, so a stored interval of 20000 throws here.
            nudInternalNumberLength.Value = settings.InternalNumberLength;
            nudSyncInterval.Value = settings.SyncIntervalMinutes;
            chkSyncGAL.Checked = settings.SyncGAL;

            foreach (string name in WebDAVContact.NumberNames)
            {
                // Only names in NumberNames are listed, each checked if the saved SearchFields
                // holds it; a null SearchFields leaves all unchecked, and saved names missing from
                // NumberNames are dropped by the next ApplySettings.
                clbSearchFields.Items.Add(name, settings.SearchFields != null && Array.IndexOf(settings.SearchFields, name) >= 0);
            }
        }

        /// <summary>
        /// Uebernimmt die Eingaben in die ConfigSettings-Instanz (ohne sie zu speichern), damit
        /// WebDAV und die Synchronisation mit den eingegebenen Werten arbeiten.
        /// </summary>
        private void ApplySettings()
        {
            settings.PublicFolderURI = txtPublicFolderURI.Text;
            settings.Username = txtUsername.Text;
            settings.SetPassword(txtPassword.Text);
            // Putting the stored form back in the box means a later ApplySettings hands
            // SetPassword unchanged text again.
            txtPassword.Text = settings.Password;
            settings.Domain = txtDomain.Text;
            settings.CountryCode = txtCountryCode.Text;
            settings.AreaCode = txtAreaCode.Text;
            // With the default of zero decimal places the value is whole, so the cast loses
            // nothing.
            settings.InternalNumberLength = (int)nudInternalNumberLength.Value;
            settings.SyncIntervalMinutes = (int)nudSyncInterval.Value;
            settings.SyncGAL = chkSyncGAL.Checked;

            // CheckedItems follows list order, so SearchFields comes out in NumberNames order, not
            // in the order boxes were ticked.
            List<string> searchFields = new List<string>();
            foreach (object name in clbSearchFields.CheckedItems)
            {
                searchFields.Add((string)name);
            }
            settings.SearchFields = searchFields.ToArray();

            // Ohne geladenen Ordnerbaum bleibt die gespeicherte Auswahl erhalten.
            if (tvFolders.Nodes.Count > 0)
            {
                settings.SelectedWebDAVFolders = WebDAVFolder.GetCheckedTreeViewEntries(tvFolders, false);
            }
        }

        private void LoadFolderTree()
        {
            Cursor = Cursors.WaitCursor;
            // Reads settings.PublicFolderURI, so a caller must apply edited input first; on first
            // show the constructor's values are still unchanged.
            WebDAVFolder[] folders = new WebDAV().GetFolderTree(settings.PublicFolderURI, false);
            // LoadToTreeView haengt nur an, daher zuerst leeren.
            tvFolders.Nodes.Clear();
            WebDAVFolder.LoadToTreeView(ref tvFolders, folders, settings.SelectedWebDAVFolders);
            tvFolders.ExpandAll();
            Cursor = Cursors.Default;
        }

        private void ConfigGUI_Shown(object sender, EventArgs e)
        {
            // Nothing can have been edited yet, so the stored settings are used as they are.
            LoadFolderTree();
        }

        private void btnLoadFolders_Click(object sender, EventArgs e)
        {
            ApplySettings();
            LoadFolderTree();
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            ApplySettings();
            Cursor = Cursors.WaitCursor;
            WebDAVFolder[] folders = new WebDAV().GetFolderTree(settings.PublicFolderURI, false);
            Cursor = Cursors.Default;
            // Success is judged only by a non-empty result: with 3 folders the message ends in "(3
            // Ordner)", while any empty array is reported as a failed connection.
            if (folders.Length > 0)
            {
                MessageBox.Show("Verbindung zu " + settings.PublicFolderURI + " hergestellt (" + folders.Length + " Ordner).", Text);
            }
            else
            {
                MessageBox.Show("Verbindung zu " + settings.PublicFolderURI + " fehlgeschlagen.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnSync_Click(object sender, EventArgs e)
        {
            ApplySettings();
            Cursor = Cursors.WaitCursor;
            try
            {
                // SyncGal prueft SyncGAL selbst.
                WebDAVContact.SyncGal();
                // Runs after the GAL sync; an exception in either step skips the rest and lands in
                // the catch below.
                WebDAVContact.UpdateAllContactNumbers();
                Cursor = Cursors.Default;
                MessageBox.Show("Synchronisation abgeschlossen.", Text);
            }
            catch (Exception ex)
            {
                log.Error("btnSync_Click()", ex);
                Cursor = Cursors.Default;
                MessageBox.Show("Synchronisation fehlgeschlagen: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            ApplySettings();

            // Gewaehlte Ordner werden auf dem Server als synchronisiert markiert, alle anderen
            // als nicht synchronisiert; die Clients lesen das mit GetFolderTree(uri, true).
            if (tvFolders.Nodes.Count > 0)
            {
                WebDAV webdav = new WebDAV();
                foreach (WebDAVFolder folder in WebDAVFolder.GetTreeViewEntries(tvFolders, false))
                {
                    // Array.IndexOf compares through WebDAVFolder's Equals, so a folder counts as
                    // synced only if it matches an entry of the selection just applied.
                    bool isSynced = Array.IndexOf(settings.SelectedWebDAVFolders, folder) >= 0;
                    webdav.UpdateWebDAV(folder.URI, webdav.GetFolderSyncedQuery(isSynced), false);
                }
            }

            // Cleared before the save so that the persisted settings no longer count as a first
            // start.
            settings.IsFirstStart = false;
            settings.SaveDefaultUserSettings();
            MessageBox.Show("Einstellungen gespeichert.", Text);
        }
    }
}
