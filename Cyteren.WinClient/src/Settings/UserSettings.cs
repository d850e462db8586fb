using System;
using System.Xml.Serialization;

namespace Cyteren.WinClient.Settings
{
    /// <summary>
    /// The user's part of config.xml: login and the notices and fax behaviour. Every setter marks
    /// the settings as changed, as MainSettings does; a changed login also asks for a reconnect.
    /// </summary>
    public class UserSettings
    {
        private bool m_Changed;
        private bool m_LoginChanged;
        private string m_UserName;
        private string m_UserPassword;
        private bool m_AutoReconnect = true;
        private bool m_CallNotification = true;
        private bool m_FaxNotification = true;
        private bool m_AutoStartFolder;
        private bool m_FaxParseNumber = true;
        private bool m_FaxCommitRequired = true;

        public UserSettings()
        {
        }

        /// <summary>
        /// Called after loading: what the serializer set is not a change.
        /// </summary>
        public void ValidateValues()
        {
            m_Changed = false;
            m_LoginChanged = false;
        }

        [XmlIgnore]
        public bool Changed
        {
            get { return m_Changed; }
            set { m_Changed = value; }
        }

        /// <summary>
        /// True while user name and password are as loaded, so no reconnect is needed for them.
        /// </summary>
        [XmlIgnore]
        public bool IgnoreReconnect
        {
            get { return !m_LoginChanged; }
        }

        public string UserName
        {
            get { return m_UserName; }
            set { m_LoginChanged |= m_UserName != value; m_UserName = value; m_Changed = true; }
        }

        /// <summary>
        /// Null when no password is saved.
        /// </summary>
        public string UserPassword
        {
            get { return m_UserPassword; }
            set { m_LoginChanged |= m_UserPassword != value; m_UserPassword = value; m_Changed = true; }
        }

        public bool AutoReconnect
        {
            get { return m_AutoReconnect; }
            set { m_AutoReconnect = value; m_Changed = true; }
        }

        public bool CallNotification
        {
            get { return m_CallNotification; }
            set { m_CallNotification = value; m_Changed = true; }
        }

        public bool FaxNotification
        {
            get { return m_FaxNotification; }
            set { m_FaxNotification = value; m_Changed = true; }
        }

        public bool AutoStartFolder
        {
            get { return m_AutoStartFolder; }
            set { m_AutoStartFolder = value; m_Changed = true; }
        }

        public bool FaxParseNumber
        {
            get { return m_FaxParseNumber; }
            set { m_FaxParseNumber = value; m_Changed = true; }
        }

        public bool FaxCommitRequired
        {
            get { return m_FaxCommitRequired; }
            set { m_FaxCommitRequired = value; m_Changed = true; }
        }
    }
}
