/*
 * Holds the per-fax data that progress handling needs: the server fax id, the number, the text and
 * PDF file paths, the dialog position, a retry count, the progress form and a flag marking the fax
 * as waiting for a worker thread. Only State raises an event, and only when the new value differs
 * from the old one. UcpManager sets State from server updates and listens to StateChanged to clean
 * up finished faxes.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using Cyteren.WinClient.Forms;
using Cyteren.Integration.Uci.V20;

namespace Cyteren.WinClient.UcpImplementation
{
    /// <summary>
    /// This class stores all data which is relevant for instance for the progress forms
    /// </summary>
    internal class Fax
    {
        #region Delegates
        public delegate void StateChangedDelegate(Fax sender, string oldState, string newState);
        #endregion

        #region Events
        public event StateChangedDelegate StateChanged;
        #endregion

        #region Local data
        /// <summary>
        /// Starts as FaxState.starting, so setting State to starting on a new Fax raises no event.
        /// </summary>
        private string state = FaxState.starting;
        private string number;
        private string id;
        private string textFile;
        private string pdfFile;
        private FaxProgressForm progressForm;
        /// <summary>
        /// Begins at 0, and AddTry increments it; UcpManager.FaxProgress treats a count of 1 as the
        /// first attempt.
        /// </summary>
        private int tries;
        /// <summary>
        /// Set to true just before a progress thread is started, and cleared by that thread when it
        /// claims the fax.
        /// </summary>
        private bool starting;
        /// <summary>
        /// Point.Empty when the number was taken from the file without showing a dialog.
        /// </summary>
        private Point dialogLocation;
        #endregion

        public Fax(string id, string number, string textFile, string pdfFile, Point dialogLocation)
        {
            this.id = id;
            this.number = number;
            this.textFile = textFile;
            this.pdfFile = pdfFile;
            this.dialogLocation = dialogLocation;
        }

        public string State
        {
            get
            {
                return state;
            }
            // The comparison is by string value, and handlers run synchronously on whichever
            // thread assigns State.
            set
            {
                string oldState = state;
                state = value;

                if (oldState != state && StateChanged != null)
                {
                    StateChanged(this, oldState, state);
                }
            }
        }

        public string Number
        {
            get { return number; }
        }

        public string Id
        {
            get { return id; }
        }

        public string TextFile
        {
            get { return textFile; }
        }

        public string PdfFile
        {
            get { return pdfFile; }
        }

        public int Tries
        {
            get { return tries; }
        }

        public void AddTry()
        {
            tries++;
        }

        public FaxProgressForm Form
        {
            get { return progressForm; }
            set { progressForm = value; }
        }

        public bool Starting
        {
            get { return starting; }
            set { starting = value; }
        }

        public Point DialogLocation
        {
            get { return dialogLocation; }
        }

    }
}
