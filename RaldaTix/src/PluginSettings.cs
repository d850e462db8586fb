/*
 * A settings form for one printer whose values live in a registry key under HKEY_CURRENT_USER,
 * plus a Tiff subkey for the resolution. The constructor builds the controls and the gradient
 * colours, Load copies the registry values into the controls, and Apply writes them back. Every
 * change handler only turns Apply on; Load and a successful Apply turn it off, so the button shows
 * whether there are unsaved edits. The two radio buttons pick the mode, and UpdateControls enables
 * the Info Pane fields to match. The printer name from the constructor is the shared state that
 * both Load and Apply use to build the key paths.
 */
namespace RaldaTix
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Net.Sockets;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using System.Security.Cryptography;

    /// <summary>
    /// Per-printer settings dialog. It reads and writes the printer's key under HKEY_CURRENT_USER.
    /// </summary>
    public class PluginSettings : System.Windows.Forms.Form
    {
        private System.Windows.Forms.RadioButton radioButtonDisable;
        private System.Windows.Forms.RadioButton radioButtonAbout;
        private System.Windows.Forms.Label labelSep1;
        private System.Windows.Forms.Button buttonApply;
        private System.Windows.Forms.TextBox textBoxInfo;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.TextBox textBoxUrl;
        private System.Windows.Forms.Label labelUrl;
        private System.Windows.Forms.Label labelImg;
        private System.Windows.Forms.TextBox textBoxImg;
        private System.Windows.Forms.Button buttonImg;
        private System.Windows.Forms.PictureBox pictureBoxImg;
        private System.Windows.Forms.Label labelPosX;
        private System.Windows.Forms.NumericUpDown numericUpDownPosX;
        private System.Windows.Forms.NumericUpDown numericUpDownPosY;
        private System.Windows.Forms.Label labelPosY;
        private System.Windows.Forms.Label labelSep2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numericUpDownRes;
        private System.Windows.Forms.Label labelSep3;
        /// <summary>
        /// Stays null unless designer components are added, which is why Dispose checks it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Both colours are fixed in the constructor and reused on every background repaint.
        /// </summary>
        private Color lightColor;
        private Color backgroundColor;
        /// <summary>
        /// Appended to the base key path. An empty name would make Load and Apply use the base key
        /// itself.
        /// </summary>
        private String printerName;


        /// <summary>
        /// The container is disposed only on an explicit Dispose, not from the finalizer path,
        /// before the base form releases its own resources.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginSettings));
            this.radioButtonDisable = new System.Windows.Forms.RadioButton();
            this.radioButtonAbout = new System.Windows.Forms.RadioButton();
            this.labelSep1 = new System.Windows.Forms.Label();
            this.buttonApply = new System.Windows.Forms.Button();
            this.textBoxInfo = new System.Windows.Forms.TextBox();
            this.labelInfo = new System.Windows.Forms.Label();
            this.buttonClose = new System.Windows.Forms.Button();
            this.textBoxUrl = new System.Windows.Forms.TextBox();
            this.labelUrl = new System.Windows.Forms.Label();
            this.labelImg = new System.Windows.Forms.Label();
            this.textBoxImg = new System.Windows.Forms.TextBox();
            this.buttonImg = new System.Windows.Forms.Button();
            this.pictureBoxImg = new System.Windows.Forms.PictureBox();
            this.labelPosX = new System.Windows.Forms.Label();
            this.numericUpDownPosX = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownPosY = new System.Windows.Forms.NumericUpDown();
            this.labelPosY = new System.Windows.Forms.Label();
            this.labelSep2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.numericUpDownRes = new System.Windows.Forms.NumericUpDown();
            this.labelSep3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxImg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPosX)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPosY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRes)).BeginInit();
            this.SuspendLayout();
            // 
            // radioButtonDisable
            // 
            this.radioButtonDisable.AutoSize = true;
            this.radioButtonDisable.BackColor = System.Drawing.Color.Transparent;
            this.radioButtonDisable.Location = new System.Drawing.Point(14, 17);
            this.radioButtonDisable.Name = "radioButtonDisable";
            this.radioButtonDisable.Size = new System.Drawing.Size(154, 17);
            this.radioButtonDisable.TabIndex = 0;
            this.radioButtonDisable.TabStop = true;
            this.radioButtonDisable.Text = "Disable the printer interface";
            this.radioButtonDisable.UseVisualStyleBackColor = false;
            this.radioButtonDisable.CheckedChanged += new System.EventHandler(this.radioButtonDisable_CheckedChanged);
            // 
            // radioButtonAbout
            // 
            this.radioButtonAbout.AutoSize = true;
            this.radioButtonAbout.BackColor = System.Drawing.Color.Transparent;
            this.radioButtonAbout.Location = new System.Drawing.Point(195, 17);
            this.radioButtonAbout.Name = "radioButtonAbout";
            this.radioButtonAbout.Size = new System.Drawing.Size(173, 17);
            this.radioButtonAbout.TabIndex = 1;
            this.radioButtonAbout.TabStop = true;
            this.radioButtonAbout.Text = "Show only the printer Info Pane";
            this.radioButtonAbout.UseVisualStyleBackColor = false;
            this.radioButtonAbout.CheckedChanged += new System.EventHandler(this.radioButtonAbout_CheckedChanged);
            // 
            // labelSep1
            // 
            this.labelSep1.BackColor = System.Drawing.SystemColors.Window;
            this.labelSep1.Location = new System.Drawing.Point(0, 190);
            this.labelSep1.Name = "labelSep1";
            this.labelSep1.Size = new System.Drawing.Size(414, 6);
            this.labelSep1.TabIndex = 2;
            // 
            // buttonApply
            // 
            this.buttonApply.Enabled = false;
            this.buttonApply.Location = new System.Drawing.Point(227, 273);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Size = new System.Drawing.Size(75, 23);
            this.buttonApply.TabIndex = 4;
            this.buttonApply.Text = "Apply";
            this.buttonApply.UseVisualStyleBackColor = true;
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            // 
            // textBoxInfo
            // 
            this.textBoxInfo.Enabled = false;
            this.textBoxInfo.Location = new System.Drawing.Point(86, 74);
            this.textBoxInfo.Name = "textBoxInfo";
            this.textBoxInfo.Size = new System.Drawing.Size(234, 20);
            this.textBoxInfo.TabIndex = 3;
            this.textBoxInfo.TextChanged += new System.EventHandler(this.textBoxInfo_TextChanged);
            // 
            // labelInfo
            // 
            this.labelInfo.AutoSize = true;
            this.labelInfo.BackColor = System.Drawing.Color.Transparent;
            this.labelInfo.Enabled = false;
            this.labelInfo.Location = new System.Drawing.Point(11, 77);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(48, 13);
            this.labelInfo.TabIndex = 2;
            this.labelInfo.Text = "Info text:";
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(324, 273);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 4;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // textBoxUrl
            // 
            this.textBoxUrl.Enabled = false;
            this.textBoxUrl.Location = new System.Drawing.Point(86, 100);
            this.textBoxUrl.Name = "textBoxUrl";
            this.textBoxUrl.Size = new System.Drawing.Size(234, 20);
            this.textBoxUrl.TabIndex = 6;
            this.textBoxUrl.TextChanged += new System.EventHandler(this.textBoxUrl_TextChanged);
            // 
            // labelUrl
            // 
            this.labelUrl.AutoSize = true;
            this.labelUrl.BackColor = System.Drawing.Color.Transparent;
            this.labelUrl.Enabled = false;
            this.labelUrl.Location = new System.Drawing.Point(11, 103);
            this.labelUrl.Name = "labelUrl";
            this.labelUrl.Size = new System.Drawing.Size(53, 13);
            this.labelUrl.TabIndex = 5;
            this.labelUrl.Text = "Info URL:";
            // 
            // labelImg
            // 
            this.labelImg.AutoSize = true;
            this.labelImg.BackColor = System.Drawing.Color.Transparent;
            this.labelImg.Enabled = false;
            this.labelImg.Location = new System.Drawing.Point(11, 129);
            this.labelImg.Name = "labelImg";
            this.labelImg.Size = new System.Drawing.Size(39, 13);
            this.labelImg.TabIndex = 7;
            this.labelImg.Text = "Image:";
            // 
            // textBoxImg
            // 
            this.textBoxImg.Enabled = false;
            this.textBoxImg.Location = new System.Drawing.Point(86, 126);
            this.textBoxImg.Name = "textBoxImg";
            this.textBoxImg.Size = new System.Drawing.Size(212, 20);
            this.textBoxImg.TabIndex = 8;
            this.textBoxImg.TextChanged += new System.EventHandler(this.textBoxImg_TextChanged);
            // 
            // buttonImg
            // 
            this.buttonImg.Location = new System.Drawing.Point(298, 126);
            this.buttonImg.Name = "buttonImg";
            this.buttonImg.Size = new System.Drawing.Size(22, 20);
            this.buttonImg.TabIndex = 9;
            this.buttonImg.Text = "...";
            this.buttonImg.UseVisualStyleBackColor = true;
            this.buttonImg.Click += new System.EventHandler(this.buttonImg_Click);
            // 
            // pictureBoxImg
            // 
            this.pictureBoxImg.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pictureBoxImg.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pictureBoxImg.Location = new System.Drawing.Point(328, 74);
            this.pictureBoxImg.Name = "pictureBoxImg";
            this.pictureBoxImg.Size = new System.Drawing.Size(71, 73);
            this.pictureBoxImg.TabIndex = 10;
            this.pictureBoxImg.TabStop = false;
            // 
            // labelPosX
            // 
            this.labelPosX.AutoSize = true;
            this.labelPosX.BackColor = System.Drawing.Color.Transparent;
            this.labelPosX.Enabled = false;
            this.labelPosX.Location = new System.Drawing.Point(11, 155);
            this.labelPosX.Name = "labelPosX";
            this.labelPosX.Size = new System.Drawing.Size(64, 13);
            this.labelPosX.TabIndex = 11;
            this.labelPosX.Text = "Position left:";
            // 
            // numericUpDownPosX
            // 
            this.numericUpDownPosX.Location = new System.Drawing.Point(86, 152);
            this.numericUpDownPosX.Maximum = new decimal(new int[] {
            400,
            0,
            0,
            0});
            this.numericUpDownPosX.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownPosX.Name = "numericUpDownPosX";
            this.numericUpDownPosX.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownPosX.TabIndex = 12;
            this.numericUpDownPosX.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownPosX.ValueChanged += new System.EventHandler(this.numericUpDownPosX_ValueChanged);
            // 
            // numericUpDownPosY
            // 
            this.numericUpDownPosY.Location = new System.Drawing.Point(227, 152);
            this.numericUpDownPosY.Maximum = new decimal(new int[] {
            400,
            0,
            0,
            0});
            this.numericUpDownPosY.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownPosY.Name = "numericUpDownPosY";
            this.numericUpDownPosY.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownPosY.TabIndex = 14;
            this.numericUpDownPosY.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownPosY.ValueChanged += new System.EventHandler(this.numericUpDownPosY_ValueChanged);
            // 
            // labelPosY
            // 
            this.labelPosY.AutoSize = true;
            this.labelPosY.BackColor = System.Drawing.Color.Transparent;
            this.labelPosY.Enabled = false;
            this.labelPosY.Location = new System.Drawing.Point(192, 155);
            this.labelPosY.Name = "labelPosY";
            this.labelPosY.Size = new System.Drawing.Size(29, 13);
            this.labelPosY.TabIndex = 13;
            this.labelPosY.Text = "Top:";
            // 
            // labelSep2
            // 
            this.labelSep2.BackColor = System.Drawing.SystemColors.Window;
            this.labelSep2.Location = new System.Drawing.Point(0, 50);
            this.labelSep2.Name = "labelSep2";
            this.labelSep2.Size = new System.Drawing.Size(414, 6);
            this.labelSep2.TabIndex = 15;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Enabled = false;
            this.label1.Location = new System.Drawing.Point(11, 215);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(60, 13);
            this.label1.TabIndex = 16;
            this.label1.Text = "Resolution:";
            // 
            // numericUpDownRes
            // 
            this.numericUpDownRes.Location = new System.Drawing.Point(86, 213);
            this.numericUpDownRes.Maximum = new decimal(new int[] {
            1200,
            0,
            0,
            0});
            this.numericUpDownRes.Minimum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.numericUpDownRes.Name = "numericUpDownRes";
            this.numericUpDownRes.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownRes.TabIndex = 17;
            this.numericUpDownRes.Value = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this.numericUpDownRes.ValueChanged += new System.EventHandler(this.numericUpDownRes_ValueChanged);
            // 
            // labelSep3
            // 
            this.labelSep3.BackColor = System.Drawing.SystemColors.Window;
            this.labelSep3.Location = new System.Drawing.Point(0, 249);
            this.labelSep3.Name = "labelSep3";
            this.labelSep3.Size = new System.Drawing.Size(414, 6);
            this.labelSep3.TabIndex = 18;
            // 
            // PluginSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(413, 312);
            this.Controls.Add(this.labelSep3);
            this.Controls.Add(this.numericUpDownRes);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelSep2);
            this.Controls.Add(this.numericUpDownPosY);
            this.Controls.Add(this.labelPosY);
            this.Controls.Add(this.numericUpDownPosX);
            this.Controls.Add(this.labelPosX);
            this.Controls.Add(this.pictureBoxImg);
            this.Controls.Add(this.buttonImg);
            this.Controls.Add(this.textBoxImg);
            this.Controls.Add(this.labelImg);
            this.Controls.Add(this.textBoxUrl);
            this.Controls.Add(this.labelUrl);
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.textBoxInfo);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.labelSep1);
            this.Controls.Add(this.radioButtonAbout);
            this.Controls.Add(this.radioButtonDisable);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PluginSettings";
            this.Text = "PBX - CYTERENFax Plug-in";
            this.Load += new System.EventHandler(this.PluginSettings_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxImg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPosX)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPosY)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRes)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// InitializeComponent must run first, because the colour code below reads this.BackColor
        /// and writes to the separator labels it creates.
        /// </summary>
        public PluginSettings(String printerName)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            lightColor = Color.White;
            // Captured once, so a later change to BackColor does not affect the gradient or the
            // separators.
            backgroundColor = this.BackColor;
            // Blends white halfway into the form background for the light end of the gradient.
            lightColor = Color.FromArgb((lightColor.R + backgroundColor.R) / 2, (lightColor.G + backgroundColor.G) / 2, (lightColor.B + backgroundColor.B) / 2);

            this.printerName = printerName;

            // Each separator is a quarter white and three quarters form background. For example, a
            // channel of 240 gives lightColor = (255+240)/2 = 247, then (247+240)/2 = 243.
            labelSep1.BackColor = Color.FromArgb((lightColor.R + backgroundColor.R) / 2, (lightColor.G + backgroundColor.G) / 2, (lightColor.B + backgroundColor.B) / 2);
            labelSep2.BackColor = labelSep1.BackColor;
            labelSep3.BackColor = labelSep1.BackColor;

            buttonApply.Enabled = false;
        }


        /// <summary>
        /// Base is not called, so the gradient fully replaces the default background fill.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Paints a diagonal gradient from the blended light colour down to the form
            // background.
            Brush brush = new LinearGradientBrush(this.ClientRectangle, lightColor, backgroundColor, LinearGradientMode.ForwardDiagonal);
            e.Graphics.FillRectangle(brush, this.ClientRectangle);
            brush.Dispose();
        }


        /// <summary>
        /// Selecting one radio button unchecks the other, so both handlers run on each switch.
        /// UpdateControls reads only radioButtonAbout.Checked, so the order does not matter.
        /// </summary>
        private void radioButtonDisable_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControls();
            buttonApply.Enabled = true;
        }

        /// <summary>
        /// Only the Info Pane fields follow the mode. The resolution stays editable in both modes.
        /// </summary>
        private void UpdateControls()
        {
            // If neither button is checked, every Info Pane field ends up disabled.
            labelInfo.Enabled = radioButtonAbout.Checked;
            textBoxInfo.Enabled = radioButtonAbout.Checked;
            labelUrl.Enabled = radioButtonAbout.Checked;
            textBoxUrl.Enabled = radioButtonAbout.Checked;
            labelImg.Enabled = radioButtonAbout.Checked;
            textBoxImg.Enabled = radioButtonAbout.Checked;
            buttonImg.Enabled = radioButtonAbout.Checked;
            labelPosX.Enabled = radioButtonAbout.Checked;
            numericUpDownPosX.Enabled = radioButtonAbout.Checked;
            labelPosY.Enabled = radioButtonAbout.Checked;
            numericUpDownPosY.Enabled = radioButtonAbout.Checked;
        }

        private void radioButtonAbout_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControls();
            buttonApply.Enabled = true;
        }

        /// <summary>
        /// Fires for every keystroke, and also when Load assigns the text.
        /// </summary>
        private void textBoxInfo_TextChanged(object sender, System.EventArgs e)
        {
            buttonApply.Enabled = true;
        }

        /// <summary>
        /// CreateSubKey creates missing keys, so a printer without saved settings shows the
        /// defaults below.
        /// </summary>
        private void PluginSettings_Load(object sender, System.EventArgs e)
        {
            try
            {
                int locked = 1;
                int noUI = 0;
                String noImage = "";
                String noText = "";
                String noUrl = "";
                // Used only when NoX or NoY is missing. The default of 32 lies within the 10–400
                // range of the controls.
                int noX = 32, noY = 32;
                int resol = 300;

                // Read the settings from the printer specific key
                using (RegistryKey eDocKey = Registry.CurrentUser.CreateSubKey("Software\\MAY Computer\\eDocPrintPro\\" + printerName))
                {
                    // A stored value that is not a DWORD makes this cast throw, and the outer
                    // catch leaves the controls at their designer values.
                    locked = (int)eDocKey.GetValue("Locked", 1);
                    // The same cast rule applies, so a NoUI that is not a DWORD also abandons the
                    // whole load.
                    noUI = (int)eDocKey.GetValue("NoUI", 0);

                    // Locked and NoUI must hold exactly one nonzero value, matching the two radio
                    // buttons. If both are zero or both are set, the dialog falls back to the
                    // disabled interface.
                    if ((locked == 0 && noUI == 0) || (locked != 0 && noUI != 0))
                    {
                        locked = 1;
                        noUI = 0;
                    }

                    // A value stored as anything but a string makes this cast throw, which ends
                    // the load in the outer catch.
                    noImage = (String)eDocKey.GetValue("NoImage", "");
                    noText = (String)eDocKey.GetValue("NoText", "");
                    noUrl = (String)eDocKey.GetValue("NoUrl", "");
                    noX = (int)eDocKey.GetValue("NoX", 32);
                    noY = (int)eDocKey.GetValue("NoY", 32);

                    eDocKey.Close();
                }

                // Read the TIFF resolution from the registry
                using (RegistryKey eDocKey = Registry.CurrentUser.CreateSubKey(
                            "Software\\MAY Computer\\eDocPrintPro\\" + printerName + "\\Tiff"))
                {
                    // A missing value gives 300, the same as the designer default of the
                    // resolution control.
                    resol = (int)eDocKey.GetValue("BWResolution", 300);

                    eDocKey.Close();
                }

                // Display the settings
                radioButtonDisable.Checked = (locked != 0);
                // After the normalisation above, exactly one of these is true. Its CheckedChanged
                // then runs UpdateControls, which enables or disables the Info Pane fields to
                // match.
                radioButtonAbout.Checked = (noUI != 0);
                textBoxInfo.Text = noText;
                textBoxUrl.Text = noUrl;
                textBoxImg.Text = noImage;
                // Value throws when outside Minimum/Maximum (10–400 for the positions, 60–1200 for
                // the resolution). The outer catch then skips every assignment after it.
                numericUpDownPosX.Value = noX;
                numericUpDownPosY.Value = noY;
                // Values from 60 to 1200 are accepted. A stored 50 or 2400 throws here and leaves
                // Apply enabled from the earlier change events.
                numericUpDownRes.Value = resol;

                // This inner try keeps a bad image path from skipping the buttonApply reset below.
                try
                {
                    // An empty or unreadable path is ignored and leaves the preview empty.
                    pictureBoxImg.BackgroundImage = Image.FromFile(noImage);
                }
                catch
                {
                }

                // Setting the controls above fires their change handlers, which enable Apply.
                // Turning it off again means loading alone never counts as an unsaved change.
                buttonApply.Enabled = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closing discards any edits that were not applied. Nothing is written here.
        /// </summary>
        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Like the other change handlers, this only marks the settings as modified.
        /// </summary>
        private void textBoxUrl_TextChanged(object sender, System.EventArgs e)
        {
            buttonApply.Enabled = true;
        }

        private void textBoxImg_TextChanged(object sender, System.EventArgs e)
        {
            buttonApply.Enabled = true;
        }

        /// <summary>
        /// Also fires when Load sets the value. Load clears Apply afterwards.
        /// </summary>
        private void numericUpDownPosX_ValueChanged(object sender, System.EventArgs e)
        {
            buttonApply.Enabled = true;
        }

        private void numericUpDownPosY_ValueChanged(object sender, System.EventArgs e)
        {
            buttonApply.Enabled = true;
        }

        /// <summary>
        /// Lets the user pick an image file, shows it as the preview, and marks the settings as
        /// modified.
        /// </summary>
        private void buttonImg_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Filter = "Image files(bmp, jpg, png, gif)|*.bmp;*.jpg;*.png;*.gif";
            // Cancelling leaves the path, the preview and Apply unchanged.
            if (openFileDlg.ShowDialog() == DialogResult.OK)
            {
                // Changing the path text also fires textBoxImg_TextChanged.
                textBoxImg.Text = openFileDlg.FileName;

                // Needed when the chosen file has the same path as the current text, because
                // TextChanged does not fire then.
                buttonApply.Enabled = true;

                try
                {
                    // The replaced image is released, so its file is no longer held open.
                    Image oldImage = pictureBoxImg.BackgroundImage;
                    // If this throws, the previous image stays in the preview and is not disposed.
                    pictureBoxImg.BackgroundImage = Image.FromFile(textBoxImg.Text);
                    if (oldImage != null)
                        oldImage.Dispose();
                }
                catch (Exception)
                {
                }
            }
            // Disposed after both the OK and the cancel paths.
            openFileDlg.Dispose();
        }

        /// <summary>
        /// Starts at 13, then adds code+7 for each odd character code and code+11 for each even
        /// one. For example, "AB" gives 13 + (65+7) + (66+11) = 162, and an empty string gives 13.
        /// </summary>
        private long Cs(String s)
        {
            // Each character adds at most 65535 + 11 = 65546. An int would overflow past about
            // 32,767 characters, so a long leaves ample room.
            long sum = 13;
            for (int i = 0; i < s.Length; i++)
            {
                // The parity of the character code, not its position, picks the addend.
                if ((s[i] % 2) != 0) sum += s[i] + 7;
                else sum += s[i] + 11;
            }
            return sum;
        }

        /// <summary>
        /// Writes every control back to the registry, with the same value names and kinds that Load
        /// reads.
        /// </summary>
        private void buttonApply_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Called on the printer's key path before any value is written. If it throws,
                // nothing below runs and Apply stays enabled.
                Program.SetDefault(Registry.CurrentUser,
                    "Software\\MAY Computer\\eDocPrintPro\\" + printerName);

                using (RegistryKey eDocKey = Registry.CurrentUser.CreateSubKey(
                    "Software\\MAY Computer\\eDocPrintPro\\" + printerName))
                {
                    // Written as a complementary 1/0 pair, the only combination the loader accepts
                    // unchanged.
                    eDocKey.SetValue("Locked", radioButtonDisable.Checked ? 1 : 0);
                    eDocKey.SetValue("NoUI", radioButtonAbout.Checked ? 1 : 0);
                    // Strings are stored as string values, which matches the string casts in Load.
                    eDocKey.SetValue("NoImage", textBoxImg.Text);
                    eDocKey.SetValue("NoText", textBoxInfo.Text);
                    eDocKey.SetValue("NoUrl", textBoxUrl.Text);
                    // The controls allow no decimal places, so the int cast loses nothing.
                    eDocKey.SetValue("NoX", (int)numericUpDownPosX.Value);
                    eDocKey.SetValue("NoY", (int)numericUpDownPosY.Value);

                    // The printer key is released before the Tiff subkey is opened separately
                    // below.
                    eDocKey.Close();

                    // Save the TIFF resolution in the registry
                    using (RegistryKey tiffKey = Registry.CurrentUser.CreateSubKey(
                            "Software\\MAY Computer\\eDocPrintPro\\" + printerName + "\\Tiff"))
                    {
                        // The resolution lives in the Tiff subkey, the same place the loader reads
                        // it from.
                        tiffKey.SetValue("BWResolution", (int)numericUpDownRes.Value);

                        tiffKey.Close();
                    }
                }

                // Reached only when every write succeeded, so Apply stays enabled after a failure.
                buttonApply.Enabled = false;
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Resolution changes mark the settings as modified in both modes, since this control is
        /// never disabled.
        /// </summary>
        private void numericUpDownRes_ValueChanged(object sender, System.EventArgs e)
        {
            buttonApply.Enabled = true;
        }

    }
}
