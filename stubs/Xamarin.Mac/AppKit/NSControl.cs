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
    [Register("NSControl", true)]
    public partial class NSControl : NSView
    {
        NSCell cell;

        public NSControl()
        {
        }

        protected NSControl(IntPtr handle) : base(handle)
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

        public virtual string StringValue
        {
            get => Cell.StringValue;
            set => Cell.StringValue = value;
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

        /// <summary>Sends the control's action through target/action.</summary>
        public virtual bool SendAction(Selector theAction, NSObject theTarget)
        {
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

        /// <summary>
        /// Does nothing here; AppKit's control ends the edit, validates the text and posts
        /// NSControlTextDidEndEditingNotification.
        /// </summary>
        [Export("textDidEndEditing:")]
        public virtual void EndEditing(NSText textObj)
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
        }
    }

    [Register("NSButton", true)]
    public partial class NSButton : NSControl
    {
        public NSButton()
        {
        }

        protected NSButton(IntPtr handle) : base(handle)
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
        protected NSTextField(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSTextField(NSCoder coder) : base(coder)
        {
        }

        internal override NSCell CreateCell() => new NSTextFieldCell();

        NSTextFieldCell TextCell => Cell as NSTextFieldCell;

        internal NSObject delegateObject;

        /// <summary>The delegate; controlTextDidChange: and the other informal methods are found by selector.</summary>
        public virtual INSTextFieldDelegate Delegate
        {
            get => delegateObject as INSTextFieldDelegate;
            set => delegateObject = value as NSObject;
        }

        internal NSObject DelegateObject => delegateObject;

        public event EventHandler Changed;

        public event EventHandler EditingBegan;

        public event EventHandler EditingEnded;

        public virtual bool Selectable
        {
            get => Cell.Selectable || Cell.Editable;
            set => Cell.Selectable = value;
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

        public override string Description => $"<{GetType().Name}: \"{StringValue}\">";
    }
}
