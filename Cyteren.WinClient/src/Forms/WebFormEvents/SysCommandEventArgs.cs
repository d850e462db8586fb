using System.ComponentModel;

namespace Cyteren.WinClient.Forms.WebFormEvents
{
	/// <summary>
	/// Generates the data for the SysCommand event of the ExtendForm control.
	/// </summary>
	public class SysCommandEventArgs : CancelEventArgs
	{
		private SystemCommand m_Request;
	
		/// <summary>
		///  Initializes an instance of the class.
		/// </summary>
		/// <param name="request">The request made to the form</param>
		/// <param name="cancel">Set to False to allow the form to perform the action specified, True to veto.</param>
		public SysCommandEventArgs(SystemCommand request, bool cancel) : base(cancel)
		{
            m_Request = request;
		}

        /// <summary>
        ///  Initializes an instance of the class.
        /// </summary>
        /// <param name="request">The request made to the form as an integer, convertable to a SystemCommandRequest</param>
        /// <param name="cancel">Set to False to allow the form to perform the action specified, True to veto.</param>
        public SysCommandEventArgs(int request, bool cancel) : base(cancel)
        {
            m_Request = (SystemCommand)request;
        }

        /// <summary>
        /// Returns the request made to the form.
        /// </summary>
        public SystemCommand Request
        {
            get { return m_Request; }
        }
    }
}
