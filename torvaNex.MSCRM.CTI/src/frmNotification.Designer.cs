namespace torvaNex.MSCRM.CTI
{
    partial class frmNotification
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblSubject;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblInfoText;
        private System.Windows.Forms.Label lblHide;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolTip ttNotification;
        private System.Windows.Forms.Label lblDauerFullTime;
        private System.Windows.Forms.Label lblDauer;
        private System.Windows.Forms.Timer timer1;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmNotification));
            this.lblSubject = new System.Windows.Forms.Label();
            this.lblInfoText = new System.Windows.Forms.Label();
            this.lblHide = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblDauerFullTime = new System.Windows.Forms.Label();
            this.lblDauer = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.ttNotification = new System.Windows.Forms.ToolTip(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lblSubject
            // 
            this.lblSubject.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblSubject.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSubject.Location = new System.Drawing.Point(43, 8);
            this.lblSubject.Name = "lblSubject";
            this.lblSubject.Size = new System.Drawing.Size(243, 13);
            this.lblSubject.TabIndex = 0;
            this.lblSubject.Text = "label1";
            this.lblSubject.MouseLeave += new System.EventHandler(this.lblSubject_MouseLeave);
            this.lblSubject.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lblSubject_MouseMove);
            this.lblSubject.Click += new System.EventHandler(this.lblSubject_Click);
            // 
            // lblInfoText
            // 
            this.lblInfoText.BackColor = System.Drawing.Color.Transparent;
            this.lblInfoText.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblInfoText.Location = new System.Drawing.Point(47, 25);
            this.lblInfoText.Name = "lblInfoText";
            this.lblInfoText.Size = new System.Drawing.Size(249, 37);
            this.lblInfoText.TabIndex = 2;
            this.lblInfoText.Text = "label1";
            this.lblInfoText.MouseLeave += new System.EventHandler(this.lblInfoText_MouseLeave);
            this.lblInfoText.Click += new System.EventHandler(this.lblInfoText_Click);
            this.lblInfoText.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lblInfoText_MouseMove);
            // 
            // lblHide
            // 
            this.lblHide.AutoSize = true;
            this.lblHide.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblHide.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblHide.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHide.Location = new System.Drawing.Point(291, 5);
            this.lblHide.Name = "lblHide";
            this.lblHide.Size = new System.Drawing.Size(13, 13);
            this.lblHide.TabIndex = 3;
            this.lblHide.Text = "X";
            this.lblHide.Click += new System.EventHandler(this.lblHide_Click);
            this.lblHide.MouseLeave += new System.EventHandler(this.lblHide_MouseLeave);
            this.lblHide.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lblHide_MouseMove);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panel1.Controls.Add(this.lblDauerFullTime);
            this.panel1.Controls.Add(this.lblDauer);
            this.panel1.Controls.Add(this.lblSubject);
            this.panel1.Controls.Add(this.lblInfoText);
            this.panel1.Controls.Add(this.lblHide);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Location = new System.Drawing.Point(1, 1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(309, 69);
            this.panel1.TabIndex = 4;
            // 
            // lblDauerFullTime
            // 
            this.lblDauerFullTime.BackColor = System.Drawing.Color.Transparent;
            this.lblDauerFullTime.Location = new System.Drawing.Point(1, 53);
            this.lblDauerFullTime.Name = "lblDauerFullTime";
            this.lblDauerFullTime.Size = new System.Drawing.Size(56, 15);
            this.lblDauerFullTime.TabIndex = 5;
            this.lblDauerFullTime.Text = "00:00:00";
            // 
            // lblDauer
            // 
            this.lblDauer.BackColor = System.Drawing.Color.Transparent;
            this.lblDauer.Location = new System.Drawing.Point(1, 40);
            this.lblDauer.Name = "lblDauer";
            this.lblDauer.Size = new System.Drawing.Size(48, 15);
            this.lblDauer.TabIndex = 4;
            this.lblDauer.Text = "Dauer:";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Image = global::torvaNex.MSCRM.CTI.Properties.Resources.telephone;
            this.pictureBox1.Location = new System.Drawing.Point(3, 9);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(38, 30);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            this.ttNotification.SetToolTip(this.pictureBox1, "Telefonaktivität erstellen");
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 200;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // frmNotification
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(311, 71);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmNotification";
            this.Text = "Anruf Benachrichtigung";
            this.TopMost = true;
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
