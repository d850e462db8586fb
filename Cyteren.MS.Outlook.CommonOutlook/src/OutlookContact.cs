using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using log4net;
using Cyteren.MS.Outlook.Config;

namespace Cyteren.MS.Outlook.CommonOutlook
{
    /// <summary>
    /// A simple contact class
    /// </summary>
    public class OutlookContact
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(OutlookContact));

        private string _fullName = "";
        /// <summary>
        /// Full Name of the contact
        /// </summary>
        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }
        private Dictionary<string, string[]> _contactNumbers = new Dictionary<string, string[]>();
        /// <summary>
        /// Available numbers of the contact
        /// </summary>
        public Dictionary<string , string[]> ContactNumbers
        {
            get { return _contactNumbers; }
            set { _contactNumbers = value; }
        }

        /// <summary>
        /// Retrieves a list of such contacts from a given outlook contact
        /// </summary>
        /// <param name="currentContact">COM Object of the selected currentContact</param>
        /// <param name="settings">current Settings</param>
        /// <returns>Array of OutlookContacts</returns>
        public static OutlookContact[] GetContacts(ContactItem currentContact, ConfigSettings settings)
        {
            // The result is a list so callers get an array, even though one selected item yields
            // one entry.
            List<OutlookContact> Contacts = new List<OutlookContact>();
            try
            {
                var contact = new OutlookContact();
                String userPropertyName;
                UserProperty customProperty;
                // With search fields off in the drop-down, the prefix is empty and the user
                // property is looked up by the bare field name.
                String customPropertiesPrefix = settings.UseSearchFieldsInDropDown 
                    ? settings.CustomPropertiesPrefix 
                    : "";
                                
                contact.FullName = currentContact.FullName;
                // For each possible searchField
                for (var i = 0; i < settings.SearchFields.Count; i++)
                {
                    //Get the name of the field and then the value
                    var search = settings.SearchFields[i];
                    // Any failure on one field, such as a null Value or an unknown property, jumps
                    // to the catch, so no contact is returned at all rather than a partial one.
                    var itemProperty = currentContact.ItemProperties[search];
                    var itemValue = itemProperty.Value.ToString();
                    //If the contact has a number in there
                    if (!string.IsNullOrEmpty(itemValue))
                    {
                        String tmpNumber = null;
                        userPropertyName = customPropertiesPrefix + search;

                        // A user property that exists but holds null leaves tmpNumber null, and
                        // the field is skipped; formatting the raw value only happens when the
                        // property is absent.
                        customProperty = currentContact.UserProperties[userPropertyName];
                        if (customProperty != null)
                        {
                            Object customPropertyValue = customProperty.Value;
                            if (customPropertyValue != null)
                                tmpNumber = customPropertyValue.ToString();
                        }
                        else
                        {
                            tmpNumber = Helpers.FormatNumber(itemValue, settings);
                        }

                        if (!string.IsNullOrEmpty(tmpNumber))
                        {
                            // Keys are the user-property name (prefix + field), so two search
                            // fields only collide if they repeat; a repeated field makes Add throw
                            // and the whole contact is lost.
                            contact.ContactNumbers.Add(userPropertyName, new []{ search, tmpNumber});
                        }
                    }
                }
                Contacts.Add(contact);
            }
            catch(System.Exception e)
            {
                log.Error("GetContacts: Error", e);
            }

            // Holds at most one contact; an empty array means reading the contact failed.
            return Contacts.ToArray();
        }
    }
}
