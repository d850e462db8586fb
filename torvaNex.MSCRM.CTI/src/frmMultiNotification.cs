using System;
using System.Drawing;
using System.Windows.Forms;

namespace torvaNex.MSCRM.CTI
{
    public partial class frmMultiNotification : Form
    {
        #region locale Variablen
        /// <summary>
        /// Gap in pixels between the popup and the right and bottom edges of the primary working
        /// area.
        /// </summary>
        public int positionXModifier = 20;
        public int positionYModifier = 20;
        /// <summary>
        /// True means the next click on the phone icon creates an activity; false means it updates
        /// the one already created.
        /// </summary>
        bool createPhonecall = true;
        /// <summary>
        /// The default DateTime is a marker meaning "no call start"; InvokableSetCallStart stops
        /// the timer when it receives it.
        /// </summary>
        private DateTime CallStartTime = new DateTime();
        /// <summary>
        /// The list index used at creation; the update reuses it even if the selection has changed
        /// since.
        /// </summary>
        int TelephoneActivityIndex = -1;
        #endregion

        #region Event- und Methodenvorbereitungen

        /// <summary>
        /// Event zum Starten der Activitaerserstellung mit Index
        /// </summary>
        public event CreateTelephoneActivityMulti createTelephoneActivityEvent;

        /// <summary>
        /// Event zum aktualisieren der Activity über Index
        /// </summary>
        public event UpdateTelephoneActivityMulti updateTelephoneActivityEvent;

        /// <summary>
        /// internes Struct für die Anzeige in der ListBox
        /// </summary>
        public struct thisListBoxItem
        {
            /// <summary>
            /// Subject
            /// </summary>
            public string value;
            /// <summary>
            /// Link zum Call in MS CRM
            /// </summary>
            public string linkurl;

            /// <summary>
            /// Beinhaltet den Text für das Informationsfeld (lblInfoText)
            /// </summary>
            public string message;

            /// <summary>
            /// liefert den Anzeigetext für die ListBox
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // The ListBox displays ToString, so only the subject appears in the list.
                return value;
            }
        }


        #endregion

        #region Methoden

        /// <summary>
        /// Konstruktor, initialisiert die Komponenten der Oberfläche
        /// </summary>
        public frmMultiNotification()
        {
            InitializeComponent();
        }

        /// <summary>
        /// zeigt das Fenster an (immer unten rechts unter Berücksichtigung der Einstellung)
        /// </summary>
        private void showWindowAtPosition()
        {
            // Example: a 1920×1040 working area, a 354×125 form and 20/20 modifiers give the
            // location (1546, 895).
            this.Location = new Point((Screen.PrimaryScreen.WorkingArea.Width) - this.Size.Width - positionXModifier, (Screen.PrimaryScreen.WorkingArea.Height) - this.Size.Height - positionYModifier);
            if (!this.Visible)
            {
                this.Show();
            }
        }

        /// <summary>
        /// verstecken über Delegateevent
        /// </summary>
        public void InvokableHide()
        {
            // Back to create mode, so the next call starts with a new activity.
            createPhonecall = true;
            pictureBox1.Image = torvaNex.MSCRM.CTI.Properties.Resources.telephone;
            ttNotification.SetToolTip(this.pictureBox1, "Telefonaktivität erstellen");
            this.Hide();
        }

        /// <summary>
        /// Hilfsmethode zum Verstecken des Fensters
        /// </summary>
        public void hideMe()
        {
            if (this.InvokeRequired)
            {
                // Runs the hide on the UI thread when called from another thread.
                this.Invoke(new hideForm(InvokableHide));
            }
            else
                InvokableHide();
        }

        /// <summary>
        /// Verschickt eine Benachrichtigung für einen Telefonanruf
        /// </summary>
        /// <param name="PhoneNumber">Telefonummer des eingegangenen Anrufers</param>
        /// <param name="Message">Message der Notification(z.b. Entität, Name, Kunde etc)</param>
        public void InvokableShowMultiMessage(string PhoneNumber, string[] Subject, string[] Message, string[] LinkUrl)
        {
            // The duration is reset only when the popup was hidden; a repeat notification while it
            // is shown keeps the running time.
            if (!this.Visible)
            {
                this.lblDauer.Visible = true;
                this.lblDauerFullTime.Visible = true;
                this.lblDauerFullTime.Text = "00:00:00";
            }
            this.showWindowAtPosition();
            // Example: three matches give "<number> (3 gefunden)".
            lblSubject.Text = PhoneNumber + " (" + Subject.Length + " gefunden)";

            this.lstCaller.Items.Clear();

            // Subject, Message and LinkUrl are parallel arrays read at the same index; Message and
            // LinkUrl must be at least as long as Subject.
            for (int i = 0; i < Subject.Length; i++)
            {
                thisListBoxItem li;
                li.value = Subject[i];
                li.linkurl = LinkUrl[i];
                li.message = Message[i];
                this.lstCaller.Items.Add(li);
            }
            // Raises SelectedIndexChanged, which fills lblInfoText; Subject must hold at least one
            // entry for index 0 to exist.
            this.lstCaller.SelectedIndex = 0;

            // Lets the popup paint at once.
            Application.DoEvents();
        }

