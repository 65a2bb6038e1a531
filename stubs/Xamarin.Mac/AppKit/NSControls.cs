// Headless stand-in for Xamarin.Mac's AppKit list and value controls (NSComboBox, NSPopUpButton, NSDatePicker,
// NSImageView, NSSlider, NSMatrix, NSProgressIndicator).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

// Events of the API that nothing raises headless.
#pragma warning disable CS0067

namespace AppKit
{
    public interface INSComboBoxDelegate : INSTextFieldDelegate
    {
    }

    [Register("NSComboBoxDataSource", false)]
    public class NSComboBoxDataSource : NSObject
    {
        [Export("numberOfItemsInComboBox:")]
        public virtual nint ItemCount(NSComboBox comboBox) => 0;

        [Export("comboBox:objectValueForItemAtIndex:")]
        public virtual NSObject ObjectValueForItem(NSComboBox comboBox, nint index) => null;
    }

    [Register("NSComboBox", true)]
    public partial class NSComboBox : NSTextField
    {
        readonly List<NSObject> items = new List<NSObject>();
        nint selected = -1;

        protected NSComboBox(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSComboBox(NSCoder coder) : base(coder)
        {
        }

        internal override NSCell CreateCell() => new NSComboBoxCell();

        public new virtual INSComboBoxDelegate Delegate
        {
            get => delegateObject as INSComboBoxDelegate;
            set => delegateObject = value as NSObject;
        }

        public virtual NSComboBoxDataSource DataSource { get; set; }

        public virtual bool UsesDataSource { get; set; }

        public event EventHandler SelectionChanged;

        public event EventHandler WillPopUp;

        public event EventHandler WillDismiss;

        public virtual nint Count => UsesDataSource && DataSource != null ? DataSource.ItemCount(this) : items.Count;

        public virtual NSObject[] Values => Enumerable.Range(0, (int)Count).Select(i => GetItemObject(i)).ToArray();

        public virtual NSObject GetItemObject(nint index)
        {
            if (UsesDataSource && DataSource != null)
            {
                return DataSource.ObjectValueForItem(this, index);
            }
            return index >= 0 && index < items.Count ? items[(int)index] : null;
        }

        public virtual nint SelectedIndex => selected < Count ? selected : -1;

        public virtual NSObject SelectedValue => SelectedIndex >= 0 ? GetItemObject(SelectedIndex) : null;

        public virtual void Add(NSObject obj)
        {
            items.Add(obj);
        }

        public virtual void RemoveAll()
        {
            items.Clear();
            selected = -1;
        }

        /// <summary>Selects the item, shows its text, then comboBoxSelectionDidChange: and SelectionChanged.</summary>
        public virtual void SelectItem(nint index)
        {
            selected = index >= 0 && index < Count ? index : -1;
            if (selected >= 0)
            {
                StringValue = GetItemObject(selected)?.ToString() ?? string.Empty;
            }
            var n = NSNotification.FromName("NSComboBoxSelectionDidChangeNotification", this);
            Messaging.Send(DelegateObject, "comboBoxSelectionDidChange:", n);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A person opens the list: comboBoxWillPopUp: and WillPopUp.</summary>
        internal void UserPopUp()
        {
            var n = NSNotification.FromName("NSComboBoxWillPopUpNotification", this);
            Messaging.Send(DelegateObject, "comboBoxWillPopUp:", n);
            WillPopUp?.Invoke(this, EventArgs.Empty);
        }

        internal void UserDismiss()
        {
            var n = NSNotification.FromName("NSComboBoxWillDismissNotification", this);
            Messaging.Send(DelegateObject, "comboBoxWillDismiss:", n);
            WillDismiss?.Invoke(this, EventArgs.Empty);
        }

        internal override void NibApply(XElement e)
        {
            base.NibApply(e);
            foreach (var s in e.Descendants().Where(d => d.Name.LocalName == "objectValues").Elements().Where(d => d.Name.LocalName == "string"))
            {
                items.Add(new NSString(s.Value));
            }
        }
    }

    [Register("NSPopUpButton", true)]
    public partial class NSPopUpButton : NSButton
    {
        protected NSPopUpButton(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSPopUpButton(NSCoder coder) : base(coder)
        {
        }

        internal override NSCell CreateCell() => new NSPopUpButtonCell();

        NSPopUpButtonCell PopUpCell => Cell as NSPopUpButtonCell ?? throw new InvalidOperationException("the pop-up button's cell is not an NSPopUpButtonCell");

        public override NSMenu Menu
        {
            get => PopUpCell.Menu;
            set => PopUpCell.Menu = value;
        }

        public virtual nint ItemCount => PopUpCell.Count;

        public virtual string[] ItemTitles => PopUpCell.ItemTitles;

        public virtual NSMenuItem SelectedItem => PopUpCell.SelectedItem;

        public virtual string TitleOfSelectedItem => PopUpCell.TitleOfSelectedItem;

        public virtual nint SelectedTag => PopUpCell.SelectedTag;

        public override string Title
        {
            get => PopUpCell.Title;
            set => PopUpCell.Title = value;
        }

        public virtual void RemoveAllItems() => PopUpCell.RemoveAllItems();

        public virtual nint IndexOfItem(string title) => PopUpCell.IndexOfItem(title);

        public virtual void SelectItem(nint index) => PopUpCell.SelectItemAt(index);

        public virtual void SelectItem(NSMenuItem item) => PopUpCell.SelectItem(item);

        /// <summary>A person picks the item: it becomes selected, then its own action or the pop-up's is sent.</summary>
        internal void UserSelect(nint index)
        {
            SelectItem(index);
            var item = SelectedItem;
            if (item != null && item.Action != null)
            {
                item.PerformAction();
            }
            else
            {
                SendAction(Action, Target);
            }
        }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (key == "menu" && child is NSMenu)
            {
                PopUpCell.NibAttach(key, container, child);
            }
            else
            {
                base.NibAttach(key, container, child);
            }
        }

        /// <summary>
        /// Only writes the item titles to standard error, so no item is chosen and no action is
        /// sent; AppKit opens the menu and lets a choice be made.
        /// </summary>
        public override void PerformClick(NSObject sender)
        {
            Console.Error.WriteLine($"[menu] pop-up button {GetType().Name} opened: {string.Join(", ", ItemTitles)}");
        }
    }

    [Register("NSDatePicker", true)]
    public partial class NSDatePicker : NSControl
    {
        NSDate date = new NSDate();

        protected NSDatePicker(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSDatePicker(NSCoder coder) : base(coder)
        {
        }

        internal override NSCell CreateCell() => new NSDatePickerCell();

        public virtual NSDate DateValue
        {
            get => date;
            set => date = value ?? new NSDate();
        }

        public virtual NSColor TextColor { get; set; } = NSColor.ControlText;

        public override string StringValue
        {
            get => ((DateTime)date).ToLocalTime().ToString("d", System.Globalization.CultureInfo.CurrentCulture);
            set
            {
                if (DateTime.TryParse(value, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AssumeLocal, out var d))
                {
                    date = (NSDate)d;
                }
            }
        }
    }

    [Register("NSImageView", true)]
    public partial class NSImageView : NSControl
    {
        protected NSImageView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSImageView(NSCoder coder) : base(coder)
        {
        }

        internal override NSCell CreateCell() => new NSImageCell();

        public virtual NSImage Image
        {
            get => Cell.Image;
            set => Cell.Image = value;
        }
    }

    [Register("NSSlider", true)]
    public partial class NSSlider : NSControl
    {
        protected NSSlider(IntPtr handle) : base(handle)
        {
        }

        internal override NSCell CreateCell() => new NSSliderCell();
    }

    /// <summary>
    /// Only radio mode exists here; AppKit also has highlight, list and tracking modes.
    /// </summary>
    public enum NSMatrixMode : ulong
    {
        Radio = 0,
    }

    [Register("NSMatrix", true)]
    public partial class NSMatrix : NSControl
    {
        readonly List<NSCell> cells = new List<NSCell>();

        protected NSMatrix(IntPtr handle) : base(handle)
        {
        }

        public virtual NSMatrixMode Mode { get; set; } = NSMatrixMode.Radio;

        public virtual NSCell[] Cells => cells.ToArray();

        public virtual NSCell SelectedCell => cells.FirstOrDefault(c => c.State == NSCellStateValue.On);

        internal void AddCell(NSCell cell)
        {
            cells.Add(cell);
            cell.ControlView = this;
        }

        /// <summary>Selects a cell: in radio mode it turns on and the others off.</summary>
        public virtual void SelectCell(NSCell aCell)
        {
            foreach (var c in cells)
            {
                if (c == aCell)
                {
                    c.State = NSCellStateValue.On;
                }
                else if (Mode == NSMatrixMode.Radio)
                {
                    c.State = NSCellStateValue.Off;
                }
            }
        }

        public override NSCell Cell
        {
            get => SelectedCell ?? base.Cell;
            set => base.Cell = value;
        }

        /// <summary>A person clicks a cell: it is selected, then the cell's action or the matrix's is sent.</summary>
        internal void UserClick(NSCell cell)
        {
            if (!cell.Enabled)
            {
                return;
            }
            if (Mode == NSMatrixMode.Radio)
            {
                SelectCell(cell);
            }
            else
            {
                cell.SetNextState();
            }
            var ac = cell as NSActionCell;
            if (ac?.Action != null)
            {
                NSApplication.SharedApplication.SendAction(ac.Action, ac.Target, this);
            }
            else
            {
                SendAction(Action, Target);
            }
        }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if ((container == "cells" || container == "column") && child is NSCell c)
            {
                AddCell(c);
            }
            else
            {
                base.NibAttach(key, container, child);
            }
        }
    }

    [Register("NSProgressIndicator", true)]
    public partial class NSProgressIndicator : NSView
    {
        protected NSProgressIndicator(IntPtr handle) : base(handle)
        {
        }

        /// <summary>True between StartAnimation and StopAnimation.</summary>
        public virtual bool IsAnimating { get; private set; }

        public virtual void StartAnimation(NSObject sender)
        {
            IsAnimating = true;
        }

        public virtual void StopAnimation(NSObject sender)
        {
            IsAnimating = false;
        }
    }
}
