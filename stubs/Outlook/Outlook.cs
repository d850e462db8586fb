// Stand-in for Microsoft.Office.Interop.Outlook: an in-memory Outlook with a contacts folder read from
// contacts.txt beside this assembly, a journal folder, one explorer and its inspectors. Only the members
// the add-in (007-010) and its start-up code use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0, olContactItem = 2, olJournalItem = 4 }
    public enum OlDefaultFolders { olFolderContacts = 10, olFolderJournal = 11 }
    public enum OlUserPropertyType { olText = 1, olNumber = 3 }
    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }

    public delegate void ItemEvents_10_OpenEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_PropertyChangeEventHandler(string Name);
    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void InspectorEvents_10_CloseEventHandler();

    public class Application
    {
        private readonly NameSpace session;
        private readonly Explorer explorer;

        /// <summary>Reads the contacts from contacts.txt beside this assembly.</summary>
        public Application() : this(Path.Combine(Path.GetDirectoryName(new Uri(typeof(Application).Assembly.CodeBase).LocalPath), "contacts.txt")) { }

        public Application(string contactsFile)
        {
            session = new NameSpace(this);
            Inspectors = new Inspectors(this);
            explorer = new Explorer(this);
            if (File.Exists(contactsFile))
            {
                foreach (string line in File.ReadAllLines(contactsFile))
                {
                    if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                    ContactItem c = new ContactItem(this);
                    foreach (string pair in line.Split('|'))
                    {
                        int eq = pair.IndexOf('=');
                        if (eq > 0) c.Fields[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
                    }
                    c.Store();
                }
            }
        }

        /// <summary>True when the host shows windows: Display then opens an inspector window.</summary>
        public bool ShowWindows { get; set; }

        /// <summary>The ribbon an add-in handed over; inspector windows draw it.</summary>
        public IRibbonExtensibility Ribbon { get; set; }

        public Inspectors Inspectors { get; private set; }
        public NameSpace Session { get { return session; } }

        public Explorer ActiveExplorer() { return explorer; }
        /// <summary>
        /// Type is ignored; Outlook accepts only "MAPI".
        /// </summary>
        public NameSpace GetNamespace(string Type) { return session; }

        public object CreateItem(OlItemType ItemType)
        {
            if (ItemType == OlItemType.olContactItem) return new ContactItem(this);
            if (ItemType == OlItemType.olJournalItem) return new JournalItem(this);
            throw new NotSupportedException("The stand-in creates contacts and journal entries only.");
        }
    }

    public class NameSpace
    {
        internal readonly MAPIFolder Contacts, Journal;

        internal NameSpace(Application app)
        {
            Contacts = new MAPIFolder("Contacts");
            Journal = new MAPIFolder("Journal");
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            // Any folder type other than the journal gives the contacts folder, whereas Outlook
            // returns the folder asked for, such as the inbox or calendar.
            return FolderType == OlDefaultFolders.olFolderJournal ? Journal : Contacts;
        }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            foreach (MAPIFolder f in new[] { Contacts, Journal })
                foreach (OutlookItem i in f.Items)
                    if (i.EntryID == EntryIDItem) return i;
            throw new ArgumentException("No item " + EntryIDItem);
        }
    }

    public class MAPIFolder
    {
        internal MAPIFolder(string name) { Name = name; Items = new Items(); }
        public string Name { get; private set; }
        /// <summary>
        /// This is one fixed text for both folders, unlike Outlook, which gives the store's
        /// hexadecimal entry id.
        /// </summary>
        public string StoreID { get { return "STANDIN-STORE"; } }
        public Items Items { get; private set; }
    }

    public class Items : IEnumerable
    {
        private readonly List<object> items = new List<object>();
        public event ItemsEvents_ItemAddEventHandler ItemAdd;
        public event ItemsEvents_ItemChangeEventHandler ItemChange;

        public int Count { get { lock (items) return items.Count; } }
        public object this[object Index] { get { lock (items) return items[(int)Index - 1]; } }

        internal void Added(object item)
        {
            lock (items) items.Add(item);
            if (ItemAdd != null) ItemAdd(item);
        }

        internal void Changed(object item) { if (ItemChange != null) ItemChange(item); }

        public IEnumerator GetEnumerator() { lock (items) return items.ToArray().GetEnumerator(); }
    }

    /// <summary>Common part of contact and journal items: fields, user properties, events.</summary>
    public abstract class OutlookItem
    {
        internal readonly Application App;
        internal readonly Dictionary<string, string> Fields = new Dictionary<string, string>();

        internal OutlookItem(Application app)
        {
            App = app;
            ItemProperties = new ItemProperties(this);
            UserProperties = new UserProperties();
        }

        public string EntryID { get; private set; }
        public ItemProperties ItemProperties { get; private set; }
        public UserProperties UserProperties { get; private set; }
        public Application Application { get { return App; } }

        internal abstract MAPIFolder Folder { get; }
        internal abstract string[] FieldNames { get; }

        public event ItemEvents_10_OpenEventHandler Open;
        public event ItemEvents_10_CloseEventHandler Close;
        public event ItemEvents_10_WriteEventHandler Write;
        public event ItemEvents_10_PropertyChangeEventHandler PropertyChange;

        internal string Get(string name)
        {
            string v;
            lock (Fields) return Fields.TryGetValue(name, out v) ? v : "";
        }

        internal void Set(string name, string value)
        {
            lock (Fields) Fields[name] = value ?? "";
            if (PropertyChange != null) PropertyChange(name);
        }

        internal void Store()
        {
            EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            Folder.Items.Added(this);
        }

        public void Save()
        {
            bool cancel = false;
            if (Write != null) Write(ref cancel);
            if (cancel) return;
            if (EntryID == null) Store(); else Folder.Items.Changed(this);
        }

        /// <summary>Opens the item in an inspector (a window when the host shows windows).</summary>
        public void Display(object Modal = null)
        {
            // Modal is ignored; in Outlook, passing true opens the window modally.
            Inspector insp = App.Inspectors.Find(this) ?? App.Inspectors.Add(this);
            insp.Display();
        }

        internal void RaiseOpen() { bool c = false; if (Open != null) Open(ref c); }
        /// <summary>
        /// A Cancel set by a Close handler is dropped, whereas in Outlook it keeps the item open.
        /// </summary>
        internal void RaiseClose() { bool c = false; if (Close != null) Close(ref c); }
    }

    public class ContactItem : OutlookItem
    {
        /// <summary>The contact fields the stand-in knows; ItemProperties gives null for any other name.</summary>
        public static readonly string[] KnownFields = {
            "FullName", "CompanyName", "BusinessTelephoneNumber", "Business2TelephoneNumber", "CompanyMainTelephoneNumber",
            "HomeTelephoneNumber", "Home2TelephoneNumber", "MobileTelephoneNumber", "CarTelephoneNumber",
            "AssistantTelephoneNumber", "OtherTelephoneNumber", "PrimaryTelephoneNumber", "BusinessFaxNumber" };

        internal ContactItem(Application app) : base(app) { }

        internal override MAPIFolder Folder { get { return App.Session.Contacts; } }
        internal override string[] FieldNames { get { return KnownFields; } }

        public string FullName { get { return Get("FullName"); } set { Set("FullName", value); } }
        public string CompanyName { get { return Get("CompanyName"); } set { Set("CompanyName", value); } }
        public string BusinessTelephoneNumber { get { return Get("BusinessTelephoneNumber"); } set { Set("BusinessTelephoneNumber", value); } }
        public string HomeTelephoneNumber { get { return Get("HomeTelephoneNumber"); } set { Set("HomeTelephoneNumber", value); } }
        public string MobileTelephoneNumber { get { return Get("MobileTelephoneNumber"); } set { Set("MobileTelephoneNumber", value); } }
    }

    public class JournalItem : OutlookItem
    {
        internal JournalItem(Application app) : base(app)
        {
            Links = new Links();
            Start = DateTime.Now;
            Type = "Phone call";
        }

        internal override MAPIFolder Folder { get { return App.Session.Journal; } }
        internal override string[] FieldNames { get { return new[] { "Subject", "Type", "Body", "Companies", "ContactNames" }; } }

        public Links Links { get; private set; }
        public string Subject { get { return Get("Subject"); } set { Set("Subject", value); } }
        public string Type { get { return Get("Type"); } set { Set("Type", value); } }
        public string Body { get { return Get("Body"); } set { Set("Body", value); } }
        public string Companies { get { return Get("Companies"); } set { Set("Companies", value); } }
        public string ContactNames { get { return Get("ContactNames"); } set { Set("ContactNames", value); } }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        /// <summary>In minutes.</summary>
        public int Duration { get; set; }
    }

    public class ItemProperties
    {
        private readonly OutlookItem item;
        internal ItemProperties(OutlookItem item) { this.item = item; }

        public ItemProperty this[object Index]
        {
            get { return Array.IndexOf(item.FieldNames, (string)Index) >= 0 ? new ItemProperty(item, (string)Index) : null; }
        }
    }

    public class ItemProperty
    {
        private readonly OutlookItem item;
        internal ItemProperty(OutlookItem item, string name) { this.item = item; Name = name; }
        public string Name { get; private set; }
        public object Value { get { return item.Get(Name); } set { item.Set(Name, value == null ? "" : value.ToString()); } }
    }

    public class UserProperties : IEnumerable
    {
        private readonly List<UserProperty> props = new List<UserProperty>();

        public int Count { get { return props.Count; } }

        /// <summary>The property of that name, or null.</summary>
        public UserProperty this[object Index]
        {
            get { return Index is int ? props[(int)Index - 1] : Find((string)Index); }
        }

        public UserProperty Find(string Name, object Custom = null)
        {
            lock (props) return props.Find(p => p.Name == Name);
        }

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            UserProperty p = new UserProperty { Name = Name, Type = Type };
            lock (props) props.Add(p);
            return p;
        }

        public IEnumerator GetEnumerator() { lock (props) return props.ToArray().GetEnumerator(); }
    }

    public class UserProperty
    {
        public string Name { get; internal set; }
        public OlUserPropertyType Type { get; internal set; }
        public object Value { get; set; }
    }

    public class Links : IEnumerable
    {
        private readonly List<Link> links = new List<Link>();
        public int Count { get { return links.Count; } }
        public Link this[object Index] { get { return links[(int)Index - 1]; } }

        public Link Add(object Item)
        {
            Link l = new Link(Item);
            links.Add(l);
            return l;
        }

        public IEnumerator GetEnumerator() { return links.GetEnumerator(); }
    }

    public class Link
    {
        internal Link(object item) { Item = item; }
        public object Item { get; private set; }
        public string Name { get { ContactItem c = Item as ContactItem; return c != null ? c.FullName : ""; } }
    }

    public class Selection : IEnumerable
    {
        private readonly List<object> items;
        internal Selection(IEnumerable<object> items) { this.items = new List<object>(items); }
        public int Count { get { return items.Count; } }
        public object this[object Index] { get { return items[(int)Index - 1]; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class Explorer
    {
        private readonly Application app;
        private Selection selection = new Selection(new object[0]);

        internal Explorer(Application app)
        {
            this.app = app;
            CommandBars = new CommandBars();
        }

        public CommandBars CommandBars { get; private set; }
        public Selection Selection { get { return selection; } }
        /// <summary>
        /// This is always the contacts folder, whichever window is shown; Outlook gives the folder
        /// the explorer displays.
        /// </summary>
        public MAPIFolder CurrentFolder { get { return app.Session.Contacts; } }

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        public event ExplorerEvents_10_CloseEventHandler Close;

        /// <summary>What clicking items in the explorer's list does.</summary>
        public void Select(params object[] items)
        {
            selection = new Selection(items);
            if (SelectionChange != null) SelectionChange();
        }

        /// <summary>The explorer window, once Display has made it.</summary>
        public System.Windows.Forms.Form Window { get; private set; }

        public void Display()
        {
            if (Window == null)
            {
                Window = new ExplorerWindow(app, this);
                Window.FormClosed += delegate { if (Close != null) Close(); };
            }
            Window.Show();
        }
    }

    public class Inspectors : IEnumerable
    {
        private readonly Application app;
        private readonly List<Inspector> open = new List<Inspector>();

        internal Inspectors(Application app) { this.app = app; }

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public int Count { get { return open.Count; } }
        public Inspector this[object Index] { get { return open[(int)Index - 1]; } }

        public Inspector Add(object Item)
        {
            Inspector insp = new Inspector(app, (OutlookItem)Item);
            open.Add(insp);
            if (NewInspector != null) NewInspector(insp);
            return insp;
        }

        internal Inspector Find(OutlookItem item) { return open.Find(i => i.CurrentItem == item); }
        internal void Remove(Inspector insp) { open.Remove(insp); }

        public IEnumerator GetEnumerator() { return open.ToArray().GetEnumerator(); }
    }

    public class Inspector
    {
        private readonly Application app;
        private InspectorWindow window;
        private bool opened;

        internal Inspector(Application app, OutlookItem item)
        {
            this.app = app;
            CurrentItem = item;
            CommandBars = new CommandBars();
        }

        public object CurrentItem { get; private set; }
        public CommandBars CommandBars { get; private set; }
        public string Caption { get { ContactItem c = CurrentItem as ContactItem; return c != null ? c.FullName : ((JournalItem)CurrentItem).Subject; } }

        public event InspectorEvents_10_CloseEventHandler Close;

        /// <summary>Opens the item: raises its Open event and, when the host shows windows, shows it.</summary>
        public void Display()
        {
            if (!opened)
            {
                opened = true;
                ((OutlookItem)CurrentItem).RaiseOpen();
            }
            if (app.ShowWindows)
            {
                if (window == null) window = new InspectorWindow(app, this);
                window.Show();
                window.Activate();
            }
        }

        /// <summary>What closing the inspector window does.</summary>
        public void CloseInspector()
        {
            ((OutlookItem)CurrentItem).RaiseClose();
            // Outlook's Inspector.Close takes an OlInspectorClose save mode. This close takes none
            // and never saves the item.
            app.Inspectors.Remove(this);
            if (Close != null) Close();
            if (window != null && !window.IsDisposed) window.Dispose();
            window = null;
        }
    }
}
