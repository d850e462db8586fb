namespace Cyteren.WinClient.Forms
{
    // This file contains a custom form class called WebForm which inherits from Form.
    // This class exposes two custom events: SysCommand and FormSizing.
    // SysCommand event is used to handle the system commands that are sent to the form.
    // FormSizing event is used to handle the form sizing.

    /// <summary>
    /// WebForm
    /// </summary>
    public class WebForm : System.Windows.Forms.Form
    {
        private Cyteren.WinClient.Forms.WebFormEvents.SysCommandEventHandler sysCommandHandler;
        private Cyteren.WinClient.Forms.WebFormEvents.FormSizingEventHandler formSizingHandler;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Occurs when [sys command].
        /// </summary>
        public event Cyteren.WinClient.Forms.WebFormEvents.SysCommandEventHandler SysCommand
        {
            // Locking on the instance keeps two threads from losing a handler, because += on the
            // delegate field is a read-then-write.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                sysCommandHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                sysCommandHandler -= value;
            }
        }
        /// <summary>
        /// Occurs when [form sizing].
        /// </summary>
        public event Cyteren.WinClient.Forms.WebFormEvents.FormSizingEventHandler FormSizing
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                formSizingHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                formSizingHandler -= value;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="WebForm"/> class.
        /// </summary>
        public WebForm()
        {
            // The icon is set after InitializeComponent so that it replaces whatever the designer
            // code sets.
            InitializeComponent();
            Icon = Cyteren.WinClient.Properties.Resources.icon_cyteren;
        }
        /// <summary>
        /// Handles the system commands that are sent to the form.
        /// </summary>
        /// <param name="m">The m.</param>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                // WM_SYSCOMMAND: WParam holds the command chosen, such as close or minimise.
                // Returning before base.WndProc drops the message, so a cancelled command never
                // runs.
                case 0x0112:
                    var sysCommandEventArgs = new WebFormEvents.SysCommandEventArgs((int)m.WParam, false);
                    OnSysCommand(this, sysCommandEventArgs);
                    // All handlers share one args object and run in subscription order. A later
                    // handler can see or undo an earlier handler's Cancel.
                    if (sysCommandEventArgs.Cancel)
                        return;
                    break;
                // WM_SIZE: WParam holds the kind of size change, such as minimised or maximised,
                // not the new dimensions.
                case 0x0005:
                    var formSizingEventArgs = new WebFormEvents.FormSizingEventArgs((int)m.WParam, false);
                    OnFormSizing(this, formSizingEventArgs);
                    if (formSizingEventArgs.Cancel)
                        return;
                    break;
            }
            base.WndProc(ref m);
        }
        /// <summary>
        /// Called when [sys command].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="WebFormEvents.SysCommandEventArgs"/> instance containing the event data.</param>
        private void OnSysCommand(object sender, WebFormEvents.SysCommandEventArgs args)
        {
            // The handler is copied first so an unsubscribe on another thread between the check
            // and the call cannot leave a null to invoke.
            var handler = sysCommandHandler;
            if (handler != null)
                handler(sender, args);
        }
        /// <summary>
        /// Called when [form sizing].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="WebFormEvents.FormSizingEventArgs"/> instance containing the event data.</param>
        private void OnFormSizing(object sender, WebFormEvents.FormSizingEventArgs args)
        {
            var handler = formSizingHandler;
            if (handler != null)
                handler(sender, args);
        }

        #region Form Initialization

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never creates components, so it stays null unless set elsewhere.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(257, 106);
            this.Name = "WebForm";
            this.Text = "WebForm";
            this.ResumeLayout(false);
        }

        #endregion

    }
}