        /// <summary>
        /// Verschickt eine Benachrichtigung für einen Telefonanruf
        /// </summary>
        /// <param name="PhoneNumber">Telefonummer des eingegangenen Anrufers</param>
        /// <param name="Message">Message der Notification(z.b. Entität, Name, Kunde etc)</param>
        public void showSimpleMessage(string PhoneNumber, string[] Subject, string[] Message, string[] LinkUrl)
        {
            if (this.InvokeRequired)
            {
                // Marshals the call onto the UI thread that owns the controls.
                NofityUserMulti n = new NofityUserMulti(InvokableShowMultiMessage);
                Object[] objs = { PhoneNumber, Subject, Message, LinkUrl };
                this.Invoke(n, objs);
            }
            else
                InvokableShowMultiMessage(PhoneNumber, Subject, Message, LinkUrl);
        }

        /// <summary>
        /// Oeffnet den CRM Call bei DoppelKlick
        /// </summary>
        private void lstCaller_DoubleClick(object sender, EventArgs e)
        {
            // Opens the record only when the selected entry has a non-empty link; Process.Start
            // hands the URL to its registered handler.
            if (((thisListBoxItem)this.lstCaller.Items[this.lstCaller.SelectedIndex]).linkurl != null
                && ((thisListBoxItem)this.lstCaller.Items[this.lstCaller.SelectedIndex]).linkurl != "")
                linkOpener.Start(((thisListBoxItem)this.lstCaller.Items[this.lstCaller.SelectedIndex]).linkurl);
        }

        #endregion

        #region Delegates
        /// <summary>
        /// Delegate für Anzeige der Notification
        /// </summary>
        /// <param name="PhoneNumber"></param>
        /// <param name="Message"></param>
        private delegate void NofityUserMulti(string PhoneNumber, string[] Subject, string[] Message, string[] LinkUrl);

        /// <summary>
        /// resetet das Image wenn etwas falsches eingetragen wurde
        /// </summary>
        public void resetNotifyImage()
        {
            if (this.InvokeRequired)
            {
                // Calls itself again on the UI thread, which then takes the else branch.
                MethodInvoker method = new MethodInvoker(resetNotifyImage);
                this.Invoke(method);
            }
            else
            {
                createPhonecall = true;
                pictureBox1.Image = torvaNex.MSCRM.CTI.Properties.Resources.telephone;
                ttNotification.SetToolTip(this.pictureBox1, "Telefonaktivität erstellen");
                this.lblDauerFullTime.Text = "00:00:00";
            }
        }

        #endregion

        /// <summary>
        /// gleich wie hideMe
        /// </summary>
        private void lblHide_Click(object sender, EventArgs e)
        {
            createPhonecall = true;
            pictureBox1.Image = torvaNex.MSCRM.CTI.Properties.Resources.telephone;
            ttNotification.SetToolTip(this.pictureBox1, "Telefonaktivität erstellen");
            this.Hide();
        }

        /// <summary>
        /// zeigt das Rechteck bei Mouse Over
        /// </summary>
        private void lblHide_MouseMove(object sender, MouseEventArgs e)
        {
            lblHide.BorderStyle = BorderStyle.FixedSingle;
            Color c = Color.FromKnownColor(KnownColor.Lavender);
            lblHide.BackColor = c;
        }

        /// <summary>
        /// versteckt das Rechteck bei Mouse Leave
        /// </summary>
        private void lblHide_MouseLeave(object sender, EventArgs e)
        {
            lblHide.BorderStyle = BorderStyle.None;
            Color c = Color.FromKnownColor(KnownColor.WhiteSmoke);
            lblHide.BackColor = c;
        }

        /// <summary>
        /// Anzeige der Info
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lstCaller_SelectedIndexChanged(object sender, EventArgs e)
        {
            // No selection (e.g. while the list is cleared) or a null message leaves the previous
            // info text in place.
            if (this.lstCaller.SelectedIndex >= 0 && ((thisListBoxItem)this.lstCaller.Items[this.lstCaller.SelectedIndex]).message != null)
            {
                lblInfoText.Text = ((thisListBoxItem)this.lstCaller.Items[this.lstCaller.SelectedIndex]).message;
            }
        }

