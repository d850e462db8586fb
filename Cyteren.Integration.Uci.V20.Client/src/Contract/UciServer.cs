using System.Collections.Generic;

namespace Cyteren.Integration.Uci.V20.Server
{
	/// <summary>
	/// UCI V20: attaching a local client to the UCI server and asking for the service state.
	/// </summary>
	public interface UciServerConnection
	{
		bool AttachClient( object client );
		void DetachClient( object client );
		bool KeepAlive( object client );
		bool GetServiceState();
	}

	/// <summary>
	/// UCI V20: phones and calls of the telephony server.
	/// </summary>
	public interface UciServerCommunicationCall
	{
		IList<string> GetPhoneIds();
		IList<string> GetCallIds();
		IDictionary<string, object> GetCallState( string callId );
		string PlaceCall( string phoneNumber, string phoneId, string callId );
		bool HangupCall( string callId );
	}

	/// <summary>
	/// UCI V20: faxes sent through the telephony server.
	/// </summary>
	public interface UciServerCommunicationFax
	{
		string SendFax( string faxNumber, string faxId, string textFile, string pdfFile );
		IDictionary<string, object> GetFaxState( string faxId );
	}

	/// <summary>
	/// The whole UCI V20 server, as the tray client serves it.
	/// </summary>
	public interface UciServer : UciServerConnection, UciServerCommunicationCall, UciServerCommunicationFax
	{
	}
}
