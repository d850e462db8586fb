/*
 * Holds the client settings that XmlSerializer reads and writes, with user and server sections in
 * their own XML namespaces. Of the flags, only ShowNotifications is serialized, and its setter
 * also sets Changed, so loading a file with that element leaves Changed true.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace Cyteren.WinClient.Settings
{
    /// <summary>
    /// contains the settings for the client
    /// </summary>
    [XmlRoot("cyteren-WinClient")]
    public class MainSettings : ICloneable
    {
        private bool m_Changed;
        private bool m_ShowNotifications;
        private bool _reconnectRequired;
        private bool _converted;

        [XmlElement("UserSettings", Namespace = "cyteren:v1:UserConfiguration")]
        public UserSettings userSett;
        [XmlElement("ServerSettings", Namespace = "cyteren:v1:ServerConfiguration")]
        public ServerSettings serverSett;

        public MainSettings()
        {
        }

        public MainSettings(ref MainSettings ms)
        {
            m_Changed = ms.m_Changed;

            m_ShowNotifications = ms.m_ShowNotifications;

        }

        /// <summary>
        /// Changed takes the value of _converted, which is then cleared, so a second call in a row
        /// leaves Changed false.
        /// </summary>
        public void ValidateValues()
        {
            m_Changed = this._converted;
            this._converted = false;
        }

        #region ICloneable Member

        public virtual object Clone()
        {
            // A shallow copy, so the clone shares the same userSett and serverSett objects as the
            // original.
            return MemberwiseClone();
        }

        #endregion

        [XmlIgnore]
        public bool Changed
        {
            get { return m_Changed; }
            set { m_Changed = value; }
        }

        [XmlIgnore]
        public bool ReconnectRequired
        {
            get { return _reconnectRequired; }
            set { _reconnectRequired = value; }
        }

        [XmlElement("ShowNotifications")]
        public bool ShowNotifications
        {
            get { return m_ShowNotifications; }
            set { m_ShowNotifications = value; m_Changed = true; }
        }
    }
}
