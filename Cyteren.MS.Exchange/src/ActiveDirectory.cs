using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;

namespace Cyteren.MS.Exchange
{
    /// <summary>
    /// Reads directory entries through LDAP and turns those carrying at least one phone attribute
    /// into WebDAVContact objects keyed by their objectGUID string.
    /// </summary>
    public class ActiveDirectory
    {
        // default LDAP query-string. This will return all objects of certain categories
        // We don't use the objectClass=user and objectClass=person attributes - these are NOT STANDARD in mSExchange environments.
        // See the following article concerning Exchange 2000 recipients. This article apppears to be reasonably accurate for subsequent
        // versions of Exchange as well. I have noted in my tests that the AD returns all objects of multiple objectCategories.
        // http://www.amset.info/exchange/ad-queries.asp

        //$ - I added 'Public Folders' category. Of course this MUST also be included in the WebDAV query.

        private const string galQuery = "(|" +
                                        "(&(objectCategory=person)(objectClass=user)(!(homeMDB=*))(!(msExchHomeServerName=*)))" + // User
                                        "(&(objectCategory=person)(objectClass=user)(|(homeMDB=*)(msExchHomeServerName=*)))" + // Mailbox
                                        "(&(objectCategory=person)(objectClass=contact))" + // Contact
                                        "(objectCategory=group)" + // Distribution Group
                                        "(objectCategory=publicFolder)" + // Public Folders
                                        "(objectCategory=msExchDynamicDistributionList)" + // DynamicDistrbutionList
                                        ")";

        private static readonly ILog log = LogManager.GetLogger(typeof(ActiveDirectory));

        // The domain name. This can include a port number (i.e. domain:port). See MSDN documentation
        // for DirectoryEntry for other valid binding strings http://msdn2.microsoft.com/en-us/library/system.directoryservices.directoryentry.directoryentry.aspx
        // and http://msdn2.microsoft.com/en-us/library/aa772217.aspx
        private string _domain;

        public string Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }

        /// <summary>
        /// Mapping from Active Directory attributes to WebDAV properties
        /// key = Active Directory | value = WebDAV
        /// </summary>
        /// BusinessTelephoneNumber, HomeTelephoneNumber, MobileTelephoneNumber, Fullname, Company
        public Dictionary<string, string> MapADtoWebDAV
        {
            // Each get builds a new dictionary, so callers may change the returned map without
            // affecting later calls.
            get
            {
                // Keys are lower case because ResultPropertyCollection reports property names in
                // lower case.
                Dictionary<string, string> m = new Dictionary<string, string>();

                m.Add("telephonenumber", "BusinessTelephoneNumber");
                m.Add("homephone", "HomeTelephoneNumber");
                m.Add("mobile", "MobileTelephoneNumber");

                m.Add("cn", "FullName");
                m.Add("company", "Company");
                m.Add("objectguid", "ObjectGuid");

                return m;
            }
        }

