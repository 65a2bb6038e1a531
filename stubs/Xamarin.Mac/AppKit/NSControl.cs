// Headless stand-in for Xamarin.Mac's AppKit controls (NSControl, NSButton, NSTextField, NSComboBox, NSPopUpButton,
// NSDatePicker, NSImageView, NSSlider, NSMatrix...): property bags over their cell. PerformClick and SendAction call
// the target's [Action]/[Export] method by selector; text and selection changes reach delegates by their selectors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSControlSize : ulong
    {
        Regular = 0,
        Small = 1,
        Mini = 2,
    }

    [Register("NSControl", true)]
    public partial class NSControl : NSView
    {
        NSCell cell;
        EventHandler activated;

        public NSControl()
        {
        }

        public NSControl(CGRect frameRect) : base(frameRect)
        {
        }

        protected NSControl(IntPtr handle) : base(handle)
        {
        }

        protected NSControl(NSObjectFlag t) : base(t)
        {
        }

        [Export("initWithCoder:")]
        public NSControl(NSCoder coder) : base(coder)
        {
        }

        /// <summary>The cell class a control of this kind makes for itself.</summary>
        internal virtual NSCell CreateCell() => new NSActionCell();

        public virtual NSCell Cell
        {
            get
            {
                if (cell == null)
                {
                    cell = CreateCell();
                    cell.ControlView = this;
                }
                return cell;
            }
            set
            {
                cell = value;
                if (value != null)
                {
                    value.ControlView = this;
                }
            }
        }

        /// <summary>Sending the action calls these handlers instead of target/action.</summary>
        public event EventHandler Activated
        {
            add => activated += value;
            remove => activated -= value;
        }

        public virtual string StringValue
        {
            get => Cell.StringValue;
            set => Cell.StringValue = value;
        }

        public virtual NSObject ObjectValue
        {
            get => Cell.ObjectValue;
            set => Cell.ObjectValue = value;
        }

        public virtual NSAttributedString AttributedStringValue
        {
            get => Cell.AttributedStringValue;
            set => Cell.AttributedStringValue = value;
        }

        public virtual int IntValue
        {
            get => Cell.IntValue;
            set => Cell.IntValue = value;
        }

        public virtual nint IntegerValue
        {
            get => Cell.IntegerValue;
            set => Cell.IntegerValue = value;
        }

        public virtual double DoubleValue
        {
            get => Cell.DoubleValue;
            set => Cell.DoubleValue = value;
        }

        public virtual float FloatValue
        {
            get => Cell.FloatValue;
            set => Cell.FloatValue = value;
        }

        public virtual bool Enabled
        {
            get => Cell.Enabled;
            set => Cell.Enabled = value;
        }

        public virtual NSFont Font
        {
            get => Cell.Font;
            set => Cell.Font = value;
        }

        public virtual NSFormatter Formatter
        {
            get => Cell.Formatter;
            set => Cell.Formatter = value;
        }

        public virtual NSTextAlignment Alignment
        {
            get => Cell.Alignment;
            set => Cell.Alignment = value;
        }

        public virtual NSLineBreakMode LineBreakMode
        {
            get => Cell.LineBreakMode;
            set => Cell.LineBreakMode = value;
        }

        public virtual bool Highlighted
        {
            get => Cell.Highlighted;
            set => Cell.Highlighted = value;
        }

        public virtual NSControlSize ControlSize { get; set; }

        public virtual NSObject Target
        {
            get => (Cell as NSActionCell)?.Target;
            set
            {
                if (Cell is NSActionCell c)
                {
                    c.Target = value;
                }
            }
        }

        public virtual Selector Action
        {
            get => (Cell as NSActionCell)?.Action;
            set
            {
                if (Cell is NSActionCell c)
                {
                    c.Action = value;
                }
            }
        }

        public override nint Tag
        {
            get => Cell.Tag;
            set => Cell.Tag = value;
        }

        public virtual bool Continuous { get; set; }

        /// <summary>Sends the control's action: the Activated handlers, else target/action.</summary>
        public virtual bool SendAction(Selector theAction, NSObject theTarget)
        {
            if (activated != null && theAction == Action && theTarget == Target)
            {
                activated(this, EventArgs.Empty);
                return true;
            }
            return theAction != null && NSApplication.SharedApplication.SendAction(theAction, theTarget, this);
        }

        /// <summary>What a click does: nothing when disabled, else the control's action.</summary>
        [Export("performClick:")]
        public virtual void PerformClick(NSObject sender)
        {
            if (!Enabled || IsHiddenOrHasHiddenAncestor)
            {
                return;
            }
            SendAction(Action, Target);
        }

        [Export("textDidEndEditing:")]
        public virtual void EndEditing(NSText textObj)
        {
        }

        public virtual void SizeToFit()
        {
        }

        public virtual void SelectText(NSObject sender)
        {
            Window?.MakeFirstResponder(this);
        }

        public virtual bool AbortEditing() => false;

        public virtual NSText CurrentEditor => null;

        public virtual void ValidateEditing()
        {
        }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (key == "cell" && child is NSCell c)
            {
                Cell = c;
                if (nibElement != null)
                {
                    ApplyOwnAttributes(nibElement);
                }
            }
            else if (key == "formatter" && child is NSFormatter f)
            {
                Formatter = f;
            }
            else
            {
                base.NibAttach(key, container, child);
            }
        }

        internal override void NibConnectAction(NSObject target, Selector action)
        {
            Target = target;
            Action = action;
        }

        XElement nibElement;

        internal override void NibApply(XElement e)
        {
            base.NibApply(e);
            nibElement = e;
            ApplyOwnAttributes(e);
        }

        /// <summary>Attributes written on the control itself rather than on its cell.</summary>
        void ApplyOwnAttributes(XElement e)
        {
            Cell.NibApply(e);
            var value = NibAttr(e, "stringValue");
            if (value != null)
            {
                StringValue = value;
            }
        }
    }

    [Register("NSButton", true)]
    public partial class NSButton : NSControl
    {
        public NSButton()
        {
        }

        public NSButton(CGRect frameRect) : base(frameRect)
        {
        }

        protected NSButton(IntPtr handle) : base(handle)
        {
        }

        protected NSButton(NSObjectFlag t) : base(t)
        {
        }

        [Export("initWithCoder:")]
        public NSButton(NSCoder coder) : base(coder)
        {
        }

        internal override NSCell CreateCell() => new NSButtonCell();

        NSButtonCell ButtonCell => Cell as NSButtonCell;

        public virtual string Title
        {
            get => Cell.Title;
            set => Cell.Title = value;
        }

        public virtual string AlternateTitle
        {
            get => ButtonCell?.AlternateTitle;
            set
            {
                if (ButtonCell != null)
                {
                    ButtonCell.AlternateTitle = value;
                }
            }
        }

        public virtual NSAttributedString AttributedTitle
        {
            get => ButtonCell?.AttributedTitle ?? new NSAttributedString(Title);
            set
            {
                if (ButtonCell != null)
                {
                    ButtonCell.AttributedTitle = value;
                }
            }
        }

        public virtual NSCellStateValue State
        {
            get => Cell.State;
            set => Cell.State = value;
        }

        public virtual NSImage Image
        {
            get => Cell.Image;
            set => Cell.Image = value;
        }

        public virtual NSImage AlternateImage
        {
            get => ButtonCell?.AlternateImage;
            set
            {
                if (ButtonCell != null)
                {
                    ButtonCell.AlternateImage = value;
                }
            }
        }

        public virtual NSCellImagePosition ImagePosition
        {
            get => ButtonCell?.ImagePosition ?? NSCellImagePosition.NoImage;
            set
            {
                if (ButtonCell != null)
                {
                    ButtonCell.ImagePosition = value;
                }
            }
        }

        public virtual NSBezelStyle BezelStyle
        {
            get => ButtonCell?.BezelStyle ?? NSBezelStyle.Rounded;
            set
            {
                if (ButtonCell != null)
                {
                    ButtonCell.BezelStyle = value;
                }
            }
        }

        public virtual string KeyEquivalent
        {
            get => ButtonCell?.KeyEquivalent ?? string.Empty;
            set
            {
                if (ButtonCell != null)
                {
                    ButtonCell.KeyEquivalent = value;
                }
            }
        }

        public virtual bool Bordered
        {
            get => Cell.Bordered;
            set => Cell.Bordered = value;
        }

        public virtual bool AllowsMixedState
        {
            get => Cell.AllowsMixedState;
            set => Cell.AllowsMixedState = value;
        }

        public virtual bool Transparent { get; set; }

        public virtual void SetButtonType(NSButtonType aType) => ButtonCell?.SetButtonType(aType);

        public virtual void SetNextState() => Cell.SetNextState();

        /// <summary>A click: checkboxes toggle, radio buttons turn on (and their group off), then the action.</summary>
        public override void PerformClick(NSObject sender)
        {
            if (!Enabled || IsHiddenOrHasHiddenAncestor)
            {
                return;
            }
            if (ButtonCell != null && ButtonCell.Toggles)
            {
                if (ButtonCell.ButtonType == NSButtonType.Radio)
                {
                    State = NSCellStateValue.On;
                    foreach (var other in Superview?.Subviews.OfType<NSButton>() ?? Enumerable.Empty<NSButton>())
                    {
                        if (other != this && (other.Cell as NSButtonCell)?.ButtonType == NSButtonType.Radio && other.Action == Action)
                        {
                            other.State = NSCellStateValue.Off;
                        }
                    }
                }
                else
                {
                    SetNextState();
                }
            }
            SendAction(Action, Target);
        }

        public override string Description => $"<{GetType().Name}: {Title}>";
    }

    public interface INSTextFieldDelegate : INativeObject
    {
    }

    [Register("NSTextFieldDelegate", false)]
    public class NSTextFieldDelegate : NSObject, INSTextFieldDelegate
    {
        [Export("controlTextDidChange:")]
        public virtual void Changed(NSNotification obj)
        {
        }

        [Export("controlTextDidBeginEditing:")]
        public virtual void EditingBegan(NSNotification notification)
        {
        }

        [Export("controlTextDidEndEditing:")]
        public virtual void EditingEnded(NSNotification notification)
        {
        }
    }

    [Register("NSTextField", true)]
    public partial class NSTextField : NSControl
    {
        public NSTextField()
        {
            Editable = true;
            Selectable = true;
        }

        public NSTextField(CGRect frameRect) : base(frameRect)
        {
            Editable = true;
            Selectable = true;
        }

        protected NSTextField(IntPtr handle) : base(handle)
        {
        }

        protected NSTextField(NSObjectFlag t) : base(t)
        {
        }

        [Export("initWithCoder:")]
        public NSTextField(NSCoder coder) : base(coder)
        {
        }

        internal override NSCell CreateCell() => new NSTextFieldCell();

        NSTextFieldCell TextCell => Cell as NSTextFieldCell;

        public static NSTextField CreateLabel(string stringValue) => new NSTextField { StringValue = stringValue, Editable = false, Selectable = false };

        internal NSObject delegateObject;

        /// <summary>The delegate; controlTextDidChange: and the other informal methods are found by selector.</summary>
        public virtual INSTextFieldDelegate Delegate
        {
            get => delegateObject as INSTextFieldDelegate;
            set => delegateObject = value as NSObject;
        }

        public virtual NSObject WeakDelegate
        {
            get => delegateObject;
            set => delegateObject = value;
        }

        internal NSObject DelegateObject => delegateObject;

        public event EventHandler Changed;

        public event EventHandler EditingBegan;

        public event EventHandler EditingEnded;

        public virtual bool Editable
        {
            get => Cell.Editable;
            set => Cell.Editable = value;
        }

        public virtual bool Selectable
        {
            get => Cell.Selectable || Cell.Editable;
            set => Cell.Selectable = value;
        }

        public virtual bool Bezeled
        {
            get => Cell.Bezeled;
            set => Cell.Bezeled = value;
        }

        public virtual bool Bordered
        {
            get => Cell.Bordered;
            set => Cell.Bordered = value;
        }

        public virtual bool DrawsBackground
        {
            get => TextCell?.DrawsBackground ?? false;
            set
            {
                if (TextCell != null)
                {
                    TextCell.DrawsBackground = value;
                }
            }
        }

        public virtual NSColor BackgroundColor
        {
            get => TextCell?.BackgroundColor;
            set
            {
                if (TextCell != null)
                {
                    TextCell.BackgroundColor = value;
                }
            }
        }

        public virtual NSColor TextColor
        {
            get => TextCell?.TextColor;
            set
            {
                if (TextCell != null)
                {
                    TextCell.TextColor = value;
                }
            }
        }

        public virtual string PlaceholderString
        {
            get => TextCell?.PlaceholderString;
            set
            {
                if (TextCell != null)
                {
                    TextCell.PlaceholderString = value;
                }
            }
        }

        public virtual bool AllowsEditingTextAttributes { get; set; }

        public virtual nfloat PreferredMaxLayoutWidth { get; set; }

        public virtual nint MaximumNumberOfLines { get; set; }

        public virtual bool UsesSingleLineMode { get; set; }

        NSNotification Note(string name) => NSNotification.FromName(name, this);

        /// <summary>A person starts editing the field: controlTextDidBeginEditing: and EditingBegan.</summary>
        internal void UserBeginEditing()
        {
            Window?.MakeFirstResponder(this);
            var n = Note("NSControlTextDidBeginEditingNotification");
            Messaging.Send(DelegateObject, "controlTextDidBeginEditing:", n);
            EditingBegan?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A person types: the text changes, then controlTextDidChange: and Changed.</summary>
        internal void UserChangeText(string text)
        {
            StringValue = text;
            var n = Note("NSControlTextDidChangeNotification");
            Messaging.Send(DelegateObject, "controlTextDidChange:", n);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A person leaves the field: controlTextDidEndEditing:, EditingEnded, then the action.</summary>
        internal void UserEndEditing()
        {
            var n = Note("NSControlTextDidEndEditingNotification");
            Messaging.Send(DelegateObject, "controlTextDidEndEditing:", n);
            EditingEnded?.Invoke(this, EventArgs.Empty);
            SendAction(Action, Target);
        }

        internal override bool NibSetOutlet(string property, NSObject destination)
        {
            if (property == "delegate")
            {
                delegateObject = destination;
                return true;
            }
            return base.NibSetOutlet(property, destination);
        }

        internal override void NibApply(XElement e)
        {
            base.NibApply(e);
            PlaceholderString = NibAttr(e, "placeholderString") ?? PlaceholderString;
        }

        public override string Description => $"<{GetType().Name}: \"{StringValue}\">";
    }

    [Register("NSSecureTextField", true)]
    public class NSSecureTextField : NSTextField
    {
        public NSSecureTextField()
        {
        }

        protected NSSecureTextField(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSSecureTextField(NSCoder coder) : base(coder)
        {
        }

        internal override NSCell CreateCell() => new NSSecureTextFieldCell();
    }

    [Register("NSSearchField", true)]
    public class NSSearchField : NSTextField
    {
        public NSSearchField()
        {
        }

        protected NSSearchField(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSSearchField(NSCoder coder) : base(coder)
        {
        }

        internal override NSCell CreateCell() => new NSSearchFieldCell();
    }
}
