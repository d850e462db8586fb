using System;
using System.Runtime.Serialization;

namespace Cyteren.Integration.Uci.V20
{
	/// <summary>
	/// A UCI request failed. Serializable, so that it crosses the remoting boundary as itself.
	/// </summary>
	[Serializable]
	public class UciException : Exception
	{
		public UciException( string message ) : base( message ) { }

		public UciException( string message, Exception innerException ) : base( message, innerException ) { }

		protected UciException( SerializationInfo info, StreamingContext context ) : base( info, context ) { }
	}

	/// <summary>
	/// The tray client is not logged in to the telephony server.
	/// </summary>
	[Serializable]
	public class UciOutOfServiceException : UciException
	{
		public UciOutOfServiceException() : base( "The UCI service is out of service." ) { }

		protected UciOutOfServiceException( SerializationInfo info, StreamingContext context ) : base( info, context ) { }
	}
}
