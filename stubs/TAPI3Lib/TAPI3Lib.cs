// Stand-in for the Windows-only TAPI 3 COM library (TAPI3Lib), with only the members tapi3Wrapper
// uses. It offers one line, "X-Phone Multi Line". Dialling on it reports an outgoing call; a person
// drives the line by appending lines to a text file (TAPI3LIB_LINE_FILE, default <temp>/TAPI3Lib.line):
//   ring <number>   an incoming call from <number> is offered
//   answer          the current call is connected
//   hangup          the current call is disconnected
using System;
using System.IO;
using System.Threading;

namespace TAPI3Lib
{
    public enum TAPI_EVENT
    {
        TE_TAPIOBJECT = 0x1,
        TE_ADDRESS = 0x2,
        TE_CALLNOTIFICATION = 0x4,
        TE_CALLSTATE = 0x8
    }

    public enum CALL_STATE
    {
        CS_IDLE = 0,
        CS_INPROGRESS = 1,
        CS_CONNECTED = 2,
        CS_DISCONNECTED = 3,
        CS_OFFERING = 4,
        CS_HOLD = 5,
        CS_QUEUED = 6
    }

    public enum CALLINFO_STRING
    {
        CIS_CALLERIDNAME = 0,
        CIS_CALLERIDNUMBER = 1,
        CIS_CALLEDIDNAME = 2,
        CIS_CALLEDIDNUMBER = 3
    }

    public static class TapiConstants
    {
        public const int LINEADDRESSTYPE_PHONENUMBER = 1;
        public const int TAPIMEDIATYPE_AUDIO = 8;
    }

    public delegate void ITTAPIEventNotification_EventEventHandler(TAPI_EVENT TapiEvent, object pEvent);

    public interface ITCollection
    {
        int Count { get; }
        /// <summary>1-based, as in TAPI</summary>
        object this[int Index] { get; }
    }

    public interface ITAddress
    {
        string AddressName { get; }
        ITBasicCallControl CreateCall(string pDestAddress, int lAddressType, int lMediaTypes);
    }

    public interface ITCallInfo
    {
        CALL_STATE CallState { get; }
        string get_CallInfoString(CALLINFO_STRING CallInfoString);
    }

    public interface ITBasicCallControl
    {
        void Connect(bool fSync);
    }

    public interface ITCallStateEvent
    {
        ITCallInfo Call { get; }
        CALL_STATE State { get; }
    }

    public class TAPIClass
    {
        public event ITTAPIEventNotification_EventEventHandler ITTAPIEventNotification_Event_Event;

        public int EventFilter;

        private Line line;
        private Timer poll;

        public void Initialize()
        {
            line = new Line(this, "X-Phone Multi Line");
            string file = Environment.GetEnvironmentVariable("TAPI3LIB_LINE_FILE");
            if (string.IsNullOrEmpty(file))
                file = Path.Combine(Path.GetTempPath(), "TAPI3Lib.line");
            line.Watch(file);
            Console.WriteLine("TAPI3Lib: line '{0}', ring it with 'ring <number>', 'answer', 'hangup' lines in {1}", line.AddressName, file);
            poll = new Timer(delegate { line.Poll(); }, null, 200, 200);
        }

        public void Shutdown()
        {
            if (poll != null)
                poll.Dispose();
            poll = null;
        }

        public ITCollection Addresses
        {
            get { return new Collection(line); }
        }

        /// <summary>
        /// The monitor, owner and media-type arguments are ignored, and the result is always 1.
        /// TAPI uses these arguments to choose which calls are reported and returns its own handle
        /// for each registration.
        /// </summary>
        public int RegisterCallNotifications(ITAddress pAddress, bool fMonitor, bool fOwner, int lMediaTypes, int lCallbackInstance)
        {
            ((Line)pAddress).Registered = true;
            return 1;
        }

        /// <summary>
        /// Only call-state events are raised. Unlike TAPI, an incoming call gives no
        /// TE_CALLNOTIFICATION event, only a call-state event with CS_OFFERING.
        /// </summary>
        internal void Raise(Call call)
        {
            ITTAPIEventNotification_EventEventHandler handler = ITTAPIEventNotification_Event_Event;
            if (handler != null && (EventFilter & (int)TAPI_EVENT.TE_CALLSTATE) != 0)
                handler(TAPI_EVENT.TE_CALLSTATE, new CallStateEvent(call));
        }

        class Collection : ITCollection
        {
            private Line line;
            public Collection(Line line) { this.line = line; }
            public int Count { get { return 1; } }
            public object this[int Index]
            {
                get
                {
                    if (Index != 1)
                        throw new ArgumentOutOfRangeException("Index");
                    return line;
                }
            }
        }

