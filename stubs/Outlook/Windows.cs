// Stand-in for Outlook's windows: the explorer (a list of the contacts and journal entries) and the
// inspectors (an item's fields), each drawing its command bars as tool strips and, in inspectors, an
// add-in's ribbon as a tool strip whose items call the ribbon callbacks by name.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    internal class ExplorerWindow : Form
    {
        private readonly ListBox contacts = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly ListBox journal = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly Application app;

        public ExplorerWindow(Application app, Explorer explorer)
        {
            this.app = app;
            Text = "Outlook (stand-in)";
            Size = new Size(760, 480);
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add("Contacts"); tabs.TabPages[0].Controls.Add(contacts);
            tabs.TabPages.Add("Journal"); tabs.TabPages[1].Controls.Add(journal);
            Controls.Add(tabs);
            ToolStripPanel bars = new ToolStripPanel { Dock = DockStyle.Top };
            Controls.Add(bars);
            foreach (CommandBar bar in explorer.CommandBars) bars.Join(new CommandBarStrip(bar), bars.Rows.Length);
            explorer.CommandBars.BarAdded += b => Ui(() => bars.Join(new CommandBarStrip(b), bars.Rows.Length));

            contacts.SelectedIndexChanged += delegate { if (contacts.SelectedItem != null) explorer.Select(((Entry)contacts.SelectedItem).Item); };
            contacts.DoubleClick += delegate { if (contacts.SelectedItem != null) ((Entry)contacts.SelectedItem).Item.Display(); };
            journal.DoubleClick += delegate { if (journal.SelectedItem != null) ((Entry)journal.SelectedItem).Item.Display(); };
            foreach (MAPIFolder f in new[] { app.Session.Contacts, app.Session.Journal })
            {
                f.Items.ItemAdd += i => Ui(Fill);
                f.Items.ItemChange += i => Ui(Fill);
            }
            Fill();
        }

        private void Ui(MethodInvoker m)
        {
            if (IsHandleCreated && InvokeRequired) BeginInvoke(m); else m();
        }

        private void Fill()
        {
            Fill(contacts, app.Session.Contacts, i => ((ContactItem)i).FullName + "  (" + ((ContactItem)i).CompanyName + ")");
            Fill(journal, app.Session.Journal, i => ((JournalItem)i).Start.ToString("g") + "  " + ((JournalItem)i).Subject + "  " + ((JournalItem)i).Duration + " min");
        }

        private static void Fill(ListBox list, MAPIFolder folder, Func<OutlookItem, string> text)
        {
            int sel = list.SelectedIndex;
            list.BeginUpdate();
            list.Items.Clear();
            foreach (OutlookItem i in folder.Items) list.Items.Add(new Entry { Item = i, Text = text(i) });
            list.EndUpdate();
            if (sel < list.Items.Count && sel >= 0) list.SelectedIndex = sel;
        }

        private class Entry
        {
            public OutlookItem Item; public string Text;
            public override string ToString() { return Text; }
        }
    }

    internal class InspectorWindow : Form
    {
        private readonly Inspector inspector;
        private readonly Dictionary<string, TextBox> boxes = new Dictionary<string, TextBox>();

        public InspectorWindow(Application app, Inspector inspector)
        {
            this.inspector = inspector;
            OutlookItem item = (OutlookItem)inspector.CurrentItem;
            Text = (item is ContactItem ? "Contact - " : "Journal Entry - ") + inspector.Caption;
            Size = new Size(760, 520);

            TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            foreach (string name in item.FieldNames)
            {
                TextBox box = new TextBox { Text = item.Get(name), Dock = DockStyle.Fill, Multiline = name == "Body", Height = name == "Body" ? 60 : 20 };
                string field = name;
                box.Leave += delegate { if (box.Text != item.Get(field)) item.ItemProperties[field].Value = box.Text; };
                boxes[name] = box;
                fields.Controls.Add(new Label { Text = name, AutoSize = true, Anchor = AnchorStyles.Left });
                fields.Controls.Add(box);
            }
            foreach (UserProperty p in item.UserProperties)
            {
                fields.Controls.Add(new Label { Text = p.Name, AutoSize = true });
                fields.Controls.Add(new Label { Text = Convert.ToString(p.Value), AutoSize = true });
            }
            JournalItem j = item as JournalItem;
            if (j != null)
            {
                List<string> names = new List<string>();
                foreach (Link l in j.Links) names.Add(l.Name);
                fields.Controls.Add(new Label { Text = "Start / Duration / Contacts", AutoSize = true });
                fields.Controls.Add(new Label { Text = j.Start.ToString("g") + " / " + j.Duration + " min / " + string.Join(", ", names.ToArray()), AutoSize = true });
            }
            Controls.Add(fields);

            // one strip a row, top down: Save & Close, the item's command bars, the ribbon
            List<ToolStrip> strips = new List<ToolStrip>();
            ToolStrip main = new ToolStrip();
            main.Items.Add("Save && Close", null, delegate { foreach (Control c in fields.Controls) if (c is TextBox) c.Focus(); Validate(); item.Save(); Close(); });
            strips.Add(main);
            foreach (CommandBar bar in inspector.CommandBars) strips.Add(new CommandBarStrip(bar));
            if (app.Ribbon != null)
            {
                RibbonStrip ribbon = RibbonStrip.Create(app, inspector);
                if (ribbon != null) strips.Add(ribbon);
            }
            for (int i = strips.Count - 1; i >= 0; i--)
            {
                strips[i].Dock = DockStyle.Top;
                Controls.Add(strips[i]);
            }
            FormClosed += delegate { inspector.CloseInspector(); };
        }
    }

    /// <summary>Draws one command bar; its buttons fire Click, its combo boxes Change.</summary>
    internal class CommandBarStrip : ToolStrip
    {
        private readonly CommandBar bar;
        private readonly Dictionary<CommandBarControl, ToolStripItem> items = new Dictionary<CommandBarControl, ToolStripItem>();
        private bool syncing;

        public CommandBarStrip(CommandBar bar)
        {
            this.bar = bar;
            Items.Add(new ToolStripLabel(bar.Name) { Font = new Font(Font, FontStyle.Bold) });
            bar.Changed += delegate { if (IsHandleCreated && InvokeRequired) BeginInvoke(new MethodInvoker(Sync)); else Sync(); };
            Sync();
        }

        private void Sync()
        {
            if (IsDisposed) return;
            syncing = true;
            Visible = bar.Visible;
            List<CommandBarControl> now = new List<CommandBarControl>();
            foreach (CommandBarControl c in bar.Controls)
            {
                now.Add(c);
                ToolStripItem ti;
                if (!items.TryGetValue(c, out ti)) { ti = Make(c); items[c] = ti; Items.Add(ti); }
                ti.Enabled = c.Enabled;
                ti.Available = c.Visible;
                ti.ToolTipText = c.TooltipText;
                if (!(c is CommandBarComboBox)) ti.Text = c.Caption;
                CommandBarButton b = c as CommandBarButton;
                // Any style other than msoButtonIcon draws both image and text here, unlike
                // Office, where msoButtonCaption shows the caption alone.
                if (b != null) { ti.Image = b.Picture; ti.DisplayStyle = b.Picture != null && b.Style == MsoButtonStyle.msoButtonIcon ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText; }
                CommandBarComboBox cb = c as CommandBarComboBox;
                if (cb != null)
                {
                    ToolStripComboBox box = (ToolStripComboBox)ti;
                    if (!SameItems(box, cb)) { box.Items.Clear(); foreach (string s in cb.Items) box.Items.Add(s); }
                    if (box.Text != cb.Text) box.Text = cb.Text;
                }
                CommandBarPopup p = c as CommandBarPopup;
                if (p != null)
                {
                    ToolStripDropDownButton dd = (ToolStripDropDownButton)ti;
                    dd.DropDownItems.Clear();
                    foreach (CommandBarControl sub in p.Controls)
                    {
                        CommandBarButton sb = sub as CommandBarButton;
                        // Only visible buttons are drawn inside a popup, and nested popups and
                        // other controls are dropped, while Office shows a nested popup as a
                        // submenu.
                        if (sb == null || !sb.Visible) continue;
                        ToolStripItem si = dd.DropDownItems.Add(sb.Caption, sb.Picture, delegate { sb.Execute(); });
                        si.Enabled = sb.Enabled;
                    }
                }
            }
            foreach (CommandBarControl gone in new List<CommandBarControl>(items.Keys))
                if (!now.Contains(gone)) { Items.Remove(items[gone]); items.Remove(gone); }
            syncing = false;
        }

        private static bool SameItems(ToolStripComboBox box, CommandBarComboBox cb)
        {
            if (box.Items.Count != cb.ListCount) return false;
            for (int i = 0; i < cb.ListCount; i++) if ((string)box.Items[i] != cb.Items[i]) return false;
            return true;
        }

        private ToolStripItem Make(CommandBarControl c)
        {
            CommandBarComboBox cb = c as CommandBarComboBox;
            if (cb != null)
            {
                ToolStripComboBox box = new ToolStripComboBox { AutoSize = false, Width = cb.Width > 0 ? cb.Width : 260 };
                box.SelectedIndexChanged += delegate { if (!syncing && box.SelectedIndex >= 0) cb.UserChange((string)box.SelectedItem); };
                box.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { e.SuppressKeyPress = true; cb.UserChange(box.Text); } };
                return box;
            }
            if (c is CommandBarPopup) return new ToolStripDropDownButton();
            CommandBarButton b = (CommandBarButton)c;
            ToolStripButton tb = new ToolStripButton();
            tb.Click += delegate { b.Execute(); };
            return tb;
        }
    }

    /// <summary>Draws an add-in's ribbon XML for one inspector and calls its callbacks by name.</summary>
    internal class RibbonStrip : ToolStrip, IRibbonControl
    {
        private static readonly List<RibbonStrip> open = new List<RibbonStrip>();
        private static RibbonUI ribbonUI;
        private readonly object ribbon;
        private readonly Inspector inspector;
        private readonly Dictionary<string, KeyValuePair<XmlElement, ToolStripItem>> controls = new Dictionary<string, KeyValuePair<XmlElement, ToolStripItem>>();
        private bool syncing;

        public static RibbonStrip Create(Application app, Inspector inspector)
        {
            // GetCustomUI is asked again for each inspector opened here, whereas Outlook asks once
            // for each ribbon ID, the first time an inspector of that kind needs it.
            string id = inspector.CurrentItem is ContactItem ? "Microsoft.Outlook.Contact" : "Microsoft.Outlook.Journal";
            string xml = app.Ribbon.GetCustomUI(id);
            if (string.IsNullOrEmpty(xml)) return null;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            if (ribbonUI == null)
            {
                ribbonUI = new RibbonUI();
                string onLoad = doc.DocumentElement.GetAttribute("onLoad");
                if (onLoad != "") Call(app.Ribbon, onLoad, ribbonUI);
            }
            return new RibbonStrip(app.Ribbon, inspector, doc);
        }

        private RibbonStrip(object ribbon, Inspector inspector, XmlDocument doc)
        {
            this.ribbon = ribbon;
            this.inspector = inspector;
            // Only group elements are read, wherever they sit, so tabs are not drawn, and a
            // group's visible, getVisible or idMso attributes have no effect, unlike Office.
            foreach (XmlElement group in doc.GetElementsByTagName("group", doc.DocumentElement.NamespaceURI))
            {
                Items.Add(new ToolStripLabel(group.GetAttribute("label")) { Font = new Font(Font, FontStyle.Bold) });
                controls[group.GetAttribute("id")] = new KeyValuePair<XmlElement, ToolStripItem>(group, null);
                foreach (XmlNode n in group.ChildNodes)
                {
                    XmlElement e = n as XmlElement;
                    if (e == null) continue;
                    ToolStripItem ti = Make(e);
                    Items.Add(ti);
                    controls[e.GetAttribute("id")] = new KeyValuePair<XmlElement, ToolStripItem>(e, ti);
                    Sync(e, ti);
                }
            }
            lock (open) open.Add(this);
            Disposed += delegate { lock (open) open.Remove(this); };
        }

        private string currentId;
        string IRibbonControl.Id { get { return currentId; } }
        object IRibbonControl.Context { get { return inspector; } }
        string IRibbonControl.Tag { get { return currentTag; } }
        private string currentTag;

        private object Callback(XmlElement e, string attribute, params object[] more)
        {
            string name = e.GetAttribute(attribute);
            if (name == "") return null;
            currentId = e.GetAttribute("id");
            currentTag = e.GetAttribute("tag");
            object[] args = new object[more.Length + 1];
            args[0] = this;
            more.CopyTo(args, 1);
            return Call(ribbon, name, args);
        }

        private static object Call(object target, string name, params object[] args)
        {
            // Callbacks are found by exact, case-sensitive name among public instance methods,
            // whereas Office binds them by name through IDispatch, which ignores case.
            MethodInfo m = target.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance);
            return m.Invoke(target, args);
        }

        private ToolStripItem Make(XmlElement e)
        {
            switch (e.LocalName)
            {
                case "comboBox":
                    ToolStripComboBox box = new ToolStripComboBox { AutoSize = false, Width = 260 };
                    box.SelectedIndexChanged += delegate { if (!syncing) Callback(e, "onChange", box.Text); };
                    box.KeyDown += (s, a) => { if (a.KeyCode == Keys.Enter) { a.SuppressKeyPress = true; Callback(e, "onChange", box.Text); } };
                    return box;
                case "dynamicMenu":
                    ToolStripDropDownButton dd = new ToolStripDropDownButton();
                    // Content is fetched again on every opening, as Office does only with
                    // invalidateContentOnDrop set to true; otherwise Office keeps the content
                    // until the control is invalidated.
                    dd.DropDownOpening += delegate { FillMenu(e, dd); };
                    dd.DropDownItems.Add("...");
                    return dd;
                // Any other element, such as a toggleButton or checkBox, becomes a plain button
                // whose onAction gets only the control, unlike Office, which also passes the
                // pressed state for those.
                default:
                    ToolStripButton b = new ToolStripButton();
                    b.Click += delegate { Callback(e, "onAction"); };
                    return b;
            }
        }

        private void FillMenu(XmlElement e, ToolStripDropDownButton dd)
        {
            dd.DropDownItems.Clear();
            XmlDocument menu = new XmlDocument();
            menu.LoadXml((string)Callback(e, "getContent"));
            // Only button elements of the dynamic content are drawn, and their getLabel and
            // getEnabled callbacks are not called, unlike Office, which draws separators and other
            // controls and calls those callbacks.
            foreach (XmlElement item in menu.GetElementsByTagName("button", menu.DocumentElement.NamespaceURI))
            {
                XmlElement button = item;
                Image img = button.GetAttribute("getImage") != "" ? Callback(button, "getImage") as Image : null;
                ToolStripItem ti = dd.DropDownItems.Add(button.GetAttribute("label"), img, delegate { Callback(button, "onAction"); });
                ti.Enabled = button.GetAttribute("enabled") != "false";
            }
        }

        private void Sync(XmlElement e, ToolStripItem ti)
        {
            if (ti == null) return;
            syncing = true;
            object label = e.GetAttribute("getLabel") != "" ? Callback(e, "getLabel") : e.GetAttribute("label");
            // Only getEnabled is honoured, so a static enabled="false" leaves the item enabled;
            // visible, getVisible and the image attributes have no effect, and a comboBox's label
            // is not drawn, unlike Office.
            object enabled = e.GetAttribute("getEnabled") != "" ? Callback(e, "getEnabled") : true;
            ti.Enabled = (bool)enabled;
            ToolStripComboBox box = ti as ToolStripComboBox;
            if (box != null)
            {
                box.Items.Clear();
                if (e.GetAttribute("getItemCount") != "")
                {
                    int count = (int)Callback(e, "getItemCount");
                    for (int i = 0; i < count; i++) box.Items.Add((string)Callback(e, "getItemLabel", i));
                }
                if (e.GetAttribute("getText") != "") box.Text = (string)Callback(e, "getText");
            }
            else ti.Text = (string)label;
            syncing = false;
        }

        internal void Invalidate(string id)
        {
            if (IsDisposed) return;
            if (InvokeRequired) { BeginInvoke(new MethodInvoker(() => Invalidate(id))); return; }
            foreach (KeyValuePair<string, KeyValuePair<XmlElement, ToolStripItem>> c in controls)
            {
                if (id != null && c.Key != id) continue;
                if (c.Value.Value == null)
                {
                    // a group: everything in it
                    foreach (XmlNode n in c.Value.Key.ChildNodes)
                        if (n is XmlElement) Invalidate(((XmlElement)n).GetAttribute("id"));
                }
                else Sync(c.Value.Key, c.Value.Value);
            }
        }

        private class RibbonUI : IRibbonUI
        {
            public void Invalidate() { InvalidateControl(null); }
            public void InvalidateControl(string ControlID)
            {
                RibbonStrip[] strips;
                lock (open) strips = open.ToArray();
                foreach (RibbonStrip s in strips) s.Invalidate(ControlID);
            }
        }
    }
}
