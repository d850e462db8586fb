using System;

namespace Cyteren.MS.Outlook.CommonOutlook
{
    /// <summary>
    /// One entry of the redial list: the dialled or calling number, the contact and the number type,
    /// the call id and how the call ended.
    /// </summary>
    [Serializable]
    public class RedailEntry
    {
        public enum CallState
        {
            CSE_NotConnected,
            InboundOK,
            InboundMissed,
            OutboundOK,
            OutboundMissed
        }

        public string Callid;
        public string Contactname;
        public string Numbername;
        public string Callednumber;
        public string Contactid;
        public CallState CallStateEntry;

        public RedailEntry()
        {
        }

        public RedailEntry(string number, string contactName, string numberType, string contactId)
        {
            Callednumber = number;
            Contactname = contactName;
            Numbername = numberType;
            Contactid = contactId;
        }
    }
}
