using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;

namespace torvaNex.MSCRM.CTI
{
    public delegate void CreateTelephoneActivity();
    public delegate void UpdateTelephoneActivity();

    
    /// <summary>
    /// Fn: Form to show notifications to user as a business from design.
    /// </summary>
    public partial class frmNotification : Form
    {
        public event CreateTelephoneActivity createTelephoneActivityEvent;
        public event UpdateTelephoneActivity updateTelephoneActivityEvent;
        private string _linkUrl = "";
        /// <summary>
        /// True means the next icon click creates the activity; false means it updates it.
        /// </summary>
        private bool createPhonecall = true;
        DateTime CallStartTime = new DateTime();
        /// <summary>
        /// Pixel gaps from the right and bottom edges, read each time the form is shown.
        /// </summary>
        public int positionXModifier = 20;
        public int positionYModifier = 20;


        /// <summary>
        /// Constrcutor, constructs the form
        /// </summary>
        public frmNotification()
        {
            InitializeComponent(); 
        }

        /// <summary>
        /// Shows the form at a certain position on the bottom right corner
        /// </summary>
        private void showWindowAtPosition()
        {
            // Offsets are measured from the primary screen's working area, which excludes the
            // taskbar. For example, with a 1920x1040 area, a 311x71 form and offsets of 20, the
            // form lands at (1589, 949).
            this.Location = new System.Drawing.Point(Screen.PrimaryScreen.WorkingArea.Width - Size.Width - positionXModifier, Screen.PrimaryScreen.WorkingArea.Height - Size.Height - positionYModifier);
            if ( !this.Visible )
            {
                this.Show();
            }
        }


        /// <summary>
        /// Simple message destined to the this class, to show notifications at bottom right corner
        /// </summary>
        /// <param name="Subject">Subject text string</param>
        /// <param name="Message">Message string to show</param>
        /// <param name="LinkUrl">Url to open when clicked on subject or message, can be null</param>
        public void InvokableShowSimpleMessage(string Subject, string Message, string LinkUrl)
        {
            if (!this.Visible)
            {
                this.lblDauer.Visible = true;
                this.lblDauerFullTime.Visible = true;
            }
            showWindowAtPosition();
            _linkUrl = LinkUrl;
            lblSubject.Text = Subject;
            this.lblInfoText.Text = Message;
            // Processes pending messages so the new text paints before returning; other queued UI
            // events can also run at this point.
            System.Windows.Forms.Application.DoEvents();
        }


        /// <summary>
        /// Simple message destined to external classes, to show notifications at bottom right corner
        /// </summary>
        /// <param name="Subject">Subject text string</param>
        /// <param name="Message">Message string to show</param>
        /// <param name="LinkUrl">Url to open when clicked on subject or message, can be null</param>
        public void showSimpleMessage(string Subject, string Message, string LinkUrl)
        {
            if (this.InvokeRequired)
            {
                NofityUser nu = new NofityUser(this.InvokableShowSimpleMessage);
                // Invoke blocks the calling thread until the UI thread has applied the message.
                this.Invoke(nu, new object[] { Subject, Message, LinkUrl});
            }
            else
            {
                InvokableShowSimpleMessage(Subject, Message, LinkUrl);
            }
        }

        private delegate void NofityUser(string Subject, string Message, string LinkUrl);

        /// <summary>
        /// Show default message box with title and content values
        /// </summary>
        /// <param name="Title">Title to show</param>
        /// <param name="Content">Message string to show</param>
        public void showMessageBox(string Title, string Content)
        {
            
            if ( this.InvokeRequired )
            {
                // Re-enters this method on the UI thread, where InvokeRequired is false.
                MessageBoxShower mbs = new MessageBoxShower(this.showMessageBox);
                this.Invoke(mbs, new object[] { Title, Content });
            }
            else
            {
                // Modal with no owner; a caller marshalled through Invoke stays blocked until the
                // user closes the box.
                MessageBox.Show(Content, Title);
            }
        }
        
        private delegate void MessageBoxShower(string Title, string Content);

        /// <summary>
        /// Resets the telephone icon for manual activity creation and the call duration
        /// </summary>
        public void resetNotifyImage()
        {
            if ( this.InvokeRequired )
            {
                System.Windows.Forms.MethodInvoker mi = new MethodInvoker(this.resetNotifyImage);
                this.Invoke(mi);
            }
            else
            {
                createPhonecall = true;
                pictureBox1.Image = global::torvaNex.MSCRM.CTI.Properties.Resources.telephone;
                ttNotification.SetToolTip(pictureBox1, "Telefonaktivität erstellen");
                pictureBox1.Visible = true;
                // timer1 is not stopped here, so if it is running, the next tick (within 200 ms)
                // overwrites this text.
                lblDauerFullTime.Text = "00:00:00";
            }
        }
        

        /// <summary>
        /// Must be called on the UI thread; hideMe does the marshalling. The timer and duration
        /// text are left unchanged.
        /// </summary>
        public void InvokableHide()
        {
            //reset telephone and hide form
            createPhonecall = true;
            pictureBox1.Image = global::torvaNex.MSCRM.CTI.Properties.Resources.telephone;
            pictureBox1.Visible = true;
            ttNotification.SetToolTip(pictureBox1, "Telefonaktivität erstellen");
            this.Hide();
        }

        /// <summary>
        /// Hide this form
        /// </summary>
        public void hideMe()
        {
            if (this.InvokeRequired)
            {
                hideForm h = new hideForm(this.InvokableHide);
                this.Invoke(h);
            }
            else
            {
                InvokableHide();
            }
        }
        
