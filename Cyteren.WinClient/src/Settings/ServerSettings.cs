using System;
using System.Xml.Serialization;

namespace Cyteren.WinClient.Settings
{
    /// <summary>
    /// The server's part of config.xml. Every setter marks the settings as changed, as
    /// MainSettings does; host, port and encryption also ask for a reconnect.
    /// </summary>
    public class ServerSettings
    {
        public enum EncryptionMode
        {
            None,
            SSL,
            TLS
        }

        private bool m_Changed;
        private bool m_IgnoreReconnect;
        private bool m_AutoConnect = true;
        private int m_ServerPort = 5222;
        private string m_NetworkHost;
        private EncryptionMode m_EncryptMode = EncryptionMode.None;
        private bool m_ActivateClientInterface;

        public ServerSettings()
        {
        }

        /// <summary>
        /// Called after loading: what the serializer set is not a change.
        /// </summary>
        public void ValidateValues()
        {
            m_Changed = false;
        }

        [XmlIgnore]
        public bool Changed
        {
            get { return m_Changed; }
            set { m_Changed = value; }
        }

        [XmlIgnore]
        public bool IgnoreReconnect
        {
            get { return m_IgnoreReconnect; }
            set { m_IgnoreReconnect = value; }
        }

        public bool AutoConnect
        {
            get { return m_AutoConnect; }
            set { m_AutoConnect = value; m_Changed = true; }
        }

        public int ServerPort
        {
            get { return m_ServerPort; }
            set { m_IgnoreReconnect &= m_ServerPort == value; m_ServerPort = value; m_Changed = true; }
        }

        public string NetworkHost
        {
            get { return m_NetworkHost; }
            set { m_IgnoreReconnect &= m_NetworkHost == value; m_NetworkHost = value; m_Changed = true; }
        }

        public EncryptionMode EncryptMode
        {
            get { return m_EncryptMode; }
            set { m_IgnoreReconnect &= m_EncryptMode == value; m_EncryptMode = value; m_Changed = true; }
        }

        /// <summary>
        /// Serves the TSP channel and registers with the TSP registry. Set in config.xml only.
        /// </summary>
        public bool ActivateClientInterface
        {
            get { return m_ActivateClientInterface; }
            set { m_ActivateClientInterface = value; m_Changed = true; }
        }
    }
}
