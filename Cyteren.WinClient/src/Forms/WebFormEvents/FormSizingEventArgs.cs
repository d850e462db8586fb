using System.ComponentModel;

namespace Cyteren.WinClient.Forms.WebFormEvents
{
	/// <summary>
	/// Generates the data for the FormSizing event of the ExtendForm controls.
	/// </summary>
	public class FormSizingEventArgs : CancelEventArgs
	{
		private SizingRequest m_Request;

        /// <summary>
        ///  Generates the data for the FormSizing event
        /// </summary>
        /// <param name="request">The value that may be returned by SizingRequest</param>
        /// <param name="cancel">Set to False to allow the action specified, True to veto.</param>
        public FormSizingEventArgs(SizingRequest request, bool cancel) : base(cancel)
        {
            m_Request = request; 
        }
	
		/// <summary>
		///  Generates the data for the FormSizing event
		/// </summary>
		/// <param name="request">The value that may be returned by SizingRequest</param>
		/// <param name="cancel">Set to False to allow the action specified, True to veto.</param>
		public FormSizingEventArgs(int request, bool cancel) : base(cancel)
		{
            m_Request = (SizingRequest)request;
		}

        /// <summary>
        /// Gets the sizing request specified.
        /// </summary>
        public SizingRequest Request
        {
            get { return m_Request; }
        }
	}
}
