/*
 * Holds the connector's settings as public fields, which XmlSerializer reads and writes, and gives
 * the process one shared instance through CurrentSettings. The instance is loaded lazily by
 * ConfigurationManager.Load on first access and kept until Reload clears it. The field
 * initializers are the defaults used when there is no file or a value is absent from it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Cyteren.MS.Outlook.Config
{
    /// <summary>
    /// The user's settings of the Outlook connector, loaded once per process from the user's XML file
    /// by ConfigurationManager and saved there again by the options window.
    /// </summary>
    [Serializable]
    public class ConfigSettings
    {
        private static ConfigSettings currentSettings;
        /// <summary>
        /// Guards both the lazy load and Reload, so two threads cannot each load their own
        /// instance.
        /// </summary>
        private static readonly object padlock = new object();

        public static ConfigSettings CurrentSettings
        {
            get
            {
                lock (padlock)
                {
                    if (currentSettings == null)
                    {
                        // Load never returns null, because it falls back to defaults, so the file
                        // is read only once until Reload.
                        currentSettings = ConfigurationManager.Load();
                    }
                    return currentSettings;
                }
            }
        }

        /// <summary>
        /// Drops the loaded settings, so the next CurrentSettings reads the file again.
        /// </summary>
        public static void Reload()
        {
            lock (padlock)
            {
                // Objects already handed out keep their old values; only later reads of
                // CurrentSettings get a freshly loaded instance.
                currentSettings = null;
            }
        }

        public static string ConfigPath
        {
            // Lies under the user's roaming application data, in the same folder as the redial
            // list file.
            get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CYTEREN MS Outlook Connector"), "OutlookConfig.xml"); }
        }

        // Nummernformatierung
        public string CountryCode = "+49";
        public string AreaCode = "0721";
        public int InternalNumberLength = 3;

        // Telefon und Kontaktfelder
        public string UsedPhoneId = "";
        public bool UseSearchFieldsInDropDown = true;
        public string CustomPropertiesPrefix = "CYT";
        /// <summary>
        /// Starts empty. Load fills in DefaultSearchFields whenever the list is still empty after
        /// reading, so a saved empty list comes back as the defaults.
        /// </summary>
        public List<string> SearchFields = new List<string>();

        // Popup
        public int FadeTime = 10;
        public int NotifyOpacity = 90;
        public bool CloseOnHangup = false;

        /// <summary>
        /// The twenty flags below are named action + call direction. ConfiGui binds its check boxes
        /// to these exact names, so renaming a field requires the same change in ConfiGui's Actions
        /// or Kinds.
        /// </summary>
        public bool OpenPopupInternInbound = true;
        public bool OpenPopupExternInbound = true;
        public bool OpenPopupInternOutbound = false;
        public bool OpenPopupExternOutbound = false;

        public bool AutoOpenContactInternInbound = false;
        public bool AutoOpenContactExternInbound = false;
        public bool AutoOpenContactInternOutbound = false;
        public bool AutoOpenContactExternOutbound = false;

        public bool AutoOpenJournalInternInbound = false;
        public bool AutoOpenJournalExternInbound = false;
        public bool AutoOpenJournalInternOutbound = false;
        public bool AutoOpenJournalExternOutbound = false;

        public bool AutoSaveJournalInternInbound = true;
        public bool AutoSaveJournalExternInbound = true;
        public bool AutoSaveJournalInternOutbound = true;
        public bool AutoSaveJournalExternOutbound = true;

        public bool AutoUpdateJournalInternInbound = false;
        public bool AutoUpdateJournalExternInbound = false;
        public bool AutoUpdateJournalInternOutbound = false;
        public bool AutoUpdateJournalExternOutbound = false;

        /// <summary>
        /// The telephone fields searched when none are configured.
        /// </summary>
        internal static readonly string[] DefaultSearchFields = {
            "BusinessTelephoneNumber", "Business2TelephoneNumber", "CompanyMainTelephoneNumber",
            "HomeTelephoneNumber", "MobileTelephoneNumber", "OtherTelephoneNumber" };
    }
}
