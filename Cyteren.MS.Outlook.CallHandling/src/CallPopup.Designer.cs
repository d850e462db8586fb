namespace Cyteren.MS.Outlook.CallHandling
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Klasse, um Informationen über eingehende Anrufe anzuzeigen (Popup).
    /// </summary>
    public partial class CallPopup : Form
    {
        /// <summary>
        /// Wird beim Schließen des Objekts aufgerufen, um den Destruktor aufzurufen.
        /// </summary>
        /// <param name="disposing">Wert, der angibt, ob Ressourcen zusätzlich bereinigt werden sollen.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Legt die Eigenschaften der Komponenten im Formular fest. Diese Methode darf nicht geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CallPopup));
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblAdditionalInfo = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblClose = new System.Windows.Forms.Label();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.lblAdditionalInfo);
            this.panel1.Controls.Add(this.lblName);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.lblClose);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(131)))), ((int)(((byte)(179)))));
            this.panel1.Name = "panel1";
            // 
            // lblAdditionalInfo
            // 
            this.lblAdditionalInfo.AutoEllipsis = true;
            resources.ApplyResources(this.lblAdditionalInfo, "lblAdditionalInfo");
            this.lblAdditionalInfo.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblAdditionalInfo.Name = "lblAdditionalInfo";
            this.toolTips.SetToolTip(this.lblAdditionalInfo, resources.GetString("lblAdditionalInfo.ToolTip"));
            // 
            // lblName
            // 
            this.lblName.AutoEllipsis = true;
            this.lblName.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.lblName, "lblName");
            this.lblName.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblName.Name = "lblName";
            this.toolTips.SetToolTip(this.lblName, resources.GetString("lblName.ToolTip"));
            this.lblName.MouseLeave += new System.EventHandler(this.lblName_MouseLeave);
            this.lblName.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lblName_MouseMove);
            this.lblName.Click += new System.EventHandler(this.lblName_Click);
            this.lblName.MouseHover += new System.EventHandler(this.lblName_MouseHover);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Image = global::Cyteren.MS.Outlook.CallHandling.Properties.Resources.Anruf_Popup_hoerer;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            this.toolTips.SetToolTip(this.pictureBox1, resources.GetString("pictureBox1.ToolTip"));
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // lblClose
            // 
            resources.ApplyResources(this.lblClose, "lblClose");
            this.lblClose.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblClose.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblClose.Name = "lblClose";
            this.lblClose.Click += new System.EventHandler(this.lblClose_Click);
            // 
            // toolTips
            // 
            this.toolTips.AutoPopDelay = 3000;
            this.toolTips.InitialDelay = 200;
            this.toolTips.ReshowDelay = 100;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "CallPopup";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #region "Objekte"

        /// <summary>
        /// Der Container für die Komponenten.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Der Container, in dem das Popup auf dem Desktop angezeigt wird.
        /// </summary>
        private System.Windows.Forms.Panel panel1;

        /// <summary>
        /// Ein PictureBox, um ein Bild anzuzeigen, wenn der Adressat noch nicht kontaktiert wurde.
        /// </summary>
        private System.Windows.Forms.PictureBox pictureBox1;

        /// <summary>
        /// Label, um weitere Informationen zu der Nummer des Adressaten anzuzeigen.
        /// </summary>
        private System.Windows.Forms.Label lblAdditionalInfo;

        /// <summary>
        /// Label, das den Namen des Adressaten enthält.
        /// </summary>
        private System.Windows.Forms.Label lblName;

        /// <summary>
        /// Label, um das Popup zu schließen.
        /// </summary>
        private System.Windows.Forms.Label lblClose;

        private ToolTip toolTips;

        #endregion

    }
}