        /// <summary>
        /// Returns all Gal Contacts in a dictionary
        /// </summary>
        /// <returns></returns>
        public IDictionary<string, WebDAVContact> GetGalContacts()
        {
           // Keyed by GUID, so a directory object found twice keeps only its last contact.
           IDictionary<string, WebDAVContact> resultsContacts = new Dictionary<string, WebDAVContact>();

            // Unlike GetFields, this always passes the configured credentials; with an empty
            // username or password GetQueryResult falls back to a bind without credentials.
            SearchResultCollection results = GetQueryResult(galQuery, _domain, ConfigSettings.GetInstance().Username, ConfigSettings.GetInstance().GetPassword());

            // Enumerate all contact found in the gal
            foreach (SearchResult sr in results)
            {
                ResultPropertyCollection rpc = sr.Properties;
                WebDAVContact contact = new WebDAVContact();
                
                // helper variable to check if there is at least one entries (all but not cn, company and guid) 
                // within the gal for the current mailbox
                bool isValid = false;

                // helper variable to store mailbox objectGUID
                string guid = null;

                //Copy all properites from the AD into the local contact
                foreach (KeyValuePair<string, string> property in MapADtoWebDAV)
                {
                    // Only the first value of a multi-valued attribute is copied.
                    if (rpc.Contains(property.Key))
                    {
                        // On all properties which are typed entries within the GAL, set isValid to true
                        if (property.Key != "cn" && property.Key != "company" && property.Key != "objectguid")
                        {
                            // Only telephonenumber, homephone or mobile set this, so entries with
                            // a name but no phone number are dropped.
                            isValid = true;
                        }

                        if (property.Key == "objectguid")
                        {
                            // objectGUID comes back as a 16-byte array (Mono hands it back as a
                            // string instead); either way it becomes the usual hyphenated string
                            // used as the dictionary key.
                            byte[] guidBytes = rpc[property.Key][0] as byte[];
                            guid = (guidBytes != null ? new Guid(guidBytes) : new Guid(rpc[property.Key][0].ToString())).ToString();
                            contact.AddProperty(property.Value, guid);
                        }
                        else
                        {
                            contact.AddProperty(property.Value, rpc[property.Key][0].ToString());
                        }
                    }
                }

                // Check if there is at least one entry in the GAL (phone, mobile or home number)
                // We will only return mailboxes in the addressbook feed with at least one GAL entry
                // and a valid objectGUID.
                if (isValid && guid != null)
                {
                    // The indexer is used rather than Add, so a repeated GUID overwrites and does
                    // not throw.
                    resultsContacts[guid] = contact;
                }
            }

            return resultsContacts;
        }

        /// <summary>
        /// Get all AD fields which will be enumerated when searching for gal contacts
        /// </summary>
        public string[] GetFields()
        {
            // Collects property names from every result; the list repeats names until duplicates
            // are removed below.
            List<string> props = new List<string>();

            SearchResultCollection results = null;
            // Credentials are passed only when both username and password are set; otherwise the
            // bind uses the current Windows identity.
            if (!string.IsNullOrEmpty(ConfigSettings.GetInstance().Username) && !string.IsNullOrEmpty(ConfigSettings.GetInstance().GetPassword()))
            {
                results = GetQueryResult(galQuery, _domain, ConfigSettings.GetInstance().Username, ConfigSettings.GetInstance().GetPassword());
            }
            else
            {
                results = GetQueryResult(galQuery, _domain);
            }
                // Enumerate all contact found in the gal

            foreach (SearchResult sr in results)
            {
                ResultPropertyCollection rpc = sr.Properties;
                foreach (string propertyName in rpc.PropertyNames)
                    props.Add(propertyName);
            }
            // Order of first appearance is kept.
            return Helpers.RemoveDublicates(props.ToArray());
        }

        private SearchResultCollection GetQueryResult(string ldapQuery, string domain)
        {
            return GetQueryResult(ldapQuery, domain, null, null);
        }

        /// <summary>
        /// Throws the search's error when it fails, e.g. server unreachable or bad credentials.
        /// </summary>
        private SearchResultCollection GetQueryResult(string ldapQuery, string domain, string username, string password)
        {
            try
            {
                DirectorySearcher search = new DirectorySearcher();
                
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    search.SearchRoot = new DirectoryEntry("LDAP://" + domain, username, password);
                }
                else
                {
                    search.SearchRoot = new DirectoryEntry("LDAP://" + domain);
                }
                
                search.Filter = ldapQuery;
                // A nonzero PageSize turns on paged results, so more than the server's per-query
                // maximum can be read; 1000 matches the usual directory page limit.
                search.PageSize = 1000;
                // Caps the total results at one million across all pages.
                search.SizeLimit = 1000000;
                
                SearchResultCollection results = null;

                try
                {
                    // This get can fail if there are sizelimit issues (maxpagesize) in AD. 
                    // http://msexchangeteam.com/archive/2008/07/10/450216.aspx
                    results = search.FindAll();
                }
                catch
                {
                    throw;
                }

                return results;
            }
            catch (Exception error)
            {
                Trace.Write(error.Message);
                throw;
            }
        }
    }
}