        /// <summary>
        /// erstellt bzw. aktualisiert die Telefonaktivität
        /// </summary>
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // Nothing happens without a selection or without a subscriber to the create event.
            if (this.lstCaller.SelectedIndex >= 0 && createTelephoneActivityEvent != null)
            {
                // The first click creates the activity and switches to update mode; the second
                // click updates it and switches back.
                if (createPhonecall)
                {
                    TelephoneActivityIndex = this.lstCaller.SelectedIndex; //wichtig!!, hier wird der vorher ausgewählte index gesetzt
                    createTelephoneActivityEvent.Invoke(TelephoneActivityIndex);
                    createPhonecall = false;
                    pictureBox1.Image = torvaNex.MSCRM.CTI.Properties.Resources.uhr_klein;
                    ttNotification.SetToolTip(this.pictureBox1, "Telefonaktivität aktualisieren");
                }
                else if (updateTelephoneActivityEvent != null)
                {
                    updateTelephoneActivityEvent.Invoke(TelephoneActivityIndex);
                    createPhonecall = true;
                    pictureBox1.Image = torvaNex.MSCRM.CTI.Properties.Resources.telephone;
                    ttNotification.SetToolTip(this.pictureBox1, "Telefonaktivität erstellen");
                }
            }
        }

        private delegate void SetCallStartTime(DateTime StartTime);

        private void InvokableSetCallStart(DateTime startTime)
        {
            // Any time other than the default starts the duration display counting from it; the
            // default stops the timer.
            if (startTime != new DateTime())
            {
                CallStartTime = startTime;
                this.lblDauer.Visible = true;
                this.lblDauerFullTime.Visible = true;
                timer1.Start();
            }
            else
                timer1.Stop();
        }

        /// <summary>
        /// Setz timer auf wann Anruf angekommen
        /// </summary>
        /// <param name="startTime"></param>
        internal void setCallStart(DateTime startTime)
        {
            if (this.InvokeRequired)
            {
                SetCallStartTime s = new SetCallStartTime(InvokableSetCallStart);
                object[] objs = { startTime };
                this.Invoke(s, objs);
            }
            else
                InvokableSetCallStart(startTime);
        }

        /// <summary>
        /// Setzt Label für aktuelle Call Dauer
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            TimeSpan span = DateTime.Now - CallStartTime;
            // Whole hours, then minutes and seconds, e.g. 00:01:05.1234567 shows as "00:01:05" and
            // 1.02:03:04 as "26:03:04".
            this.lblDauerFullTime.Text = ((int)span.TotalHours).ToString("00") + span.ToString(@"\:mm\:ss");
        }

        /// <summary>
        /// bisschen zu viel aber sinnvoll wenn man das fenster manuell vergrößern/verkleinern will
        /// </summary>
        private void frmMultiNotification_MouseMove(object sender, MouseEventArgs e)
        {
            //überprüfung ob man im Formularrand ist, ändert die Mouse-Cursors desto nachdem wo man sich beim Formular

            allowResizingX = false;
            allowResizingY = false;

            // Within 5 px of the left or right edge, width is resizable; the top and bottom corners
            // also allow height; any other position allows only height.
            if (e.Location.X < 5)
                if (e.Location.Y < 5)
                {
                    this.Cursor = Cursors.SizeNWSE;
                    allowResizingX = true;
                    allowResizingY = true;
                }
                else if (e.Location.Y > this.Height - 5)
                {
                    this.Cursor = Cursors.SizeNWSE;
                    allowResizingX = true;
                    allowResizingY = true;

                }
                else
                {
                    this.Cursor = Cursors.SizeWE;
                    allowResizingX = true;
                }
            else if (e.Location.X > this.Width - 5)
                if (e.Location.Y < 5)
                {
                    this.Cursor = Cursors.SizeNESW;
                    allowResizingX = true;
                    allowResizingY = true;
                }
                else if (e.Location.Y > this.Height - 5)
                {
                    this.Cursor = Cursors.SizeNESW;
                    allowResizingX = true;
                    allowResizingY = true;

                }
                else
                {
                    this.Cursor = Cursors.SizeWE;
                    allowResizingX = true;
                }
            else
            {
                this.Cursor = Cursors.SizeNS;
                allowResizingY = true;
            }

            // The flags stay set only while the left button is held, so moving the mouse alone
            // never resizes.
            if (e.Button != MouseButtons.Left)
            {
                allowResizingX = false;
                allowResizingY = false;
            }
        }

        /// <summary>
        /// Set in MouseMove and applied in MouseLeave.
        /// </summary>
        private Boolean allowResizingX;
        private Boolean allowResizingY;

        private void frmMultiNotification_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
            // A mouse right of (below) the form's middle dragged the right (bottom) edge, which then
            // ends at the cursor; otherwise the left (top) edge was dragged.
            Point mouseInForm = this.PointToClient(Control.MousePosition);
            if (allowResizingX)
                this.Width = mouseInForm.X > this.Width / 2 ? mouseInForm.X
                    : (Screen.PrimaryScreen.WorkingArea.Width) - Control.MousePosition.X - positionXModifier;
            if (allowResizingY)
                this.Height = mouseInForm.Y > this.Height / 2 ? mouseInForm.Y
                    : (Screen.PrimaryScreen.WorkingArea.Height) - Control.MousePosition.Y - positionYModifier;
            // Re-anchors to the bottom right with the new size, e.g. x = 1920 − 400 − 20 = 1500,
            // so after a left-edge drag the left edge lands at the cursor.
            if (allowResizingX || allowResizingY)
                this.SetBounds((Screen.PrimaryScreen.WorkingArea.Width) - this.Size.Width - positionXModifier,
                                (Screen.PrimaryScreen.WorkingArea.Height) - this.Size.Height - positionYModifier,
                                this.Width,
                                this.Height);

        }
    }
}
