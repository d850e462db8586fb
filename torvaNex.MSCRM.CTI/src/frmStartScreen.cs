/*
 * Splash screen and tray icon for start-up. On first activation it creates a callHandling,
 * subscribes to its step events and starts initialization, then turns each reported step into a
 * width for the orange progress bar. Step events may come from another thread and are marshalled
 * onto the UI thread before the bar or labels change. A width of zero hides the splash and shows a
 * start balloon tip, and a negative width shows the failed step and opens the configuration
 * dialog. The tray menu's reload item, and an OK from that dialog, dispose the handler and rebuild
 * it in the same order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace torvaNex.MSCRM.CTI
{
    public partial class frmStartScreen : Form
    {
        private callHandling myCallHandling;
        private frmConfiguration Konfiguration;
        /// <summary>
        /// Full bar width in pixels; changeProgress never makes the bar wider than this.
        /// </summary>
        private int PanelProgressMaxLength = 307;
        private int StepWidth = 1;

        public frmStartScreen()
        {
            InitializeComponent();
            // The bar starts empty, replacing the designer's width of 200.
            panel1.Width = 0;
            panel1.BackColor = System.Drawing.Color.FromArgb(251, 175, 24);
        }

        private delegate void ProgressBarMover(int ProgressWidth);

        /// <summary>
        /// Activated fires each time the form regains focus, so this flag keeps initialization to
        /// the first activation only.
        /// </summary>
        bool firstActivate = true;
        /// <summary>
        /// Event wird ausgeloest, sobald das Hauptfenster geoefffnet wird.
        /// </summary>
        private void frmStartScreen_Activated(object sender, EventArgs e)
        {
            if (firstActivate)
            {
                firstActivate = false;
                myCallHandling = new callHandling();
                myCallHandling.thisStepChanged += new StepChangeEvent(myCallHandling_thisStepChanged);
                // Integer division, e.g. 307 / 6 steps = 51 px per step, so the last step reaches
                // 306 px, not 307.
                this.StepWidth = PanelProgressMaxLength / this.myCallHandling.initSteps;
                // Runs after the subscription and StepWidth are set, so the first step event
                // already finds a valid bar width.
                myCallHandling.initializeCallHandling();
            }

        }

        /// <summary>
        /// Methode um den Ladeindikator auf dem StartSplash zu verschieben
        /// </summary>
        /// <param name="ProgressWidth"></param>
        private void changeProgress(Int32 ProgressWidth)
        {
            // Zero width, e.g. step 0 × 51, ends the splash: the label shows the step name, then
            // the form hides and a tray balloon appears.
            if (ProgressWidth == 0)
            {
                this.lblCurrentStepInfo.Text = this.myCallHandling.currentInitStepName;
                this.notNotifier.Text = "CYTEREN MS Dynamics CRM Connector";
                Application.DoEvents();
                // DoEvents paints the final text first, and the pause keeps it visible for half a
                // second before hiding.
                System.Threading.Thread.Sleep(500);
                Hide();

                this.notNotifier.BalloonTipTitle = "CYTEREN MS Dynamics CRM Connector gestartet";
                this.notNotifier.BalloonTipText = "CYTEREN MS Dynamics CRM Connector wurde erfolgreich gestartet.";
                this.notNotifier.ShowBalloonTip(2);
            }
            else if (ProgressWidth < 0)
            {
                // A negative width, e.g. step −1 × 51 = −51, shows the failing step for two
                // seconds before the configuration dialog opens.
                this.lblCurrentStepInfo.Text = "Fehlerhaft: " + this.myCallHandling.currentInitStepName;
                Application.DoEvents();
                System.Threading.Thread.Sleep(2000);
                Hide();
                this.showConfig();
            }
            else
            {
                if (ProgressWidth > PanelProgressMaxLength)
                {
                    panel1.Width = PanelProgressMaxLength;
                }
                else
                {
                    panel1.Width = ProgressWidth;
                }
                this.lblCurrentStepInfo.Text = this.myCallHandling.currentInitStepName;
                this.notNotifier.Text = this.myCallHandling.currentInitStepName;
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Methode um das Ereignis des Programm einteilers abzufangen für die Anzeige des Fortschrittes
        /// </summary>
        private void myCallHandling_thisStepChanged()
        {
            // Step events can arrive off the UI thread, and Invoke blocks until the bar has been
            // updated.
            if (this.InvokeRequired)
            {
                ProgressBarMover p = new ProgressBarMover(changeProgress);
                // Step number times StepWidth gives the bar width, e.g. step 2 × 51 = 102 px.
                object[] objs = { myCallHandling.currentInitStep * StepWidth };
                this.Invoke(p, objs);
            }
            else
                changeProgress(myCallHandling.currentInitStep * StepWidth);
        }

        private void msiExit_Click(object sender, EventArgs e)
        {
            // Any error while disposing is swallowed so the application still exits.
            try
            {
                myCallHandling.DisposeMe();
                myCallHandling = null;
                this.Konfiguration = null;
            }
            catch
            {
            }
            Application.Exit();
        }

        private void msiReload_Click(object sender, EventArgs e)
        {
            // Unlike exit, no try block here, so an exception from DisposeMe stops the reload.
            myCallHandling.DisposeMe();
            myCallHandling = null;
            myCallHandling = new callHandling();
            myCallHandling.thisStepChanged += new StepChangeEvent(myCallHandling_thisStepChanged);
            this.StepWidth = PanelProgressMaxLength / this.myCallHandling.initSteps;
            myCallHandling.initializeCallHandling();
        }

        private void msiConfig_Click(object sender, EventArgs e)
        {
            this.showConfig();
        }

        void showConfig()
        {
            // A fresh dialog is shown modally each time and disposed as soon as its result has
            // been read.
            this.Konfiguration = new frmConfiguration();
            DialogResult result = this.Konfiguration.ShowDialog();
            this.Konfiguration.Dispose();

            // Only an OK result rebuilds and re-initializes the call handling; any other result
            // leaves the current handler running.
            if (result == DialogResult.OK)
            {
                myCallHandling.DisposeMe();
                myCallHandling = null;
                myCallHandling = new callHandling();
                myCallHandling.thisStepChanged += new StepChangeEvent(myCallHandling_thisStepChanged);
                this.StepWidth = PanelProgressMaxLength / this.myCallHandling.initSteps;
                myCallHandling.initializeCallHandling();
            }
        }

    }
}
