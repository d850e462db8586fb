/*
 * Reads and writes the settings file with XmlSerializer. Load is what
 * ConfigSettings.CurrentSettings calls on first use, and Save is called by the options window
 * after it has changed the shared instance.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using log4net;

namespace Cyteren.MS.Outlook.Config
{
    /// <summary>
    /// Loads and saves the user's ConfigSettings as XML (ConfigSettings.ConfigPath).
    /// </summary>
    public class ConfigurationManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ConfigurationManager));

        /// <summary>
        /// The saved settings, or the defaults when there is no readable file.
        /// </summary>
        public static ConfigSettings Load()
        {
            ConfigSettings settings = null;
            if (File.Exists(ConfigSettings.ConfigPath))
            {
                try
                {
                    using (FileStream fs = File.OpenRead(ConfigSettings.ConfigPath))
                    {
                        settings = (ConfigSettings)new XmlSerializer(typeof(ConfigSettings)).Deserialize(fs);
                    }
                }
                catch (Exception e)
                {
                    log.Error("Load: could not read " + ConfigSettings.ConfigPath, e);
                }
            }
            // A missing or unreadable file is only logged; the caller gets the field defaults
            // instead of an exception.
            if (settings == null)
            {
                settings = new ConfigSettings();
            }
            if (settings.SearchFields.Count == 0)
            {
                settings.SearchFields.AddRange(ConfigSettings.DefaultSearchFields);
            }
            return settings;
        }

        public static void Save(ConfigSettings settings)
        {
            // Creates the folder on first save. File.Create then overwrites any existing file, and
            // exceptions reach the caller.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigSettings.ConfigPath));
            using (FileStream fs = File.Create(ConfigSettings.ConfigPath))
            {
                new XmlSerializer(typeof(ConfigSettings)).Serialize(fs, settings);
            }
        }
    }
}
