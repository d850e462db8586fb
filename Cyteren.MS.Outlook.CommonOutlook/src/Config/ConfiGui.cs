/*
 * Builds the options window in code and copies values between its controls and the shared
 * ConfigSettings.CurrentSettings object. The host first fills the field list and the phone list
 * with LoadAvailFields and LoadAvailPhoneIds, then calls LoadConfig, which checks and selects the
 * items that match the settings. Save copies the controls back into that same object and has
 * ConfigurationManager write it to disk. A 5×4 grid of check boxes is bound by name, through
 * reflection, to the per-direction flags of ConfigSettings. The two maintenance buttons only raise
 * events for the host to handle.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Cyteren.MS.Outlook.Config
{
    public delegate void ConfiGuiActionHandler();

    /// <summary>
    /// The options window: number formatting, the phone, the contact fields searched, the call
    /// pop-up and what happens per call direction. Saving writes ConfigSettings.CurrentSettings.
    /// </summary>
    public class ConfiGui : Form
    {
        /// <summary>
        /// Row labels of the action grid. Each entry joined with an entry of Kinds, e.g.
        /// "AutoSaveJournal" + "ExternOutbound", must be the name of a public bool field of
        /// ConfigSettings, because LoadConfig and SaveConfig look up the field by the check box
        /// name.
        /// </summary>
        private static readonly string[] Actions = { "OpenPopup", "AutoOpenContact", "AutoOpenJournal", "AutoSaveJournal", "AutoUpdateJournal" };
        private static readonly string[] Kinds = { "InternInbound", "ExternInbound", "InternOutbound", "ExternOutbound" };

        private readonly TextBox txtCountryCode = new TextBox();
        private readonly TextBox txtAreaCode = new TextBox();
        private readonly NumericUpDown numInternalLength = new NumericUpDown { Maximum = 20 };
        private readonly ComboBox cmbPhoneId = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        private readonly TextBox txtPrefix = new TextBox();
        private readonly CheckBox chkUseSearchFields = new CheckBox { Text = "Use the stored numbers in the list", AutoSize = true };
        private readonly CheckedListBox lstFields = new CheckedListBox { Height = 110, Width = 260, CheckOnClick = true };
        private readonly NumericUpDown numFadeTime = new NumericUpDown { Maximum = 3600 };
        private readonly NumericUpDown numOpacity = new NumericUpDown { Minimum = 10, Maximum = 100 };
        private readonly CheckBox chkCloseOnHangup = new CheckBox { Text = "Close the pop-up on hang-up", AutoSize = true };
        /// <summary>
        /// Indexed [action, kind] in the order of Actions and Kinds, so its dimensions must match
        /// their lengths.
        /// </summary>
        private readonly CheckBox[,] actionBoxes = new CheckBox[5, 4];

        public event ConfiGuiActionHandler DeleteAllRedialEntries;
        public event ConfiGuiActionHandler InitializeAllContactsExecute;

        public ConfiGui()
        {
            Text = "CYTEREN MS Outlook Connector - Options";
            Size = new Size(620, 640);
            StartPosition = FormStartPosition.CenterScreen;
            FlowLayoutPanel page = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true, WrapContents = false };
            Controls.Add(page);

            // Two columns, and Row adds a label then its control, so each Row call fills exactly
            // one row.
            TableLayoutPanel general = Table(2);
            Row(general, "Country code", txtCountryCode);
            Row(general, "Area code", txtAreaCode);
            Row(general, "Internal number length", numInternalLength);
            Row(general, "Phone", cmbPhoneId);
            Row(general, "User property prefix", txtPrefix);
            Row(general, "", chkUseSearchFields);
            Row(general, "Number fields", lstFields);
            Row(general, "Pop-up time (s)", numFadeTime);
            Row(general, "Pop-up opacity (%)", numOpacity);
            Row(general, "", chkCloseOnHangup);
            page.Controls.Add(general);

            // Five columns, filled cell by cell. An empty corner label and the four direction
            // headers make the first row, then each action adds its label and four boxes, giving
            // one row per action.
            TableLayoutPanel actions = Table(5);
            actions.Controls.Add(new Label());
            foreach (string kind in Kinds)
            {
                actions.Controls.Add(new Label { Text = kind, AutoSize = true });
            }
            for (int a = 0; a < Actions.Length; a++)
            {
                actions.Controls.Add(new Label { Text = Actions[a], AutoSize = true });
                for (int k = 0; k < Kinds.Length; k++)
                {
                    // The name is the only link between the box and its ConfigSettings field.
                    actionBoxes[a, k] = new CheckBox { Name = Actions[a] + Kinds[k], AutoSize = true };
                    actions.Controls.Add(actionBoxes[a, k]);
                }
            }
            page.Controls.Add(actions);

            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true };
            Button btnClear = new Button { Text = "Clear redial list", AutoSize = true };
            // The window does no work itself here; without a subscriber the click does nothing.
            btnClear.Click += delegate { if (DeleteAllRedialEntries != null) DeleteAllRedialEntries(); };
            Button btnFill = new Button { Text = "Update all contacts", AutoSize = true };
            btnFill.Click += delegate { if (InitializeAllContactsExecute != null) InitializeAllContactsExecute(); };
            Button btnSave = new Button { Text = "Save", AutoSize = true };
            // Saving runs before the dialog result is set, so an exception from SaveConfig leaves
            // the window open.
            btnSave.Click += delegate { SaveConfig(); DialogResult = DialogResult.OK; Close(); };
            // Cancel closes through its DialogResult, and CancelButton also maps Esc to it.
            // Nothing is written.
            Button btnCancel = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
            buttons.Controls.AddRange(new Control[] { btnClear, btnFill, btnSave, btnCancel });
            page.Controls.Add(buttons);
            CancelButton = btnCancel;
        }

        private static TableLayoutPanel Table(int columns)
        {
            return new TableLayoutPanel { ColumnCount = columns, AutoSize = true };
        }

        private static void Row(TableLayoutPanel table, string label, Control control)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
        }

        public void LoadAvailFields(string[] fields)
        {
            lstFields.Items.Clear();
            lstFields.Items.AddRange(fields);
        }

        public void LoadAvailPhoneIds(string[] phoneIds)
        {
            cmbPhoneId.Items.Clear();
            // An empty entry is always listed first, ahead of the available ids, so an empty
            // UsedPhoneId has an item to select.
            cmbPhoneId.Items.Add("");
            cmbPhoneId.Items.AddRange(phoneIds);
        }

        /// <summary>
        /// Shows the current settings; a configured phone that is not available is still listed.
        /// </summary>
        public void LoadConfig()
        {
            ConfigSettings settings = ConfigSettings.CurrentSettings;
            txtCountryCode.Text = settings.CountryCode;
            txtAreaCode.Text = settings.AreaCode;
            numInternalLength.Value = settings.InternalNumberLength;
            // A configured id missing from the available list is appended, so it can still be
            // selected and is saved again unchanged. The ?? "" maps a null id onto the empty
            // entry.
            if (!cmbPhoneId.Items.Contains(settings.UsedPhoneId ?? ""))
            {
                cmbPhoneId.Items.Add(settings.UsedPhoneId);
            }
            cmbPhoneId.SelectedItem = settings.UsedPhoneId ?? "";
            txtPrefix.Text = settings.CustomPropertiesPrefix;
            chkUseSearchFields.Checked = settings.UseSearchFieldsInDropDown;
            // Only fields loaded by LoadAvailFields can be checked. A configured field not among
            // them is not shown and is dropped when SaveConfig rebuilds SearchFields.
            for (int i = 0; i < lstFields.Items.Count; i++)
            {
                lstFields.SetItemChecked(i, settings.SearchFields.Contains((string)lstFields.Items[i]));
            }
            numFadeTime.Value = settings.FadeTime;
            // NumericUpDown rejects values outside its Minimum and Maximum, so the stored opacity
            // is clamped first: 5 shows as 10, and 150 as 100.
            numOpacity.Value = Math.Max(10, Math.Min(100, settings.NotifyOpacity));
            chkCloseOnHangup.Checked = settings.CloseOnHangup;
            // foreach over the two-dimensional array visits all 20 boxes; each reads the bool
            // field whose name equals the box name.
            foreach (CheckBox box in actionBoxes)
            {
                box.Checked = (bool)typeof(ConfigSettings).GetField(box.Name).GetValue(settings);
            }
        }

        private void SaveConfig()
        {
            ConfigSettings settings = ConfigSettings.CurrentSettings;
            settings.CountryCode = txtCountryCode.Text.Trim();
            settings.AreaCode = txtAreaCode.Text.Trim();
            settings.InternalNumberLength = (int)numInternalLength.Value;
            // SelectedItem is null when nothing is selected, and that is stored as an empty id.
            settings.UsedPhoneId = (string)cmbPhoneId.SelectedItem ?? "";
            settings.CustomPropertiesPrefix = txtPrefix.Text.Trim();
            settings.UseSearchFieldsInDropDown = chkUseSearchFields.Checked;
            // SearchFields is rebuilt from the checked items only, in list order.
            settings.SearchFields.Clear();
            foreach (object field in lstFields.CheckedItems)
            {
                settings.SearchFields.Add((string)field);
            }
            settings.FadeTime = (int)numFadeTime.Value;
            settings.NotifyOpacity = (int)numOpacity.Value;
            settings.CloseOnHangup = chkCloseOnHangup.Checked;
            foreach (CheckBox box in actionBoxes)
            {
                // Mirrors the loop in LoadConfig, writing each box state into the field of the
                // same name.
                typeof(ConfigSettings).GetField(box.Name).SetValue(settings, box.Checked);
            }
            // The shared settings object has already been changed in place, so readers of
            // CurrentSettings see the new values even if writing the file fails.
            ConfigurationManager.Save(settings);
        }
    }
}