        /// <summary>
        /// Unterline labels when flying over with mouse
        /// </summary>
        private void underlineLabels(bool bUnterline)
        {
            // Only a change of state makes new fonts; the move events repeat the same state.
            if (lblSubject.Font.Underline == bUnterline)
                return;
            if ( bUnterline )
            {
                this.lblSubject.Font = new Font(lblSubject.Font, FontStyle.Bold | FontStyle.Underline);
                this.lblInfoText.Font = new Font(lblInfoText.Font, FontStyle.Underline);
            }
            else
            {
                this.lblSubject.Font = new Font(lblSubject.Font, FontStyle.Bold);
                this.lblInfoText.Font = new Font(lblInfoText.Font, FontStyle.Regular);
            }
        }

        private void lblSubject_MouseMove(object sender, MouseEventArgs e)
        {
            underlineLabels(true);
        }

        private void lblSubject_MouseLeave(object sender, EventArgs e)
        {
            underlineLabels(false);
        }

        private void lblHide_Click(object sender, EventArgs e)
        {
            //reset telephone and hide form
            createPhonecall = true;
            pictureBox1.Image = global::torvaNex.MSCRM.CTI.Properties.Resources.telephone;
            pictureBox1.Visible = true;
            ttNotification.SetToolTip(pictureBox1, "Telefonaktivität erstellen");
            this.Hide();
        }

        private void lblHide_MouseMove(object sender, MouseEventArgs e)
        {
            this.lblHide.BorderStyle = BorderStyle.FixedSingle;
            Color c = Color.FromKnownColor(KnownColor.Lavender);
            lblHide.BackColor = c;
        }

        private void lblHide_MouseLeave(object sender, EventArgs e)
        {
            this.lblHide.BorderStyle = BorderStyle.None;
            Color c = Color.FromKnownColor(KnownColor.WhiteSmoke);
            lblHide.BackColor = c;
        }

        private void lblSubject_Click(object sender, EventArgs e)
        {
            // A null or empty link makes the click do nothing; otherwise the shell opens the link
            // with its default handler.
            if ( _linkUrl != "" && _linkUrl != null )
            {
                linkOpener.Start(_linkUrl);
            }
        }

        private void lblInfoText_Click(object sender, EventArgs e)
        {
            if ( _linkUrl != "" && _linkUrl != null )
            {
                linkOpener.Start(_linkUrl);
            }
        }


        private void pictureBox1_Click(object sender, EventArgs e)
        {
            if (createTelephoneActivityEvent != null)
            {
                // The icon toggles between two states. The first click raises the create event and
                // switches to the clock icon, and the next click raises the update event. Nothing
                // happens at all while no create handler is subscribed.
                if (createPhonecall)
                {
                    createTelephoneActivityEvent();
                    // The flag flips only after the handler returns, so if the handler throws, the
                    // next click tries to create again.
                    createPhonecall = false;
                    pictureBox1.Image = global::torvaNex.MSCRM.CTI.Properties.Resources.uhr_klein;
                    ttNotification.SetToolTip(pictureBox1, "Telefonaktivität aktualisieren");
                    
                }
                else
                {
                    // Without an update subscriber the click is ignored and the icon stays in
                    // update mode.
                    if (updateTelephoneActivityEvent != null)
                    {
                        updateTelephoneActivityEvent();
                        createPhonecall = true;
                        pictureBox1.Image = global::torvaNex.MSCRM.CTI.Properties.Resources.telephone;
                        // After an update the icon is hidden, so a notification allows one
                        // create/update cycle until resetNotifyImage or a hide restores it.
                        pictureBox1.Visible = false;
                        ttNotification.SetToolTip(pictureBox1, "Telefonaktivität erstellen");
                    }
                }
            }
        }

        /// <summary>
        /// Sets the date and triggers timer start, when call not hung up yet
        /// </summary>
        /// <param name="StartTime">DateTime of start time, the default value stops the timer</param>
        private void InvokableSetCallStart(DateTime startTime)
        {
            // The default DateTime is the stop signal, so a real call start can never be
            // DateTime.MinValue. Stopping leaves the last shown duration on screen.
            if (startTime != new DateTime())
            {
                CallStartTime = startTime;
                this.lblDauer.Visible = true;
                this.lblDauerFullTime.Visible = true;
                // With a 200 ms interval, the duration display lags the real time by less than a
                // second.
                this.timer1.Start();
            }
            else
                this.timer1.Stop();
        }

        /// <summary>
        /// Sets the date and triggers timer start, when call not hung up yet, okay for external calls
        /// </summary>
        /// <param name="StartTime">DateTime of start time, the default value stops the timer</param>
        internal void setCallStart(DateTime startTime)
        {
            if (this.InvokeRequired)
            {
                SetCallStartTime sct = new SetCallStartTime(this.InvokableSetCallStart);
                this.Invoke(sct, new object[] { startTime });
            }
            else
                InvokableSetCallStart(startTime);
        }

        private delegate void SetCallStartTime( DateTime StartTime );

        /// <summary>
        /// Timer handler to calculate difference between now and call start time
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            System.TimeSpan diffResult = System.DateTime.Now - CallStartTime;
            // Whole hours, then minutes and seconds. For example, 00:01:05.1234567 shows as
            // "00:01:05" and 1.02:03:04 as "26:03:04".
            lblDauerFullTime.Text = ((int)diffResult.TotalHours).ToString("00") + diffResult.ToString(@"\:mm\:ss");
        }

        private void lblInfoText_MouseMove(object sender, MouseEventArgs e)
        {
            this.underlineLabels(true);
        }

        private void lblInfoText_MouseLeave(object sender, EventArgs e)
        {
            this.underlineLabels(false);
        }
    }
}
