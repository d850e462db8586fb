namespace Cyteren.MS.Exchange
{
    partial class ConfigGUI
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        private void InitializeComponent()
        {
            this.grpExchange = new System.Windows.Forms.GroupBox();
            this.lblPublicFolderURI = new System.Windows.Forms.Label();
            this.txtPublicFolderURI = new System.Windows.Forms.TextBox();
            this.lblUsername = new System.Windows.Forms.Label();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblDomain = new System.Windows.Forms.Label();
            this.txtDomain = new System.Windows.Forms.TextBox();
            this.grpNumbers = new System.Windows.Forms.GroupBox();
            this.lblCountryCode = new System.Windows.Forms.Label();
            this.txtCountryCode = new System.Windows.Forms.TextBox();
            this.lblAreaCode = new System.Windows.Forms.Label();
            this.txtAreaCode = new System.Windows.Forms.TextBox();
            this.lblInternalNumberLength = new System.Windows.Forms.Label();
            this.nudInternalNumberLength = new System.Windows.Forms.NumericUpDown();
            this.lblSyncInterval = new System.Windows.Forms.Label();
            this.nudSyncInterval = new System.Windows.Forms.NumericUpDown();
            this.chkSyncGAL = new System.Windows.Forms.CheckBox();
            this.lblFolders = new System.Windows.Forms.Label();
            this.tvFolders = new System.Windows.Forms.TreeView();
            this.lblSearchFields = new System.Windows.Forms.Label();
            this.clbSearchFields = new System.Windows.Forms.CheckedListBox();
            this.btnLoadFolders = new System.Windows.Forms.Button();
            this.btnTest = new System.Windows.Forms.Button();
            this.btnSync = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.grpExchange.SuspendLayout();
            this.grpNumbers.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudInternalNumberLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSyncInterval)).BeginInit();
            this.SuspendLayout();
            // 
            // grpExchange
            // 
            this.grpExchange.Controls.Add(this.lblPublicFolderURI);
            this.grpExchange.Controls.Add(this.txtPublicFolderURI);
            this.grpExchange.Controls.Add(this.lblUsername);
            this.grpExchange.Controls.Add(this.txtUsername);
            this.grpExchange.Controls.Add(this.lblPassword);
            this.grpExchange.Controls.Add(this.txtPassword);
            this.grpExchange.Controls.Add(this.lblDomain);
            this.grpExchange.Controls.Add(this.txtDomain);
            this.grpExchange.Location = new System.Drawing.Point(12, 12);
            this.grpExchange.Name = "grpExchange";
            this.grpExchange.Size = new System.Drawing.Size(320, 200);
            this.grpExchange.TabIndex = 0;
            this.grpExchange.TabStop = false;
            this.grpExchange.Text = "Exchange";
            // 
            // lblPublicFolderURI
            // 
            this.lblPublicFolderURI.AutoSize = true;
            this.lblPublicFolderURI.Location = new System.Drawing.Point(10, 22);
            this.lblPublicFolderURI.Name = "lblPublicFolderURI";
            this.lblPublicFolderURI.Text = "Public-Folder-URI:";
            // 
            // txtPublicFolderURI
            // 
            this.txtPublicFolderURI.Location = new System.Drawing.Point(10, 40);
            this.txtPublicFolderURI.Name = "txtPublicFolderURI";
            this.txtPublicFolderURI.Size = new System.Drawing.Size(300, 20);
            this.txtPublicFolderURI.TabIndex = 1;
            // 
            // lblUsername
            // 
            this.lblUsername.AutoSize = true;
            this.lblUsername.Location = new System.Drawing.Point(10, 75);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Text = "Benutzer:";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(110, 72);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(200, 20);
            this.txtUsername.TabIndex = 2;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(10, 113);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Text = "Kennwort:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(110, 110);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(200, 20);
            this.txtPassword.TabIndex = 3;
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // lblDomain
            // 
            this.lblDomain.AutoSize = true;
            this.lblDomain.Location = new System.Drawing.Point(10, 151);
            this.lblDomain.Name = "lblDomain";
            this.lblDomain.Text = "Domäne:";
            // 
            // txtDomain
            // 
            this.txtDomain.Location = new System.Drawing.Point(110, 148);
            this.txtDomain.Name = "txtDomain";
            this.txtDomain.Size = new System.Drawing.Size(200, 20);
            this.txtDomain.TabIndex = 4;
            // 
            // grpNumbers
            // 
            this.grpNumbers.Controls.Add(this.lblCountryCode);
            this.grpNumbers.Controls.Add(this.txtCountryCode);
            this.grpNumbers.Controls.Add(this.lblAreaCode);
            this.grpNumbers.Controls.Add(this.txtAreaCode);
            this.grpNumbers.Controls.Add(this.lblInternalNumberLength);
            this.grpNumbers.Controls.Add(this.nudInternalNumberLength);
            this.grpNumbers.Controls.Add(this.lblSyncInterval);
            this.grpNumbers.Controls.Add(this.nudSyncInterval);
            this.grpNumbers.Controls.Add(this.chkSyncGAL);
            this.grpNumbers.Location = new System.Drawing.Point(12, 222);
            this.grpNumbers.Name = "grpNumbers";
            this.grpNumbers.Size = new System.Drawing.Size(320, 210);
            this.grpNumbers.TabIndex = 5;
            this.grpNumbers.TabStop = false;
            this.grpNumbers.Text = "Rufnummern und Synchronisation";
            // 
            // lblCountryCode
            // 
            this.lblCountryCode.AutoSize = true;
            this.lblCountryCode.Location = new System.Drawing.Point(10, 27);
            this.lblCountryCode.Name = "lblCountryCode";
            this.lblCountryCode.Text = "Landesvorwahl:";
            // 
            // txtCountryCode
            // 
            this.txtCountryCode.Location = new System.Drawing.Point(210, 24);
            this.txtCountryCode.Name = "txtCountryCode";
            this.txtCountryCode.Size = new System.Drawing.Size(100, 20);
            this.txtCountryCode.TabIndex = 6;
            // 
            // lblAreaCode
            // 
            this.lblAreaCode.AutoSize = true;
            this.lblAreaCode.Location = new System.Drawing.Point(10, 63);
            this.lblAreaCode.Name = "lblAreaCode";
            this.lblAreaCode.Text = "Ortsvorwahl:";
            // 
            // txtAreaCode
            // 
            this.txtAreaCode.Location = new System.Drawing.Point(210, 60);
            this.txtAreaCode.Name = "txtAreaCode";
            this.txtAreaCode.Size = new System.Drawing.Size(100, 20);
            this.txtAreaCode.TabIndex = 7;
            // 
            // lblInternalNumberLength
            // 
            this.lblInternalNumberLength.AutoSize = true;
            this.lblInternalNumberLength.Location = new System.Drawing.Point(10, 99);
            this.lblInternalNumberLength.Name = "lblInternalNumberLength";
            this.lblInternalNumberLength.Text = "Länge interner Rufnummern:";
            // 
            // nudInternalNumberLength
            // 
            this.nudInternalNumberLength.Location = new System.Drawing.Point(210, 96);
            this.nudInternalNumberLength.Name = "nudInternalNumberLength";
            this.nudInternalNumberLength.Size = new System.Drawing.Size(100, 20);
            this.nudInternalNumberLength.TabIndex = 8;
            // 
            // lblSyncInterval
            // 
            this.lblSyncInterval.AutoSize = true;
            this.lblSyncInterval.Location = new System.Drawing.Point(10, 135);
            this.lblSyncInterval.Name = "lblSyncInterval";
            this.lblSyncInterval.Text = "Sync-Intervall (Minuten):";
            // 
            // nudSyncInterval
            // 
            this.nudSyncInterval.Location = new System.Drawing.Point(210, 132);
            this.nudSyncInterval.Maximum = new decimal(new int[] { 10080, 0, 0, 0 });
            this.nudSyncInterval.Name = "nudSyncInterval";
            this.nudSyncInterval.Size = new System.Drawing.Size(100, 20);
            this.nudSyncInterval.TabIndex = 9;
            // 
            // chkSyncGAL
            // 
            this.chkSyncGAL.AutoSize = true;
            this.chkSyncGAL.Location = new System.Drawing.Point(10, 172);
            this.chkSyncGAL.Name = "chkSyncGAL";
            this.chkSyncGAL.TabIndex = 10;
            this.chkSyncGAL.Text = "GAL in den Ordner " + ConfigSettings.STR_CYTERENGAL + " synchronisieren";
            // 
            // lblFolders
            // 
            this.lblFolders.AutoSize = true;
            this.lblFolders.Location = new System.Drawing.Point(345, 12);
            this.lblFolders.Name = "lblFolders";
            this.lblFolders.Text = "Öffentliche Ordner (synchronisiert):";
            // 
            // tvFolders
            // 
            this.tvFolders.CheckBoxes = true;
            this.tvFolders.Location = new System.Drawing.Point(345, 30);
            this.tvFolders.Name = "tvFolders";
            this.tvFolders.Size = new System.Drawing.Size(300, 200);
            this.tvFolders.TabIndex = 11;
            // 
            // lblSearchFields
            // 
            this.lblSearchFields.AutoSize = true;
            this.lblSearchFields.Location = new System.Drawing.Point(345, 240);
            this.lblSearchFields.Name = "lblSearchFields";
            this.lblSearchFields.Text = "Suchfelder:";
            // 
            // clbSearchFields
            // 
            this.clbSearchFields.CheckOnClick = true;
            this.clbSearchFields.Location = new System.Drawing.Point(345, 258);
            this.clbSearchFields.Name = "clbSearchFields";
            this.clbSearchFields.Size = new System.Drawing.Size(300, 174);
            this.clbSearchFields.TabIndex = 12;
            // 
            // btnLoadFolders
            // 
            this.btnLoadFolders.Location = new System.Drawing.Point(12, 445);
            this.btnLoadFolders.Name = "btnLoadFolders";
            this.btnLoadFolders.Size = new System.Drawing.Size(150, 26);
            this.btnLoadFolders.TabIndex = 13;
            this.btnLoadFolders.Text = "Ordner laden";
            this.btnLoadFolders.Click += new System.EventHandler(this.btnLoadFolders_Click);
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(172, 445);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(150, 26);
            this.btnTest.TabIndex = 14;
            this.btnTest.Text = "Verbindung testen";
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // btnSync
            // 
            this.btnSync.Location = new System.Drawing.Point(345, 445);
            this.btnSync.Name = "btnSync";
            this.btnSync.Size = new System.Drawing.Size(150, 26);
            this.btnSync.TabIndex = 15;
            this.btnSync.Text = "Jetzt synchronisieren";
            this.btnSync.Click += new System.EventHandler(this.btnSync_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(505, 445);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(140, 26);
            this.btnSave.TabIndex = 16;
            this.btnSave.Text = "Speichern";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // ConfigGUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(657, 483);
            this.Controls.Add(this.grpExchange);
            this.Controls.Add(this.grpNumbers);
            this.Controls.Add(this.lblFolders);
            this.Controls.Add(this.tvFolders);
            this.Controls.Add(this.lblSearchFields);
            this.Controls.Add(this.clbSearchFields);
            this.Controls.Add(this.btnLoadFolders);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.btnSync);
            this.Controls.Add(this.btnSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ConfigGUI";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CYTEREN MS Exchange Connector";
            this.Shown += new System.EventHandler(this.ConfigGUI_Shown);
            this.grpExchange.ResumeLayout(false);
            this.grpExchange.PerformLayout();
            this.grpNumbers.ResumeLayout(false);
            this.grpNumbers.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudInternalNumberLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSyncInterval)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.GroupBox grpExchange;
        private System.Windows.Forms.Label lblPublicFolderURI;
        private System.Windows.Forms.TextBox txtPublicFolderURI;
        private System.Windows.Forms.Label lblUsername;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblDomain;
        private System.Windows.Forms.TextBox txtDomain;
        private System.Windows.Forms.GroupBox grpNumbers;
        private System.Windows.Forms.Label lblCountryCode;
        private System.Windows.Forms.TextBox txtCountryCode;
        private System.Windows.Forms.Label lblAreaCode;
        private System.Windows.Forms.TextBox txtAreaCode;
        private System.Windows.Forms.Label lblInternalNumberLength;
        private System.Windows.Forms.NumericUpDown nudInternalNumberLength;
        private System.Windows.Forms.Label lblSyncInterval;
        private System.Windows.Forms.NumericUpDown nudSyncInterval;
        private System.Windows.Forms.CheckBox chkSyncGAL;
        private System.Windows.Forms.Label lblFolders;
        private System.Windows.Forms.TreeView tvFolders;
        private System.Windows.Forms.Label lblSearchFields;
        private System.Windows.Forms.CheckedListBox clbSearchFields;
        private System.Windows.Forms.Button btnLoadFolders;
        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.Button btnSync;
        private System.Windows.Forms.Button btnSave;
    }
}
