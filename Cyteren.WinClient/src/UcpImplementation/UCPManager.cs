/*
 * Connects the client to the UCP server. Each public phone, call and fax method runs a private
 * AsyncTask method through a delegate's BeginInvoke and then blocks on EndInvoke, so the caller
 * waits for the result and receives any exception the task throws. Every server call locks
 * UCPServer, so only one request runs at a time. An XmppXmlRpcException puts the context into an
 * ErrorState and, in most tasks, surfaces as UciOutOfServiceException. Sending a fax gets a number
 * from the file or the user, registers a Fax in faxes, and starts a thread that shows a progress
 * form and uploads the files. Server fax-state events and form choices later unregister the fax,
 * close its form and delete its files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using IServerCommunication;
using jabber;
using JabberNetExtensions;
using JabberNetExtensions.XmlRpc;
using Cyteren.Integration.Uci.Ucp.V20.Server;
using Cyteren.Integration.Uci.V20;
using Cyteren.WinClient.Client;
using Cyteren.WinClient.Forms;
using Cyteren.WinClient.StateMashine;
using Cyteren.WinClient.StateMashine.States;

namespace Cyteren.WinClient.UcpImplementation
{
    internal class UcpManager : Context, IDisposable, IUcpManager
    {
        /// <summary>
        /// Assigns itself as UciNetServer.Client before Init and picks the TSP channel as well when
        /// MainForm.RegisterTapi is set. The subscription routes server fax-state updates to the
        /// registered Fax objects.
        /// </summary>
        public UcpManager()
        {
            UciNetServer.Client = this;
            if (MainForm.RegisterTapi)
            {
                UciNetServer.Init(UciServerChannel.ClientAndTsp);
            }
            else
            {
                UciNetServer.Init(UciServerChannel.Client);
            }
            log.Info("UCI.NetServer Initialized");
            AutoAuthenticate = true;
            ReceivedFaxStateEvent += Context_ReceivedFaxState;
        }

        /// <summary>
        /// Sets FirstStart before calling the inherited Initialize.
        /// </summary>
        public void Start()
        {
            FirstStart = true;
            Initialize();
        }

        /// <summary>
        /// BeginInvoke followed at once by EndInvoke: the task runs on a thread-pool thread, but
        /// the caller blocks until it ends, and an exception thrown inside the task is rethrown
        /// here. The other public wrappers work the same way.
        /// </summary>
        public IList<string> GetPhoneIds()
        {
            var task = new SetAsyncTaskGetPhoneIds(AsyncTaskGetPhoneIds);
            IAsyncResult res = task.BeginInvoke(null, null);
            return task.EndInvoke(res);
        }

        public IList<string> GetCallIds()
        {
            var task = new SetAsyncTaskGetCallIds(AsyncTaskGetCallIds);
            IAsyncResult res = task.BeginInvoke(null, null);
            return task.EndInvoke(res);
        }

        public IDictionary<string, object> GetCallState(string callId)
        {
            var task = new SetAsyncTaskGetCallState(AsyncTaskGetCallState);
            IAsyncResult res = task.BeginInvoke(callId, null, null);
            return task.EndInvoke(res);
        }

        public string PlaceCall(string phoneNumber, string phoneId, string callId)
        {
            var task = new SetAsyncTaskPlaceCall(AsyncTaskPlaceCall);
            IAsyncResult res = task.BeginInvoke(phoneNumber, phoneId, callId, null, null);
            return task.EndInvoke(res);
        }

        public bool HangUpCall(string callId)
        {
            var task = new SetAsyncTaskHangUpCall(AsyncTaskHangUpCall);
            IAsyncResult res = task.BeginInvoke(callId, null, null);
            return task.EndInvoke(res);
        }

        /// <summary>
        /// The only wrapper that catches errors. Any exception, including UciOutOfServiceException,
        /// is logged and turned into "". That is the same value returned for a missing document, a
        /// cancelled dialog or a server refusal.
        /// </summary>
        public string SendFax(string faxNumber, string faxId, string textFile, string pdfFile)
        {
            try
            {
                var task = new SetAsyncTaskSendFax(AsyncTaskSendFax);
                IAsyncResult res = task.BeginInvoke(faxNumber, faxId, textFile, pdfFile, null, null);
                return task.EndInvoke(res);
            }
            catch (Exception err)
            {
                log.Error("ERROR ", err);
                return "";
            }
        }

        public IDictionary<string, object> GetFaxState(string faxId)
        {
            var task = new SetAsyncTaskGetFaxState(AsyncTaskGetFaxState);
            IAsyncResult res = task.BeginInvoke(faxId, null, null);
            return task.EndInvoke(res);
        }

        /// <summary>
        /// All the AsyncTask methods share one shape: call the server while holding the UCPServer
        /// lock, and on an XMPP RPC error switch to ErrorState and throw UciOutOfServiceException.
        /// </summary>
        private IList<string> AsyncTaskGetPhoneIds()
        {
            IList<string> ret;
            try
            {
                lock (UCPServer)
                {
                    ret = UCPServer.getPhoneIds();
                }
            }
            catch (XmppXmlRpcException err)
            {
                log.Error("Error: ", err);
                State = new ErrorState(this, Errors.Xmpp);
                throw new Integration.Uci.V20.UciOutOfServiceException();
            }
            return ret;
        }


        private IList<string> AsyncTaskGetCallIds()
        {
            IList<string> ret;
            try
            {
                lock (UCPServer)
                {
                    ret = UCPServer.getCallIds();
                }
            }
            catch (XmppXmlRpcException err)
            {
                log.Error("Error: ", err);
                State = new ErrorState(this, Errors.Xmpp);
                throw new Integration.Uci.V20.UciOutOfServiceException();
            }
            return ret;
        }


        private IDictionary<string, object> AsyncTaskGetCallState(string callId)
        {
            IDictionary<string, object> ret;
            try
            {
                lock (UCPServer)
                {
                    ret = UCPServer.getCallState(callId);
                }
            }
            catch (XmppXmlRpcException err)
            {
                log.Error("Error: ", err);
                State = new ErrorState(this, Errors.Xmpp);
                throw new Integration.Uci.V20.UciOutOfServiceException();
            }
            return ret;
        }


        private string AsyncTaskPlaceCall(string phoneNumber, string phoneId, string callId)
        {
            string ret;
            try
            {
                lock (UCPServer)
                {
                    ret = UCPServer.placeCall(phoneNumber, phoneId, callId);
                }
            }
            catch (XmppXmlRpcException err)
            {
                log.Error("Error: ", err);
                State = new ErrorState(this, Errors.Xmpp);
                throw new Integration.Uci.V20.UciOutOfServiceException();
            }
            return ret;
        }

        private bool AsyncTaskHangUpCall(string callId)
        {
            bool ret;
            try
            {
                lock (UCPServer)
                {
                    ret = UCPServer.hangupCall(callId);
                }
            }
            catch (XmppXmlRpcException err)
            {
                log.Error("Error: ", err);
                State = new ErrorState(this, Errors.Xmpp);
                throw new Integration.Uci.V20.UciOutOfServiceException();
            }
            return ret;
        }

        /// <summary>
        /// Returns the server fax id, or "" when nothing was sent. A missing PDF returns early and
        /// leaves both files in place. A cancelled dialog or an empty server id deletes both files.
        /// </summary>
        private string AsyncTaskSendFax(string faxNumber, string faxId, string textFile, string pdfFile)
        {
            string ret;

            // Check if the document exists, otherwise there is no point to continue
            if (string.IsNullOrEmpty(pdfFile) || !File.Exists(pdfFile))
            {
                return "";
            }

            Point dialogLocation = Point.Empty;

            // Get the fax number from the user if not provided and not empty
            while (string.IsNullOrEmpty(faxNumber))
            {

                // With parsing on, the first number found in the text file is taken, and it is
                // accepted without a dialog unless FaxCommitRequired is set. Example: a file with
                // "@@123@@" and "@@456@@", no commit required, sends to "123" with no prompt.
                if (Settings.userSett.FaxParseNumber)
                {
                    var massFax = new MassFax();
                    massFax.FilePath = textFile;
                    List<string> numbers = massFax.GetNumbers();
                    if (numbers.Count > 0)
                    {
                        faxNumber = numbers[0];
                    }
                    if (!string.IsNullOrEmpty(faxNumber) && !Settings.userSett.FaxCommitRequired)
                    {
                        break;
                    }
                }
                
                // The dialog is prefilled with any parsed number and shown at the last dialog
                // position; Point.Empty on the first pass.
                var dialog = new FaxDialog(faxNumber, dialogLocation);
                dialog.ShowDialog();

                if (dialog.DialogResult != System.Windows.Forms.DialogResult.OK)
                {
                    RemoveFaxFiles(textFile, pdfFile);
                    return "";
                }

                // An OK with an empty number keeps the loop going, so the file is parsed and the
                // dialog shown again.
                faxNumber = dialog.FaxNr;
                dialogLocation = dialog.Location;
            }

            // A null id is sent to the server as "".
            if (string.IsNullOrEmpty(faxId))
            {
                faxId = "";
            }

            try
            {
                lock (UCPServer)
                {
                    faxId = UCPServer.sendFax(faxNumber, faxId);
                }
            }
            catch (XmppXmlRpcException)
            {
                State = new ErrorState(this, Errors.Xmpp);
                throw new Integration.Uci.V20.UciOutOfServiceException();
            }

            // The fax is registered before its thread starts, because StartFaxProgress finds the
            // fax in faxes by its Starting flag. RegisterFax throws on an id that is already
            // registered, and SendFax turns that into "".
            if (!string.IsNullOrEmpty(faxId))
            {
                var fax = new Fax(faxId, faxNumber, textFile, pdfFile, dialogLocation);
                RegisterFax(fax);
                StartFaxProgressThreaded(fax);
            }
            else
            {
                RemoveFaxFiles(textFile, pdfFile);
            }

            return faxId;
        }

        /// <summary>
        /// The thread is not handed the fax; it claims the first fax whose Starting flag is set.
        /// With two faxes flagged at once, each thread gets one, though not necessarily the one it
        /// was started for.
        /// </summary>
        private void StartFaxProgressThreaded(Fax fax)
        {
            fax.Starting = true;
            var thread = new Thread(new ThreadStart(StartFaxProgress));
            thread.Start();
        }

        /// <summary>
        /// Shows the progress of the fax waiting to be started
        /// </summary>
        private void StartFaxProgress()
        {
            Fax fax = RetrieveStartingFax();

            if (fax != null)
            {
                FaxProgress(fax);
            }
            else
            {
                log.Error("No fax found waiting to be sent.");
            }
        }

        /// <summary>
        /// Ignore removes the fax only once it has succeeded; otherwise it stays registered so a
        /// later succeed state can remove it. Cancel always removes it. Retry runs another attempt
        /// on a new thread.
        /// </summary>
        private void FaxForm_UserChoice(object sender, EventArgs e)
        {
            var form = (FaxProgressForm) sender;
            Fax fax = form.Fax;

            if (form.DialogResult == System.Windows.Forms.DialogResult.Ignore)
            {
                if (fax.State == FaxState.succeed)
                {
                    UnregisterFax(fax);
                }
            }
            else if (form.DialogResult == System.Windows.Forms.DialogResult.Cancel)
            {
                UnregisterFax(fax);
            }
            else if (form.DialogResult == System.Windows.Forms.DialogResult.Retry)
            {
                StartFaxProgressThreaded(fax);
            }
        }

        /// <summary>
        /// Takes the form and clears fax.Form before closing it, then deletes both files. Removal
        /// from the dictionary is skipped when the id is absent.
        /// </summary>
        private void UnregisterFax(Fax fax)
        {
            lock (faxes)
            {
                if (faxes.ContainsKey(fax.Id))
                {
                    faxes.Remove(fax.Id);
                }
            }

            FaxProgressForm form = fax.Form;
            fax.Form = null;
            form.CloseForm();

            RemoveFaxFiles(fax.TextFile, fax.PdfFile);
        }

        private void RegisterFax(Fax fax)
        {
            lock (faxes)
            {
                faxes.Add(fax.Id, fax);
            }
        }

        private Fax RetrieveFax(string faxId)
        {
            lock (faxes)
            {
                if (faxes.ContainsKey(faxId))
                {
                    return faxes[faxId];
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the flag while holding the lock, so two threads can never claim the same fax.
        /// Dictionary enumeration order decides which flagged fax is returned.
        /// </summary>
        private Fax RetrieveStartingFax()
        {
            lock (faxes)
            {
                foreach (Fax fax in faxes.Values)
                {
                    if (fax.Starting == true)
                    {
                        fax.Starting = false;
                        return fax;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// On the first try, sendFax already ran in AsyncTaskSendFax, so this only creates and
        /// shows the progress form and hooks its events. Later tries reuse the form and call
        /// sendFax again with the same number and id, where a non-empty reply counts as success. An
        /// XMPP error here only switches to ErrorState and throws nothing.
        /// </summary>
        private void FaxProgress(Fax fax)
        {
            bool success = false;

            fax.AddTry();

            if (fax.Tries == 1)
            {
                fax.Form = new FaxProgressForm(fax);
                fax.Form.UserChoice += FaxForm_UserChoice;
                fax.State = FaxState.starting;
                fax.Form.ShowForm();
                // Subscribed after State is set to starting, so that assignment cannot reach
                // Fax_StateChanged.
                fax.StateChanged += Fax_StateChanged;
                success = true;
            }
            else
            {
                fax.State = FaxState.starting;
                fax.Form.ShowForm();

                try
                {
                    lock (UCPServer)
                    {
                        success = UCPServer.sendFax(fax.Number, fax.Id) != "";
                    }
                }
                catch (XmppXmlRpcException)
                {
                    State = new ErrorState(this, Errors.Xmpp);
                }
            }

            // Both files go to the transport JID tagged with the fax id. The text file, when
            // present, goes first, and the PDF is sent only if that upload succeeded. Failures are
            // only logged.
            if (success)
            {
                var faxJid =
                    new JID(TransportJid.User, TransportJid.Server, TransportJid.Resource);

                if (!string.IsNullOrEmpty(fax.TextFile))
                {
                    if (XmppClient.SendFile(fax.TextFile, faxJid, fax.Id))
                    {
                        log.Debug("File " + fax.TextFile + " successfully sent");
                    }
                    else
                    {
                        success = false;
                        log.Debug("Could not sent file " + fax.TextFile);
                    }
                }

                if (success)
                {
                    if (XmppClient.SendFile(fax.PdfFile, faxJid, fax.Id))
                    {
                        log.Debug("File " + fax.PdfFile + " successfully sent");
                    }
                    else
                    {
                        success = false;
                        log.Debug("Could not sent file " + fax.PdfFile);
                    }
                }
            }
        }

        /// <summary>
        /// A succeed state removes the fax only when its form is hidden. While the form is visible,
        /// removal waits for the user's Ignore or Cancel.
        /// </summary>
        public void Fax_StateChanged(Fax fax, string oldState, string newState)
        {
            if (newState == FaxState.succeed)
            {
                if (fax.Form.Visible == false)
                {
                    UnregisterFax(fax);
                }
            }
        }

        /// <summary>
        /// Updates for ids not in faxes, such as faxes already unregistered, are ignored. Setting
        /// State raises StateChanged only when the value changes.
        /// </summary>
        public void Context_ReceivedFaxState(object sender, ReceivedFaxStateEventArgs e)
        {
            string faxId = e.FaxState[FaxProperties.Id].ToString();
            Fax fax = RetrieveFax(faxId);

            if (fax != null)
            {
                fax.State = e.FaxState[FaxProperties.State].ToString();
            }
        }

        /// <summary>
        /// Each file is checked and deleted in its own try block, so a failure on one still lets
        /// the other be removed. File.Exists returns false for null or empty paths, so missing
        /// names are skipped.
        /// </summary>
        private void RemoveFaxFiles(string textFile, string pdfFile)
        {
            try
            {
                if (File.Exists(textFile))
                {
                    File.Delete(textFile);
                }
            }
            catch (Exception ex)
            {
                log.Warn("Could not delete fax file.", ex);
            }

            try
            {
                if (File.Exists(pdfFile))
                {
                    File.Delete(pdfFile);
                }
            }
            catch (Exception ex)
            {
                log.Warn("Could not delete fax file.", ex);
            }
        }

        private IDictionary<string, object> AsyncTaskGetFaxState(string faxId)
        {
            IDictionary<string, object> ret;
            try
            {
                lock (UCPServer)
                {
                    ret = UCPServer.getFaxState(faxId);
                }
            }
            catch (XmppXmlRpcException err)
            {
                log.Error("ERROR: ", err);
                State = new ErrorState(this, Errors.Xmpp);
                throw new Integration.Uci.V20.UciOutOfServiceException();
            }
            return ret;
        }

        /// <summary>
        /// Raises UcpManagerDisposedEvent before calling UciNetServer.Exit, so listeners run while
        /// the server is still up.
        /// </summary>
        public void Dispose()
        {
            if (UcpManagerDisposedEvent != null)
                UcpManagerDisposedEvent(this, new EventArgs());
            UciNetServer.Exit(UciServerChannel.ClientAndTsp);
        }

        #region Asynchronous Command

        /// <summary>
        /// Each delegate matches one AsyncTask method's signature so that method can be run through
        /// BeginInvoke and EndInvoke.
        /// </summary>
        private delegate string SetAsyncTaskPlaceCall(string phoneNumber, string phoneId, string callId);
        private delegate bool SetAsyncTaskHangUpCall(string callId);

        private delegate IList<string> SetAsyncTaskGetPhoneIds();
        private delegate IList<string> SetAsyncTaskGetCallIds();
        private delegate IDictionary<string, object> SetAsyncTaskGetCallState(string callId);

        private delegate string SetAsyncTaskSendFax(string faxNumber, string faxId, string textFile, string pdfFile);
        private delegate IDictionary<string, object> SetAsyncTaskGetFaxState(string faxId);

        #endregion

        #region Delegates
        public delegate void UcpManagerDisposed(object sender, EventArgs e);
        #endregion

        #region Events
        public event UcpManagerDisposed UcpManagerDisposedEvent;
        #endregion

        #region Local data
        /// <summary>
        /// Keyed by the server fax id. Progress threads, form handlers and fax-state events all use
        /// this dictionary, so every access locks it.
        /// </summary>
        private IDictionary<string, Fax> faxes = new Dictionary<string, Fax>();
        #endregion

    }
}
