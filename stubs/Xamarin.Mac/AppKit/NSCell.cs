// Headless stand-in for Xamarin.Mac's AppKit cell family (NSCell, NSActionCell, NSButtonCell, NSTextFieldCell,
// NSPopUpButtonCell...): a cell holds a control's value, title, state and flags; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSCellStateValue : long
    {
        Mixed = -1,
        Off = 0,
        On = 1,
    }

    public enum NSTextAlignment : ulong
    {
        Left = 0,
        Right = 1,
        Center = 2,
        Justified = 3,
        Natural = 4,
    }

    public enum NSButtonType : ulong
    {
        MomentaryLightButton = 0,
        PushOnPushOff = 1,
        Toggle = 2,
        Switch = 3,
        Radio = 4,
        MomentaryChange = 5,
        OnOff = 6,
        MomentaryPushIn = 7,
    }

    public enum NSBezelStyle : ulong
    {
        Rounded = 1,
        RegularSquare = 2,
        ShadowlessSquare = 6,
        SmallSquare = 10,
        Recessed = 13,
        Inline = 15,
    }

    public enum NSCellImagePosition : ulong
    {
        NoImage = 0,
        ImageOnly = 1,
        ImageLeft = 2,
        ImageRight = 3,
        ImageBelow = 4,
        ImageAbove = 5,
        ImageOverlaps = 6,
    }

    public enum NSLineBreakMode : ulong
    {
        ByWordWrapping = 0,
        CharWrapping = 1,
        Clipping = 2,
        TruncatingHead = 3,
        TruncatingTail = 4,
        TruncatingMiddle = 5,
    }

    [Register("NSCell", true)]
    public partial class NSCell : NSObject
    {
        NSObject objectValue;
        string text = string.Empty;
        NSAttributedString attributed;

        public NSCell()
        {
        }

        public NSCell(string aString)
        {
            text = aString ?? string.Empty;
        }

        protected NSCell(IntPtr handle) : base(handle)
        {
        }

        protected NSCell(NSObjectFlag t) : base(t)
        {
        }

        [Export("initWithCoder:")]
        public NSCell(NSCoder coder) : base(coder)
        {
        }

        public virtual NSView ControlView { get; set; }

        public virtual NSFormatter Formatter { get; set; }

        /// <summary>The value as a string (the formatter's text when there is one).</summary>
        public virtual string StringValue
        {
            get
            {
                if (Formatter != null && objectValue != null)
                {
                    return Formatter.StringFor(objectValue) ?? string.Empty;
                }
                return attributed?.Value ?? text;
            }
            set
            {
                attributed = null;
                text = value ?? string.Empty;
                if (Formatter != null && Formatter.GetObjectValue(out var obj, text, out _))
                {
                    objectValue = obj;
                }
                else
                {
                    objectValue = new NSString(text);
                }
            }
        }

        public virtual NSObject ObjectValue
        {
            get => objectValue ?? new NSString(text);
            set
            {
                attributed = value as NSAttributedString;
                objectValue = value;
                text = value == null ? string.Empty : Formatter?.StringFor(value) ?? (value as NSAttributedString)?.Value ?? value.ToString();
            }
        }

        public virtual NSAttributedString AttributedStringValue
        {
            get => attributed ?? new NSAttributedString(StringValue);
            set
            {
                attributed = value;
                text = value?.Value ?? string.Empty;
                objectValue = value;
            }
        }

        public virtual int IntValue
        {
            get => (int)ParseNumber();
            set => StringValue = value.ToString(CultureInfo.InvariantCulture);
        }

        public virtual nint IntegerValue
        {
            get => (nint)(long)ParseNumber();
            set => StringValue = ((long)value).ToString(CultureInfo.InvariantCulture);
        }

        public virtual double DoubleValue
        {
            get => ParseNumber();
            set => StringValue = value.ToString(CultureInfo.InvariantCulture);
        }

        public virtual float FloatValue
        {
            get => (float)ParseNumber();
            set => StringValue = value.ToString(CultureInfo.InvariantCulture);
        }

        double ParseNumber()
        {
            if (objectValue is NSNumber n)
            {
                return n.DoubleValue;
            }
            var s = StringValue.Trim();
            var end = 0;
            while (end < s.Length && (char.IsDigit(s[end]) || s[end] == '.' || (end == 0 && (s[end] == '-' || s[end] == '+'))))
            {
                end++;
            }
            return double.TryParse(s.Substring(0, end), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
        }

        /// <summary>For text cells the title is the string value.</summary>
        public virtual string Title
        {
            get => StringValue;
            set => StringValue = value;
        }

        public virtual NSCellStateValue State { get; set; }

        public virtual bool Enabled { get; set; } = true;

        public virtual bool Editable { get; set; }

        public virtual bool Selectable { get; set; }

        public virtual bool Highlighted { get; set; }

        public virtual bool Bordered { get; set; }

        public virtual bool Bezeled { get; set; }

        public virtual bool Scrollable { get; set; }

        public virtual bool Wraps { get; set; }

        public virtual NSFont Font { get; set; } = NSFont.SystemFontOfSize(0);

        public virtual NSImage Image { get; set; }

        public virtual NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;

        public virtual NSLineBreakMode LineBreakMode { get; set; }

        public virtual nint Tag { get; set; }

        public virtual string Identifier { get; set; }

        public virtual NSMenu Menu { get; set; }

        public virtual NSObject RepresentedObject { get; set; }

        public virtual bool AllowsMixedState { get; set; }

        public virtual CGSize CellSize => new CGSize(StringValue.Length * 7 + 8, 22);

        [Export("drawWithFrame:inView:")]
        public virtual void DrawWithFrame(CGRect cellFrame, NSView inView)
        {
        }

        [Export("drawInteriorWithFrame:inView:")]
        public virtual void DrawInteriorWithFrame(CGRect cellFrame, NSView inView)
        {
        }

        public virtual void SetNextState()
        {
            State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
        }

        internal override void NibApply(XElement e)
        {
            var title = NibAttr(e, "title");
            if (title != null)
            {
                Title = title;
            }
            // Only what the element says: a control's own attributes are applied again to the cell it holds.
            if (NibAttr(e, "enabled") != null)
            {
                Enabled = !NibNo(e, "enabled");
            }
            if (NibAttr(e, "editable") != null)
            {
                Editable = NibYes(e, "editable");
            }
            if (NibAttr(e, "selectable") != null)
            {
                Selectable = NibYes(e, "selectable");
            }
            switch (NibAttr(e, "state"))
            {
                case "on":
                    State = NSCellStateValue.On;
                    break;
                case "off":
                    State = NSCellStateValue.Off;
                    break;
                case "mixed":
                    State = NSCellStateValue.Mixed;
                    break;
            }
            if (long.TryParse(NibAttr(e, "tag"), out var tag))
            {
                Tag = (nint)tag;
            }
            Identifier = NibAttr(e, "identifier") ?? Identifier;
        }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (key == "menu" && child is NSMenu m)
            {
                Menu = m;
            }
            else if (key == "formatter" && child is NSFormatter f)
            {
                Formatter = f;
            }
        }
    }

    [Register("NSActionCell", true)]
    public partial class NSActionCell : NSCell
    {
        public NSActionCell()
        {
        }

        protected NSActionCell(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSActionCell(NSCoder coder) : base(coder)
        {
        }

        public virtual NSObject Target { get; set; }

        public virtual Selector Action { get; set; }

        internal override void NibConnectAction(NSObject target, Selector action)
        {
            Target = target;
            Action = action;
        }
    }

    [Register("NSButtonCell", true)]
    public partial class NSButtonCell : NSActionCell
    {
        string title = string.Empty;

        public NSButtonCell()
        {
        }

        public NSButtonCell(string title)
        {
            this.title = title ?? string.Empty;
        }

        protected NSButtonCell(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSButtonCell(NSCoder coder) : base(coder)
        {
        }

        public override string Title
        {
            get => title;
            set => title = value ?? string.Empty;
        }

        public virtual string AlternateTitle { get; set; } = string.Empty;

        public virtual NSAttributedString AttributedTitle
        {
            get => new NSAttributedString(title);
            set => title = value?.Value ?? string.Empty;
        }

        public virtual NSImage AlternateImage { get; set; }

        public virtual NSCellImagePosition ImagePosition { get; set; }

        public virtual NSBezelStyle BezelStyle { get; set; }

        public virtual NSButtonType ButtonType { get; private set; } = NSButtonType.MomentaryPushIn;

        public virtual NSColor BackgroundColor { get; set; }

        public virtual string KeyEquivalent { get; set; } = string.Empty;

        public virtual bool ShowsBorderOnlyWhileMouseInside { get; set; }

        /// <summary>Checkboxes and radio buttons change their state when clicked.</summary>
        internal bool Toggles => ButtonType == NSButtonType.Switch || ButtonType == NSButtonType.Radio
            || ButtonType == NSButtonType.PushOnPushOff || ButtonType == NSButtonType.Toggle || ButtonType == NSButtonType.OnOff;

        public virtual void SetButtonType(NSButtonType aType)
        {
            ButtonType = aType;
        }

        [Export("drawTitle:withFrame:inView:")]
        public virtual CGRect DrawTitle(NSAttributedString title, CGRect frame, NSView controlView) => frame;

        [Export("drawImage:withFrame:inView:")]
        public virtual void DrawImage(NSImage image, CGRect frame, NSView controlView)
        {
        }

        [Export("drawBezelWithFrame:inView:")]
        public virtual void DrawBezelWithFrame(CGRect frame, NSView controlView)
        {
        }

        internal override void NibApply(XElement e)
        {
            base.NibApply(e);
            AlternateTitle = NibAttr(e, "alternateTitle") ?? AlternateTitle;
            switch (NibAttr(e, "type") ?? NibAttr(e, "buttonType"))
            {
                case "check":
                case "switch":
                    SetButtonType(NSButtonType.Switch);
                    break;
                case "radio":
                    SetButtonType(NSButtonType.Radio);
                    break;
                case "pushOnPushOff":
                    SetButtonType(NSButtonType.PushOnPushOff);
                    break;
                case "toggle":
                    SetButtonType(NSButtonType.Toggle);
                    break;
                case "onOff":
                    SetButtonType(NSButtonType.OnOff);
                    break;
            }
        }
    }

    [Register("NSMenuItemCell", true)]
    public partial class NSMenuItemCell : NSButtonCell
    {
        public NSMenuItemCell()
        {
        }

        protected NSMenuItemCell(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSMenuItemCell(NSCoder coder) : base(coder)
        {
        }

        public virtual NSMenuItem MenuItem { get; set; }
    }

    [Register("NSPopUpButtonCell", true)]
    public partial class NSPopUpButtonCell : NSMenuItemCell
    {
        nint selected = -1;

        public NSPopUpButtonCell()
        {
            base.Menu = new NSMenu();
        }

        public NSPopUpButtonCell(string stringValue, bool pullDown) : this()
        {
            PullsDown = pullDown;
        }

        protected NSPopUpButtonCell(IntPtr handle) : base(handle)
        {
            base.Menu = new NSMenu();
        }

        [Export("initWithCoder:")]
        public NSPopUpButtonCell(NSCoder coder) : base(coder)
        {
            base.Menu = new NSMenu();
        }

        public override NSMenu Menu
        {
            get => base.Menu;
            set
            {
                base.Menu = value ?? new NSMenu();
                selected = base.Menu.Count > 0 ? 0 : -1;
            }
        }

        public virtual bool PullsDown { get; set; }

        public virtual bool AutoEnablesItems { get; set; } = true;

        public virtual nint Count => Menu.Count;

        public virtual NSMenuItem[] Items => Menu.ItemArray();

        public virtual string[] ItemTitles => Menu.ItemArray().Select(i => i.Title).ToArray();

        public virtual nint SelectedItemIndex => selected >= 0 && selected < Menu.Count ? selected : (nint)(-1);

        public virtual nint IndexOfSelectedItem => SelectedItemIndex;

        public virtual NSMenuItem SelectedItem => SelectedItemIndex >= 0 ? Menu.ItemAt(SelectedItemIndex) : null;

        public virtual string TitleOfSelectedItem => SelectedItem?.Title;

        public override string Title
        {
            get => PullsDown ? (Menu.Count > 0 ? Menu.ItemAt(0).Title : string.Empty) : TitleOfSelectedItem ?? string.Empty;
            set => SelectItem(value);
        }

        public override string StringValue
        {
            get => TitleOfSelectedItem ?? string.Empty;
            set => SelectItem(value);
        }

        public virtual NSMenuItem LastItem => Menu.Count > 0 ? Menu.ItemAt(Menu.Count - 1) : null;

        public virtual void AddItem(string title)
        {
            Menu.RemoveItems(title);
            Menu.AddItem(new NSMenuItem(title));
            if (selected < 0)
            {
                selected = 0;
            }
        }

        public virtual void AddItems(string[] itemTitles)
        {
            foreach (var t in itemTitles)
            {
                AddItem(t);
            }
        }

        public virtual void InsertItem(string title, nint index)
        {
            Menu.RemoveItems(title);
            Menu.InsertItem(new NSMenuItem(title), index);
            if (selected < 0)
            {
                selected = 0;
            }
            else if (index <= selected)
            {
                selected++;
            }
        }

        public virtual void RemoveItem(nint index)
        {
            Menu.RemoveItemAt(index);
            if (selected >= Menu.Count)
            {
                selected = Menu.Count - 1;
            }
        }

        public virtual void RemoveItem(string title)
        {
            var i = Menu.IndexOf(title);
            if (i >= 0)
            {
                RemoveItem(i);
            }
        }

        public virtual void RemoveAllItems()
        {
            Menu.RemoveAllItems();
            selected = -1;
        }

        public virtual NSMenuItem ItemAt(nint index) => index >= 0 && index < Menu.Count ? Menu.ItemAt(index) : null;

        public virtual NSMenuItem ItemWithTitle(string title) => Menu.ItemWithTitle(title);

        public virtual nint IndexOfItem(NSMenuItem item) => Menu.IndexOf(item);

        public virtual nint IndexOfItem(string title) => Menu.IndexOf(title);

        public virtual nint IndexOfItemWithTag(nint tag) => Menu.IndexOfItemWithTag(tag);

        public virtual void SelectItemAt(nint index)
        {
            selected = index >= 0 && index < Menu.Count ? index : -1;
            UpdateStates();
        }

        public virtual void SelectItem(NSMenuItem item) => SelectItemAt(item == null ? -1 : Menu.IndexOf(item));

        public virtual void SelectItem(string title) => SelectItemAt(Menu.IndexOf(title));

        public virtual bool SelectItemWithTag(nint tag)
        {
            var i = Menu.IndexOfItemWithTag(tag);
            if (i >= 0)
            {
                SelectItemAt(i);
            }
            return i >= 0;
        }

        public virtual nint SelectedTag => SelectedItem?.Tag ?? -1;

        void UpdateStates()
        {
            if (PullsDown)
            {
                return;
            }
            var items = Menu.ItemArray();
            for (var i = 0; i < items.Length; i++)
            {
                items[i].State = i == selected ? NSCellStateValue.On : NSCellStateValue.Off;
            }
        }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (key == "menu" && child is NSMenu m)
            {
                Menu = m;
                var on = m.ItemArray().ToList().FindIndex(i => i.State == NSCellStateValue.On);
                selected = on >= 0 ? on : (m.Count > 0 ? 0 : -1);
            }
            else
            {
                base.NibAttach(key, container, child);
            }
        }

        internal override void NibApply(XElement e)
        {
            PullsDown = NibYes(e, "pullsDown");
            base.NibApply(e);
        }

        internal void NibSelect(NSMenuItem item)
        {
            var i = Menu.IndexOf(item);
            if (i >= 0)
            {
                selected = i;
            }
        }
    }

    [Register("NSTextFieldCell", true)]
    public partial class NSTextFieldCell : NSActionCell
    {
        public NSTextFieldCell()
        {
        }

        public NSTextFieldCell(string aString) : this()
        {
            StringValue = aString;
        }

        protected NSTextFieldCell(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSTextFieldCell(NSCoder coder) : base(coder)
        {
        }

        public virtual NSColor TextColor { get; set; } = NSColor.ControlText;

        public virtual NSColor BackgroundColor { get; set; }

        public virtual bool DrawsBackground { get; set; }

        public virtual string PlaceholderString { get; set; }

        internal override void NibApply(XElement e)
        {
            base.NibApply(e);
            PlaceholderString = NibAttr(e, "placeholderString") ?? PlaceholderString;
        }
    }

    [Register("NSTableHeaderCell", true)]
    public class NSTableHeaderCell : NSTextFieldCell
    {
        public NSTableHeaderCell()
        {
        }

        public NSTableHeaderCell(string aString) : base(aString)
        {
        }

        protected NSTableHeaderCell(IntPtr handle) : base(handle)
        {
        }
    }

    [Register("NSComboBoxCell", true)]
    public class NSComboBoxCell : NSTextFieldCell
    {
        public NSComboBoxCell()
        {
        }

        protected NSComboBoxCell(IntPtr handle) : base(handle)
        {
        }
    }

    [Register("NSSearchFieldCell", true)]
    public class NSSearchFieldCell : NSTextFieldCell
    {
        public NSSearchFieldCell()
        {
        }

        protected NSSearchFieldCell(IntPtr handle) : base(handle)
        {
        }
    }

    [Register("NSSecureTextFieldCell", true)]
    public class NSSecureTextFieldCell : NSTextFieldCell
    {
        public NSSecureTextFieldCell()
        {
        }

        protected NSSecureTextFieldCell(IntPtr handle) : base(handle)
        {
        }
    }

    [Register("NSDatePickerCell", true)]
    public class NSDatePickerCell : NSActionCell
    {
        public NSDatePickerCell()
        {
        }

        protected NSDatePickerCell(IntPtr handle) : base(handle)
        {
        }
    }

    [Register("NSImageCell", true)]
    public class NSImageCell : NSCell
    {
        public NSImageCell()
        {
        }

        protected NSImageCell(IntPtr handle) : base(handle)
        {
        }
    }

    [Register("NSSliderCell", true)]
    public class NSSliderCell : NSActionCell
    {
        public NSSliderCell()
        {
        }

        protected NSSliderCell(IntPtr handle) : base(handle)
        {
        }
    }

    [Register("NSSegmentedCell", true)]
    public class NSSegmentedCell : NSActionCell
    {
        public NSSegmentedCell()
        {
        }

        protected NSSegmentedCell(IntPtr handle) : base(handle)
        {
        }
    }

    [Register("NSStepperCell", true)]
    public class NSStepperCell : NSActionCell
    {
        public NSStepperCell()
        {
        }

        protected NSStepperCell(IntPtr handle) : base(handle)
        {
        }
    }

    [Register("NSLevelIndicatorCell", true)]
    public class NSLevelIndicatorCell : NSActionCell
    {
        public NSLevelIndicatorCell()
        {
        }

        protected NSLevelIndicatorCell(IntPtr handle) : base(handle)
        {
        }
    }

    [Register("NSTextAttachmentCell", true)]
    public class NSTextAttachmentCell : NSCell
    {
        public NSTextAttachmentCell()
        {
        }

        public NSTextAttachmentCell(NSImage image)
        {
            Image = image;
        }

        protected NSTextAttachmentCell(IntPtr handle) : base(handle)
        {
        }

        public virtual NSTextAttachment Attachment { get; set; }
    }
}
