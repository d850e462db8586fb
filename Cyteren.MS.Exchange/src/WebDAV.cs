/*
 * Wraps WebDAV requests (SEARCH, PROPPATCH, MKCOL, DELETE) against a contact-folder server and
 * converts folder listings to and from WinForms tree views. WebDAV reads its credentials from
 * ConfigSettings when constructed. Each request builds an XML body from the query constants and
 * sends it with NTLM or Negotiate credentials, or with the process's default credentials when no
 * user name or password is set. The parsed response is kept in the shared ResponseXmlDoc and
 * XmlNsManager fields, so GetProperties and GetPropertiesXPath only read the result of the most
 * recent instance request. WebDAVFolder holds one folder node; GetFolderTree fills it recursively
 * and the static tree helpers store each folder in TreeNode.Tag and read it back from there.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using log4net;
using System.Collections;

#endregion

namespace Cyteren.MS.Exchange
{
    /// <summary>
    /// WebDAV class enables to request (<see cref="WebDAV.GetContacts(string)"/>) contacts from and update entries 
    /// in a Microsoft Exchange Server folder.
    /// </summary>
    public class WebDAV
    {
        #region WebDAV Namespaces

        /// <summary>
        /// Each namespace URI below is paired with the prefix constant of matching name in
        /// SetupNamespaceManagerForDocument; the query strings repeat several of these URIs
        /// literally in their xmlns attributes, so changing one here does not change the queries.
        /// </summary>
        public const string customFieldMapiNamespace = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/";
        public const string contactFieldMapiNamespace = "urn:schemas:contacts:";
        public const string mailheaderFieldMapiNamespace = "urn:schemas:mailheader:";
        public const string exchangeFieldMapiNamespace = "http://schemas.microsoft.com/exchange/";
        public const string datatypeMapiNamespace = "urn:uuid:c2f41010-65b3-11d1-a29f-00aa00c14882/";
        public const string webdavNamespace = "DAV:";
        public const string defaultMapiFieldProptagMapiNamespace = "http://schemas.microsoft.com/mapi/proptag/";

        /// <summary>
        /// Prefixes used only in XPath lookups such as "webdav:displayname"; they resolve through
        /// the namespace manager, whatever prefixes the server itself writes in its response.
        /// </summary>
        public const string customFieldMapiNamespacePlaceholder = "custom";
        public const string contactFieldNamespacePlaceholder = "contact";
        public const string mailheaderFieldMapiNamespacePlaceholder = "mailheader";
        public const string exchangeFieldMapiNamespacePlaceholder = "exchange";
        public const string datatypeMapiNamespacePlaceholder = "datatype";
        public const string webdavNamespacePlaceholder = "webdav";
        public const string defaultMapiFieldProptagMapiNamespacePlaceholder = "proptag";

        #endregion

        #region DAV-Query define constants

        /// <summary>
        /// {0} is filled with the folder URI; GetContacts replaces the "*" with a field list and
        /// inserts extra conditions before the closing sql tag, so the text after "= false" is
        /// where additional WHERE text lands.
        /// </summary>
        private const string getContactsQuery = "<?xml version=\"1.0\"?>" +
                "<webdav:searchrequest xmlns:webdav='DAV:'>" +
                "<webdav:sql>SELECT * FROM \"{0}\" WHERE \"DAV:ishidden\" = false AND \"DAV:isfolder\" = false</webdav:sql>" +
                "</webdav:searchrequest>";

        /// <summary>
        /// Selects the folder columns that GetFolderTree reads back; the proptag column is read
        /// under the "proptag:x0ffb0102" XPath into WebDAVFolder.StoreId.
        /// </summary>
        private const string getFolderQuery = "<?xml version=\"1.0\"?>" +
                "<webdav:searchrequest xmlns:webdav='DAV:'><webdav:sql>SELECT \"DAV:href\", \"DAV:id\", \"DAV:haschildren\", \"DAV:hassubs\", \"DAV:displayname\", \"http://schemas.microsoft.com/mapi/proptag/x0ffb0102\" " +
                "FROM \"{0}\" WHERE \"DAV:ishidden\" = false AND \"DAV:isfolder\" = true</webdav:sql></webdav:searchrequest>";

        /// <summary>
        /// First part of the client folder query; it opens the SELECT list with the SFIsSynced
        /// custom property and declares the custom prefix, so it must be followed by
        /// getClientFolderQuery and then getClientFolderQueryFooter.
        /// </summary>
        private const string getClientFolderQueryHeader = "<?xml version=\"1.0\"?>" +
                "<webdav:searchrequest xmlns:webdav='DAV:' xmlns:custom='http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/'><webdav:sql>SELECT \"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/SFIsSynced\"";

        /// <summary>
        /// Starts with a comma because it continues the column list begun in
        /// getClientFolderQueryHeader; {0} is the folder URI.
        /// </summary>
        private const string getClientFolderQuery =
            ", \"DAV:href\", \"DAV:id\", \"DAV:haschildren\", \"DAV:hassubs\", \"DAV:displayname\", \"http://schemas.microsoft.com/mapi/proptag/x0ffb0102\"" +
            " FROM \"{0}\" WHERE \"DAV:ishidden\" = false AND \"DAV:isfolder\" = true</webdav:sql>";

        /// <summary>
        /// Closes the searchrequest element opened in getClientFolderQueryHeader.
        /// </summary>
        private const string getClientFolderQueryFooter = "</webdav:searchrequest>";

        /// <summary>
        /// Header and footer enclose the SFIsSynced value written as a string; GetFolderSyncedQuery
        /// puts "1" or "0" between them.
        /// </summary>
        private const string setFolderSyncedQueryHeader = "<?xml version=\"1.0\"?>" +
                    "<webdav:propertyupdate xmlns:webdav='DAV:' xmlns:contact='urn:schemas:contacts:' xmlns:mailheader='urn:schemas:mailheader:' xmlns:exchange='http://schemas.microsoft.com/exchange/' xmlns:custom='http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/'><webdav:set><webdav:prop>" +
                    "<custom:SFIsSynced xmlns:datatype='urn:uuid:c2f41010-65b3-11d1-a29f-00aa00c14882/' datatype:dt='string'>";
        private const string setFolderSyncedQueryFooter = "</custom:SFIsSynced>" + "</webdav:prop></webdav:set></webdav:propertyupdate>";

        /// <summary>
        /// Wraps caller-supplied property elements in a set/prop block; {0} is the raw XML
        /// fragment, inserted without escaping.
        /// </summary>
        private const string setContactProperties = "<webdav:set><webdav:prop>{0}</webdav:prop></webdav:set>";

        /// <summary>
        /// Declares the webdav, contact, mailheader, exchange, custom and datatype prefixes, so
        /// fragments passed to UpdateWebDAV must use exactly these prefixes.
        /// </summary>
        private const string setContactPropertiesHeader = "<?xml version=\"1.0\"?>" +
            "<webdav:propertyupdate xmlns:webdav='DAV:' xmlns:contact='urn:schemas:contacts:' xmlns:mailheader='urn:schemas:mailheader:' xmlns:exchange='http://schemas.microsoft.com/exchange/' xmlns:custom='http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/' xmlns:datatype='urn:uuid:c2f41010-65b3-11d1-a29f-00aa00c14882/'>";

        private const string setContactPropertiesFooter = "</webdav:propertyupdate>";

        #endregion

        /// <summary>
        /// Parsed response of the latest instance request (ExecSearch, UpdateWebDAV,
        /// CreateContactFolder); each such call replaces it, and GetProperties and
        /// GetPropertiesXPath read from it.
        /// </summary>
        XmlDocument ResponseXmlDoc;
        /// <summary>
        /// Namespace manager built on ResponseXmlDoc's name table; it is rebuilt after every load
        /// so XPath prefixes resolve against the current document.
        /// </summary>
        XmlNamespaceManager XmlNsManager;

        /// <summary>
        /// Sets up the namespace manager for our document
        /// </summary>
        private void SetupNamespaceManager()
        {
            // Without a loaded document the manager is left as it was, so it still matches the
            // previous document.
            if (ResponseXmlDoc != null)
            {
                XmlNsManager = SetupNamespaceManagerForDocument(ResponseXmlDoc);
            }
        }

        /// <summary>
        /// Sets up a namespace manager for a document
        /// </summary>
        internal static XmlNamespaceManager SetupNamespaceManagerForDocument(XmlDocument document)
        {
            // Setup Namespace Manager
            XmlNamespaceManager XmlNsManager = new XmlNamespaceManager(document.NameTable);
            // Registers all seven prefix/URI pairs; any XPath using a prefix not listed here fails
            // with an XPathException.
            XmlNsManager.AddNamespace(contactFieldNamespacePlaceholder, contactFieldMapiNamespace);
            XmlNsManager.AddNamespace(customFieldMapiNamespacePlaceholder, customFieldMapiNamespace);
            XmlNsManager.AddNamespace(mailheaderFieldMapiNamespacePlaceholder, mailheaderFieldMapiNamespace);
            XmlNsManager.AddNamespace(exchangeFieldMapiNamespacePlaceholder, exchangeFieldMapiNamespace);
            XmlNsManager.AddNamespace(datatypeMapiNamespacePlaceholder, datatypeMapiNamespace);
            XmlNsManager.AddNamespace(webdavNamespacePlaceholder, webdavNamespace);
            XmlNsManager.AddNamespace(defaultMapiFieldProptagMapiNamespacePlaceholder, defaultMapiFieldProptagMapiNamespace);
            return XmlNsManager;
        }

        /// <summary>
        /// Builds a complete PROPPATCH body that sets SFIsSynced; the result is meant to be passed
        /// to UpdateWebDAV with updateFieldXMLIsJustPart set to false.
        /// </summary>
        public string GetFolderSyncedQuery(bool IsSynced)
        {
            // Example: true yields header + "1" + footer; false yields header + "0" + footer.
            return setFolderSyncedQueryHeader + (IsSynced ? "1" : "0") + setFolderSyncedQueryFooter;
        }

        /// <summary>
        /// Plain accessors over the backing fields; the request methods read the fields directly,
        /// so a change here affects the next request.
        /// </summary>
        public string UserName
        {
            get { return strUserName; }
            set { strUserName = value; }
        }
        public string Password
        {
            get { return strPassword; }
            set { strPassword = value; }
        }

        public string Domain
        {
            get { return strDomain; }
            set { strDomain = value; }
        }

        #region Private Fields

        /// <summary>
        /// Initial values, which the constructor overwrites with the configured settings; the
        /// request methods use NTLM or Negotiate credentials only when both user name and password
        /// are non-empty.
        /// </summary>
        private string strUserName = "exampleuser";
        private string strPassword = "<password>";
        private string strDomain = "exampledomain";

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public WebDAV()
        {
            // Credentials are copied once at construction, so later changes to the settings reach
            // this instance only if the properties are set again.
            ConfigSettings settings = ConfigSettings.GetInstance();
            UserName = settings.Username;
            Password = settings.GetPassword();
            Domain = settings.Domain;
        }

        /// <summary>
        /// Modifies a Exchange Webdav entry. Renames e.g. Outlook folders/Display Names ...
        /// </summary>
        /// <param name="contactURI">Webdav uri of the entry. GetProperties("href") would be used to retrieve the URI for example.</param>
        /// <param name="updateFieldXML">
        /// Note: updateFieldXML needs the right namespaces. For further information checkout the class constants in the source code...
        /// Insert a Namespace placeholder before the field name (typically represents a string)
        /// </param>
        /// <param name="updateFieldXMLIsJustPart">Specifies whether if updateFieldXML is just the fieldname-value-pair or the whole xml document for proppatch (Update).</param>
        /// <returns>true or false</returns>
        public bool UpdateWebDAV(string contactURI, string updateFieldXML, bool updateFieldXMLIsJustPart)
        {
            // Declared outside the try so the catch block can log davQuery even when the request
            // fails midway.
            HttpWebRequest WebDAVhttpWebRequestObject;
            WebResponse WebDAVhttpWebResponse;
            CredentialCache myCache;
            string davQuery = "";
            byte[] davQueryBytes = null;
            Stream requestStream = null;
            Stream responseStream = null;

            try
            {
                // When only a fragment is given it is wrapped as header + set/prop + footer;
                // otherwise the caller's text is sent unchanged as the whole PROPPATCH body.
                if (updateFieldXMLIsJustPart)
                    davQuery = setContactPropertiesHeader + String.Format(setContactProperties, updateFieldXML) + setContactPropertiesFooter;
                else
                    davQuery = updateFieldXML;

                // An invalid URI throws here and ends in the catch block, which returns false.
                WebDAVhttpWebRequestObject = (HttpWebRequest)WebRequest.Create(contactURI);
                // Credentials are chosen the same way as in ExecSearch: an NTLM cache entry for
                // this URI when both user name and password are set, else the process's default
                // credentials.
                if ((!String.IsNullOrEmpty(strUserName) && (!String.IsNullOrEmpty(strPassword))))
                {
                    myCache = new CredentialCache();

                    // The cache entry is registered for this URI and the NTLM scheme only.
                    myCache.Add(new Uri(contactURI), "NTLM", new NetworkCredential(strUserName, strPassword, strDomain));
                    WebDAVhttpWebRequestObject.Credentials = myCache;
                }
                else
                {
                    WebDAVhttpWebRequestObject.Credentials = CredentialCache.DefaultCredentials;
                }
                // The method, length and content type are set before GetRequestStream, because
                // the headers go out once the stream is obtained.
                WebDAVhttpWebRequestObject.Method = "PROPPATCH";
                // ContentLength must be the UTF-8 byte count rather than the character count,
                // because any non-ASCII character takes more than one byte.
                davQueryBytes = System.Text.Encoding.UTF8.GetBytes(davQuery);
                WebDAVhttpWebRequestObject.ContentLength = davQueryBytes.Length;
                WebDAVhttpWebRequestObject.ContentType = "text/xml";
                requestStream = WebDAVhttpWebRequestObject.GetRequestStream();
                requestStream.Write(davQueryBytes, 0, davQueryBytes.Length);
                requestStream.Close();

                // GetResponse throws a WebException on an error HTTP status, so any failed update
                // ends in the catch block and returns false.
                WebDAVhttpWebResponse = (HttpWebResponse)WebDAVhttpWebRequestObject.GetResponse();
                responseStream = WebDAVhttpWebResponse.GetResponseStream();

                // The response is parsed into the shared field so GetProperties can inspect the
                // PROPPATCH result afterwards; a body that is not XML throws and also yields
                // false.
                ResponseXmlDoc = new XmlDocument();
                ResponseXmlDoc.Load(responseStream);
                SetupNamespaceManager();

                responseStream.Close();
                WebDAVhttpWebResponse.Close();

                // true means only that the request completed and its response parsed as XML.
                return true;
            }
            catch (Exception ex)
            {
                // Collects the query and URI into the log message so a failed update can be
                // reproduced; no exception escapes this method.
                string details = string.Empty;
                if (String.IsNullOrEmpty(davQuery))
                    details += "WebDAV-Query Empty ";
                else
                    details += "WebDAV-Query: " + Environment.NewLine + davQuery + Environment.NewLine;

                if (String.IsNullOrEmpty(contactURI))
                    details += "URI Empty ";
                else
                    details += "URI: " + Environment.NewLine + contactURI + Environment.NewLine;

                log.Error("UpdateWebDAV() " + details, ex);
                return false;
            }
        }

        /// <summary>
        /// Retrieves contacts of a folder with a specific query
        /// </summary>
        /// <param name="targetFolderURI">URI Path to retrieve</param>
        /// <param name="selectedFields">Fields to Retrieve</param>
        /// <returns>All contacts in the folder with specific fields</returns>
        public IEnumerable<WebDAVContact> GetContacts(string targetFolderURI, string selectedFields, string additionalWhere)
        {
            // An empty URI is logged as a warning and falls through to the return of a new
            // WebDAVContactEnumerable instead of throwing.
            if (string.IsNullOrEmpty(targetFolderURI))
            {
                log.Warn("GetContacts: Cannot retrieve contacts with empty targetFolderURI");
            }
            else
            {
                // Create DAV-Query to retrieve contacts
                string davQuery = String.Format(getContactsQuery, targetFolderURI, "");

                // If we are only interested in some DAV-Fields and not into the whole dataset, we will replace the wildcard with just the desired fields now
                if (!String.IsNullOrEmpty(selectedFields))
                {
                    // Replaces every "*" in the query; the template contains exactly one, in the
                    // SELECT clause.
                    davQuery = davQuery.Replace("*", selectedFields);
                }
                // Append the additional conditions to the end of the query
                if (!String.IsNullOrEmpty(additionalWhere))
                {
                    // The text is appended right after the last condition with no separator, so
                    // the caller must supply its own leading space and conjunction, e.g. " AND
                    // \"DAV:x\" = 1" yields "... = false AND \"DAV:x\" = 1".
                    davQuery = davQuery.Replace("</webdav:sql>", additionalWhere + "</webdav:sql>");
                }

                try
                {
                    // ExecSearch also stores the response in the instance field, so GetProperties
                    // can be used on the same result after this call.
                    XmlDocument ResponseXmlDoc = ExecSearch(davQuery, targetFolderURI);
                    return WebDAVContact.GetContactsFromXML(ResponseXmlDoc);
                }
                catch (Exception ex)
                {
                    // Network, HTTP and parse errors from ExecSearch are logged here, and the
                    // method then returns a new WebDAVContactEnumerable.
                    log.Error("GetContacts: Could not retrieve contacts from Exchange server", ex);
                }
            }
            return new WebDAVContactEnumerable();
        }

        /// <summary>
        /// Overload that sends no extra WHERE conditions.
        /// </summary>
        public IEnumerable<WebDAVContact> GetContacts(string targetFolderURI, string selectedFields)
        {
            return GetContacts(targetFolderURI, selectedFields, null);
        }

        /// <summary>
        /// Overload that selects all fields with "*".
        /// </summary>
        public IEnumerable<WebDAVContact> GetContacts(string targetFolderURI)
        {
            return GetContacts(targetFolderURI, null);
        }

        /// <summary>
        /// Returns the contact folder tree of a webdav folder
        /// </summary>
        /// <param name="serverURI">The domain (URI) to retrieve the folder tree from</param>
        /// <returns>An arraylist containing WebDav_Folder entries</returns>
        public WebDAVFolder[] GetFolderTree(string serverURI, bool forClient)
        {
            // Gathers folders at this level; on an error the folders gathered so far are still
            // returned.
            List<WebDAVFolder> retList = new List<WebDAVFolder>();

            string davQuery = string.Empty;

            // The client query adds the SFIsSynced column so that synced folders can be filtered
            // below.
            if (forClient)
            {
                // Create DAV-Query to retrieve folders
                davQuery = getClientFolderQueryHeader + String.Format(getClientFolderQuery, serverURI, "") + getClientFolderQueryFooter;
            }
            else
            {
                // Create DAV-Query to retrieve folders
                davQuery = String.Format(getFolderQuery, serverURI, "");
            }

            // ExecSearch throws on empty serverURI or request failure; the catch logs it and
            // returns the partial list.
            try
            {
                // Execute query and parse result
                ExecSearch(davQuery, serverURI);

                // All properties are copied into arrays before the loop because the recursive
                // GetFolderTree calls below replace ResponseXmlDoc.
                string[] names = GetProperties("webdav:displayname");
                string[] hassubs = GetProperties("webdav:hassubs");
                string[] haschildren = GetProperties("webdav:haschildren");
                string[] ids = GetProperties("webdav:id");
                // Index i of each array is taken to belong to the same response entry as names[i].
                string[] storeIds = GetProperties("proptag:x0ffb0102");
                string[] uri = GetProperties("webdav:href");
                string[] issynced = GetProperties("custom:SFIsSynced");

                uri = Helpers.RemoveDublicates(uri);

                // names drives the loop; the StoreId and SFIsSynced arrays are length-checked
                // before use, because entries without those properties yield shorter arrays.
                for (int i = 0; i < names.Length; i++)
                {
                    WebDAVFolder w = new WebDAVFolder();
                    w.FolderName = names[i];
                    // The server reports these flags as "1" or "0"; any other text counts as
                    // false.
                    w.HasChildren = (haschildren[i] == "1");
                    w.HasSubs = (hassubs[i] == "1");
                    w.Id = ids[i];
                    w.URI = uri[i];
                    // StoreId stays null when fewer store ids than names came back.
                    if (storeIds.Length > i)
                    {
                        w.StoreId = storeIds[i];
                    }
                    // Recurses with the same forClient flag, so subfolders are fetched and
                    // filtered the same way, one SEARCH per folder that reports subfolders.
                    if (w.HasSubs && !String.IsNullOrEmpty(w.URI))
                    {
                        w.Subs = GetFolderTree(w.URI, forClient);
                    }

                    if (forClient == true)
                    {
                        // Only folders whose SFIsSynced is "1" are kept; an unsynced folder is
                        // dropped but its already-filtered subfolders are lifted to this level.
                        // Example: unsynced A containing synced B returns B in A's place.
                        if (issynced.Length > i && issynced[i] == "1")
                        {
                            retList.Add(w);
                        }
                        else if (!retList.Contains(w) && w.Subs != null && w.Subs.Length > 0)
                        {
                            retList.AddRange(w.Subs);
                        }
                    }
                    else
                    {
                        // Without client filtering every folder is returned, nested in Subs.
                        retList.Add(w);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("GetFolderTree: Could not Retrieve folder tree from Exchange server.", ex);
            }

            return retList.ToArray();
        }

        /// <summary>
        /// Returns properties from Response XML Doc by using an xPath expression
        /// </summary>
        /// <param name="xPathExpression">The xPath expression to select the property nodes.</param>
        /// <returns>All properties (InnerText) with name of the specified property.</returns>
        public string[] GetPropertiesXPath(string xPathExpression)
        {
            // Returns an empty array when nothing matches; it needs a prior request because it
            // reads ResponseXmlDoc and XmlNsManager directly.
            string[] Properties = new string[0];
            // The expression may use any prefix registered in SetupNamespaceManagerForDocument.
            XmlNodeList nl = ResponseXmlDoc.SelectNodes(xPathExpression, XmlNsManager);
            if (nl.Count > 0)
            {
                Properties = new string[nl.Count];
                for (int i = 0; i < nl.Count; i++)
                {
                    Properties[i] = nl[i].InnerText;
                }
            }
            return Properties;
        }

        /// <summary>
        /// Returns properties from Response XML Doc by using the property name.
        /// </summary>
        /// <param name="propertyName">The name of the fields / Webdav propertyName to retrieve the properties of.</param>
        /// <returns>All properties (InnerText) with name of the specified property.</returns>
        public string[] GetProperties(string propertyName)
        {
            // Returns an empty array when no request has loaded a document yet, when nothing
            // matches, or when the lookup throws.
            string[] Properties = new string[0];
            if (ResponseXmlDoc == null)
                return Properties;

            try
            {
                // "//" searches at any depth, so one value comes back per matching element across
                // all response entries, in document order. Example: "webdav:href" gives one string
                // per returned item.
                XmlNodeList nl = ResponseXmlDoc.SelectNodes("//" + propertyName, XmlNsManager);
                if (nl.Count > 0)
                {
                    Properties = new string[nl.Count];
                    for (int i = 0; i < nl.Count; i++)
                    {
                        Properties[i] = nl[i].InnerText;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors such as an unknown prefix are logged rather than thrown, so callers see
                // an empty array.
                log.Error("GetProperties()", ex);
            }
            return Properties;
        }

        /// <summary>
        /// Does a WebDav search via the specified URI and the first whole response as a XMLDocument
        /// </summary>
        /// <param name="davQuery">The query to be executed</param>
        /// <param name="serverUri">The uri to be queried</param>
        /// <returns>The whole response as a document.</returns>
        public XmlDocument ExecSearch(string davQuery, string serverUri)
        {
            // Unlike the other request methods this one has no try/catch: argument, network and
            // parse errors all propagate to the caller.
            if (string.IsNullOrEmpty(davQuery))
                throw new ArgumentException("davQuery=empty", "davQuery");

            if (string.IsNullOrEmpty(serverUri))
                throw new ArgumentException("serverUri=empty", "serverUri");

            HttpWebRequest WebDAVhttpWebRequestObject;
            WebResponse WebDAVhttpWebResponse;
            CredentialCache myCache;
            byte[] davQueryBytes = null;
            Stream requestStream = null;
            Stream responseStream = null;

            // Credential choice matches UpdateWebDAV: NTLM for this URI when user name and
            // password are both set, else default credentials.
            WebDAVhttpWebRequestObject = (HttpWebRequest)WebRequest.Create(serverUri);
            if ((!String.IsNullOrEmpty(strUserName) && (!String.IsNullOrEmpty(strPassword))))
            {
                myCache = new CredentialCache();
                myCache.Add(new Uri(serverUri), "NTLM", new NetworkCredential(strUserName, strPassword, strDomain));
                WebDAVhttpWebRequestObject.Credentials = myCache;
            }
            else
            {
                WebDAVhttpWebRequestObject.Credentials = CredentialCache.DefaultCredentials;
            }
            // SEARCH sends the SQL-style searchrequest body; the results come back as XML.
            WebDAVhttpWebRequestObject.Method = "SEARCH";
            // UTF-8 byte length, not string length, is sent as ContentLength.
            davQueryBytes = System.Text.Encoding.UTF8.GetBytes(davQuery);
            WebDAVhttpWebRequestObject.ContentLength = davQueryBytes.Length;
            WebDAVhttpWebRequestObject.ContentType = "text/xml";
            requestStream = WebDAVhttpWebRequestObject.GetRequestStream();
            requestStream.Write(davQueryBytes, 0, davQueryBytes.Length);
            requestStream.Close();

            WebDAVhttpWebResponse = (HttpWebResponse)WebDAVhttpWebRequestObject.GetResponse();
            responseStream = WebDAVhttpWebResponse.GetResponseStream();

            // The result replaces the shared document and namespace manager, which GetProperties
            // then reads.
            ResponseXmlDoc = new XmlDocument();
            ResponseXmlDoc.Load(responseStream);
            SetupNamespaceManager();

            responseStream.Close();
            WebDAVhttpWebResponse.Close();

            // Returns the same instance that is stored in the field, so a later request on this
            // WebDAV object replaces the field but not a reference the caller already holds.
            return ResponseXmlDoc;
        }

        /// <summary>
        /// Creates a collection below folderRootURI and marks it as a contact folder, returning the
        /// server's response text or an exception message.
        /// </summary>
        public string CreateContactFolder(string folderRootURI, string folderName)
        {
            HttpWebRequest WebDAVhttpWebRequestObject;
            WebResponse WebDAVhttpWebResponse;
            CredentialCache myCache;
            string davQuery = "";
            byte[] davQueryBytes = null;
            Stream requestStream = null;
            Stream responseStream = null;

            try
            {
                // Normalises the separator. Example: root "base" or "base/" with name "X" both
                // become "base/X/"; the variable keeps this full URI, so the catch block logs it.
                if (folderRootURI.EndsWith("/"))
                    folderRootURI = folderRootURI + folderName + "/";
                else
                    folderRootURI = folderRootURI + "/" + folderName + "/";

                // First we need to create a folder.
                WebDAVhttpWebRequestObject = (HttpWebRequest)WebRequest.Create(folderRootURI);
                // Both requests here use the Negotiate scheme instead of NTLM when explicit
                // credentials are set.
                if ((!String.IsNullOrEmpty(strUserName) && (!String.IsNullOrEmpty(strPassword))))
                {
                    myCache = new CredentialCache();

                    myCache.Add(new Uri(folderRootURI), "Negotiate", new NetworkCredential(strUserName, strPassword, strDomain));
                    WebDAVhttpWebRequestObject.Credentials = myCache;
                }
                else
                {
                    WebDAVhttpWebRequestObject.Credentials = CredentialCache.DefaultCredentials;
                }
                // MKCOL carries no body, so no content length or request stream is set before
                // GetResponse.
                WebDAVhttpWebRequestObject.Method = "MKCOL";
                WebDAVhttpWebResponse = (HttpWebResponse)WebDAVhttpWebRequestObject.GetResponse();
                responseStream = WebDAVhttpWebResponse.GetResponseStream();
                StreamReader SR = new StreamReader(responseStream);
                string retValue = SR.ReadToEnd();
                responseStream.Close();
                WebDAVhttpWebResponse.Close();

                // An empty MKCOL body is taken as success and leads to the second request; a
                // non-empty body is returned as-is and the folder class is not set.
                if (String.IsNullOrEmpty(retValue))
                {
                    // Now we need to set it to IPF.Contact
                    WebDAVhttpWebRequestObject = (HttpWebRequest)WebRequest.Create(folderRootURI);
                    if ((!String.IsNullOrEmpty(strUserName) && (!String.IsNullOrEmpty(strPassword))))
                    {
                        myCache = new CredentialCache();

                        myCache.Add(new Uri(folderRootURI), "Negotiate", new NetworkCredential(strUserName, strPassword, strDomain));
                        WebDAVhttpWebRequestObject.Credentials = myCache;
                    }
                    else
                    {
                        WebDAVhttpWebRequestObject.Credentials = CredentialCache.DefaultCredentials;
                    }


                    // Sets the folder class property to "IPF.Contact" on the new collection.
                    davQuery = "<?xml version='1.0'?>" +
                        "<webdav:propertyupdate xmlns:webdav='DAV:' xmlns:exchange='http://schemas.microsoft.com/exchange/'>" +
                        "<webdav:set><webdav:prop>" +
                        "<exchange:outlookfolderclass>IPF.Contact</exchange:outlookfolderclass>" +
                        "</webdav:prop></webdav:set></webdav:propertyupdate>";
                    WebDAVhttpWebRequestObject.Method = "PROPPATCH";
                    davQueryBytes = System.Text.Encoding.UTF8.GetBytes(davQuery);
                    WebDAVhttpWebRequestObject.ContentLength = davQueryBytes.Length;
                    WebDAVhttpWebRequestObject.ContentType = "text/xml";
                    requestStream = WebDAVhttpWebRequestObject.GetRequestStream();
                    requestStream.Write(davQueryBytes, 0, davQueryBytes.Length);
                    requestStream.Close();

                    WebDAVhttpWebResponse = (HttpWebResponse)WebDAVhttpWebRequestObject.GetResponse();
                    responseStream = WebDAVhttpWebResponse.GetResponseStream();

                    // The PROPPATCH response replaces the shared document, so GetProperties can
                    // read it after this call.
                    ResponseXmlDoc = new XmlDocument();
                    ResponseXmlDoc.Load(responseStream);
                    SetupNamespaceManager();

                    responseStream.Close();
                    WebDAVhttpWebResponse.Close();
                    // Returns the PROPPATCH response as XML text; callers distinguish outcomes
                    // only by the returned string.
                    return ResponseXmlDoc.InnerXml;
                }
                else
                {
                    return retValue;
                }
            }
            catch (Exception ex)
            {
                string details = string.Empty;
                if (String.IsNullOrEmpty(davQuery))
                    details += "WebDAV-Query Empty";
                else
                    details += "WebDAV-Query: " + Environment.NewLine + davQuery + Environment.NewLine;

                if (String.IsNullOrEmpty(folderRootURI))
                    details += "URI Empty";
                else
                    details += "URI: " + Environment.NewLine + folderRootURI + Environment.NewLine;

                log.Error("CreateContactFolder() " + details, ex);
                // On failure the exception message is returned instead of XML, and a null
                // folderRootURI also ends here.
                return ex.Message;
            }
        }

        /// <summary>
        /// Appends a fixed folder name to the configured public folder URI, adding a "/" when
        /// missing. Example: "pub" becomes "pub/CYTEREN-GAL".
        /// </summary>
        public static string GetGalFolderName()
        {
            string galFolderUri = ConfigSettings.GetInstance().PublicFolderURI;
            if (!galFolderUri.EndsWith("/"))
                galFolderUri += "/";
            galFolderUri += "CYTEREN-GAL";
            return galFolderUri;
        }

        /// <summary>
        /// Uses the process's default credentials because user, pass and domain are null.
        /// </summary>
        public static bool FolderExists(string searchURI, string folderName)
        {
            return FolderExists(searchURI, folderName, null, null, null);
        }

        /// <summary>
        /// Static and independent of instance state: it builds its own document and namespace
        /// manager, so it does not replace ResponseXmlDoc.
        /// </summary>
        public static bool FolderExists(string searchURI, string folderName, string user, string pass, string domain)
        {
            // An empty or null folder name returns false before any request is sent.
            if (string.IsNullOrEmpty(folderName))
                return false;

            XmlDocument ResponseXmlDoc;
            HttpWebRequest WebDAVhttpWebRequestObject;
            WebResponse WebDAVhttpWebResponse;
            CredentialCache myCache;
            string davQuery = "";
            byte[] davQueryBytes = null;
            Stream requestStream = null;
            Stream responseStream = null;

            try
            {
                // Lists the folders under searchURI; {0} is replaced with the same URI the request
                // is sent to.
                davQuery = "<?xml version=\"1.0\"?>" +
                        "<webdav:searchrequest xmlns:webdav='DAV:'>" +
                        "<webdav:sql>SELECT * FROM \"{0}\" WHERE \"DAV:isfolder\" = true</webdav:sql>" +
                        "</webdav:searchrequest>";
                davQuery = String.Format(davQuery, searchURI);

                WebDAVhttpWebRequestObject = (HttpWebRequest)WebRequest.Create(searchURI);
                // Uses NTLM only when both user and pass are non-empty, otherwise the default
                // credentials.
                if ((!String.IsNullOrEmpty(user) && (!String.IsNullOrEmpty(pass))))
                {
                    myCache = new CredentialCache();
                    myCache.Add(new Uri(searchURI), "NTLM", new NetworkCredential(user, pass, domain));
                    WebDAVhttpWebRequestObject.Credentials = myCache;
                }
                else
                {
                    WebDAVhttpWebRequestObject.Credentials = CredentialCache.DefaultCredentials;
                }
                WebDAVhttpWebRequestObject.Method = "SEARCH";
                davQueryBytes = System.Text.Encoding.UTF8.GetBytes(davQuery);
                WebDAVhttpWebRequestObject.ContentLength = davQueryBytes.Length;
                WebDAVhttpWebRequestObject.ContentType = "text/xml";
                requestStream = WebDAVhttpWebRequestObject.GetRequestStream();
                requestStream.Write(davQueryBytes, 0, davQueryBytes.Length);
                requestStream.Close();

                WebDAVhttpWebResponse = (HttpWebResponse)WebDAVhttpWebRequestObject.GetResponse();
                responseStream = WebDAVhttpWebResponse.GetResponseStream();

                ResponseXmlDoc = new XmlDocument();
                ResponseXmlDoc.Load(responseStream);
                XmlNamespaceManager XmlNsManager = SetupNamespaceManagerForDocument(ResponseXmlDoc);

                responseStream.Close();
                WebDAVhttpWebResponse.Close();

                // Display names are collected from every response entry, regardless of depth.
                XmlNodeList DisplayNameNodes = ResponseXmlDoc.SelectNodes("//webdav:displayname", XmlNsManager);

                List<string> ret = new List<string>();
                foreach (XmlNode Node in DisplayNameNodes)
                {
                    ret.Add(Node.InnerText);
                }

                // The names are passed through Helpers.RemoveDublicates and the result is loaded
                // back into the same list before the lookup.
                string[] uniqueNames = Helpers.RemoveDublicates(ret.ToArray());

                ret.Clear();
                ret.AddRange(uniqueNames);

                // List.Contains uses string equality, so the match is exact and case-sensitive:
                // "Clients" does not match "clients".
                return ret.Contains(folderName);
            }
            catch (Exception ex)
            {
                string details = string.Empty;
                if (String.IsNullOrEmpty(davQuery))
                    details += "WebDAV-Query Empty";
                else
                    details += "WebDAV-Query: " + Environment.NewLine + davQuery + Environment.NewLine;

                if (String.IsNullOrEmpty(searchURI))
                    details += "URI Empty";
                else
                    details += "URI: " + Environment.NewLine + searchURI + Environment.NewLine;

                log.Error("CreateContactFolder() " + details, ex);
                // Any request or parse error is logged and reported as the folder not existing.
                return false;
            }
        }

        /// <summary>
        /// Deletes in list order; each failure is logged inside Delete and the loop continues with
        /// the next URI.
        /// </summary>
        public void DeleteContacts(IList<string> contactUriToDelete)
        {
            foreach (string uri in contactUriToDelete)
                Delete(uri);
        }

        /// <summary>
        /// Sends a DELETE for one item URI and discards the response body; errors are logged and
        /// not rethrown.
        /// </summary>
        private void Delete(string uriToDelete)
        {
            HttpWebRequest WebDAVhttpWebRequestObject;
            WebResponse WebDAVhttpWebResponse;
            CredentialCache myCache;
            string davQuery = "";
            Stream responseStream = null;

            try
            {
                WebDAVhttpWebRequestObject = (HttpWebRequest)WebRequest.Create(uriToDelete);
                if ((!String.IsNullOrEmpty(strUserName) && (!String.IsNullOrEmpty(strPassword))))
                {
                    myCache = new CredentialCache();

                    // Uses the Negotiate scheme for this URI when explicit credentials are set.
                    myCache.Add(new Uri(uriToDelete), "Negotiate", new NetworkCredential(strUserName, strPassword, strDomain));
                    WebDAVhttpWebRequestObject.Credentials = myCache;
                }
                else
                {
                    WebDAVhttpWebRequestObject.Credentials = CredentialCache.DefaultCredentials;
                }

                WebDAVhttpWebRequestObject.Method = "DELETE";
                // An error status throws a WebException here, which the catch block logs.
                WebDAVhttpWebResponse = (HttpWebResponse)WebDAVhttpWebRequestObject.GetResponse();
                responseStream = WebDAVhttpWebResponse.GetResponseStream();

                StreamReader SR = new StreamReader(responseStream);
                string retValue = SR.ReadToEnd();

                responseStream.Close();
                WebDAVhttpWebResponse.Close();
            }
            catch (Exception ex)
            {
                string details = string.Empty;
                if (String.IsNullOrEmpty(davQuery))
                    details += "WebDAV-Query Empty";
                else
                    details += "WebDAV-Query: " + Environment.NewLine + davQuery + Environment.NewLine;

                if (String.IsNullOrEmpty(uriToDelete))
                    details += "uriToDelete Empty";
                else
                    details += "uriToDelete: " + Environment.NewLine + uriToDelete + Environment.NewLine;

                log.Error("CreateTask() " + details, ex);
            }
        }

        #region LOGGING

        /// <summary>
        /// One static logger shared by all WebDAV instances and by the static methods.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(WebDAV));

        #endregion LOGGING
    }

    /// <summary>
    /// Represents a webDAV folder
    /// </summary>
    public class WebDAVFolder
    {
        #region LOGGING
        
        /// <summary>
        /// Static logger for the WebDAVFolder helpers.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(WebDAVFolder));

        #endregion LOGGING

        /// <summary>
        /// Foldername of the webDAV folder
        /// </summary>
        public string FolderName;
        /// <summary>
        /// Whether if the folder may have subfolders or not
        /// </summary>
        public bool HasChildren;
        /// <summary>
        /// Whether if the folder has subfolders
        /// </summary>
        public bool HasSubs;
        /// <summary>
        /// URI of webDAV folder
        /// </summary>
        public string URI;
        /// <summary>
        /// Id of webDAV folder
        /// </summary>
        public string Id;
        /// <summary>
        /// StoreId of Microsoft MAPI folders. (Since MAPI had been several changes, Microsoft uses the StoreId to identify MAPI Objects i.e. folders now)
        /// </summary>
        public string StoreId;

        /// <summary>
        /// Subfolders of this folder
        /// </summary>
        public WebDAVFolder[] Subs;

        /// <summary>
        /// ToString()
        /// </summary>
        /// <returns>the folder name (FolderName)</returns>
        public override string ToString()
        {
            // Used as the node text in WebFolderTreeToTreeView.
            return this.FolderName;
        }

        /// <summary>
        /// Gets the checked nodes of a treeview
        /// </summary>
        /// <param name="treeviewToGetEntries">The treeview to get the nodes from</param>
        /// <param name="withSubs">Make subentries null?</param>
        /// <returns>a WebDav_Folder array containing all selected WebDav_Folders</returns>
        public static WebDAVFolder[] GetCheckedTreeViewEntries(TreeView treeviewToGetEntries, bool withSubs)
        {
            // Collects only checked nodes at any depth of the tree view.
            return GetCheckedTreeNodeCollectionEntries(treeviewToGetEntries.Nodes, withSubs, true);
        }

        public static WebDAVFolder[] GetTreeViewEntries(TreeView treeviewToGetEntries, bool withSubs)
        {
            // Collects every node whose Tag is a WebDAVFolder, checked or not.
            return GetCheckedTreeNodeCollectionEntries(treeviewToGetEntries.Nodes, withSubs, false);
        }

        /// <summary>
        /// Returns an array of nodes, that are checked
        /// </summary>
        /// <param name="treenodecollectionToGetEntries">The treenodecollection to traverse.</param>
        /// <param name="returnSubs">removeSubs if set to false</param>
        /// <returns>An array of nodes, that are checked</returns>
        public static WebDAVFolder[] GetCheckedTreeNodeCollectionEntries(TreeNodeCollection treenodecollectionToGetEntries, bool returnSubs, bool CheckedOnly)
        {
            // Walks the nodes depth-first and returns a flat list: a parent comes before its
            // descendants, and a checked child is found even under an unchecked parent.
            List<WebDAVFolder> retList = new List<WebDAVFolder>();

            foreach (TreeNode t in treenodecollectionToGetEntries)
            {
                // The first branch applies only when CheckedOnly is true; with CheckedOnly false
                // every node falls to the else branch, so the Checked state is ignored.
                if ((t.Checked) && CheckedOnly != false)
                {
                    if (t.Tag is WebDAVFolder)
                    {
                        WebDAVFolder w = (WebDAVFolder)t.Tag;
                        // Clearing Subs changes the folder object held in the node's Tag, so later
                        // reads of that node also see null Subs.
                        if (returnSubs == false)
                            w.Subs = null;
                        retList.Add(w);
                    }
                }
                else if (CheckedOnly == false && t.Tag is WebDAVFolder)
                {
                    // Nodes whose Tag is not a WebDAVFolder are skipped, but their children are
                    // still visited below.
                    WebDAVFolder w = (WebDAVFolder)t.Tag;
                    if (returnSubs == false)
                        w.Subs = null;
                    retList.Add(w);
                }

                // Recursion runs for every node, so with returnSubs true a folder is returned both
                // on its own and inside its parent's Subs.
                retList.AddRange(GetCheckedTreeNodeCollectionEntries(t.Nodes, returnSubs, CheckedOnly));
            }
            return retList.ToArray();
        }

        /// <summary>
        /// Appends to the existing nodes without clearing them; folders whose Id matches an entry
        /// in foldersToCheck are shown checked.
        /// </summary>
        public static void LoadToTreeView(ref TreeView targetTreeView, WebDAVFolder[] folderToLoad, WebDAVFolder[] foldersToCheck)
        {
            targetTreeView.Nodes.AddRange(WebFolderTreeToTreeView(folderToLoad, foldersToCheck));
        }

        /// <summary>
        /// Loads the folders with no node checked.
        /// </summary>
        public static void LoadToTreeView(ref TreeView targetTreeView, WebDAVFolder[] folderToLoad)
        {
            targetTreeView.Nodes.AddRange(WebFolderTreeToTreeView(folderToLoad));
        }

        /// <summary>
        /// Converts a WebDav_Folder array to a treenode array
        /// </summary>
        /// <param name="treeToConvert">The WebDav_Folder array to convert</param>
        /// <returns>A treenode array</returns>
        public static TreeNode[] WebFolderTreeToTreeView(WebDAVFolder[] treeToConvert, WebDAVFolder[] foldersToCheck)
        {
            // Builds one TreeNode per folder, storing the folder in Tag so
            // GetCheckedTreeNodeCollectionEntries can read it back.
            List<TreeNode> retList = new List<TreeNode>();
            foreach (WebDAVFolder w in treeToConvert)
            {
                TreeNode tn = new TreeNode();
                tn.Text = w.ToString();
                tn.Tag = w;

                // Child nodes are built only when HasSubs is true and Subs is filled, so folders
                // from GetFolderTree without fetched subfolders appear as leaves.
                if (w.HasSubs && w.Subs != null)
                {
                    tn.Nodes.AddRange(WebFolderTreeToTreeView(w.Subs, foldersToCheck));
                }
                if (foldersToCheck != null)
                {
                    foreach (WebDAVFolder check in foldersToCheck)
                    {
                        // Matching is by Id only, so a folder from another fetch with the same Id
                        // is checked too; two folders with null Ids also match.
                        if (w.Id == check.Id)
                        {
                            tn.Checked = true;
                        }
                    }
                }
                retList.Add(tn);
            }
            return retList.ToArray();
        }

        /// <summary>
        /// Builds the nodes with no check marks, because foldersToCheck is null.
        /// </summary>
        public static TreeNode[] WebFolderTreeToTreeView(WebDAVFolder[] treeToConvert)
        {
            return WebFolderTreeToTreeView(treeToConvert, null);
        }
    }
}
