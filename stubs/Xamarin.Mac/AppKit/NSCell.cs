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
        Off = 0,
        On = 1,
    }

    public enum NSButtonType : ulong
    {
        PushOnPushOff = 1,
        Toggle = 2,
        Switch = 3,
        Radio = 4,
        OnOff = 6,
        MomentaryPushIn = 7,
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

        protected NSCell(IntPtr handle) : base(handle)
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

        public virtual NSFont Font { get; set; } = NSFont.SystemFontOfSize(0);

        public virtual NSImage Image { get; set; }

        public virtual nint Tag { get; set; }

        public virtual string Identifier { get; set; }

        public virtual NSMenu Menu { get; set; }

        /// <summary>
        /// Flips only between On and Off, because this stub has no mixed state; AppKit also steps
        /// through the mixed state when the cell allows it.
        /// </summary>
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
            if (NibAttr(e, "state") == "on")
            {
                State = NSCellStateValue.On;
            }
            Identifier = NibAttr(e, "identifier") ?? Identifier;
        }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (key == "menu" && child is NSMenu m)
            {
                Menu = m;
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

        public virtual NSButtonType ButtonType { get; private set; } = NSButtonType.MomentaryPushIn;

        /// <summary>Checkboxes and radio buttons change their state when clicked.</summary>
        internal bool Toggles => ButtonType == NSButtonType.Switch || ButtonType == NSButtonType.Radio
            || ButtonType == NSButtonType.PushOnPushOff || ButtonType == NSButtonType.Toggle || ButtonType == NSButtonType.OnOff;

        public virtual void SetButtonType(NSButtonType aType)
        {
            ButtonType = aType;
        }

        /// <summary>
        /// Draws nothing and returns the given frame unchanged; AppKit draws the title and returns
        /// the rectangle the drawn title takes up.
        /// </summary>
        [Export("drawTitle:withFrame:inView:")]
        public virtual CGRect DrawTitle(NSAttributedString title, CGRect frame, NSView controlView) => frame;

        internal override void NibApply(XElement e)
        {
            base.NibApply(e);
            switch (NibAttr(e, "type"))
            {
                case "check":
                    SetButtonType(NSButtonType.Switch);
                    break;
                case "radio":
                    SetButtonType(NSButtonType.Radio);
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
    }

    [Register("NSPopUpButtonCell", true)]
    public partial class NSPopUpButtonCell : NSMenuItemCell
    {
        nint selected = -1;

        public NSPopUpButtonCell()
        {
            base.Menu = new NSMenu();
        }

        protected NSPopUpButtonCell(IntPtr handle) : base(handle)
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

        public virtual nint Count => Menu.Count;

        public virtual string[] ItemTitles => Menu.ItemArray().Select(i => i.Title).ToArray();

        public virtual nint SelectedItemIndex => selected >= 0 && selected < Menu.Count ? selected : (nint)(-1);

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

        public virtual void AddItem(string title)
        {
            Menu.RemoveItems(title);
            Menu.AddItem(new NSMenuItem(title));
            if (selected < 0)
            {
                selected = 0;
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

        public virtual void RemoveAllItems()
        {
            Menu.RemoveAllItems();
            selected = -1;
        }

        public virtual nint IndexOfItem(string title) => Menu.IndexOf(title);

        public virtual void SelectItemAt(nint index)
        {
            selected = index >= 0 && index < Menu.Count ? index : -1;
            UpdateStates();
        }

        public virtual void SelectItem(NSMenuItem item) => SelectItemAt(item == null ? -1 : Menu.IndexOf(item));

        public virtual void SelectItem(string title) => SelectItemAt(Menu.IndexOf(title));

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
    }

    [Register("NSTextFieldCell", true)]
    public partial class NSTextFieldCell : NSActionCell
    {
        public NSTextFieldCell()
        {
        }

        protected NSTextFieldCell(IntPtr handle) : base(handle)
        {
        }

        public virtual string PlaceholderString { get; set; }
    }

    [Register("NSTableHeaderCell", true)]
    public class NSTableHeaderCell : NSTextFieldCell
    {
        public NSTableHeaderCell()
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
    }

    [Register("NSDatePickerCell", true)]
    public class NSDatePickerCell : NSActionCell
    {
        public NSDatePickerCell()
        {
        }
    }

    [Register("NSImageCell", true)]
    public class NSImageCell : NSCell
    {
        public NSImageCell()
        {
        }
    }

    [Register("NSSliderCell", true)]
    public class NSSliderCell : NSActionCell
    {
        public NSSliderCell()
        {
        }
    }

    [Register("NSTextAttachmentCell", true)]
    public class NSTextAttachmentCell : NSCell
    {
        public NSTextAttachmentCell()
        {
        }

        public virtual NSTextAttachment Attachment { get; set; }
    }
}
