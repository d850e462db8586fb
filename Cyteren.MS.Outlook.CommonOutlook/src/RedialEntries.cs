/*
 * Keeps one process-wide redial list, capped at 20 entries with the newest first, and persists it
 * as XML with XmlSerializer. GetInstance loads the file lazily. AddItem changes only memory, so
 * SaveRedialList must be called to keep new entries, and Reload discards unsaved ones. The static
 * members and AddItem all take the same static lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using log4net;

namespace Cyteren.MS.Outlook.CommonOutlook
{
    /// <summary>
    /// The user's redial list, newest first, kept in an XML file in the roaming application data.
    /// </summary>
    [Serializable]
    public class RedialEntries
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RedialEntries));
        private const int MaxEntries = 20;
        private static RedialEntries instance;
        private static readonly object padlock = new object();

        /// <summary>
        /// Public so XmlSerializer writes it; index 0 is the newest entry.
        /// </summary>
        public List<RedailEntry> Items = new List<RedailEntry>();

        public static string userAppDataRoamingRedailList
        {
            get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CYTEREN MS Outlook Connector"), "RedialList.xml"); }
        }

        /// <summary>
        /// The list, loaded from the file on first use; a missing or unreadable file gives an empty list.
        /// </summary>
        public static RedialEntries GetInstance()
        {
            lock (padlock)
            {
                if (instance == null)
                {
                    instance = new RedialEntries();
                    // instance already holds an empty list, so a failed read leaves that empty
                    // list in place.
                    if (File.Exists(userAppDataRoamingRedailList))
                    {
                        try
                        {
                            using (FileStream fs = File.OpenRead(userAppDataRoamingRedailList))
                            {
                                instance = (RedialEntries)new XmlSerializer(typeof(RedialEntries)).Deserialize(fs);
                            }
                        }
                        catch (Exception e)
                        {
                            log.Error("GetInstance: could not read the redial list", e);
                        }
                    }
                }
                return instance;
            }
        }

        public void AddItem(RedailEntry entry)
        {
            lock (padlock)
            {
                Items.Insert(0, entry);
                // Drops the oldest entries past the cap. With 20 entries, adding one gives 21, and
                // the entry at index 20 is removed.
                if (Items.Count > MaxEntries)
                {
                    Items.RemoveRange(MaxEntries, Items.Count - MaxEntries);
                }
            }
        }

        public static void SaveRedialList()
        {
            lock (padlock)
            {
                // GetInstance takes padlock again. The lock is re-entrant for the same thread, so
                // this does not block, and if nothing was loaded yet the file is read before being
                // rewritten.
                RedialEntries entries = GetInstance();
                Directory.CreateDirectory(Path.GetDirectoryName(userAppDataRoamingRedailList));
                using (FileStream fs = File.Create(userAppDataRoamingRedailList))
                {
                    new XmlSerializer(typeof(RedialEntries)).Serialize(fs, entries);
                }
            }
        }

        public static void Clear()
        {
            lock (padlock)
            {
                GetInstance().Items.Clear();
                // File.Delete does nothing when the file does not exist.
                File.Delete(userAppDataRoamingRedailList);
            }
        }

        /// <summary>
        /// Drops the loaded list, so the next GetInstance reads the file again.
        /// </summary>
        public static void Reload()
        {
            lock (padlock)
            {
                // Entries added since the last SaveRedialList are lost.
                instance = null;
            }
        }
    }
}
