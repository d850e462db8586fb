using System;
using System.Collections.Generic;

namespace Cyteren.WinClient.Client
{
    /// <summary>
    /// A call state as the telephony server sent it.
    /// </summary>
    public class ReceivedCallStateEventArgs : EventArgs
    {
        private IDictionary<string, object> _callState;

        public ReceivedCallStateEventArgs(IDictionary<string, object> callState)
        {
            _callState = callState;
        }

        public IDictionary<string, object> CallState
        {
            get { return _callState; }
        }
    }

    /// <summary>
    /// A fax state as the telephony server sent it.
    /// </summary>
    public class ReceivedFaxStateEventArgs : EventArgs
    {
        private Dictionary<string, object> _faxState;

        public ReceivedFaxStateEventArgs(Dictionary<string, object> faxState)
        {
            _faxState = faxState;
        }

        public Dictionary<string, object> FaxState
        {
            get { return _faxState; }
        }
    }
}
