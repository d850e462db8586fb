using System.Collections.Generic;

namespace Cyteren.Integration.Uci.V20.Client
{
	/// <summary>
	/// UCI V20 callbacks: service state and reset of the UCI server.
	/// </summary>
	public interface UciClientConnection
	{
		void ReceiveServiceState( bool serviceAvailable );
		void Reset();
	}

	/// <summary>
	/// UCI V20 callbacks: call states as the telephony server sends them.
	/// </summary>
	public interface UciClientCommunicationCall
	{
		void ReceiveCallState( IDictionary<string, object> callProperties );
	}

	/// <summary>
	/// UCI V20 callbacks: fax states as the telephony server sends them.
	/// </summary>
	public interface UciClientCommunicationFax
	{
		void ReceiveFaxState( IDictionary<string, object> faxProperties );
	}

	/// <summary>
	/// A client that receives every UCI V20 callback.
	/// </summary>
	public interface UciClient : UciClientConnection, UciClientCommunicationCall, UciClientCommunicationFax
	{
	}
}
