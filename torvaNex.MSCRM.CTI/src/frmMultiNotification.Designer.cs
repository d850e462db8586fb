namespace torvaNex.MSCRM.CTI
{
    partial class frmMultiNotification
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMultiNotification));
            this.lstCaller = new System.Windows.Forms.ListBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblInfoText = new System.Windows.Forms.Label();
            this.lblDauerFullTime = new System.Windows.Forms.Label();
            this.lblDauer = new System.Windows.Forms.Label();
            this.lblSubject = new System.Windows.Forms.Label();
            this.lblHide = new System.Windows.Forms.Label();
            this.ttNotification = new System.Windows.Forms.ToolTip(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lstCaller
            // 
            this.lstCaller.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lstCaller.FormattingEnabled = true;
            this.lstCaller.Location = new System.Drawing.Point(44, 22);
            this.lstCaller.Name = "lstCaller";
            this.lstCaller.Size = new System.Drawing.Size(297, 56);
            this.lstCaller.TabIndex = 0;
            this.lstCaller.SelectedIndexChanged += new System.EventHandler(this.lstCaller_SelectedIndexChanged);
            this.lstCaller.DoubleClick += new System.EventHandler(this.lstCaller_DoubleClick);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panel1.Controls.Add(this.lblInfoText);
            this.panel1.Controls.Add(this.lblDauerFullTime);
            this.panel1.Controls.Add(this.lblDauer);
            this.panel1.Controls.Add(this.lblSubject);
            this.panel1.Controls.Add(this.lblHide);
            this.panel1.Controls.Add(this.lstCaller);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Location = new System.Drawing.Point(1, 1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(352, 123);
            this.panel1.TabIndex = 5;
            // 
            // lblInfoText
            // 
            this.lblInfoText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblInfoText.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblInfoText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblInfoText.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblInfoText.Location = new System.Drawing.Point(57, 82);
            this.lblInfoText.Name = "lblInfoText";
            this.lblInfoText.Size = new System.Drawing.Size(284, 37);
            this.lblInfoText.TabIndex = 5;
            this.lblInfoText.Text = "label1";
            // 
            // lblDauerFullTime
            // 
            this.lblDauerFullTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblDauerFullTime.BackColor = System.Drawing.Color.Transparent;
            this.lblDauerFullTime.Location = new System.Drawing.Point(3, 105);
            this.lblDauerFullTime.Name = "lblDauerFullTime";
            this.lblDauerFullTime.Size = new System.Drawing.Size(56, 15);
            this.lblDauerFullTime.TabIndex = 7;
            this.lblDauerFullTime.Text = "00:00:00";
            // 
            // lblDauer
            // 
            this.lblDauer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblDauer.BackColor = System.Drawing.Color.Transparent;
            this.lblDauer.Location = new System.Drawing.Point(3, 92);
            this.lblDauer.Name = "lblDauer";
            this.lblDauer.Size = new System.Drawing.Size(48, 15);
            this.lblDauer.TabIndex = 6;
            this.lblDauer.Text = "Dauer:";
            // 
            // lblSubject
            // 
            this.lblSubject.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSubject.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblSubject.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSubject.Location = new System.Drawing.Point(41, 6);
            this.lblSubject.Name = "lblSubject";
            this.lblSubject.Size = new System.Drawing.Size(286, 13);
            this.lblSubject.TabIndex = 4;
            this.lblSubject.Text = "label1";
            // 
            // lblHide
            // 
            this.lblHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblHide.AutoSize = true;
            this.lblHide.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblHide.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblHide.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHide.Location = new System.Drawing.Point(333, 5);
            this.lblHide.Name = "lblHide";
            this.lblHide.Size = new System.Drawing.Size(13, 13);
            this.lblHide.TabIndex = 3;
            this.lblHide.Text = "X";
            this.lblHide.MouseLeave += new System.EventHandler(this.lblHide_MouseLeave);
            this.lblHide.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lblHide_MouseMove);
            this.lblHide.Click += new System.EventHandler(this.lblHide_Click);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Image = global::torvaNex.MSCRM.CTI.Properties.Resources.telephone;
            this.pictureBox1.Location = new System.Drawing.Point(6, 9);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(38, 30);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            this.ttNotification.SetToolTip(this.pictureBox1, "Telefonaktivität erstellen");
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // frmMultiNotification
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(354, 125);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmMultiNotification";
            this.Text = "Anruf Benachrichtigung";
            this.TopMost = true;
            this.MouseLeave += new System.EventHandler(this.frmMultiNotification_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmMultiNotification_MouseMove);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListBox lstCaller;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblHide;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblSubject;
        private System.Windows.Forms.Label lblInfoText;
        private System.Windows.Forms.ToolTip ttNotification;
        private System.Windows.Forms.Label lblDauerFullTime;
        private System.Windows.Forms.Label lblDauer;
        private System.Windows.Forms.Timer timer1;
    }
}
