using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Cyteren.Integration.Uci.V20;
using Cyteren.WinClient.Properties;
using Cyteren.WinClient.UcpImplementation;

namespace Cyteren.WinClient.Forms
{
    /// <summary>
    /// Shows a fax's number and state and follows it. The form runs its own message loop on a
    /// thread of its own, because UcpManager creates and shows it from short-lived threads.
    /// Retry, Cancel and Ignore set DialogResult and raise UserChoice; Ignore hides the form. A
    /// sent fax hides the form, so that UcpManager cleans up at once.
    /// </summary>
    internal class FaxProgressForm : Form
    {
        private readonly Fax _fax;
        private readonly Label _state = new Label();
        private readonly Button _retry = new Button { Text = "Retry", Enabled = false };
        private readonly ManualResetEvent _shown = new ManualResetEvent(false);
        private Thread _thread;

        public event EventHandler UserChoice;

        public FaxProgressForm(Fax fax)
        {
            _fax = fax;
            Text = "CYTEREN Fax";
            Icon = Resources.icon_cyteren;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            TopMost = true;
            ClientSize = new Size(300, 100);
            if (fax.DialogLocation.IsEmpty)
            {
                StartPosition = FormStartPosition.CenterScreen;
            }
            else
            {
                StartPosition = FormStartPosition.Manual;
                Location = fax.DialogLocation;
            }
            Controls.Add(new Label { Text = "Fax to " + fax.Number, Location = new Point(12, 12), AutoSize = true });
            _state.SetBounds(12, 36, 276, 20);
            _state.Text = fax.State;
            _retry.Location = new Point(51, 68);
            var cancel = new Button { Text = "Cancel", Location = new Point(132, 68) };
            var ignore = new Button { Text = "Ignore", Location = new Point(213, 68) };
            _retry.Click += delegate { Choose(DialogResult.Retry); };
            cancel.Click += delegate { Choose(DialogResult.Cancel); };
            ignore.Click += delegate { Choose(DialogResult.Ignore); };
            Controls.AddRange(new Control[] { _state, _retry, cancel, ignore });
            // Shown, not HandleCreated: Mono raises HandleCreated before the form knows its thread,
            // and until then Invoke runs on the caller's thread (a Hide there hangs Mono's X11 driver).
            Shown += delegate { _shown.Set(); };
            FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                // The window's close box counts as Ignore; only CloseForm ends the form.
                if (e.CloseReason == CloseReason.UserClosing && _fax.Form == this)
                {
                    e.Cancel = true;
                    Choose(DialogResult.Ignore);
                }
            };
            fax.StateChanged += Fax_StateChanged;
        }

        public Fax Fax
        {
            get { return _fax; }
        }

        public void ShowForm()
        {
            if (_thread == null)
            {
                _thread = new Thread(delegate() { Application.Run(this); });
                _thread.Name = "FaxProgressForm";
                _thread.IsBackground = true;
                _thread.SetApartmentState(ApartmentState.STA);
                _thread.Start();
                _shown.WaitOne();
            }
            Invoke((MethodInvoker)delegate
            {
                ShowState(_fax.State);
                Show();
            });
        }

        public void CloseForm()
        {
            _fax.StateChanged -= Fax_StateChanged;
            if (IsHandleCreated)
            {
                BeginInvoke((MethodInvoker)Close);
            }
        }

        private void Choose(DialogResult result)
        {
            DialogResult = result;
            if (result == DialogResult.Ignore)
            {
                Hide();
            }
            if (UserChoice != null)
            {
                UserChoice(this, EventArgs.Empty);
            }
        }

        private void ShowState(string state)
        {
            _state.Text = state;
            _retry.Enabled = state == FaxState.Busy || state == FaxState.NoAnswer || state == FaxState.Failed;
        }

        private void Fax_StateChanged(Fax fax, string oldState, string newState)
        {
            if (!IsHandleCreated)
            {
                return;
            }
            // Synchronous, so that UcpManager's handler after this one sees the form hidden.
            Invoke((MethodInvoker)delegate
            {
                ShowState(newState);
                if (newState == FaxState.succeed)
                {
                    Hide();
                }
            });
        }
    }
}
