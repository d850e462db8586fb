namespace Cyteren.Integration.Uci.V20
{
	/// <summary>
	/// Call states as the telephony server sends them in the "state" key of a call.
	/// </summary>
	public static class CallState
	{
		/// <summary>An incoming call is offered to the phone.</summary>
		public const string Offering = "RINGING";
	}

	/// <summary>
	/// Fax states as the telephony server sends them in the "state" key of a fax.
	/// </summary>
	public static class FaxState
	{
		public const string starting = "starting";
		/// <summary>The fax went through.</summary>
		public const string succeed = "succeed";
		/// <summary>The fax went through: the same state as succeed.</summary>
		public const string Sent = succeed;
		public const string NoFile = "NoFile";
		public const string Failed = "Failed";
		public const string NoAnswer = "NoAnswer";
		public const string Busy = "Busy";
	}

	/// <summary>
	/// Keys of a fax's properties.
	/// </summary>
	public static class FaxProperties
	{
		public const string Id = "id";
		public const string State = "state";
	}
}
