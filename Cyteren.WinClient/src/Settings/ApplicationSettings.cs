/*
 * Keeps the client's configuration in one XML file in the user's application-data folder, made up
 * of a MainSettings root that holds a UserSettings and a ServerSettings part. LoadFromFile reads
 * that file, or builds default objects when there is no file. It then checks the values and saves
 * them back. SaveToFile writes the file only when a Changed flag is set, then clears all the
 * flags. Both methods take the same writer lock, so a load and a save never touch the file at
 * once. The Changed and ReconnectRequired properties combine the flags of the three settings
 * parts, and those parts exist only after LoadFromFile has run.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Cyteren.WinClient.Settings;

namespace Cyteren.WinClient.Settings
{
    public class ApplicationSettings
    {
        /// <summary>
        /// Read/Write-Lock for access-management to the xml-file!
        /// </summary>
        private ReaderWriterLock m_RWLock;

        /// <summary>
        /// Namespaces allowed in config-file
        /// </summary>
        private XmlSerializerNamespaces m_XmlNamespaces;

        /// <summary>
        /// Init sets this to false; LoadFromFile sets it to true once settings exist, whether they
        /// came from the file or from defaults.
        /// </summary>
        private bool m_Loaded;

        /// <summary>
        /// The MainSettings
        /// </summary>
        MainSettings m_MainSettings;

        /// <summary>
        /// UserSettings if registered user
        /// </summary>
        private UserSettings m_UserSettings;

        /// <summary>
        /// ServerSettings if launched with argument - saved to file when exit
        /// </summary>
        private ServerSettings m_ServerSettings;

        /// <summary>
        /// For example, %APPDATA%\CYTEREN-WinClient, holding config.xml.
        /// </summary>
        protected static string GetDefaultCfgDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CYTEREN-WinClient";
        }

        /// <summary>
        /// Gives the same path as DefaultCfgFile: config.xml inside the folder from
        /// GetDefaultCfgDir.
        /// </summary>
        protected static string GetDefaultCfgFilePath()
        {
            return GetDefaultCfgDir() + "\\" + "config.xml";
        }

        /// <summary>
        /// Creator
        /// </summary>
        public ApplicationSettings() 
        {
            Init();
        }
        
        /// <summary>
        /// Makes a new lock and namespace table and clears the Loaded flag, but keeps any settings
        /// objects that are already held.
        /// </summary>
        public void Init()
        {
            m_RWLock = new ReaderWriterLock();
            m_XmlNamespaces = new XmlSerializerNamespaces();
            // Saved files carry the "config" prefix for namespace "cyteren:v1".
            m_XmlNamespaces.Add("config", "cyteren:v1");
            m_Loaded = false;
        }
        
        /// <summary>
        /// Returns false when nothing has changed, when the folder can't be created, or when
        /// writing fails; write errors show in a message box and are not thrown.
        /// </summary>
        public bool SaveToFile()
        {
            bool saved = false;
            if(this.Changed == true)
            {
                String cfgFile = GetDefaultCfgFilePath();
                String cfgDir = GetDefaultCfgDir();
                //check if dir exist && create directory
                if(!Directory.Exists(cfgDir))
                {
                    try
                    {
                        Directory.CreateDirectory(cfgDir);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }

                StreamWriter oWriter = null;
                XmlSerializer xmlSer = null;
                // Saving writes the file and clears the Changed flags, so it takes the writer lock,
                // as LoadFromFile does.
                m_RWLock.AcquireWriterLock(-1);
                Type[] subTypes;
                try
                {
                    
                    // The serializer is told about the UserSettings and ServerSettings types so it
                    // can write the parts that MainSettings holds.
                    subTypes = new Type[]{typeof(UserSettings),typeof(ServerSettings)};
                    xmlSer = new XmlSerializer(typeof(MainSettings),subTypes);
                    oWriter = new StreamWriter(cfgFile);
                    xmlSer.Serialize(oWriter, m_MainSettings, m_XmlNamespaces);
                    // The flags are cleared only after Serialize succeeds, so a failed write
                    // leaves Changed true and a later call tries again.
                    this.Changed = false;
                    // The Windows autostart entry follows the user's AutoStartFolder setting each
                    // time the file is saved.
                    RegistryEditor.WinClientAutostart(m_MainSettings.userSett.AutoStartFolder);
                    saved = true;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                }
                finally 
                {
                    if (oWriter != null)
                    {
                        oWriter.Close();
                    }
                    m_RWLock.ReleaseWriterLock();
                }
            }
            return saved;
        }

        /// <summary>
        /// Returns true only when an existing file was read. A missing file gives defaults and
        /// returns false, yet Loaded still becomes true. Errors are thrown again to the caller.
        /// </summary>
        public Boolean LoadFromFile()
        {
            XmlSerializer xmlDeserializer = null;
            FileStream oReader = null;
            bool success = false;
            m_RWLock.AcquireWriterLock(-1);
            try
            {
                
                string actCfgFile = DefaultCfgFile;
                Type[] subTypes;
                subTypes = new Type[]{typeof(UserSettings),typeof(ServerSettings)};
                xmlDeserializer = new XmlSerializer(typeof(MainSettings), subTypes);
                FileInfo fil = new FileInfo(actCfgFile);
                if (fil.Exists)
                {
                    oReader = fil.OpenRead();
                    // Setting XmlResolver to null stops the reader from fetching external DTDs or
                    // entities named in the file.
                    XmlReader r = new XmlTextReader(oReader) { XmlResolver = null };
                    this.m_MainSettings = (MainSettings)xmlDeserializer.Deserialize(r );
                    // A file that reads without error but lacks either part is refused, so the
                    // properties never return null parts after a load from file.
                    if(m_MainSettings.userSett == null ||
                       m_MainSettings.serverSett == null)
                    {
                        throw new InvalidOperationException("Unknown version of configuration file.");
                    }
                    m_UserSettings = m_MainSettings.userSett;
                    m_ServerSettings = m_MainSettings.serverSett;
                    success = true;
                }
                else
                {
                    // The defaults are linked into MainSettings, so the objects returned by
                    // UsrSettings and SrvSettings are the same ones that SaveToFile writes.
                    this.m_MainSettings = new MainSettings();
                    this.m_UserSettings = new UserSettings();
                    this.m_ServerSettings = new ServerSettings();
                    this.m_MainSettings.userSett = this.m_UserSettings;
                    this.m_MainSettings.serverSett = this.m_ServerSettings;
                }
                m_Loaded = true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (oReader != null)
                {
                    oReader.Close();
                }
                m_RWLock.ReleaseWriterLock();
            }
            // Values are checked after the lock is released. SaveToFile then writes them only if
            // some Changed flag is set, so values that are not adjusted cause no write.
            m_MainSettings.ValidateValues();
            m_UserSettings.ValidateValues();
            m_ServerSettings.ValidateValues();
            SaveToFile();
            return success;
        }

        public bool Loaded
        {
            get
            {
                return m_Loaded;
            }
        }

        public UserSettings UsrSettings
        {
            get
            {
                return m_UserSettings;
            }
        }

        public ServerSettings SrvSettings
        {
            get
            {
                return m_ServerSettings;
            }
        }

        public MainSettings MainSettings
        {
            get
            {
                return m_MainSettings;
            }
        }

        /// <summary>
        /// Reading returns true if any of the three parts has changed. Setting writes the same
        /// value to all three, which is how SaveToFile resets them.
        /// </summary>
        public bool Changed
        {
            get
            {
                return (this.m_MainSettings.Changed || this.m_ServerSettings.Changed || this.m_UserSettings.Changed);
            }
            set
            {
                this.m_MainSettings.Changed = value;
                this.m_UserSettings.Changed = value;
                this.m_ServerSettings.Changed = value;
            }
        }

        /// <summary>
        /// Reading returns false only when both UserSettings and ServerSettings have
        /// IgnoreReconnect true; any other mix returns true. Setting passes the value only to
        /// MainSettings.
        /// </summary>
        public bool ReconnectRequired
        {
            get
            {
                if (!this.m_UserSettings.IgnoreReconnect)
                {
                    return true;
                }
                if (!this.m_ServerSettings.IgnoreReconnect)
                {
                    return true;
                }
                return false;
            }
            set
            {
                this.m_MainSettings.ReconnectRequired = value;
            }
        }

        /// <summary>
        /// Static, so the path can be read without an instance or before any load.
        /// </summary>
        public static string DefaultCfgFile
        {
            get
            {
                return GetDefaultCfgFilePath();
            }
        }
    }
}
