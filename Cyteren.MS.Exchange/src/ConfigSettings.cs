using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;
using log4net;
using log4net.Config;
using System.Windows.Forms;
using System.Diagnostics;

namespace Cyteren.MS.Exchange
{
    /// <summary>
    /// Singleton Class that holds all the configuration when the connector is
    /// started the configs are loaded automatically.
    /// 
    /// After configuration it can be persisted by calling SaveDefaultUserSettings
    /// 
    /// 
    /// </summary>
    public class ConfigSettings {

        private const string FILENAME = "ExchangeConfig.xml";
        public const string STR_CYTERENGAL = "CYTEREN-GAL";

        private const string OUTLOOK_CONNECTOR_CONFIG_FILE = "CYTEREN MS Outlook Connector\\ExchangeConfig.xml";
        private const string EXCHANGE_CONNECTOR_CONFIG_FILE = "CYTEREN MS Exchange Connector\\ExchangeConfig.xml";

        private static ConfigSettings instance;

        public static string ConfigPath {
            get {
                if (isExecutedAsOutlookAddin()) {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), OUTLOOK_CONNECTOR_CONFIG_FILE);
                } else {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), EXCHANGE_CONNECTOR_CONFIG_FILE);
                }
            }
        }

        private bool _syncGAL;
        public bool SyncGAL {
            get {
                return _syncGAL;
            }
            set {
                _syncGAL = value;
            }
        }
        private bool _isFirstStart = true;
        public bool IsFirstStart {
            get {
                return _isFirstStart;
            }
            set {
                _isFirstStart = value;
            }
        }

        private string _publicFolderURI;
        public string PublicFolderURI {
            get {
                if (String.IsNullOrEmpty(_publicFolderURI)) {
                    if (!isExecutedAsOutlookAddin()) {
                        _publicFolderURI = "http://" + System.Environment.MachineName + "/public";
                    } else {
                        _publicFolderURI = "";
                    }
                }
                return _publicFolderURI;
            }
            set {
                _publicFolderURI = value;
            }
        }

        private static bool isExecutedAsOutlookAddin() {
            Process p = Process.GetCurrentProcess();
            return p.ProcessName.Contains("OUTLOOK");
        }

        private int _internalNumberLength = 3;

        public int InternalNumberLength {
            get { return _internalNumberLength; }
            set { _internalNumberLength = value; }
        }

        private string _areaCode = "0721";
        public string AreaCode {
            get { return _areaCode; }
            set { _areaCode = value; }
        }

        private string _countryCode = "+49";
        public string CountryCode {
            get { return _countryCode; }
            set { _countryCode = value; }
        }

        private string _username;
        public string Username {
            get { return _username; }
            set { _username = value; }
        }


        public string UsersDomain {
            get {
                string domain = Environment.UserDomainName;
                string result = String.Empty;

                if (domain.IndexOf("\\") > 0) {
                    result = domain.Substring(0, domain.IndexOf("\\"));
                } else {
                    result = domain;
                }
                return result;
            }

        }

        private string _domain;

        public string Domain {
            get {
                if (String.IsNullOrEmpty(_domain)) {
                    return UsersDomain;
                }

                return _domain;
            }
            set { _domain = value; }
        }

        private string _password;
        public string Password {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Returns the decrypted password
        /// </summary>
        public string GetPassword() {
            if (String.IsNullOrEmpty(_encpassword)) {
                _encpassword = _password;
            }
            return DecryptString(_encpassword, "PLACEHOLDER_PASSPHRASE");
        }

        /// <summary>
        /// Sets the encrypted password
        /// </summary>
        public void SetPassword(string configuredPassword) {
            if (configuredPassword == _password) {
                return;
            }
            _encpassword = EncryptString(configuredPassword, "PLACEHOLDER_PASSPHRASE");
            _password = _encpassword;
        }

        private string _encpassword;

        private static byte[] EncryptString(byte[] clearText,
                   byte[] Key,
                   byte[] IV) {
            // Create a MemoryStream.
            MemoryStream ms = new MemoryStream();
            // Create a Rijndael object
            // with the specified key and IV.
            Rijndael rijndael = Rijndael.Create();
            rijndael.Key = Key;
            rijndael.IV = IV;
            // Create a CryptoStream using the MemoryStream 
            // and the passed key and initialization vector (IV).
            CryptoStream cs = new CryptoStream(ms,
               rijndael.CreateEncryptor(), CryptoStreamMode.Write);
            // Write the byte array to the crypto stream and flush it.
            cs.Write(clearText, 0, clearText.Length);
            cs.Close();
            // Get an array of bytes from the MemoryStream that 
            // holds the encrypted data.
            byte[] encryptedData = ms.ToArray();
            // Return the encrypted data.
            return encryptedData;
        }

        public static string EncryptString(string clearText, string Password) {
            // First we need to turn the input string into a byte array.
            byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
            // Then, we need to turn the password into Key and IV 
            // We are using salt to make it harder to guess our key
            // using a dictionary attack.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00});
            // Now get the key/IV and do the encryption using the
            // function that accepts byte arrays.
            byte[] encryptedData = EncryptString(clearBytes,
                     pdb.GetBytes(32), pdb.GetBytes(16));
            // Now we need to turn the resulting byte array into a string.
            // A common mistake would be to use an Encoding class for that.
            // It does not work, because not all byte values can be
            // represented by characters. We are going to be using Base64 encoding
            // That is designed exactly for what we are trying to do. 
            return Convert.ToBase64String(encryptedData);
        }

        public static string DecryptString(
                                    string cipherText, string Password) {
            if (!String.IsNullOrEmpty(cipherText)) {
                // First we need to turn the input string into a byte array.
                // We presume that Base64 encoding was used
                byte[] cipherBytes = null;
                try {
                    cipherBytes = Convert.FromBase64String(cipherText);
                } catch {
                }
                if (cipherBytes == null) {
                    return null;
                }
                // Then, we need to turn the password into Key and IV
                // We are using salt to make it harder to guess our key
                // using a dictionary attack.
                PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                    new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00});

                // Now get the key/IV and do the decryption using
                // the function that accepts byte arrays.
                byte[] decryptedData = DecryptString(cipherBytes,
                pdb.GetBytes(32), pdb.GetBytes(16));
                // Now we need to turn the resulting byte array into a string.
                // A common mistake would be to use an Encoding class for that.
                // It does not work
                // because not all byte values can be represented by characters.
                // We are going to be using Base64 encoding that is
                // designed exactly for what we are trying to do.
                return System.Text.Encoding.Unicode.GetString(decryptedData);
            }
            return null;
        }

        private static byte[] DecryptString(byte[] cipherData,
                                    byte[] Key, byte[] IV) {
            // Create a MemoryStream that is going to accept the
            // decrypted bytes
            MemoryStream ms = new MemoryStream();
            // Create a Rijndael object
            // with the specified key and IV.
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            // Create a CryptoStream through which we are going to be
            // pumping our data.
            // CryptoStreamMode.Write means that we are going to be
            // writing data to the stream
            // and the output will be written in the MemoryStream
            // we have provided.
            CryptoStream cs = new CryptoStream(ms,
               alg.CreateDecryptor(), CryptoStreamMode.Write);
            // Write the data and make it do the decryption
            cs.Write(cipherData, 0, cipherData.Length);
            // Close the crypto stream (or do FlushFinalBlock).
            // This will tell it that we have done our decryption
            // and there is no more data coming in,
            // and it is now a good time to remove the padding
            // and finalize the decryption process.
            cs.Close();
            // Now get the decrypted data from the MemoryStream.
            // Some people make a mistake of using GetBuffer() here,
            // which is not the right way.
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }

        private WebDAVFolder[] _selectedWebDAVFolders;
        public WebDAVFolder[] SelectedWebDAVFolders {
            get { return _selectedWebDAVFolders; }
            set { _selectedWebDAVFolders = value; }
        }

        private string[] _searchFields;
        public string[] SearchFields {
            get { return _searchFields; }
            set { _searchFields = value; }
        }
        private int _syncIntervalMinutes = 10;
        public int SyncIntervalMinutes {
            get { return _syncIntervalMinutes; }
            set { _syncIntervalMinutes = value; }
        }

        public bool SearchExchange {
            get {
                return !String.IsNullOrEmpty(PublicFolderURI) && SelectedWebDAVFolders != null && SelectedWebDAVFolders.Length > 0 && SearchFields != null && SearchFields.Length > 0;
            }
        }

        static readonly object padlock = new object();

        /// <summary>
        /// Private constructor to prevent arbitrary creation
        /// </summary>
        private ConfigSettings() {
        }

        private static ILog log = log4net.LogManager.GetLogger(typeof(ConfigSettings));

        /// <summary>
        /// Returns the instance of this class
        /// </summary>
        public static ConfigSettings GetInstance() {
            lock (padlock) {
                if (instance == null) {
                    instance = loadDefaultUserSettings();

                }
                return instance;
            }
        }

        public void SaveDefaultUserSettings() {
            Serialize(ConfigPath, this);
        }

        private static ConfigSettings loadDefaultUserSettings() {
            return Deserialize(ConfigPath);
        }

        public static void LoadDefaultUserSettings() {
            instance = loadDefaultUserSettings();
        }



        #region Serialization

        /// <summary>
        /// Serializes the settings 
        /// </summary>
        public static string Serialize(ConfigSettings settingsToSerialize) {
            lock (padlock) {
                XmlSerializer xs = new XmlSerializer(settingsToSerialize.GetType());
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb, CultureInfo.InvariantCulture);

                xs.Serialize(sw, settingsToSerialize);
                sw.Flush();
                sw.Close();

                return sb.ToString();
            }
        }

        /// <summary>
        /// Serializes this class an saves it into a default config file
        /// </summary>
        public static void Serialize(string file, ConfigSettings settingsToSerialize) {
            lock (padlock) {
                if (!Directory.Exists(file.Replace(FILENAME, ""))) {
                    Directory.CreateDirectory(file.Replace(FILENAME, ""));
                }

                if (!File.Exists(file)) {
                    FileStream fs = File.Create(file);
                    fs.Close();
                }

                XmlSerializer xs = new XmlSerializer(settingsToSerialize.GetType());
                try {
                    StreamWriter sw = File.CreateText(file);
                    xs.Serialize(sw, settingsToSerialize);
                    sw.Flush();
                    sw.Close();
                } catch (Exception e) {
                    log.Error("Serialize()", e);
                }
            }
        }

        /// <summary>
        /// Deseralizes the given file
        /// </summary>
        private static ConfigSettings Deserialize(string file) {
            lock (padlock) {
                StreamReader sr = null;
                try {
                    if (!Directory.Exists(file.Replace(FILENAME, ""))) {
                        Directory.CreateDirectory(file.Replace(FILENAME, ""));
                    }

                    if (!File.Exists(file)) {
                        FileStream fs = File.Create(file);
                        fs.Close();
                        Serialize(file, ConfigSettings.GetInstance());
                    }

                    XmlSerializer xs = new XmlSerializer(typeof(ConfigSettings));

                    sr = File.OpenText(file);
                    ConfigSettings config = (ConfigSettings)xs.Deserialize(sr);
                    sr.Close();

                    return config;
                } catch (Exception e) {
                    log.Warn("Desezialize()", e);
                    if (sr != null) {
                        sr.Close();
                    }
                    return new ConfigSettings();
                }
            }
        }

        #endregion


    }
}
