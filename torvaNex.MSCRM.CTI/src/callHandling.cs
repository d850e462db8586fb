/*
 * Takes call-state events from one telephony source, either a TAPI wrapper or a Cyteren client as
 * chosen by config. It looks up the caller's number in CRM, shows a single-match or multi-match
 * notification window, and can create, open or later update a phone-call activity.
 * initializeCallHandling must run first, in this order: read config, attach the source, create the
 * shared call object, connect to CRM, start the dial listener thread, then build the windows.
 * After that, Calls_CallEvent drives each call, and every step reads and rewrites
 * thisTorvaNexCtiCall and pendingActivityUpdate. DisposeMe stops the listener and the source and
 * closes the windows.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace torvaNex.MSCRM.CTI
{
    /// <summary>
    /// Takes no arguments; the thisStepChanged event uses it, and it is raised each time
    /// currentInitStep is assigned.
    /// </summary>
    delegate void StepChangeEvent();

    /// <summary>
    /// Connects the phone source (TAPI or Cyteren), the CRM lookup, the notification windows and
    /// the local dial listener. It holds exactly one call at a time in thisTorvaNexCtiCall, and every
    /// phone event reads or overwrites that object.
    /// </summary>
    class callHandling
    {
        #region variablendeklarationen

        /// <summary>
        /// Set only when UseTAPI is true; otherwise it stays null and CyterenCalls carries the
        /// events.
        /// </summary>
        private tapi3Wrapper TapiCalls;
        /// <summary>
        /// Set only when UseTAPI is false, and then only after a successful AttachClient for
        /// events.
        /// </summary>
        private cyterenClient CyterenCalls;
        /// <summary>
        /// Replaced by a new instance on each call to initTcpIpListener, including every automatic
        /// restart.
        /// </summary>
        private tcpipListener TcpIpListener;
        /// <summary>
        /// Created with the server URL in initMsCrmHandler, and used for number search, activity
        /// creation and activity update.
        /// </summary>
        private mscrmControl MsCrmControl;
        /// <summary>
        /// Shows a single match, and also the no-match, anonymous and Cyteren dial-error messages.
        /// </summary>
        private frmNotification MainNotificationWindow;
        /// <summary>
        /// Used instead of MainNotificationWindow whenever the number search returns more than one
        /// record.
        /// </summary>
        private frmMultiNotification myMultiNot;
        /// <summary>
        /// Runs TcpIpListener.startTCPHandling, and is replaced each time the listener is
        /// restarted.
        /// </summary>
        private System.Threading.Thread myTcpIpThread;
        
        /// <summary>
        /// Directory of the executing assembly; the config, log and saved central config paths are
        /// all combined with it.
        /// </summary>
        private string thisPath;

        #region config

        /// <summary>
        /// Relative to thisPath. initGetCentralConfig may overwrite this file before the remaining
        /// settings are read from it.
        /// </summary>
        string ConfigPath = "config.xml";
        /// <summary>
        /// Only passed to the config reader; the Logging instance built in the constructor writes
        /// to frmConfiguration.LogPath instead.
        /// </summary>
        string LogPath = "cti_log.txt";
        /// <summary>
        /// Stays empty unless the config sets it, and then initParametersFromConfig returns false.
        /// Together with MsCrm40Org it is the prefix of every CRM link built here.
        /// </summary>
        private string MsCrm40Server = "";
        private string MsCrm40Org = "sampleorg";
        /// <summary>
        /// Passed to TapiCalls.SetLine; it is ignored when the Cyteren source is used.
        /// </summary>
        private string LineName = "X-Phone Multi Line";
        /// <summary>
        /// Kept as text and converted with int.Parse in initTcpIpListener, so a non-numeric value
        /// throws there.
        /// </summary>
        private string LocalServerPort = "25555";
        /// <summary>
        /// Put in front of activity subjects when UseMissedPrefix is true and the call is still
        /// flagged Missed.
        /// </summary>
        private string MissedPrefix = "VERPASST: ";
        private bool AutoCreateActivityIncomingMissed;
        private bool UseMissedPrefix;
        private bool OpenActivityIncomingMissed;
        private bool AutoCreateActivityIncomingTaken;
        private bool AutoUpdateActivityIncomingTaken;
        private bool AutoCreateActivityOutgoing;
        private bool OpenActivityOutgoing;
        /// <summary>
        /// Chooses the event source in initCallEventRaiser and the dial path in
        /// TcpIpListener_myPlaceCallEvent.
        /// </summary>
        private bool UseTAPI;
        /// <summary>
        /// Trunk prefix, used in both directions. With "0", an event number "0301234" is stored as
        /// "301234", and a listener request "301234" is dialed as "0301234".
        /// </summary>
        private string firstNumberToDial = "0";
        /// <summary>
        /// When true, disconnectedCallAction hides both notification windows at hang-up.
        /// </summary>
        private bool CloseNotifierOnHangup;
        /// <summary>
        /// When the config gives a non-empty path or URL, its content is copied over the local
        /// config before the other settings are read.
        /// </summary>
        String centralConfigPath = "";
        #endregion

        /// <summary>
        /// DisposeMe clears this flag, so a server stop during teardown no longer starts a new
        /// listener.
        /// </summary>
        bool restartTcpIpServer = true;

        /// <summary>
        /// Backing field for thisStepChanged; both accessors change it only while holding the lock
        /// on this.
        /// </summary>
        private StepChangeEvent stepChangedHandlers;

        torvaNex.Library.Logger.Logging myLogging;

        /// <summary>
        /// Set when an update is requested before the call has ended. disconnectedCallAction clears
        /// it and performs the update.
        /// </summary>
        private bool pendingActivityUpdate = false;
        #region initialisierung

        /// <summary>
        /// Returned by initSteps for progress display; initializeCallHandling counts up to 6.
        /// </summary>
        int _initSteps = 6;

        /// <summary>
        /// The only call record. Incoming and Outgoing events replace it through initCallObject,
        /// while InProgress and Disconnected change it in place.
        /// </summary>
        torvaNexCtiCall thisTorvaNexCtiCall;
        /// <summary>
        /// 1 to 6 while initialization runs, 0 when it finishes, and the negated step number when a
        /// step fails.
        /// </summary>
        int _currentInitStep = 0;
        string _currentInitStepName = "";

        #endregion

        #endregion
        #region Konstruktor/Destuktor

        /// <summary>
        /// Only sets the base path and the logger; no source, listener or window exists until
        /// initializeCallHandling runs.
        /// </summary>
        internal callHandling()
        {
            thisPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            myLogging = new torvaNex.Library.Logger.Logging(System.IO.Path.Combine( thisPath, frmConfiguration.LogPath));
        }

        /// <summary>
        /// Each teardown step has its own try, so a member left null by an early init failure does
        /// not skip the later steps. The outer catch swallows anything that remains.
        /// </summary>
        public void DisposeMe()
        {
            try
            {
                restartTcpIpServer = false;
                try
                {
                    // restartTcpIpServer is already false at this point, so
                    // TcpIpListener_TcpIpServerStoped will not start a replacement listener.
                    TcpIpListener.TCPIPserver.Stop();
                }
                catch
                {
                }
                try
                {
                    CyterenCalls.Exit();
                }
                catch
                {
                }
                try
                {
                    TapiCalls = null;
                    MsCrmControl = null;
                    MainNotificationWindow.Close();
                    MainNotificationWindow = null;
                    myMultiNot.Close();
                    myMultiNot = null;
                }
                catch { }
                CyterenCalls = null;
                // Abort ends the listener thread, and Join waits for it to finish before the field
                // is cleared.
                myTcpIpThread.Abort();
                myTcpIpThread.Join();
                myTcpIpThread = null;
            }
            catch { }
        }

        #endregion
        #region public

        #region Events
        /// <summary>
        /// Custom accessors so that subscribing and unsubscribing from different threads cannot
        /// interleave on stepChangedHandlers.
        /// </summary>
        public event StepChangeEvent thisStepChanged
        {
            add
            {
                lock (this)
                {
                    stepChangedHandlers += value;
                }
            }
            remove
            {
                lock (this)
                {
                    stepChangedHandlers -= value;
                }
            }
        }
        #endregion

        #region Properties
        public string currentInitStepName { get { return _currentInitStepName; } }

        public int initSteps { get { return _initSteps; } }

        /// <summary>
        /// The setter raises stepChangedHandlers on every assignment, even when the value does not
        /// change.
        /// </summary>
        public int currentInitStep
        {
            get { return _currentInitStep; }
            set
            {
                _currentInitStep = value;
                if (stepChangedHandlers != null)
                    stepChangedHandlers();
            }
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Steps run in a fixed order and stop at the first failure. Each step number is assigned
        /// before its name, so handlers fired by the setter still see the previous step's name;
        /// step 2 therefore raises the event a second time. Steps 3, 5 and 6 return nothing, so
        /// their errors propagate as exceptions.
        /// </summary>
        public void initializeCallHandling()
        {
            int ErrorStepPositional = -1;
            currentInitStep = 1;
            _currentInitStepName = "Lese Konfigurationsdatei...";
            // Returns false only when no CRM server is configured; a missing config file therefore
            // also ends here.
            if (!initParametersFromConfig())
            {
                currentInitStep = -1;
                _currentInitStepName = "Keine Konfigurationsdatei gefunden";
                return;
            }
            currentInitStep = 2;
            _currentInitStepName = "Initialisiere TAPI/Cyteren...";
            if (stepChangedHandlers != null)
                stepChangedHandlers();
            if (!initCallEventRaiser())
            {
                // Negates the current step, so a failing step 2 leaves -2 and a failing step 4
                // leaves -4, and callers can tell which step failed.
                currentInitStep *= ErrorStepPositional;
                return;
            }
            currentInitStep = 3;
            _currentInitStepName = "Initialisiere Anruf-Objekt...";
            // Must run before the notifier and the listeners are active, because every event
            // handler dereferences thisTorvaNexCtiCall.
            initCallObject();
            currentInitStep = 4;
            _currentInitStepName = "Verbinde mit Microsoft CRM...";
            if (!initMsCrmHandler())
            {
                currentInitStep *= ErrorStepPositional;
                return;
            }
            currentInitStep = 5;
            _currentInitStepName = "Starte lokalen Server...";
            // Returns no status; a bad port value throws out of initializeCallHandling from here.
            initTcpIpListener();
            currentInitStep = 6;
            _currentInitStepName = "Konfiguriere Benachrichtungsdialog...";
            initNotifier();
            // 0 signals completion; the handler fired here still sees the step 6 name, because the
            // final name is set afterwards.
            currentInitStep = 0;
            _currentInitStepName = "Fertig";
            return;
        }
        #endregion

        #endregion

        #region private
        #region Initlialisierung

        /// <summary>
        /// Opens the config file again for every tag. When the file or the tag is missing, the
        /// variable keeps its current value, so the field defaults stay in place.
        /// </summary>
        private void initSingleParametersFromConfig(string Tag, ref string VariableToLoadIn)
        {
            torvaNex.Library.Configuration.GenericXMLConfigReader tmpConfig = new torvaNex.Library.Configuration.GenericXMLConfigReader(System.IO.Path.Combine(thisPath, ConfigPath), System.IO.Path.Combine(thisPath, LogPath));
            if (tmpConfig.FileExists && tmpConfig.ExistsNode("//" + Tag))
                VariableToLoadIn = tmpConfig.GetFirstElementValue(Tag);
        }
        /// <summary>
        /// bool.Parse accepts "true" or "false" in any case; any other text throws a
        /// FormatException, which propagates out of initParametersFromConfig.
        /// </summary>
        private void initSingleParametersFromConfig(string Tag, ref bool VariableToLoadIn)
        {
            torvaNex.Library.Configuration.GenericXMLConfigReader tmpConfig = new torvaNex.Library.Configuration.GenericXMLConfigReader(System.IO.Path.Combine(thisPath, ConfigPath), System.IO.Path.Combine(thisPath, LogPath));
            if (tmpConfig.FileExists && tmpConfig.ExistsNode("//" + Tag))
                VariableToLoadIn = bool.Parse(tmpConfig.GetFirstElementValue(Tag));
        }

        /// <summary>
        /// Holt die zentrale Config vom Webserver oder aus einer Datei und speichert sie lokal
        /// </summary>
        private void initGetCentralConfig()
        {
            // An absolute URI is downloaded; anything else is opened as a file path.
            String tmpPath = centralConfigPath;
            String TempRetVal = "";

            try
            {
                if (System.Uri.IsWellFormedUriString(tmpPath, UriKind.Absolute) == true)
                {
                    // URL-Konfiguration
                    Uri address = new Uri(tmpPath);
                    System.Net.WebClient client = new System.Net.WebClient();
                    // The download authenticates with the current Windows user's default
                    // credentials.
                    client.Credentials = System.Net.CredentialCache.DefaultCredentials;
                    try
                    {
                        byte[] data = client.DownloadData(address.ToString());
                        TempRetVal = System.Text.Encoding.UTF8.GetString(data);
                    }
                    catch (System.Net.WebException WebEx)
                    {
                        // A download error only goes to the console. TempRetVal stays empty, so
                        // the local config is left as it was.
                        System.Console.WriteLine(WebEx.ToString());
                    }
                }
                else
                {
                    // dateibasierte config
                    System.IO.FileStream fs = new System.IO.FileStream(tmpPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    // The finally also closes the stream when reading throws.
                    try
                    {
                        System.IO.StreamReader tmpReader = new System.IO.StreamReader(fs);
                        TempRetVal = tmpReader.ReadToEnd();
                        fs.Close();
                    }
                    finally
                    {
                        fs.Close();
                    }
                }
            }
            catch (Exception Exc)
            {
                // File errors, such as a missing file or an invalid path, are logged and leave
                // TempRetVal empty.
                myLogging.LogError(Exc);
            }

            try
            {
                // Only non-empty content replaces the local config, so a failed fetch keeps the
                // previous local file in use.
                if (TempRetVal != "")
                {
                    // zentrale Config lokal speichern
                    System.IO.File.WriteAllText(System.IO.Path.Combine(thisPath, ConfigPath), TempRetVal);
                }
            }
            catch (Exception Exc)
            {
                myLogging.LogError(Exc);
            }
        }

        /// <summary>
        /// Reads the central path first, so that a downloaded config, once saved locally, supplies
        /// every later tag. All other settings are read only when a server is present.
        /// </summary>
        private bool initParametersFromConfig()
        {
            initSingleParametersFromConfig(frmConfiguration.CentralConfigPathTag, ref centralConfigPath);
            if (centralConfigPath != "" && centralConfigPath != null)
            {
                initGetCentralConfig();
            }

            initSingleParametersFromConfig(frmConfiguration.MsCrm40ServerTag, ref MsCrm40Server);
            if (MsCrm40Server != "")
            {
                initSingleParametersFromConfig(frmConfiguration.MsCrm40OrgTag, ref MsCrm40Org);
                if (!MsCrm40Server.EndsWith("/") && !MsCrm40Org.StartsWith("/"))
                    MsCrm40Server += "/";
                if (MsCrm40Server.EndsWith("/") && MsCrm40Org.StartsWith("/"))
                    MsCrm40Org = MsCrm40Org.Substring(1);
                initSingleParametersFromConfig(frmConfiguration.LineNameTag, ref LineName);
                initSingleParametersFromConfig(frmConfiguration.LocalServerPortTag, ref LocalServerPort);
                initSingleParametersFromConfig(frmConfiguration.AutoCreateActivityIncomingMissedTag, ref AutoCreateActivityIncomingMissed);
                initSingleParametersFromConfig(frmConfiguration.UseMissedPrefixTag, ref UseMissedPrefix);
                initSingleParametersFromConfig(frmConfiguration.MissedPrefixTag, ref MissedPrefix);
                initSingleParametersFromConfig(frmConfiguration.OpenActivityIncomingMissedTag, ref OpenActivityIncomingMissed);
                initSingleParametersFromConfig(frmConfiguration.AutoCreateActivityIncomingTakenTag, ref AutoCreateActivityIncomingTaken);
                initSingleParametersFromConfig(frmConfiguration.AutoUpdateActivityIncomingTakenTag, ref AutoUpdateActivityIncomingTaken);
                initSingleParametersFromConfig(frmConfiguration.AutoCreateActivityOutgoingTag, ref AutoCreateActivityOutgoing);
                initSingleParametersFromConfig(frmConfiguration.OpenActivityOutgoingTag, ref OpenActivityOutgoing);
                initSingleParametersFromConfig(frmConfiguration.FirstNumberToDialTag, ref firstNumberToDial);
                initSingleParametersFromConfig(frmConfiguration.UseTAPITag, ref UseTAPI);
                initSingleParametersFromConfig(frmConfiguration.CloseNotifierOnHangupTag, ref CloseNotifierOnHangup);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// initialisiert einen Event-Geber der Calls abfängt (TAPI oder Cyteren-SOAP).
        /// </summary>
        private bool initCallEventRaiser()
        {
            // Returns false when the TAPI line cannot be activated, or when Cyteren attach fails
            // or throws. Both sources deliver their events to Calls_CallEvent.
            bool RetVar = true;
            if (UseTAPI)
            {
                TapiCalls = new tapi3Wrapper();
                // Subscribed before SetLine, so events from the selected line reach
                // Calls_CallEvent. activeLineName staying null marks a failed line selection.
                TapiCalls.myTapiEvent += new CallDelegate(Calls_CallEvent);
                TapiCalls.SetLine(LineName);
                if (TapiCalls.activeLineName == null)
                    RetVar = false;
            }
            else
            {
                try
                {
                    CyterenCalls = new cyterenClient();
                    // The handler is attached only after a successful attach; a false result fails
                    // init step 2.
                    if (CyterenCalls.AttachClient())
                        CyterenCalls.myCyterenEvent += new CallDelegate(Calls_CallEvent);
                    else
                        RetVar = false;
                }
                catch (Exception Exc)
                {
                    myLogging.LogError(Exc);
                    RetVar = false;
                }
            }
            return RetVar;
        }

        /// <summary>
        /// Called at init and at the start of every Incoming or Outgoing event, so records,
        /// activity id and flags from the previous call never carry over.
        /// </summary>
        private void initCallObject()
        {
            thisTorvaNexCtiCall = new torvaNexCtiCall();
            thisTorvaNexCtiCall.ActualCallState = torvanexCallState.Undefined;
            thisTorvaNexCtiCall.Incoming = false;
            thisTorvaNexCtiCall.Missed = false;
            thisTorvaNexCtiCall.TelephoneNumber = "";
            // An empty Guid here means no activity yet; the update and open steps check for this
            // before they act.
            thisTorvaNexCtiCall.CallsCrmGuid = new Guid();
            thisTorvaNexCtiCall.CallStartTime = new DateTime();
            thisTorvaNexCtiCall.CallingCrmRecord = null;
        }

        /// <summary>
        /// Initialisiert einen TcpIpServer, der auf externe starts zuhört 
        /// und externetn Programmen darüber einen Anruf z.B. über einen Weblink ermöglicht
        /// </summary>
        private void initTcpIpListener()
        {
            // Builds a new listener and a new thread on every call. The event handlers route dial
            // requests to TcpIpListener_myPlaceCallEvent and server stops to the restart logic.
            TcpIpListener = new tcpipListener();
            TcpIpListener.port = int.Parse(LocalServerPort);
            TcpIpListener.myPlaceCallEvent += new PlaceCall(TcpIpListener_myPlaceCallEvent);
            TcpIpListener.TcpIpServerStoped += new ServerStoped(TcpIpListener_TcpIpServerStoped);

            System.Threading.ThreadStart runTcpIpListener = new System.Threading.ThreadStart(TcpIpListener.startTCPHandling);
            try
            {
                // On the first call the thread field is still null, so the exception is swallowed.
                // On a restart this ends the previous listener thread.
                myTcpIpThread.Abort();
            }
            catch { }
            myTcpIpThread = new System.Threading.Thread(runTcpIpListener);
            myTcpIpThread.Start();
        }

        /// <summary>
        /// Initialisiert eine Verbindung zum MSCRM mit CRMControl.cs
        /// Auf dieser Basis wird eine Suche und das einfügen von Anrufen in das CRM ermöglicht.
        /// </summary>
        private bool initMsCrmHandler()
        {
            // The server URL goes to the constructor and the org to ConnectToCRM; the returned
            // bool decides init step 4.
            MsCrmControl = new mscrmControl(MsCrm40Server);
            return MsCrmControl.ConnectToCRM( MsCrm40Org);
        }

        /// <summary>
        /// Each window is shown once with empty content and hidden at once, so both exist hidden
        /// before the first call. Their button events are wired back to the activity create and
        /// update handlers below.
        /// </summary>
        private void initNotifier()
        {
            MainNotificationWindow = new frmNotification();
            MainNotificationWindow.showSimpleMessage("", "", "");
            MainNotificationWindow.Hide();
            MainNotificationWindow.createTelephoneActivityEvent += new CreateTelephoneActivity(MainNotificationWindow_createTelephoneActivityEvent);
            MainNotificationWindow.updateTelephoneActivityEvent += new UpdateTelephoneActivity(MainNotificationWindow_updateTelephoneActivityEvent);
            myMultiNot = new frmMultiNotification();
            // The multi window takes parallel arrays of names, extra info and links, one entry per
            // record.
            myMultiNot.showSimpleMessage("", new string[]{""}, new string[]{""}, new string[]{""});
            myMultiNot.Hide();
            myMultiNot.createTelephoneActivityEvent += new CreateTelephoneActivityMulti(myMultiNot_createTelephoneActivityEvent);
            myMultiNot.updateTelephoneActivityEvent += new UpdateTelephoneActivityMulti(myMultiNot_updateTelephoneActivityEvent);
        }
        #endregion

        #region Events von Fenstern und anderen Aufgerufenen

        /// <summary>
        /// Same logic as MainNotificationWindow_updateTelephoneActivityEvent. CallerIndex has no
        /// effect, because only the activity already stored on the call is updated.
        /// </summary>
        private  void myMultiNot_updateTelephoneActivityEvent(int CallerIndex)
        {
            if (thisTorvaNexCtiCall.CallsCrmGuid != new Guid())
            {
                // After hang-up the update runs at once, using the stored start time and now as
                // the end. During the call it is deferred to disconnectedCallAction.
                if (thisTorvaNexCtiCall.ActualCallState == torvanexCallState.Disconnected)
                {
                    MsCrmControl.UpdateTelephoneActivity(thisTorvaNexCtiCall.CallsCrmGuid, thisTorvaNexCtiCall.CallStartTime, DateTime.Now);
                }
                else
                {
                    pendingActivityUpdate = true;
                }
            }
        }

        /// <summary>
        /// Creates the activity for the record the user picked. Length &gt;= CallerIndex + 1 keeps
        /// the index in range: with 3 records, index 2 passes and index 3 falls back to
        /// createCRMActivity.
        /// </summary>
        private void myMultiNot_createTelephoneActivityEvent(int CallerIndex)
        {
            if (thisTorvaNexCtiCall.CallingCrmRecord.Length >= CallerIndex + 1)
            {
                // Cleared before the subject is built, so getPhonecallSubject adds no missed
                // prefix to an activity the user creates by hand.
                thisTorvaNexCtiCall.Missed = false;
                thisTorvaNexCtiCall.CallsCrmGuid = MsCrmControl.CreateTelephoneActivity(thisTorvaNexCtiCall.CallingCrmRecord[CallerIndex].CallerCrmGuid, thisTorvaNexCtiCall.CallingCrmRecord[CallerIndex].CallerCrmName, thisTorvaNexCtiCall.CallingCrmRecord[CallerIndex].CallerCrmObjectTypeName, thisTorvaNexCtiCall.Incoming, getPhonecallSubject(thisTorvaNexCtiCall.CallingCrmRecord[CallerIndex].CallerCrmName), thisTorvaNexCtiCall.TelephoneNumber);
                // Opens the new phone-call activity in CRM.
                linkOpener.Start(getLinkCrmURL(thisTorvaNexCtiCall.CallsCrmGuid, "phonecall"));
            }
            else
            {
                createCRMActivity();
                linkOpener.Start(getLinkCrmURL(thisTorvaNexCtiCall.CallsCrmGuid, "phonecall"));
            }

        }

        private void MainNotificationWindow_updateTelephoneActivityEvent()
        {
            if (thisTorvaNexCtiCall.CallsCrmGuid != new Guid())
            {
                if (thisTorvaNexCtiCall.ActualCallState == torvanexCallState.Disconnected)
                {
                    MsCrmControl.UpdateTelephoneActivity(thisTorvaNexCtiCall.CallsCrmGuid, thisTorvaNexCtiCall.CallStartTime, DateTime.Now);
                }
                else
                {
                    pendingActivityUpdate = true;
                }
            }
        }

        /// <summary>
        /// createCRMActivity runs while Missed is still set, so a missed call still gets the prefix
        /// in its subject. Missed is cleared afterwards. The activity link is opened without
        /// checking for an empty Guid.
        /// </summary>
        private void MainNotificationWindow_createTelephoneActivityEvent()
        {
            createCRMActivity();
            thisTorvaNexCtiCall.Missed = false;
            linkOpener.Start(getLinkCrmURL(thisTorvaNexCtiCall.CallsCrmGuid, "phonecall"));
        }

        /// <summary>
        /// Ignores repeated events with the same state and the same number, compared as stored:
        /// without the trunk prefix, and an empty number on InProgress or Disconnected keeps the
        /// stored one. The number is stored before each action runs, because showNotifier and
        /// createCRMActivity read it from the call object.
        /// </summary>
        private void Calls_CallEvent(torvanexCallState CallInfo, String CallNumber)
        {
            // Strips the trunk prefix first, so the duplicate check compares numbers in stored
            // form: with "0", the event "0301234" becomes "301234".
            if (CallNumber.StartsWith(firstNumberToDial))
            {
                CallNumber = CallNumber.Remove(0, firstNumberToDial.Length);
            }
            // Example: stored InProgress with "301234", then InProgress with "" arrives. The state
            // is the same and the empty number is not Incoming or Outgoing, so the event is
            // skipped. Incoming with a new number passes.
            if (CallInfo != thisTorvaNexCtiCall.ActualCallState || (thisTorvaNexCtiCall.TelephoneNumber != CallNumber
                && (CallNumber != "" || CallInfo == torvanexCallState.Incoming || CallInfo == torvanexCallState.Outgoing)))
            {
                switch (CallInfo)
                {
                    case torvanexCallState.Disconnected:
                        {
                            if (CallNumber != null && CallNumber != "")
                                thisTorvaNexCtiCall.TelephoneNumber = CallNumber;
                            thisTorvaNexCtiCall.ActualCallState = CallInfo;
                            disconnectedCallAction();
                            break;
                        }
                    case torvanexCallState.InProgress:
                        {
                            if (CallNumber != null && CallNumber != "")
                                thisTorvaNexCtiCall.TelephoneNumber = CallNumber;
                            thisTorvaNexCtiCall.ActualCallState = CallInfo;
                            inprogressCallAction();
                            break;
                        }
                    case torvanexCallState.Incoming:
                        {
                            // Starts a new call. The object and the window icons are reset before
                            // the number is stored, so showNotifier searches only for this call's
                            // number.
                            initCallObject();
                            resetNotifyIcon();
                            if (CallNumber != null && CallNumber != "")
                                thisTorvaNexCtiCall.TelephoneNumber = CallNumber;
                            thisTorvaNexCtiCall.ActualCallState = CallInfo;
                            incomingCallAction();
                            break;
                        }
                    case torvanexCallState.Outgoing:
                        {
                            // Same reset as for Incoming, followed by outgoingCallAction.
                            initCallObject();
                            resetNotifyIcon();
                            if (CallNumber != null && CallNumber != "")
                                thisTorvaNexCtiCall.TelephoneNumber = CallNumber;

                            thisTorvaNexCtiCall.ActualCallState = CallInfo;
                            outgoingCallAction();
                            break;
                        }
                }
            }
        }
        #endregion

        #region Eventreaktionen

        /// <summary>
        /// Handles a dial request received by the local listener. The trunk prefix is always
        /// prepended when it is not null.
        /// </summary>
        private void TcpIpListener_myPlaceCallEvent(String CallNumber)
        {
            if (firstNumberToDial != null)
                CallNumber = firstNumberToDial + CallNumber;
            if (UseTAPI)
            {
                // The TAPI path reports no dial error to the user.
                TapiCalls.CallAPhonenumber(CallNumber);
            }
            else
            {
                CyterenCalls.PlaceCall(CallNumber);
                // Only the Cyteren path reports a dial error to the user. ServiceState is checked
                // after PlaceCall, so it reflects that attempt.
                if (!CyterenCalls.ServiceState)
                    MainNotificationWindow.showMessageBox("Fehler!", "Beim wählen der Nummer '" + CallNumber + "' ist ein Fehler aufgetreten." + Environment.NewLine + "Bitte überprüfen Sie die Verbindung zur Telefonanlage.");
            }
        }

        /// <summary>
        /// Restarts the listener after every stop unless DisposeMe has cleared restartTcpIpServer.
        /// </summary>
        private void TcpIpListener_TcpIpServerStoped()
        {
            if (restartTcpIpServer)
            {
                initTcpIpListener();
            }
        }

        /// <summary>
        /// The call is connected. Clearing Missed sends the later hang-up to recievedCallAction,
        /// and CallStartTime becomes the activity start for the later update.
        /// </summary>
        private void inprogressCallAction()
        {
            thisTorvaNexCtiCall.Missed = false;
            thisTorvaNexCtiCall.CallStartTime = System.DateTime.Now;
            if (thisTorvaNexCtiCall.CallingCrmRecord != null)
            {
                // More than one record means the multi window is the one showing, which is the
                // same rule showNotifier uses.
                if (thisTorvaNexCtiCall.CallingCrmRecord.Length > 1)
                    myMultiNot.setCallStart(thisTorvaNexCtiCall.CallStartTime);
                else
                    MainNotificationWindow.setCallStart(thisTorvaNexCtiCall.CallStartTime);
            }

            // Applies only to incoming calls; outgoing activities are created in
            // outgoingCallAction.
            if (AutoCreateActivityIncomingTaken && thisTorvaNexCtiCall.Incoming)
            {
                createCRMActivity();
                // The activity opens only when a non-empty id came back.
                if (thisTorvaNexCtiCall.CallsCrmGuid != new Guid())
                {
                    linkOpener.Start(getLinkCrmURL(thisTorvaNexCtiCall.CallsCrmGuid, "phonecall"));
                }
            }
        }

        /// <summary>
        /// Missed stays true until an InProgress event clears it, so a call that goes from Incoming
        /// straight to Disconnected is handled as missed.
        /// </summary>
        private void incomingCallAction()
        {
            thisTorvaNexCtiCall.Incoming = true;
            thisTorvaNexCtiCall.Missed = true;
            showNotifier();

        }

        /// <summary>
        /// showNotifier runs first and fills CallingCrmRecord, which createCRMActivity then uses to
        /// choose the record and subject.
        /// </summary>
        private void outgoingCallAction()
        {
            thisTorvaNexCtiCall.Incoming = false;
            thisTorvaNexCtiCall.Missed = false;
            showNotifier();
            if (AutoCreateActivityOutgoing)
            {
                createCRMActivity();
                // Has an effect only when AutoCreateActivityOutgoing is also true.
                if (OpenActivityOutgoing)
                {
                    if (thisTorvaNexCtiCall.CallsCrmGuid != new Guid())
                    {
                        linkOpener.Start(getLinkCrmURL(thisTorvaNexCtiCall.CallsCrmGuid, "phonecall"));
                    }
                }
            }
        }

        /// <summary>
        /// Resets the shown start time with a default DateTime. When the records are null the main
        /// window is used, whereas missedCallAction changes neither window in that case.
        /// </summary>
        private void recievedCallAction()
        {
            if (thisTorvaNexCtiCall.CallingCrmRecord != null && thisTorvaNexCtiCall.CallingCrmRecord.Length > 1)
                myMultiNot.setCallStart(new DateTime());
            else
                MainNotificationWindow.setCallStart(new DateTime());

            // The update itself runs right after this in disconnectedCallAction, when
            // pendingActivityUpdate is checked.
            if (AutoUpdateActivityIncomingTaken && thisTorvaNexCtiCall.Incoming)
            {
                pendingActivityUpdate = true;
            }
        }

        /// <summary>
        /// Creates and opens the activity only for incoming calls, and opening also needs
        /// OpenActivityIncomingMissed.
        /// </summary>
        private void missedCallAction()
        {
            if (thisTorvaNexCtiCall.CallingCrmRecord != null)
            {
                if (thisTorvaNexCtiCall.CallingCrmRecord.Length > 1)
                    myMultiNot.setCallStart(new DateTime());
                else
                    MainNotificationWindow.setCallStart(new DateTime());
            }

            if (AutoCreateActivityIncomingMissed && thisTorvaNexCtiCall.Incoming)
            {
                createCRMActivity();
                if (OpenActivityIncomingMissed)
                {
                    if (thisTorvaNexCtiCall.CallsCrmGuid != new Guid())
                    {
                        linkOpener.Start(getLinkCrmURL(thisTorvaNexCtiCall.CallsCrmGuid, "phonecall"));
                    }
                }
            }
        }

        /// <summary>
        /// Order matters. The missed or answered branch runs first, because it may set
        /// pendingActivityUpdate, and the deferred update is then performed before the windows are
        /// hidden.
        /// </summary>
        private void disconnectedCallAction()
        {
            if (thisTorvaNexCtiCall.Missed)
            {
                missedCallAction();
            }
            else
            {
                recievedCallAction();
            }

            if (pendingActivityUpdate == true)
            {
                // Cleared before the update, so it is not run again on a later hang-up even if
                // UpdateTelephoneActivity throws.
                pendingActivityUpdate = false;
                MsCrmControl.UpdateTelephoneActivity(thisTorvaNexCtiCall.CallsCrmGuid, thisTorvaNexCtiCall.CallStartTime, DateTime.Now);
            }

            // Each hideMe has its own catch, so one failing window does not keep the other one
            // open.
            if (CloseNotifierOnHangup)
            {
                try
                {
                    MainNotificationWindow.hideMe();
                }
                catch (Exception)
                {
                }
                try
                {
                    myMultiNot.hideMe();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region allgemeine Funktionen

        /// <summary>
        /// Hides the multi window and shows a loading text. SearchNumber receives the call object
        /// by ref so it can fill CallingCrmRecord, and the result then picks the display: none or
        /// null gives a new-contact link, one record uses the main window, several records use the
        /// multi window.
        /// </summary>
        private void showNotifier()
        {
            if (myMultiNot.Visible)
            {
                myMultiNot.hideMe();
            }
            MainNotificationWindow.showSimpleMessage("...Anruf (" + thisTorvaNexCtiCall.TelephoneNumber + ")...", "...Lade Daten...", "");

            MsCrmControl.SearchNumber(thisTorvaNexCtiCall.TelephoneNumber, ref thisTorvaNexCtiCall);

            if (thisTorvaNexCtiCall.CallingCrmRecord != null)
            {
                if (thisTorvaNexCtiCall.CallingCrmRecord.Length > 0)
                {
                    if (MainNotificationWindow.Visible)
                    {
                        MainNotificationWindow.hideMe();
                    }
                    if (thisTorvaNexCtiCall.CallingCrmRecord.Length > 1)
                    {
                        // Each index i refers to the same record in all three arrays and in
                        // CallingCrmRecord, which myMultiNot_createTelephoneActivityEvent indexes
                        // with CallerIndex.
                        string[] LinkList = new string[thisTorvaNexCtiCall.CallingCrmRecord.Length];
                        string[] NameList = new string[thisTorvaNexCtiCall.CallingCrmRecord.Length];
                        string[] AdditionalInfos = new string[thisTorvaNexCtiCall.CallingCrmRecord.Length];
                        for (int i = 0; i < thisTorvaNexCtiCall.CallingCrmRecord.Length; i++)
                        {
                            LinkList[i] = this.getLinkCrmURL(thisTorvaNexCtiCall.CallingCrmRecord[i].CallerCrmGuid, thisTorvaNexCtiCall.CallingCrmRecord[i].CallerCrmObjectTypeName);
                            NameList[i] = thisTorvaNexCtiCall.CallingCrmRecord[i].CallerCrmName;
                            AdditionalInfos[i] = thisTorvaNexCtiCall.CallingCrmRecord[i].AdditionalInfos;
                        }
                        myMultiNot.showSimpleMessage(thisTorvaNexCtiCall.TelephoneNumber, NameList, AdditionalInfos, LinkList);
                    }
                    else
                    {
                        string crmLink = this.getLinkCrmURL(thisTorvaNexCtiCall.CallingCrmRecord[0].CallerCrmGuid, thisTorvaNexCtiCall.CallingCrmRecord[0].CallerCrmObjectTypeName);
                        string AdditionalInfos = thisTorvaNexCtiCall.CallingCrmRecord[0].AdditionalInfos;
                        MainNotificationWindow.showSimpleMessage(thisTorvaNexCtiCall.CallingCrmRecord[0].CallerCrmName + " (" + thisTorvaNexCtiCall.TelephoneNumber + ")", AdditionalInfos, crmLink);
                    }
                }
                else
                {
                    if (thisTorvaNexCtiCall.TelephoneNumber != null && thisTorvaNexCtiCall.TelephoneNumber != "")
                    {
                        MainNotificationWindow.showSimpleMessage(thisTorvaNexCtiCall.TelephoneNumber + " nicht im System.", "Klicken Sie um einen neuen Datensatz zu erstellen.", MsCrm40Server + MsCrm40Org + "/SFA/conts/edit.aspx?telephone1=" + thisTorvaNexCtiCall.TelephoneNumber);
                    }
                    else
                    {
                        MainNotificationWindow.showSimpleMessage("Anonymer Anruf", "Klicken Sie um einen neuen Datensatz zu erstellen.", MsCrm40Server  + MsCrm40Org  + "/SFA/conts/edit.aspx");
                    }
                }
            }
            else
            {
                // A null result list is shown the same way as an empty one.
                if (thisTorvaNexCtiCall.TelephoneNumber != null && thisTorvaNexCtiCall.TelephoneNumber != "")
                {
                    MainNotificationWindow.showSimpleMessage(thisTorvaNexCtiCall.TelephoneNumber + " nicht im System.", "Klicken Sie um einen neuen Datensatz zu erstellen.", MsCrm40Server + MsCrm40Org + "/SFA/conts/edit.aspx?telephone1=" + thisTorvaNexCtiCall.TelephoneNumber);
                }
                else
                {
                    MainNotificationWindow.showSimpleMessage("Anonymer Anruf", "Klicken Sie um einen neuen Datensatz zu erstellen.", MsCrm40Server + MsCrm40Org + "/SFA/conts/edit.aspx");
                }

            }

        }

        /// <summary>
        /// Matching ignores case because of ToLower. Example: "Contact" with id g gives server +
        /// org + "/SFA/conts/edit.aspx?id=" + g. Any unlisted type falls to the default case and
        /// puts the id into the etc parameter.
        /// </summary>
        private string getLinkCrmURL(Guid RecordId, String ObjectTypeName)
        {
            String crmLink = "";
            switch (ObjectTypeName.ToLower())
            {
                case "account":
                    crmLink = MsCrm40Server  + MsCrm40Org + "/SFA/accts/edit.aspx?id=" +RecordId.ToString();
                    break;
                case "contact":
                    crmLink = MsCrm40Server + MsCrm40Org +"/SFA/conts/edit.aspx?id=" +RecordId.ToString();
                    break;
                case "opportunity":
                    crmLink = MsCrm40Server + MsCrm40Org + "/SFA/opps/edit.aspx?id=" +RecordId.ToString();
                    break;
                case "incident":
                    crmLink = MsCrm40Server + MsCrm40Org + "/CS/cases/edit.aspx?id=" +RecordId.ToString();
                    break;
                case "product":
                    crmLink = MsCrm40Server + MsCrm40Org + "/Products/product/edit.aspx?id=" +RecordId.ToString();
                    break;
                case "email":
                    crmLink = MsCrm40Server + MsCrm40Org + "/Activities/email/edit.aspx?id=" +RecordId.ToString();
                    break;
                case "phonecall":
                    crmLink = MsCrm40Server + MsCrm40Org + "/activities/phone/edit.aspx?id=" +RecordId.ToString();
                    break;
                case "task":
                    crmLink = MsCrm40Server + MsCrm40Org + "/Activities/task/edit.aspx?id=" +RecordId.ToString();
                    break;
                case "campaign":
                    crmLink = MsCrm40Server + MsCrm40Org + "/MA/camps/edit.aspx?id=" +RecordId.ToString();
                    break;
                default:
                    crmLink = MsCrm40Server + MsCrm40Org + "/UserDefined/edit.aspx?etc=" +RecordId.ToString();
                    break;
            }

            return crmLink;
        }

        /// <summary>
        /// Example: with UseMissedPrefix on and an incoming call still flagged Missed, the subject
        /// is MissedPrefix + "Anruf von " + CallerName. Outgoing calls use "Anruf bei ".
        /// </summary>
        private string getPhonecallSubject(String CallerName)
        {
            String AktBetreff = "";

            if (this.UseMissedPrefix && thisTorvaNexCtiCall.Missed)
            {
                AktBetreff += MissedPrefix;
            }
            if (thisTorvaNexCtiCall.Incoming == true)
            {
                AktBetreff += "Anruf von " + CallerName;
            }
            else
            {
                AktBetreff += "Anruf bei " + CallerName;
            }
            return AktBetreff;
        }

        /// <summary>
        /// Chooses among CreateTelephoneActivity overloads by match count and stores the returned
        /// id in CallsCrmGuid, which the later open and update steps check.
        /// </summary>
        private void createCRMActivity()
        {
            string AktBetreff = "";
            // This subject holds at most the missed prefix. It is passed to the multi-record and
            // no-record overloads, while the single-record path builds a full subject with the
            // same prefix rule.
            if (this.UseMissedPrefix && thisTorvaNexCtiCall.Missed)
            {
                AktBetreff = MissedPrefix;
            }
            if (thisTorvaNexCtiCall.CallingCrmRecord != null)
            {
                if (thisTorvaNexCtiCall.CallingCrmRecord.Length > 0)
                {
                    if (thisTorvaNexCtiCall.CallingCrmRecord.Length > 1)
                    {
                        // With several matches, all records go to CRM with a subject that contains
                        // no caller name.
                        thisTorvaNexCtiCall.CallsCrmGuid = MsCrmControl.CreateTelephoneActivity(thisTorvaNexCtiCall.CallingCrmRecord, thisTorvaNexCtiCall.Incoming, AktBetreff, thisTorvaNexCtiCall.TelephoneNumber);
                    }
                    else
                    {
                        thisTorvaNexCtiCall.CallsCrmGuid = MsCrmControl.CreateTelephoneActivity(thisTorvaNexCtiCall.CallingCrmRecord[0].CallerCrmGuid, thisTorvaNexCtiCall.CallingCrmRecord[0].CallerCrmName, thisTorvaNexCtiCall.CallingCrmRecord[0].CallerCrmObjectTypeName, thisTorvaNexCtiCall.Incoming, getPhonecallSubject(thisTorvaNexCtiCall.CallingCrmRecord[0].CallerCrmName), thisTorvaNexCtiCall.TelephoneNumber);
                    }
                }
                else
                {
                    if (thisTorvaNexCtiCall.TelephoneNumber != null && thisTorvaNexCtiCall.TelephoneNumber != "")
                    {
                        // The third argument is false when a number is known; the call below
                        // passes true when the number is null or empty.
                        thisTorvaNexCtiCall.CallsCrmGuid = MsCrmControl.CreateTelephoneActivity(thisTorvaNexCtiCall.Incoming, AktBetreff, false, thisTorvaNexCtiCall.TelephoneNumber);
                    }
                    else
                    {
                        thisTorvaNexCtiCall.CallsCrmGuid = MsCrmControl.CreateTelephoneActivity(thisTorvaNexCtiCall.Incoming, AktBetreff, true, thisTorvaNexCtiCall.TelephoneNumber);
                    }
                }
            }
            else
            {
                if (thisTorvaNexCtiCall.TelephoneNumber != null && thisTorvaNexCtiCall.TelephoneNumber != "")
                {
                    thisTorvaNexCtiCall.CallsCrmGuid = MsCrmControl.CreateTelephoneActivity(thisTorvaNexCtiCall.Incoming, AktBetreff, false, thisTorvaNexCtiCall.TelephoneNumber);
                }
                else
                {
                    thisTorvaNexCtiCall.CallsCrmGuid = MsCrmControl.CreateTelephoneActivity(thisTorvaNexCtiCall.Incoming, AktBetreff, true, thisTorvaNexCtiCall.TelephoneNumber);
                }
            }
        }
        /// <summary>
        /// Setzt das Icon der Benachrichtigungsfenster zurück
        /// </summary>
        private void resetNotifyIcon()
        {
            // Called at the start of each incoming or outgoing call, before showNotifier displays
            // the new caller.
            myMultiNot.resetNotifyImage();
            MainNotificationWindow.resetNotifyImage();
        }
        #endregion
        #endregion
    }
}
