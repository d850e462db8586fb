// Stand-in for Microsoft.Office.Core (Office command bars and the ribbon interfaces): plain in-memory
// bars and controls; the stand-in windows draw them as tool strips and fire Click and Change from there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton = 1, msoControlEdit = 2, msoControlDropdown = 3, msoControlComboBox = 4, msoControlPopup = 10 }
    public enum MsoBarPosition { msoBarLeft = 0, msoBarTop = 1, msoBarRight = 2, msoBarBottom = 3, msoBarFloating = 4 }
    public enum MsoButtonStyle { msoButtonAutomatic = 0, msoButtonIcon = 1, msoButtonCaption = 2, msoButtonIconAndCaption = 3 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);
    public delegate void _CommandBarComboBoxEvents_ChangeEventHandler(CommandBarComboBox Ctrl);

    /// <summary>The bars of one window.</summary>
    public class CommandBars : IEnumerable
    {
        private readonly List<CommandBar> bars = new List<CommandBar>();

        /// <summary>Raised when a bar is added, so a window can draw it.</summary>
        public event Action<CommandBar> BarAdded;

        public int Count { get { return bars.Count; } }

        public CommandBar this[object index]
        {
            get
            {
                if (index is int) return bars[(int)index - 1];
                foreach (CommandBar b in bars) if (b.Name == (string)index) return b;
                throw new ArgumentException("No command bar " + index);
            }
        }

        /// <summary>
        /// Position, MenuBar and Temporary are ignored, so the bar's Position stays msoBarLeft
        /// until it is set. Office places a new bar where Position asks.
        /// </summary>
        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            CommandBar bar = new CommandBar(Name as string ?? "Custom " + (bars.Count + 1));
            bars.Add(bar);
            if (BarAdded != null) BarAdded(bar);
            return bar;
        }

        public IEnumerator GetEnumerator() { return bars.GetEnumerator(); }
    }

    public class CommandBar
    {
        internal CommandBar(string name)
        {
            Name = name;
            NameLocal = name;
            Controls = new CommandBarControls(OnChanged);
        }

        private bool visible;
        public string Name { get; set; }
        public string NameLocal { get; set; }
        public MsoBarPosition Position { get; set; }
        public CommandBarControls Controls { get; private set; }
        public bool Visible { get { return visible; } set { visible = value; OnChanged(); } }

        /// <summary>Raised on every change of the bar or one of its controls.</summary>
        public event EventHandler Changed;

        internal void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }

        /// <summary>
        /// The bar stays in its CommandBars, only emptied and hidden, unlike Office, which takes a
        /// deleted bar out of the collection.
        /// </summary>
        public void Delete() { Controls.Clear(); Visible = false; }
    }

    public class CommandBarControls : IEnumerable
    {
        private readonly System.Action changed;
        private readonly List<CommandBarControl> controls = new List<CommandBarControl>();

        internal CommandBarControls(System.Action changed) { this.changed = changed; }

        public int Count { get { return controls.Count; } }
        public CommandBarControl this[object index] { get { return controls[(int)index - 1]; } }

        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarControl c;
            // Type must be a boxed MsoControlType or int here. Id, Parameter and Before are
            // ignored, so controls are always appended. Office takes a missing Type as a button
            // and inserts the control before the Before control.
            switch ((MsoControlType)Type)
            {
                case MsoControlType.msoControlComboBox:
                case MsoControlType.msoControlEdit:
                case MsoControlType.msoControlDropdown:
                    c = new CommandBarComboBox(); break;
                case MsoControlType.msoControlPopup:
                    c = new CommandBarPopup(); break;
                default:
                    c = new CommandBarButton(); break;
            }
            c.Owner = this;
            controls.Add(c);
            changed();
            return c;
        }

        internal void Remove(CommandBarControl c) { controls.Remove(c); changed(); }
        internal void OnChanged() { changed(); }
        internal void Clear() { controls.Clear(); }

        public IEnumerator GetEnumerator() { return controls.ToArray().GetEnumerator(); }
    }

    public abstract class CommandBarControl
    {
        private bool enabled = true, visible = true;
        private string caption = "";
        internal CommandBarControls Owner;

        public bool Enabled { get { return enabled; } set { enabled = value; Changed(); } }
        public bool Visible { get { return visible; } set { visible = value; Changed(); } }
        public string Caption { get { return caption; } set { caption = value ?? ""; Changed(); } }
        public string Tag { get; set; }
        public string TooltipText { get; set; }
        public bool BeginGroup { get; set; }

        public void Delete(object Temporary)
        {
            if (Owner != null) Owner.Remove(this);
        }

        protected void Changed() { if (Owner != null) Owner.OnChanged(); }
    }

    public class CommandBarButton : CommandBarControl
    {
        private System.Drawing.Image picture;
        public MsoButtonStyle Style { get; set; }
        /// <summary>The button's icon (a picture object in Office).</summary>
        public System.Drawing.Image Picture { get { return picture; } set { picture = value; Changed(); } }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>What a click on the drawn button does.</summary>
        public void Execute()
        {
            bool cancel = false;
            if (Enabled && Click != null) Click(this, ref cancel);
        }
    }

    public class CommandBarComboBox : CommandBarControl
    {
        private readonly List<string> items = new List<string>();
        private int listIndex;
        private string text = "";

        public int Width { get; set; }
        public int ListCount { get { return items.Count; } }
        /// <summary>1-based, 0 when the text is none of the entries.</summary>
        public int ListIndex
        {
            get { return listIndex; }
            set { listIndex = value; text = value > 0 ? items[value - 1] : text; Changed(); }
        }
        public string Text
        {
            get { return text; }
            set { text = value ?? ""; listIndex = items.IndexOf(text) + 1; Changed(); }
        }
        public string get_List(int index) { return items[index - 1]; }
        public IList<string> Items { get { return items.AsReadOnly(); } }

        public void AddItem(string Text, object Index)
        {
            if (Index is int) items.Insert((int)Index - 1, Text); else items.Add(Text);
            Changed();
        }
        public void AddItem(string Text) { AddItem(Text, Type.Missing); }

        public void RemoveItem(int Index)
        {
            items.RemoveAt(Index - 1);
            if (listIndex > items.Count) listIndex = 0;
            Changed();
        }

        public void Clear() { items.Clear(); listIndex = 0; Changed(); }

        public event _CommandBarComboBoxEvents_ChangeEventHandler Change;

        /// <summary>What the user choosing an entry or typing a text and pressing Enter does.</summary>
        public void UserChange(string newText)
        {
            Text = newText;
            if (Change != null) Change(this);
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarPopup() { Controls = new CommandBarControls(Changed); }
        public CommandBarControls Controls { get; private set; }
    }

    // Ribbon (Office 2007): the add-in hands an IRibbonExtensibility to the host, the host calls
    // GetCustomUI for the ribbon XML and the callbacks named there with an IRibbonControl.
    [ComVisible(true), Guid("000C0396-0000-0000-C000-000000000046")]
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }
}
