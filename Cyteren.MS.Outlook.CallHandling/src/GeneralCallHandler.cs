namespace Cyteren.MS.Outlook.CallHandling
{
    public delegate void ServiceStateChangedHandler(bool serviceAvailable);
    public delegate void CallStateChangedHandler(PhoneCall.CallStates callState);

    /// <summary>
    /// Tells the add-in when the telephony service comes or goes and when a call changes its state;
    /// raised by NotifyIcon on the add-in's UI thread.
    /// </summary>
    public static class GeneralCallHandler
    {
        public static event ServiceStateChangedHandler ServiceStateChanged;
        public static event CallStateChangedHandler CallStateChanged;

        internal static void RaiseServiceStateChanged(bool serviceAvailable)
        {
            if (ServiceStateChanged != null)
                ServiceStateChanged(serviceAvailable);
        }

        internal static void RaiseCallStateChanged(PhoneCall.CallStates callState)
        {
            if (CallStateChanged != null)
                CallStateChanged(callState);
        }
    }
}
