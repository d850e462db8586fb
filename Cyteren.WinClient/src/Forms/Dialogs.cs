/*
 * Builds the client's small dialogs in code. Each Form subclass lays out fixed-size controls by
 * hand and exposes the user's input through read-only properties. The static helpers wrap a
 * MessageBox and, on OK, hand over to MainForm.instance's settings dialog, so that instance must
 * already exist. The buttons carry a DialogResult, so a modally shown form closes with OK or
 * Cancel without click handlers.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Cyteren.WinClient.Forms;
using Cyteren.WinClient.Properties;

namespace Cyteren.WinClient.src.forms
{
    /// <summary>
    /// Shows product and version of the client.
    /// </summary>
    public class AboutDialog : Form
    {
        public AboutDialog()
        {
            Assembly assembly = typeof(AboutDialog).Assembly;
            var product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
            Text = "Info";
            Icon = Resources.icon_cyteren;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // Chained assignment: all three become false, so the dialog can't be minimized or
            // maximized and gets no taskbar button.
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 110);
            var label = new Label { Location = new Point(12, 12), Size = new Size(276, 50),
                                    Text = product.Product + "\nVersion " + assembly.GetName().Version };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(213, 75) };
            Controls.Add(label);
            Controls.Add(ok);
            // Enter clicks OK; the form has no CancelButton, so Escape does nothing here.
            AcceptButton = ok;
        }
    }

    /// <summary>
    /// First start: greets the user and leads into the connection settings.
    /// </summary>
    public static class WelcomeDialog
    {
        public static void ShowWelcomeDialog(IWin32Window owner)
        {
            MessageBox.Show(owner, "Welcome to CYTEREN.\nPlease enter the server and your login in the settings.",
                            "CYTEREN", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // MessageBox.Show blocks, so the settings open only after the user has closed the
            // welcome box.
            MainForm.instance.ShowSettingsDialog(true);
        }
    }

    /// <summary>
    /// No server or user yet: offers the connection settings. Cancel gives up connecting.
    /// </summary>
    public static class NoConfigDialog
    {
        public static DialogResult ShowNoConfigDialog(IWin32Window owner)
        {
            DialogResult result = MessageBox.Show(owner, "The server or the user is not set yet. Open the settings?",
                                                  "CYTEREN", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            // Only OK opens the settings; closing the box by its close button is reported as
            // Cancel for OKCancel buttons and skips them.
            if (result == DialogResult.OK)
            {
                MainForm.instance.ShowSettingsDialog(true);
            }
            // The result is returned only after the settings dialog call has returned.
            return result;
        }
    }
}

namespace Cyteren.WinClient.Forms
{
    /// <summary>
    /// Asks for the password when none is saved.
    /// </summary>
    public class LoginDialog : Form
    {
        /// <summary>
        /// UseSystemPasswordChar masks the typed characters.
        /// </summary>
        private readonly TextBox _password = new TextBox { UseSystemPasswordChar = true };
        private readonly CheckBox _save = new CheckBox { Text = "Save password", AutoSize = true };

        public LoginDialog(string user)
        {
            Text = "CYTEREN Login";
            Icon = Resources.icon_cyteren;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 120);
            // user is only shown in this label; the dialog keeps no reference to it.
            Controls.Add(new Label { Text = "Password for " + user + ":", Location = new Point(12, 12), AutoSize = true });
            _password.SetBounds(12, 32, 276, 20);
            _save.Location = new Point(12, 60);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(132, 88) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(213, 88) };
            Controls.AddRange(new Control[] { _password, _save, ok, cancel });
            AcceptButton = ok;
            // Escape triggers Cancel and Enter triggers OK.
            CancelButton = cancel;
        }

        public string Password
        {
            get { return _password.Text; }
        }

        public bool SavePassword
        {
            get { return _save.Checked; }
        }
    }

    /// <summary>
    /// Asks for the fax number or lets the user confirm it.
    /// </summary>
    public class FaxDialog : Form
    {
        private readonly TextBox _number = new TextBox();

        public FaxDialog(string faxNo, Point loc)
        {
            Text = "CYTEREN Fax";
            Icon = Resources.icon_cyteren;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            TopMost = true;
            ClientSize = new Size(300, 90);
            // Point.IsEmpty is true only for (0, 0), so a caller passing Point.Empty gets a
            // centred dialog, and a dialog can't be placed exactly at the screen's top-left
            // corner.
            if (loc.IsEmpty)
            {
                StartPosition = FormStartPosition.CenterScreen;
            }
            else
            {
                StartPosition = FormStartPosition.Manual;
                Location = loc;
            }
            Controls.Add(new Label { Text = "Fax number:", Location = new Point(12, 12), AutoSize = true });
            _number.SetBounds(12, 32, 276, 20);
            // The given number is prefilled, so the user can confirm or edit it.
            _number.Text = faxNo;
            var ok = new Button { Text = "Send", DialogResult = DialogResult.OK, Location = new Point(132, 60) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(213, 60) };
            Controls.AddRange(new Control[] { _number, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string FaxNr
        {
            // Trimmed, so " 0123 " yields "0123"; an empty box yields an empty string.
            get { return _number.Text.Trim(); }
        }
    }
}
