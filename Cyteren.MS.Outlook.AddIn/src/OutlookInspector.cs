/*
 * Wraps an Outlook inspector that shows a contact or journal item, and keeps the data its ribbon
 * controls read: the call strings for the shown item and the recent-calls menu entries. The
 * constructor hooks the item's and window's events, then builds both lists. A property change on
 * the item rebuilds the call strings and raises InvalidateControl with control ids so listeners
 * can refresh them. Closing the window detaches every handler and raises Close.
 * InvalidateEventArgs carries the id of the control to refresh.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

using Cyteren.MS.Outlook.ErrorHandling;
using Cyteren.MS.Outlook.CommonOutlook;
using Cyteren.MS.Outlook.Config;

namespace Cyteren.MS.Outlook.AddIn
{
    public class OutlookInspector
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(OutlookInspector));

        private Inspector m_Window;
        private ContactItem m_Contact;
        private JournalItem m_Journal;
        /// <summary>
        /// Set to the first entry of callStringList after each rebuild; the CallString setter can
        /// replace it until the next rebuild.
        /// </summary>
        private string m_CallString;
        /// <summary>
        /// Stays null when the inspector holds neither a contact nor a journal item, because
        /// GetCallString then builds nothing.
        /// </summary>
        private List<string> callStringList;

        internal bool AnrufenButtonEnabled;
        internal bool AuflegenButtonEnabled;
        internal bool RuflisteButtonEnabled;
        /// <summary>
        /// Replaced as a whole by ReloadRedialButtons, which always leaves at least one item in it.
        /// </summary>
        internal List<RibbonDynamicMenuItem> redialList;

        public event EventHandler Close;
        public event EventHandler<InvalidateEventArgs> InvalidateControl;

        /// <summary>
        /// Wraps a contact or journal inspector: hooks its item's Open, Close and PropertyChange and the
        /// window's Close, and builds the call strings and the recent-calls menu.
        /// </summary>
        public OutlookInspector(Inspector inspector)
        {
            m_Window = inspector;
            // Each as-cast yields null when the current item is not of that type, so only the item
            // that is present gets hooked below.
            m_Contact = inspector.CurrentItem as ContactItem;
            m_Journal = inspector.CurrentItem as JournalItem;
            if (m_Contact != null)
            {
                m_Contact.Open += m_Contact_Open;
                m_Contact.Close += m_Contact_Close;
                m_Contact.PropertyChange += m_Contact_PropertyChange;
            }
            if (m_Journal != null)
            {
                // Journal items reuse the contact handlers, so a journal property change also
                // rebuilds the call strings.
                m_Journal.Open += m_Contact_Open;
                m_Journal.Close += m_Contact_Close;
                m_Journal.PropertyChange += m_Contact_PropertyChange;
            }
            // Handlers are attached before the lists are built; the teardown in m_Window_Close
            // mirrors these subscriptions one for one.
            m_Window.Close += m_Window_Close;
            GetCallString();
            ReloadRedialButtons();
        }

        private void m_Window_Close()
        {
            // Detaching here stops the item and window events from calling into this wrapper after
            // the inspector is gone.
            m_Window.Close -= m_Window_Close;
            if (m_Contact != null)
            {
                m_Contact.Open -= m_Contact_Open;
                m_Contact.Close -= m_Contact_Close;
                m_Contact.PropertyChange -= m_Contact_PropertyChange;
            }
            if (m_Journal != null)
            {
                m_Journal.Open -= m_Contact_Open;
                m_Journal.Close -= m_Contact_Close;
                m_Journal.PropertyChange -= m_Contact_PropertyChange;
            }
            if (Close != null)
                Close(this, EventArgs.Empty);
        }

        #region EventArgs Classes
        public class InvalidateEventArgs:EventArgs
        {
            private string m_ControlID;
            public InvalidateEventArgs(string controlID) 
            {
                m_ControlID = controlID;
            }

            public string ControlID { get { return m_ControlID;  } }

        }
        #endregion


        /// <summary>
        /// Builds one string per number of every OutlookContact for the contact, passing the
        /// entry's [0] and [1] as number name and dialled number to FormatRedialNumbers. For
        /// example, a contact with a mobile and a business number yields two strings, and the first
        /// becomes m_CallString.
        /// </summary>
        private void getContactCallString()
        {
            ConfigSettings settings = ConfigSettings.CurrentSettings;

            OutlookContact[] outlookContacts = OutlookContact.GetContacts(CurrentContactItem, settings);

            // Ends holding the last contact's name; if GetContacts returns an empty array it stays
            // empty, so the fallback text begins with a space.
            string fullName = "";

            callStringList = new List<string>();

            for (int i= 0; i < outlookContacts.Length; i++)
            {
                fullName = outlookContacts[i].FullName;

                foreach (string key in outlookContacts[i].ContactNumbers.Keys)
                {
                    // Each value is wrapped in a one-element array and element [0] of the result
                    // is taken, formatting a single entry.
                    callStringList.Add(Helpers.FormatRedialNumbers(new string[1] { fullName }, new string[1] { outlookContacts[i].ContactNumbers[key][0] }, new string[1] { outlookContacts[i].ContactNumbers[key][1] })[0]);
                }
            }

            if (callStringList.Count <= 0)
            {
                callStringList.Add(fullName + " " + Properties.Resources.HasNoNumber);
            }

            m_CallString = callStringList[0];
        }

        /// <summary>
        /// Collects call strings for every contact linked to the journal item, using only the first
        /// OutlookContact per link.
        /// </summary>
        private void getJournalCallString()
        {
            callStringList = new List<string>();

            // Outlook's Links collection is 1-based, hence i runs from 1 up to and including
            // Count.
            for (int i = 1; i <= this.CurrentJournalItem.Links.Count; i++)
            {
                try
                {
                    ConfigSettings config = ConfigSettings.CurrentSettings;
                    // The cast throws when a link is not a contact; the catch logs it and the loop
                    // moves on to the next link.
                    ContactItem ci = (ContactItem)this.CurrentJournalItem.Links[i].Item;
                    OutlookContact[] outlookContacts = OutlookContact.GetContacts(ci, config);

                    // Only one possible item due to merging of entries
                    if (outlookContacts != null && outlookContacts.Length > 0)
                    {
                        string fullName = outlookContacts[0].FullName;

                        foreach (string key in outlookContacts[0].ContactNumbers.Keys)
                        {
                            callStringList.Add(Helpers.FormatRedialNumbers(new string[1] { fullName }, new string[1] { outlookContacts[0].ContactNumbers[key][0] }, new string[1] { outlookContacts[0].ContactNumbers[key][1] })[0]);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    log.Error("getJournalCallString: Could not assemble call string", ex);
                }
            }

            if (callStringList.Count <= 0)
            {
                // Unlike the contact case no name is available here, so the fallback holds only
                // the resource text.
                callStringList.Add(Properties.Resources.NoNumber);    
            }

            m_CallString = callStringList[0];
        }

        /// <summary>
        /// The two checks are independent; had both items been set, the journal result would
        /// overwrite the contact result.
        /// </summary>
        private void GetCallString()
        {
            if (CurrentContactItem!=null)
            {
                getContactCallString();
            }

            if (CurrentJournalItem != null)
            {
                getJournalCallString();
            }
        }

        #region Item Change and Inspector Events
        private void m_Contact_Close(ref bool CancelDefault)
        {
        }

        private void m_Contact_Open(ref bool CancelDefault)
        {
        }

        /// <summary>
        /// Rebuilds on any property change, whatever Name holds.
        /// </summary>
        private void m_Contact_PropertyChange(string Name)
        {
            GetCallString();
            RaiseInvalidateControl("CallField");
            RaiseInvalidateControl("CYTERENConnectorGroup");
        }

        #endregion

        #region Redial List Members

        /// <summary>
        /// Turns the entries from RedialEntries.GetInstance() into menu items: it gathers names,
        /// number names, dialled numbers and call-state names into parallel arrays, formats the
        /// labels, then builds one item per label. Indexing numberDials and callStates with i
        /// requires FormatRedialNumbers to return one label per input entry.
        /// </summary>
        internal void ReloadRedialButtons()
        {
            redialList = new List<RibbonDynamicMenuItem>();

            RedialEntries Entries = RedialEntries.GetInstance();

            List<string> iEntries = new List<string>();
            List<string> iNumbers = new List<string>();
            List<string> iNumberDials = new List<string>();
            List<string> callState = new List<string>();

            for (int i = 0; i < Entries.Items.Count; i++)
            {
                iEntries.Add(Entries.Items[i].Contactname);
                iNumbers.Add(Entries.Items[i].Numbername);
                // An empty or null dialled number is replaced by the Unknown resource text, so
                // that text also becomes the menu item's number.
                if (string.IsNullOrEmpty(Entries.Items[i].Callednumber))
                {
                    iNumberDials.Add(Properties.Resources.Unknown);
                }
                else 
                {
                    iNumberDials.Add(Entries.Items[i].Callednumber);
                }
                // The state is stored by name and mapped back in the switch below; a value with no
                // defined name gives null, which falls to the default case.
                callState.Add(Enum.GetName(typeof(RedailEntry.CallState), Entries.Items[i].CallStateEntry));
            }

            string[] entries = iEntries.ToArray();
            string[] numbers = iNumbers.ToArray();
            string[] numberDials = iNumberDials.ToArray();
            string[] callStates = callState.ToArray();

            string[] iFormattedEntries = Helpers.FormatRedialNumbers(entries, numbers, numberDials);


            if (iFormattedEntries.Length > 0)
            {
                for (int i = 0; i < iFormattedEntries.Length; i++)
                {
                    RibbonDynamicMenuItem rdmi = new RibbonDynamicMenuItem();
                    rdmi.label = iFormattedEntries[i];
                    rdmi.number = numberDials[i];
                    switch (callStates[i])
                    {
                        case "InboundOK":
                            rdmi.callstate = RedailEntry.CallState.InboundOK;
                            break;
                        case "InboundMissed":
                            rdmi.callstate = RedailEntry.CallState.InboundMissed;
                            break;
                        case "OutboundOK":
                            rdmi.callstate = RedailEntry.CallState.OutboundOK;
                            break;
                        case "OutboundMissed":
                            rdmi.callstate = RedailEntry.CallState.OutboundMissed;
                            break;
                        default:
                            // Any unmatched state name, including null, is shown as
                            // OutboundMissed.
                            rdmi.callstate = RedailEntry.CallState.OutboundMissed;
                            break;
                    }


                    redialList.Add(rdmi);
                }
            }
            else
            {
                // No entries
                RibbonDynamicMenuItem rdmi = new RibbonDynamicMenuItem();
                // The placeholder item carries an empty number and no explicit call state.
                rdmi.number = "";
                rdmi.label = Properties.Resources.EmptyDialList;
                redialList.Add(rdmi);
            }
            // When called from the constructor no handler can be attached yet, so this raise has
            // no effect there.
            RaiseInvalidateControl("Rufliste");
        }

        /// <summary>
        /// Only raises invalidation for the call, hang-up and call-list controls; no state changes
        /// here.
        /// </summary>
        internal void InvalidateCallButtons()
        {
            RaiseInvalidateControl("Anrufen");
            RaiseInvalidateControl("Auflegen");
            RaiseInvalidateControl("Rufliste");
        }

        #endregion

        #region Event Raising Methods
        private void RaiseInvalidateControl(string controlID)
        {
            // Without subscribers the event is null, so the check skips raising.
            if (InvalidateControl != null)
                InvalidateControl(this, new InvalidateEventArgs(controlID));
        }
        #endregion


        #region Wrapped Properties
        // Wraps the current inspector.
        internal Inspector Window
        {
            get
            {
                return m_Window;
            }
        }

        internal string CallString
        {
            get
            {
                return m_CallString;
            }
            set
            {
                m_CallString = value;
            }
        }

        // Single ContactItem wrapper.
        internal ContactItem CurrentContactItem
        {
            get
            {
                return m_Contact;
            }
        }

        internal JournalItem CurrentJournalItem
        {
            get
            {
                return m_Journal;
            }
        }

        /// <summary>
        /// Returns the live list, which is null when neither item type is present.
        /// </summary>
        internal List<string> CallStringList
        {
            get { return callStringList; }
        }

        internal List<RibbonDynamicMenuItem> RedialList
        {
            get { return redialList; }
        }
        #endregion

        #region Public Structs

        /// <summary>
        /// One entry of the call-list menu: label is the formatted text, number is the dialled
        /// number, the Unknown resource text, or empty for the placeholder item.
        /// </summary>
        public struct RibbonDynamicMenuItem
        {
            public string label;
            public string number;
            public CommonOutlook.RedailEntry.CallState callstate;
        }

        #endregion
    }
}
