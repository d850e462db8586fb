/*
 * Represents one contact item of a WebDAV store, read from a response XML node or built in memory,
 * and exposes its phone numbers, name, company and identifiers as strings. Every read goes through
 * GetDavProperty, which queries the XML node when one was given and otherwise the _properties
 * dictionary filled by AddProperty and AddDavProperty. Static helpers build the select list and
 * search clause, find contacts by number across the configured folders, mirror GAL contacts into a
 * public folder, and refresh the "SF"-prefixed number copies. Writes always serialize _properties,
 * so only values added to that dictionary are sent, never values read from XML.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Security.Principal;
using System.Collections.Generic;
using System.DirectoryServices;
using log4net;
namespace Cyteren.MS.Exchange
{
	public class WebDAVContact
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(WebDAVContact));
		/// <summary>
		/// The public name_ constants are the logical property names that callers and AddProperty
		/// use; the dictionaries below map each of them to a prefixed DAV key.
		/// </summary>
		public const string name_telPrivat = "HomeTelephoneNumber";
		public const string name_telGeschaeft = "BusinessTelephoneNumber";
		public const string name_telGeschaeft2 = "Business2TelephoneNumber";
		public const string name_telPrivat2 = "Home2TelephoneNumber";
		public const string name_telMobil = "MobileTelephoneNumber";
		public const string name_telAssistent = "AssistantTelephoneNumber";
		public const string name_telRueckmeldung = "CallbackTelephoneNumber";
		public const string name_telWeitere = "OtherTelephoneNumber";
		public const string name_telAuto = "CarTelephoneNumber";
		public const string name_telISDN = "ISDNNumber";
		public const string name_telTelex = "TelexNumber";
		public const string name_telPager = "PagerNumber";
		public const string name_fullName = "FullName";
		public const string name_objectGuid = "ObjectGuid";
		public const string name_company = "Company";
		public const string name_contactUri = "ContactUri";
		/// <summary>
		/// Used only through GetCustomKey and GetCustomDavKey, which yields "custom:SFObjectGUID";
		/// it differs in casing from the public name_objectGuid.
		/// </summary>
		private const string name_custom_objectguid = "ObjectGUID";
		/// <summary>
		/// The key_ constants are bare element names. The prefixes added below must be bound in the
		/// XmlNamespaceManager given to the XML constructor, or the XPath query in GetDavProperty
		/// cannot resolve them.
		/// </summary>
		private const string key_telPrivat = "homePhone";
		private const string key_telGeschaeft = "telephoneNumber";
		private const string key_telGeschaeft2 = "telephonenumber2";
		private const string key_telPrivat2 = "homephone2";
		private const string key_telFax = "facsimiletelephonenumber";
		private const string key_telMobil = "mobile";
		private const string key_telWeiteresFax = "otherfax";
		private const string key_telTextTelefon = "ttytddphone";
		private const string key_telAssistent = "secretaryphone";
		private const string key_telRueckmeldung = "callbackphone";
		private const string key_telWeitere = "otherTelephone";
		private const string key_telAuto = "othermobile";
		private const string key_telISDN = "internationalisdnnumber";
		private const string key_telFaxPrivat = "homefax";
		private const string key_telTelex = "telexnumber";
		private const string key_telPager = "pager";
		private const string key_fullName = "cn";
		private const string key_company = "o";
		private const string key_contactUri = "href";
		/// <summary>
		/// For example dav_key_telMobil is "contact:mobile", which serves as both the XPath step
		/// for reads and the element name written by CreateUpdateString.
		/// </summary>
		private const string dav_key_telPrivat = "contact:" + key_telPrivat;
		private const string dav_key_telGeschaeft = "contact:" + key_telGeschaeft;
		private const string dav_key_telGeschaeft2 = "contact:" + key_telGeschaeft2;
		private const string dav_key_telPrivat2 = "contact:" + key_telPrivat2;
		private const string dav_key_telFax = "contact:" + key_telFax;
		private const string dav_key_telMobil = "contact:" + key_telMobil;
		private const string dav_key_telWeiteresFax = "contact:" + key_telWeiteresFax;
		private const string dav_key_telTextTelefon = "contact:" + key_telTextTelefon;
		private const string dav_key_telAssistent = "contact:" + key_telAssistent;
		private const string dav_key_telRueckmeldung = "contact:" + key_telRueckmeldung;
		private const string dav_key_telWeitere = "contact:" + key_telWeitere;
		private const string dav_key_telAuto = "contact:" + key_telAuto;
		private const string dav_key_telISDN = "contact:" + key_telISDN;
		private const string dav_key_telFaxPrivat = "contact:" + key_telFaxPrivat;
		private const string dav_key_telTelex = "contact:" + key_telTelex;
		private const string dav_key_telPager = "contact:" + key_telPager;
		private const string dav_key_fullName = "contact:" + key_fullName;
		private const string dav_key_company = "contact:" + key_company;
		private const string dav_key_contactUri = "webdav:" + key_contactUri;
		/// <summary>
		/// Holds only the twelve phone-number names, and its key set is what NumberNames returns.
		/// The fax, TTY and other-fax keys are not in it, so GetNumberName and
		/// phoneNumbersDifferFrom never look at them.
		/// </summary>
		private static readonly IDictionary<String, String> NUMBER_NAME_TO_DAV_KEY = new Dictionary<String, String>() { 
				{ name_telPrivat, dav_key_telPrivat },
				{ name_telGeschaeft, dav_key_telGeschaeft },
				{ name_telGeschaeft2, dav_key_telGeschaeft2 },
				{ name_telPrivat2, dav_key_telPrivat2 },
				{ name_telMobil, dav_key_telMobil },
				{ name_telAssistent, dav_key_telAssistent },
				{ name_telRueckmeldung, dav_key_telRueckmeldung },
				{ name_telWeitere, dav_key_telWeitere },
				{ name_telAuto, dav_key_telAuto },
				{ name_telISDN, dav_key_telISDN },
				{ name_telTelex, dav_key_telTelex },
				{ name_telPager, dav_key_telPager }
		};
		/// <summary>
		/// Copies the number map and adds full name, company, object GUID and contact URI. Static
		/// initializers run in textual order, so the number map already exists when it is copied
		/// here. Names outside this map make AddProperty and GetNamedProperty throw
		/// KeyNotFoundException.
		/// </summary>
		private static readonly IDictionary<String, String> PROPERTY_NAME_TO_DAV_KEY = new Dictionary<String, String>(NUMBER_NAME_TO_DAV_KEY) { 
			{
				name_fullName, dav_key_fullName
			}, {
				name_company, dav_key_company
			}, {
				name_objectGuid, GetCustomDavKey(name_custom_objectguid)
			}, {
				name_contactUri, dav_key_contactUri
			}
		};
		/// <summary>
		/// The quoted, comma-separated property list that is passed to WebDAV.GetContacts as the
		/// select argument.
		/// </summary>
		public static readonly string WEB_DAV_SELECT;
		/// <summary>
		/// Each number that has a formatted copy is requested twice: once as its contacts-schema
		/// property and once as the "SF" named property, e.g. homePhone and
		/// ".../SFHomeTelephoneNumber". The two proptag entries are read back by EntryId and
		/// StoreId.
		/// </summary>
		static WebDAVContact() {
			WEB_DAV_SELECT =
				 "\"urn:schemas:contacts:homePhone\""
				+ ", "
				+ "\"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" + GetCustomKey(name_telPrivat) + "\""
				+ ", "
				+ "\"urn:schemas:contacts:telephoneNumber\""
				+ ", "
				+ "\"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" + GetCustomKey(name_telGeschaeft) + "\""
				+ ", "
				+ "\"urn:schemas:contacts:telephonenumber2\""
				+ ", "
				+ "\"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" + GetCustomKey(name_telGeschaeft2) + "\""
				+ ", "
				+ "\"urn:schemas:contacts:homephone2\""
				+ ", "
				+ "\"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" + GetCustomKey(name_telPrivat2) + "\""
				+ ", "
				+ "\"urn:schemas:contacts:facsimiletelephonenumber\""
				+ ", "
				+ "\"urn:schemas:contacts:mobile\""
				+ ", "
				+ "\"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" + GetCustomKey(name_telMobil) + "\""
				+ ", "
				+ "\"urn:schemas:contacts:otherfax\""
				+ ", "
				+ "\"urn:schemas:contacts:ttytddphone\""
				+ ", "
				+ "\"urn:schemas:contacts:secretaryphone\""
				+ ", "
				+ "\"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" + GetCustomKey(name_telAssistent) + "\""
				+ ", "
				+ "\"urn:schemas:contacts:callbackphone\""
				+ ", "
				+ "\"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" + GetCustomKey(name_telRueckmeldung) + "\""
				+ ", "
				+ "\"urn:schemas:contacts:otherTelephone\""
				+ ", "
				+ "\"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" + GetCustomKey(name_telWeitere) + "\""
				+ ", "
				+ "\"urn:schemas:contacts:othermobile\""
				+ ", "
				+ "\"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" + GetCustomKey(name_telAuto) + "\""
				+ ", "
				+ "\"urn:schemas:contacts:internationalisdnnumber\""
				+ ", "
				+ "\"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" + GetCustomKey(name_telISDN) + "\""
				+ ", "
				+ "\"urn:schemas:contacts:homefax\""
				+ ", "
				+ "\"urn:schemas:contacts:telexnumber\""
				+ ", "
				+ "\"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" + GetCustomKey(name_telTelex) + "\""
				+ ", "
				+ "\"urn:schemas:contacts:pager\""
				+ ", "
				+ "\"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" + GetCustomKey(name_telPager) + "\""
				+ ", "
				+ "\"http://schemas.microsoft.com/mapi/proptag/xfff0102\""
				+ ", "
				+ "\"urn:schemas:contacts:o\""
				+ ", "
				+ "\"http://schemas.microsoft.com/mapi/proptag/x0ffb0102\""
				+ ", "
				+ "\"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" + GetCustomKey(name_custom_objectguid) + "\""
				+ ", "
				+ "\"urn:schemas:contacts:cn\"";
		}
		/// <summary>
		/// Returns the key collection of the number map, in dictionary enumeration order.
		/// </summary>
		public static ICollection<String> NumberNames {
			get {
				return NUMBER_NAME_TO_DAV_KEY.Keys;
			}
		}
		public String ContactURI {
			get {
				return GetDavProperty(dav_key_contactUri);
			}
		}
		internal void AddProperty(String propertyName, String value) {
			AddDavProperty(PROPERTY_NAME_TO_DAV_KEY[propertyName], value);
		}
		/// <summary>
		/// A repeated key overwrites the earlier value. For an XML-backed contact, reads still come
		/// from the node, but CreateUpdateString writes this dictionary.
		/// </summary>
		internal void AddDavProperty(String davKey, String value) {
			_properties[davKey] = value;
		}
		/// <summary>
		/// Set only by the XML constructor; while it is non-null it is the only source for reads.
		/// </summary>
		private XmlNode _contactNode;
		private XmlNamespaceManager _xmlNsManager;
		public String HomeTelephoneNumber {
			get {
				return GetDavProperty(dav_key_telPrivat);
			}
		}
		public String BusinessTelephoneNumber {
			get {
				return GetDavProperty(dav_key_telGeschaeft);
			}
		}
		public string Business2TelephoneNumber {
			get {
				return GetDavProperty(dav_key_telGeschaeft2);
			}
		}
		public String Home2TelephoneNumber {
			get {
				return GetDavProperty(dav_key_telPrivat2);
			}
		}
		public String MobileTelephoneNumber {
			get {
				return GetDavProperty(dav_key_telMobil);
			}
		}
		public String AssistantTelephoneNumber {
			get {
				return GetDavProperty(dav_key_telAssistent);
			}
		}
		public String CallbackTelephoneNumber {
			get {
				return GetDavProperty(dav_key_telRueckmeldung);
			}
		}
		public String OtherTelephoneNumber {
			get {
				return GetDavProperty(dav_key_telWeitere);
			}
		}
		public String CarTelephoneNumber {
			get {
				return GetDavProperty(dav_key_telAuto);
			}
		}
		public String ISDNNumber {
			get {
				return GetDavProperty(dav_key_telISDN);
			}
		}
		public String TelexNumber {
			get {
				return GetDavProperty(dav_key_telTelex);
			}
		}
		public String PagerNumber {
			get {
				return GetDavProperty(dav_key_telPager);
			}
		}
		public string Company {
			get {
				return GetDavProperty(dav_key_company);
			}
		}
		public string Objectguid {
			get {
				return GetDavProperty(GetCustomDavKey(name_custom_objectguid));
			}
		}
		public string FullName {
			get {
				return GetDavProperty(dav_key_fullName);
			}
		}
		/// <summary>
		/// Decodes the base64 proptag text and renders the bytes as hex without separators:
		/// BitConverter gives "0A-FF" for bytes 0x0A,0xFF, and the Replace call turns that into
		/// "0AFF". Text that is not base64 throws FormatException.
		/// </summary>
		public string StoreId {
			get {
				string storeId = GetDavProperty("proptag:x0ffb0102");
				byte[] storeIdBytes = System.Convert.FromBase64String(storeId);
				storeId = BitConverter.ToString(storeIdBytes);
				storeId = storeId.Replace("-", "");
				return storeId;
			}
		}
		/// <summary>
		/// Applies the same base64-to-hex conversion as StoreId, here to the entry ID proptag.
		/// </summary>
		public string EntryId {
			get {
				string entryId = GetDavProperty("proptag:xfff0102");
				byte[] entryIdBytes = System.Convert.FromBase64String(entryId);
				entryId = BitConverter.ToString(entryIdBytes);
				entryId = entryId.Replace("-", "");
				return entryId;
			}
		}
		/// <summary>
		/// Returns a clause that starts with " AND (" so it can be appended to an existing
		/// condition. Single quotes are doubled so the value stays inside the literal, e.g. O'Neil
		/// becomes O''Neil. Each configured field adds two comparisons, one on the full
		/// named-property URI and one on the bare "SF" name. Fields ["A","B"] give "…/SFA" = 'v' OR
		/// "SFA" = 'v' OR "…/SFB" = 'v' OR "SFB" = 'v'.
		/// </summary>
		public static String WhereForWebDAVwithAND( String filterValue )
		{
			StringBuilder criteria = new StringBuilder( );
			criteria.Append( " AND (" );
			string safeValue = filterValue == null ? null : filterValue.Replace( "'", "''" );
			string[ ] searchFields = ConfigSettings.GetInstance().SearchFields;
			for ( int i = 0; i < searchFields.Length; i++ )
			{
				string field = searchFields[ i ];
				criteria.Append( "\"" );
				criteria.Append( "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" );
				criteria.Append( GetCustomKey( field ) );
				criteria.Append( "\" = '" );
				criteria.Append( safeValue );
				criteria.Append( "' OR \"" );
				criteria.Append( GetCustomKey( field ) );
				criteria.Append( "\" = '" );
				criteria.Append( safeValue );
				criteria.Append( "'" );
				// The OR is placed only between fields, so no dangling OR sits before the closing
				// parenthesis.
				if ( i < searchFields.Length - 1 ) {
					criteria.Append( " OR " );
				}
			}
			criteria.Append( ")" );
			return criteria.ToString( );
		}
		/// <summary>
		/// The "SF" prefix names the properties that hold FormatNumber copies, e.g.
		/// "MobileTelephoneNumber" becomes "SFMobileTelephoneNumber".
		/// </summary>
		private static string GetCustomKey(string name) {
			return "SF" + name;
		}
		/// <summary>
		/// For example "ObjectGUID" becomes "custom:SFObjectGUID", the element name used for both
		/// reads and writes.
		/// </summary>
		private static string GetCustomDavKey(string name) {
			return "custom:" + GetCustomKey(name);
		}
		private String GetNamedProperty(String propertyName) {
			return GetDavProperty(PROPERTY_NAME_TO_DAV_KEY[propertyName]);
		}
		/// <summary>
		/// The "descendant::" axis finds the property at any depth below the contact node, and the
		/// first match wins. Query errors are logged and treated as a missing value. The result is
		/// never null, so callers comparing values treat missing and empty alike.
		/// </summary>
		private String GetDavProperty(String davKey) {
			String value = null;
			if (_contactNode != null) {
				try
				{
					XmlNode propertyNode = _contactNode.SelectSingleNode("descendant::" + davKey, _xmlNsManager);
					if (propertyNode != null)
					{
						value = propertyNode.InnerText;
					}
				}
				catch (Exception e)
				{
					log.Error("GetDavProperty()", e);
				}
			} else {
				// TryGetValue leaves value null when the key is absent, and the check below then
				// turns it into "".
				_properties.TryGetValue(davKey, out value);
			}
			if (value == null)
			{
				value = "";
			}
			return value;
		}
		/// <summary>
		/// The initializer gives XML-built contacts a dictionary too; AddDavProperty and
		/// CreateUpdateString depend on it.
		/// </summary>
		private IDictionary<string, string> _properties = new Dictionary<String, String>();
		/// <summary>
		/// Builds an in-memory contact whose values come from AddProperty or AddDavProperty, and
		/// whose reads use the dictionary.
		/// </summary>
		public WebDAVContact()
		{
			_properties = new Dictionary<String, String>();
		}
		/// <summary>
		/// Reads resolve key prefixes through xmlNsManager against contactNode.
		/// </summary>
		public WebDAVContact(XmlNode contactNode, XmlNamespaceManager xmlNsManager)
		{
			_contactNode = contactNode;
			_xmlNsManager = xmlNsManager;
		}
		/// <summary>
		/// If construction throws, the error is logged and the instance from the parameterless
		/// constructor is returned in its place.
		/// </summary>
		public static IEnumerable<WebDAVContact> GetContactsFromXML(XmlDocument xmlDocument)
		{
			try
			{
				return new WebDAVContactEnumerable( xmlDocument );
			}
			catch (Exception e)
			{
				log.Error("GetContactsFromXML()", e);
				return new WebDAVContactEnumerable();
			}
		}
		/// <summary>
		/// Formats each stored number, not its "SF" copy, and compares it ordinally with
		/// numberToFind, which must already be in FormatNumber form as GetContactsByNumber
		/// produces. Returns the first matching name in NumberNames order, or null.
		/// </summary>
		public String GetNumberName(string numberToFind) {
			foreach (String name in NumberNames) {
				if (Helpers.FormatNumber(GetNamedProperty(name)) == numberToFind) {
					return name;
				}
			}
			return null;
		}
		/// <summary>
		/// Formats the number once, queries each selected folder with the same clause, and
		/// concatenates the results, so a contact found in two folders appears twice.
		/// </summary>
		public static WebDAVContact[] GetContactsByNumber(string phoneNumber)
		{
			phoneNumber = Helpers.FormatNumber( phoneNumber );
			List<WebDAVContact> webDAVContacts = new List<WebDAVContact>( );
			WebDAV webDAV = new WebDAV( );
			WebDAVFolder[ ] selectedUris = ConfigSettings.GetInstance().SelectedWebDAVFolders;
			foreach ( WebDAVFolder uri in selectedUris )
			{
				IEnumerable<WebDAVContact> contactsInFolder = webDAV.GetContacts( uri.URI, WEB_DAV_SELECT, WhereForWebDAVwithAND( phoneNumber ) );
				foreach ( WebDAVContact contact in contactsInFolder )
				{
					webDAVContacts.Add( contact );
				}
			}
			return webDAVContacts.ToArray( );
		}
		/// <summary>
		/// Does nothing unless SyncGAL is set. It matches folder contacts to GAL contacts by
		/// Objectguid. A match is removed from galContacts and rewritten only if one of the twelve
		/// numbers differs. Folder contacts with no GAL match are queued for deletion by URI, and
		/// the GAL entries still left afterwards are added as new.
		/// </summary>
		public static void SyncGal() {
			if (ConfigSettings.GetInstance().SyncGAL) {
				log.Info("SyncGal: Syncing GAL and public folder...");
				ActiveDirectory ad = new ActiveDirectory();
				ad.Domain = ConfigSettings.GetInstance().Domain;
				IDictionary<string, WebDAVContact> galContacts = ad.GetGalContacts();
				log.Info("SyncGal: Got " + galContacts.Count + " Records from GAL.");
				WebDAV webdav = new WebDAV();
				// Explicit credentials are set only when a username is configured; otherwise the
				// WebDAV client keeps its default and only the log names the current user.
				if (!String.IsNullOrEmpty(ConfigSettings.GetInstance().Username))
				{
					log.Info("SyncGal: Use user '" + ConfigSettings.GetInstance().Username + "' for authentication.");
					webdav.UserName = ConfigSettings.GetInstance().Username;
					webdav.Password = ConfigSettings.GetInstance().GetPassword();
					webdav.Domain = ConfigSettings.GetInstance().Domain;
				}
				else
				{
					log.Info("SyncGal: Use current user (" + Environment.UserName + ") for authentication.");
				}
				// Creates the folder when it is missing so the contact read below has a target.
				if (!WebDAV.FolderExists(ConfigSettings.GetInstance().PublicFolderURI, "CYTEREN-GAL", ConfigSettings.GetInstance().Username, ConfigSettings.GetInstance().GetPassword(), ConfigSettings.GetInstance().Domain))
				{
					log.Info("SyncGal: Create public folder to store GAL contacts (" + ConfigSettings.GetInstance().PublicFolderURI + ", CYTEREN-GAL)");
					webdav.CreateContactFolder(ConfigSettings.GetInstance().PublicFolderURI, "CYTEREN-GAL");
				}
				IEnumerable<WebDAVContact> siteContacts = webdav.GetContacts(WebDAV.GetGalFolderName(), WEB_DAV_SELECT);
				IList<String> contactsToDelete = new List<String>();
				log.Info("SyncGal: Updating changed GAL contacts in public folder...");
				int updatedContacts = 0;
				foreach (WebDAVContact siteContact in siteContacts)
				{
					String objectguid = siteContact.Objectguid;
					if (galContacts.ContainsKey(objectguid)) {
						WebDAVContact galContactToCompare = galContacts[objectguid];
						// Removing matched entries is what leaves only new contacts in galContacts
						// for the add loop below.
						galContacts.Remove(objectguid);
						if (siteContact.phoneNumbersDifferFrom(galContactToCompare)) {
							galContactToCompare.WriteToGalFolder();
							updatedContacts++;
						}
					}
					else
					{
						// Contacts without an href cannot be addressed, so they are not queued for
						// deletion.
						string contactUri = siteContact.ContactURI;
						if (!String.IsNullOrEmpty(contactUri))
						{
							contactsToDelete.Add(contactUri);
						}
					}
				}
				log.InfoFormat("SyncGal: Updating of {0} changed GAL contacts in public folder completed.", updatedContacts);
				log.InfoFormat("SyncGal: Adding {0} new GAL contacts to public folder...", galContacts.Count );
				foreach (WebDAVContact contact in galContacts.Values) {
					contact.WriteToGalFolder();
				}
				log.InfoFormat("SyncGal: Adding {0} new GAL contacts to public folder completed.", galContacts.Count);
				log.InfoFormat("SyncGal: Deleting {0} removed GAL contacts from public folder...", contactsToDelete.Count);
				// Deletion runs last, after every update and addition has been written.
				webdav.DeleteContacts(contactsToDelete);
				log.InfoFormat("SyncGal: Deleting {0} removed GAL contacts from public folder completed.", contactsToDelete.Count);
			}
		}
		/// <summary>
		/// Returns early when no folders are selected. For each contact it recomputes, per
		/// configured search field, FormatNumber of the named property and stages it in the
		/// matching custom "SF" key when it differs from the stored copy. Only contacts with at
		/// least one change are written back. Every search field must be a name in
		/// PROPERTY_NAME_TO_DAV_KEY, or GetNamedProperty throws.
		/// </summary>
		public static void UpdateAllContactNumbers() {
			log.Info("UpdateAllContactNumbers: Starting...");
			WebDAV webdav = new WebDAV();
			WebDAVFolder[] folders = ConfigSettings.GetInstance().SelectedWebDAVFolders;
			string[] searchFields = ConfigSettings.GetInstance().SearchFields;
			if (folders == null || folders.Length == 0)
			{
				log.Info("UpdateAllContactNumbers: No folders have been selected.");
				return;
			}
			log.InfoFormat("UpdateAllContactNumbers: Updating contacts in {0} folders", folders.Length);
			foreach (WebDAVFolder folder in folders)
			{
				log.InfoFormat("UpdateAllContactNumbers: Updating folder {0}", folder.URI);
				IEnumerable<WebDAVContact> contactsInFolder = webdav.GetContacts(folder.URI, WEB_DAV_SELECT);
				int total = 0;
				int updated = 0;
				foreach (WebDAVContact contact in contactsInFolder)
				{
					total++;
					bool hasUpdates = false;
					foreach (string field in searchFields)
					{
						// The current value is read from the XML node. The staged value goes to
						// _properties and is seen only by the write, not by later reads of this
						// contact.
						string currentValue = contact.GetDavProperty(GetCustomDavKey(field));
						string newValue = Helpers.FormatNumber(contact.GetNamedProperty(field));
						if (currentValue != newValue)
						{
							contact.AddDavProperty(GetCustomDavKey(field), newValue);
							hasUpdates = true;
						}
					}
					if (hasUpdates) 
					{
						updated++;
						// In this method only the staged custom keys were added, so the write
						// sends those plus the fixed content and message class.
						contact.UpdateInDAV();
					}
				}
				log.InfoFormat("UpdateAllContactNumbers: Updated {0} contacts, {1} remain unchanged.", updated, total - updated);
			}
		}
		/// <summary>
		/// Builds the property XML for a write: the content class and message class mark the item
		/// as a contact, and each stored property becomes an element named by its prefixed key.
		/// Values are XML-escaped.
		/// </summary>
		private string CreateUpdateString() {
			StringBuilder updateString = new StringBuilder();
			updateString.Append("<").Append("webdav").Append(":contentclass>urn:content-classes:person</").Append("webdav").Append(":contentclass>");
			updateString.Append("<").Append("exchange").Append(":outlookmessageclass>IPM.Contact</").Append("exchange").Append(":outlookmessageclass>");
			// Elements follow dictionary enumeration order.
			foreach (string key in _properties.Keys)
			{
				updateString.Append("<").Append(key);
				// Custom keys carry a string datatype attribute in the write.
				if (key.StartsWith("custom"))
				{
					updateString.Append(" ").Append("datatype").Append(":dt='string'");
				}
				updateString.Append(">").Append(System.Security.SecurityElement.Escape(_properties[key])).Append("</").Append(key).Append(">");
				// The full name is also written as the subject element.
				if (key == dav_key_fullName)
				{
					updateString.Append("<").Append("mailheader").Append(":subject>").Append(System.Security.SecurityElement.Escape(_properties[key])).Append("</").Append("mailheader").Append(":subject>");
				}
			}
			return updateString.ToString();
		}
		/// <summary>
		/// Skips contacts with no full name, because the name forms the item URL: "Ann Lee" is
		/// written to the GAL folder name + "/Ann Lee.eml".
		/// </summary>
		public void WriteToGalFolder() {
			string fullName = GetDavProperty(dav_key_fullName);
			if (!string.IsNullOrEmpty(fullName)) {
				WriteToDAV( WebDAV.GetGalFolderName( ) + "/" + GetDavProperty(dav_key_fullName) + ".eml");
			}
		}
		/// <summary>
		/// Writes _properties to the URI taken from webdav:href; its content depends on the read
		/// path, so for an XML-backed contact it is the href of the node.
		/// </summary>
		public void UpdateInDAV() {
			WriteToDAV(ContactURI);
		}
		private void WriteToDAV(string uri)
		{
			// Each write builds its own WebDAV client with default settings.
			string updateString = CreateUpdateString();
			WebDAV webdav = new WebDAV();
			webdav.UpdateWebDAV(uri, updateString, true);
		}
		/// <summary>
		/// Compares the twelve number properties by ordinal string equality, after GetDavProperty
		/// has mapped missing values to "". Differently formatted text therefore counts as a
		/// change, while fax and TTY numbers are not compared.
		/// </summary>
		public bool phoneNumbersDifferFrom(WebDAVContact other) {
			return Business2TelephoneNumber != other.Business2TelephoneNumber
				|| BusinessTelephoneNumber != other.BusinessTelephoneNumber
				|| MobileTelephoneNumber != other.MobileTelephoneNumber
				|| AssistantTelephoneNumber != other.AssistantTelephoneNumber
				|| CallbackTelephoneNumber != other.CallbackTelephoneNumber
				|| HomeTelephoneNumber != other.HomeTelephoneNumber
				|| Home2TelephoneNumber != other.Home2TelephoneNumber
				|| CarTelephoneNumber != other.CarTelephoneNumber
				|| ISDNNumber != other.ISDNNumber
				|| OtherTelephoneNumber != other.OtherTelephoneNumber
				|| PagerNumber != other.PagerNumber
				|| TelexNumber != other.TelexNumber;
		}
	}
}