        class CallStateEvent : ITCallStateEvent
        {
            private readonly Call call;
            private readonly CALL_STATE state;
            public CallStateEvent(Call call) { this.call = call; state = call.CallState; }
            public ITCallInfo Call { get { return call; } }
            public CALL_STATE State { get { return state; } }
        }
    }

    class Line : ITAddress
    {
        private readonly TAPIClass tapi;
        private readonly string name;
        private string file;
        private long offset;
        private Call current;
        internal bool Registered;

        public Line(TAPIClass tapi, string name)
        {
            this.tapi = tapi;
            this.name = name;
        }

        public string AddressName { get { return name; } }

        /// <summary>
        /// The address type and media types are ignored here, so any destination string is
        /// accepted. TAPI uses them to set up the call.
        /// </summary>
        public ITBasicCallControl CreateCall(string pDestAddress, int lAddressType, int lMediaTypes)
        {
            return new Call(this, "", pDestAddress);
        }

        internal void Watch(string file)
        {
            this.file = file;
            if (!File.Exists(file))
                File.WriteAllText(file, "");
            offset = new FileInfo(file).Length;
        }

        internal void Poll()
        {
            // Timer callbacks may overlap: one at a time reads the file and raises its events.
            if (!Monitor.TryEnter(this))
                return;
            try
            {
                Read();
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        private void Read()
        {
            string text;
            {
                using (FileStream fs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    if (fs.Length < offset)
                        offset = 0;
                    fs.Seek(offset, SeekOrigin.Begin);
                    text = new StreamReader(fs).ReadToEnd();
                    int end = text.LastIndexOf('\n') + 1;
                    text = text.Substring(0, end);
                    offset += System.Text.Encoding.UTF8.GetByteCount(text);
                }
            }
            foreach (string l in text.Split('\n'))
            {
                string[] words = l.Trim().Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                switch (words[0])
                {
                    case "ring":
                        current = new Call(this, words.Length > 1 ? words[1].Trim() : "", "");
                        Change(current, CALL_STATE.CS_OFFERING);
                        break;
                    case "answer":
                        if (current != null)
                            Change(current, CALL_STATE.CS_CONNECTED);
                        break;
                    case "hangup":
                        if (current != null)
                            Change(current, CALL_STATE.CS_DISCONNECTED);
                        current = null;
                        break;
                    default:
                        Console.WriteLine("TAPI3Lib: unknown line command '{0}'", l.Trim());
                        break;
                }
            }
        }

        internal void Dial(Call call)
        {
            lock (this)
                Dial0(call);
        }

        private void Dial0(Call call)
        {
            Console.WriteLine("TAPI3Lib: {0} dials {1}", name, call.get_CallInfoString(CALLINFO_STRING.CIS_CALLEDIDNUMBER));
            current = call;
            Change(call, CALL_STATE.CS_INPROGRESS);
        }

        private void Change(Call call, CALL_STATE state)
        {
            call.CallState = state;
            Console.WriteLine("TAPI3Lib: {0} {1} {2}{3}", name, state, call.get_CallInfoString(CALLINFO_STRING.CIS_CALLERIDNUMBER), call.get_CallInfoString(CALLINFO_STRING.CIS_CALLEDIDNUMBER));
            if (Registered)
            {
                try
                {
                    tapi.Raise(call);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("TAPI3Lib: event handler failed: " + ex.Message);
                }
            }
        }
    }

    class Call : ITCallInfo, ITBasicCallControl
    {
        private readonly Line line;
        private readonly string caller;
        private readonly string called;

        public Call(Line line, string caller, string called)
        {
            this.line = line;
            this.caller = caller;
            this.called = called;
        }

        public CALL_STATE CallState { get; internal set; }

        /// <summary>
        /// Caller and called names always give an empty string in this stub. Only the two numbers
        /// are reported.
        /// </summary>
        public string get_CallInfoString(CALLINFO_STRING CallInfoString)
        {
            switch (CallInfoString)
            {
                case CALLINFO_STRING.CIS_CALLERIDNUMBER: return caller;
                case CALLINFO_STRING.CIS_CALLEDIDNUMBER: return called;
                default: return "";
            }
        }

        /// <summary>
        /// fSync is ignored: the call only moves to CS_INPROGRESS and the method returns at once.
        /// TAPI with fSync true returns only after the call connects or fails. Here the call
        /// connects only when an 'answer' line is read.
        /// </summary>
        public void Connect(bool fSync)
        {
            line.Dial(this);
        }
    }
}
