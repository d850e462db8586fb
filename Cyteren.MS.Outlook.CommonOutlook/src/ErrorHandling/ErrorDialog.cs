/*
 * Builds a fixed-size window showing the exception's message above a read-only box with its full
 * ex.ToString() text, closed by OK or Enter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cyteren.MS.Outlook.ErrorHandling
{
    /// <summary>
    /// Shows an exception's message with its details.
    /// </summary>
    public class ErrorDialog : Form
    {
        public ErrorDialog(Exception ex)
        {
            Text = "CYTEREN MS Outlook Connector";
            Size = new Size(520, 320);
            StartPosition = FormStartPosition.CenterScreen;
            Label message = new Label { Text = ex.Message, Dock = DockStyle.Top, Height = 48, Padding = new Padding(8) };
            TextBox details = new TextBox { Text = ex.ToString(), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // The Fill control is added first, so docking places the top label and bottom button
            // before it and it takes the space left.
            Controls.Add(details);
            Controls.Add(message);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
