using System.Collections.Generic;

namespace IServerCommunication
{
    /// <summary>
    /// The commands UcpManager offers to the tray and to UciNetServer.
    /// </summary>
    public interface IUcpManager
    {
        IList<string> GetPhoneIds();
        IList<string> GetCallIds();
        IDictionary<string, object> GetCallState(string callId);
        string PlaceCall(string phoneNumber, string phoneId, string callId);
        bool HangUpCall(string callId);
        string SendFax(string faxNumber, string faxId, string textFile, string pdfFile);
        IDictionary<string, object> GetFaxState(string faxId);
    }
}
