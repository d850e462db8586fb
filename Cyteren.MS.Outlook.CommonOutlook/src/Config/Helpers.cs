using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using log4net;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace Cyteren.MS.Outlook.Config
{
    /// <summary>
    /// Number normalisation and the Outlook work of the connector: contact lookup by number, the
    /// prefix+field user properties holding normalised numbers, journal entries and opening contacts.
    /// </summary>
    public static class Helpers
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Helpers));

        /// <summary>
        /// Set when the add-in shuts down; the background fills stop.
        /// </summary>
        public static bool closing;

        /// <summary>
        /// The Outlook the add-in runs in, set at its start-up.
        /// </summary>
        public static Application OutlookApplication;

        private static Items Contacts
        {
            get { return OutlookApplication.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderContacts).Items; }
        }

        /// <summary>
        /// Normalises a number to the international form, e.g. "0721/123-4" with "+49" gives
        /// "+497211234"; numbers no longer than InternalNumberLength are internal and stay as they are.
        /// </summary>
        public static string FormatNumber(string number, ConfigSettings settings)
        {
            if (string.IsNullOrEmpty(number))
            {
                return "";
            }

            string formatedNumber = number;

            if (number.Length > settings.InternalNumberLength)
            {
                formatedNumber = formatedNumber.Replace("(0)", "");
                formatedNumber = formatedNumber.Replace("(0", "");

                if (formatedNumber.Length >= 2 && formatedNumber.Substring(0, 2) == "00")
                {
                    formatedNumber = "+" + formatedNumber.Substring(2);
                }

                if (formatedNumber.Length >= 1 && formatedNumber.Substring(0, 1) == "+")
                {
                    formatedNumber = "+" + Regex.Replace(formatedNumber, "[^0-9]", string.Empty);
                }
                else if (formatedNumber.Length >= 1 && formatedNumber.Substring(0, 1) == "0")
                {
                    formatedNumber = settings.CountryCode + Regex.Replace(formatedNumber.Substring(1), "[^0-9]", string.Empty);
                }
                else
                {
                    string tmpNumber = formatedNumber;
                    formatedNumber = settings.CountryCode;

                    if (!string.IsNullOrEmpty(settings.AreaCode))
                    {
                        if (settings.AreaCode.Length >= 1 && settings.AreaCode.Substring(0, 1) == "0")
                        {
                            formatedNumber += settings.AreaCode.Substring(1);
                        }
                        else
                        {
                            formatedNumber += settings.AreaCode;
                        }
                    }
                    formatedNumber += Regex.Replace(tmpNumber, "[^0-9]", string.Empty);
                }
            }

            return formatedNumber;
        }

        /// <summary>
        /// One "numberName [name]: number" text per entry, in order, as CallString reads it back.
        /// </summary>
        public static string[] FormatRedialNumbers(string[] names, string[] numberNames, string[] numbers)
        {
            string[] result = new string[numbers.Length];
            for (int i = 0; i < numbers.Length; i++)
            {
                result[i] = numberNames[i] + " [" + names[i] + "]: " + numbers[i];
            }
            return result;
        }

        /// <summary>
        /// The contact that has the number in one of its search fields, compared normalised, or null.
        /// </summary>
        public static Hashtable FindContactByTel(string tel, ConfigSettings settings)
        {
            string number = FormatNumber(tel, settings);
            if (number == "")
            {
                return null;
            }
            foreach (object item in Contacts)
            {
                ContactItem contact = item as ContactItem;
                if (contact == null)
                {
                    continue;
                }
                foreach (string field in settings.SearchFields)
                {
                    if (FormatNumber(FieldValue(contact, field), settings) == number)
                    {
                        Hashtable found = new Hashtable();
                        found["FullName"] = contact.FullName;
                        found["CompanyName"] = contact.CompanyName;
                        found["NumberName"] = field;
                        found["EntryID"] = contact.EntryID;
                        found["StoreID"] = OutlookApplication.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderContacts).StoreID;
                        found["CallerNumber"] = tel;
                        return found;
                    }
                }
            }
            return null;
        }

        private static string FieldValue(ContactItem contact, string field)
        {
            ItemProperty property = contact.ItemProperties[field];
            return (property == null || property.Value == null) ? "" : property.Value.ToString();
        }

        /// <summary>
        /// Writes the normalised number of every search field into the user property prefix+field;
        /// saves the contact only when a value changed.
        /// </summary>
        public static void fillUserProperties(object item, ConfigSettings settings)
        {
            ContactItem contact = item as ContactItem;
            if (contact == null)
            {
                return;
            }
            bool changed = false;
            foreach (string field in settings.SearchFields)
            {
                string number = FormatNumber(FieldValue(contact, field), settings);
                UserProperty property = contact.UserProperties[settings.CustomPropertiesPrefix + field];
                if (property == null)
                {
                    if (number == "")
                    {
                        continue;
                    }
                    property = contact.UserProperties.Add(settings.CustomPropertiesPrefix + field, OlUserPropertyType.olText);
                }
                if (!number.Equals(property.Value))
                {
                    property.Value = number;
                    changed = true;
                }
            }
            if (changed)
            {
                contact.Save();
            }
        }

        /// <summary>
        /// Fills the user properties of every contact (thread start; the argument is not used).
        /// </summary>
        public static void FillAllCustomNumberFields(object force)
        {
            FillCustomNumberFields(false);
        }

        /// <summary>
        /// Fills the user properties of the contacts that have a number without one.
        /// </summary>
        public static void FillEmptyCustomNumberFields()
        {
            FillCustomNumberFields(true);
        }

        private static void FillCustomNumberFields(bool onlyEmpty)
        {
            try
            {
                ConfigSettings settings = ConfigSettings.CurrentSettings;
                foreach (object item in Contacts)
                {
                    if (closing)
                    {
                        return;
                    }
                    ContactItem contact = item as ContactItem;
                    if (contact == null)
                    {
                        continue;
                    }
                    bool missing = !onlyEmpty;
                    foreach (string field in settings.SearchFields)
                    {
                        if (FieldValue(contact, field) != "" && contact.UserProperties[settings.CustomPropertiesPrefix + field] == null)
                        {
                            missing = true;
                        }
                    }
                    if (missing)
                    {
                        fillUserProperties(contact, settings);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("FillCustomNumberFields: Error", e);
            }
        }

        /// <summary>
        /// The names of the contact's telephone fields (all its fields when allFields is set).
        /// </summary>
        public static string[] GetAllContactFieldsLocalized(object contactItem, bool allFields)
        {
            List<string> fields = new List<string>();
            foreach (string name in ContactItem.KnownFields)
            {
                if (allFields || name.EndsWith("TelephoneNumber") || name.EndsWith("FaxNumber"))
                {
                    fields.Add(name);
                }
            }
            return fields.ToArray();
        }

        /// <summary>
        /// Creates a phone-call journal entry for the contact (id null or empty) or takes the existing
        /// one, saves and opens it as asked, and returns its id ("" while it is not saved).
        /// </summary>
        public static string HandleJournal(string id, Hashtable contact, bool save, bool open, bool inbound)
        {
            JournalItem journal;
            if (string.IsNullOrEmpty(id))
            {
                if (!save && !open)
                {
                    return "";
                }
                journal = (JournalItem)OutlookApplication.CreateItem(OlItemType.olJournalItem);
                string name = contact["FullName"] != null ? contact["FullName"].ToString() : Convert.ToString(contact["CallerNumber"]);
                journal.Subject = (inbound ? "Incoming call: " : "Outgoing call: ") + name;
                journal.Type = "Phone call";
                journal.Start = DateTime.Now;
                journal.Body = Convert.ToString(contact["CallerNumber"]);
                if (contact["EntryID"] != null)
                {
                    ContactItem linked = (ContactItem)OutlookApplication.GetNamespace("MAPI").GetItemFromID(contact["EntryID"].ToString(), contact["StoreID"]);
                    journal.Links.Add(linked);
                    journal.ContactNames = linked.FullName;
                    journal.Companies = linked.CompanyName;
                }
            }
            else
            {
                journal = (JournalItem)OutlookApplication.GetNamespace("MAPI").GetItemFromID(id, null);
            }
            if (save)
            {
                journal.Save();
            }
            if (open)
            {
                journal.Display(false);
            }
            return journal.EntryID ?? "";
        }

        /// <summary>
        /// Writes the call's start and duration in minutes into the journal entry; -1 means the call
        /// was never connected.
        /// </summary>
        public static void UpdateJournal(string id, DateTime start, int minutes, bool inbound)
        {
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            JournalItem journal = (JournalItem)OutlookApplication.GetNamespace("MAPI").GetItemFromID(id, null);
            if (minutes >= 0)
            {
                journal.Start = start;
            }
            journal.Duration = minutes;
            journal.Save();
        }

        /// <summary>
        /// Opens the contact, or a new contact with the number when there is no id.
        /// </summary>
        public static void OpenContact(string entryId, string tel)
        {
            if (string.IsNullOrEmpty(entryId))
            {
                ContactItem contact = (ContactItem)OutlookApplication.CreateItem(OlItemType.olContactItem);
                contact.BusinessTelephoneNumber = tel;
                contact.Display(false);
            }
            else
            {
                OpenContact(entryId, tel, true, null);
            }
        }

        public static void OpenContact(string entryId, string tel, bool isPrivate, string storeId)
        {
            ContactItem contact = (ContactItem)OutlookApplication.GetNamespace("MAPI").GetItemFromID(entryId, storeId);
            contact.Display(false);
        }
    }
}
