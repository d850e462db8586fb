namespace torvaNex.MSCRM.CTI
{
    partial class frmStartScreen
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmStartScreen));
            this.panel1 = new System.Windows.Forms.Panel();
            this.notNotifier = new System.Windows.Forms.NotifyIcon(this.components);
            this.cmsContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.msiConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.msiReload = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.msiExit = new System.Windows.Forms.ToolStripMenuItem();
            this.lblCurrentStepInfo = new System.Windows.Forms.Label();
            this.cmsContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Navy;
            this.panel1.Location = new System.Drawing.Point(39, 134);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(200, 2);
            this.panel1.TabIndex = 0;
            // 
            // notNotifier
            // 
            this.notNotifier.ContextMenuStrip = this.cmsContextMenu;
            this.notNotifier.Icon = ((System.Drawing.Icon)(resources.GetObject("notNotifier.Icon")));
            this.notNotifier.Visible = true;
            // 
            // cmsContextMenu
            // 
            this.cmsContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.msiConfig,
            this.toolStripSeparator1,
            this.msiReload,
            this.toolStripSeparator2,
            this.msiExit});
            this.cmsContextMenu.Name = "cmsContextMenu";
            this.cmsContextMenu.Size = new System.Drawing.Size(195, 82);
            // 
            // msiConfig
            // 
            this.msiConfig.Name = "msiConfig";
            this.msiConfig.Size = new System.Drawing.Size(194, 22);
            this.msiConfig.Text = "Konfiguration";
            this.msiConfig.Click += new System.EventHandler(this.msiConfig_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(191, 6);
            // 
            // msiReload
            // 
            this.msiReload.Name = "msiReload";
            this.msiReload.Size = new System.Drawing.Size(194, 22);
            this.msiReload.Text = "Neu Laden / Verbinden";
            this.msiReload.Click += new System.EventHandler(this.msiReload_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(191, 6);
            // 
            // msiExit
            // 
            this.msiExit.Name = "msiExit";
            this.msiExit.Size = new System.Drawing.Size(194, 22);
            this.msiExit.Text = "Beenden";
            this.msiExit.Click += new System.EventHandler(this.msiExit_Click);
            // 
            // lblCurrentStepInfo
            // 
            this.lblCurrentStepInfo.BackColor = System.Drawing.Color.Transparent;
            this.lblCurrentStepInfo.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCurrentStepInfo.ForeColor = System.Drawing.Color.DarkGray;
            this.lblCurrentStepInfo.Location = new System.Drawing.Point(37, 122);
            this.lblCurrentStepInfo.Name = "lblCurrentStepInfo";
            this.lblCurrentStepInfo.Size = new System.Drawing.Size(279, 9);
            this.lblCurrentStepInfo.TabIndex = 1;
            this.lblCurrentStepInfo.Text = "Lade..";
            // 
            // frmStartScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::torvaNex.MSCRM.CTI.Properties.Resources.cyteren_splash_bkg21;
            this.ClientSize = new System.Drawing.Size(356, 175);
            this.Controls.Add(this.lblCurrentStepInfo);
            this.Controls.Add(this.panel1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmStartScreen";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmStartScreen";
            this.Activated += new System.EventHandler(this.frmStartScreen_Activated);
            this.cmsContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.NotifyIcon notNotifier;
        private System.Windows.Forms.Label lblCurrentStepInfo;
        private System.Windows.Forms.ContextMenuStrip cmsContextMenu;
        private System.Windows.Forms.ToolStripMenuItem msiConfig;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem msiReload;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem msiExit;
    }
}
