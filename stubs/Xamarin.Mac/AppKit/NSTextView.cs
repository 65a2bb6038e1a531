// Headless stand-in for Xamarin.Mac's AppKit.NSText, NSTextView and NSTextViewDelegate: a text view keeps its string;
// typing (Headless.TypeText) reaches its delegate through textDidBeginEditing:/textDidChange:/textDidEndEditing:.
using System;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public interface INSTextDelegate : INativeObject
    {
    }

    public interface INSTextViewDelegate : INSTextDelegate
    {
    }

    [Register("NSTextViewDelegate", false)]
    public class NSTextViewDelegate : NSObject, INSTextViewDelegate
    {
        public NSTextViewDelegate()
        {
        }

        protected NSTextViewDelegate(IntPtr handle) : base(handle)
        {
        }

        [Export("textDidBeginEditing:")]
        public virtual void TextDidBeginEditing(NSNotification notification)
        {
        }

        [Export("textDidChange:")]
        public virtual void TextDidChange(NSNotification notification)
        {
        }

        [Export("textDidEndEditing:")]
        public virtual void TextDidEndEditing(NSNotification notification)
        {
        }

        [Export("textShouldBeginEditing:")]
        public virtual bool TextShouldBeginEditing(NSText textObject) => true;

        [Export("textShouldEndEditing:")]
        public virtual bool TextShouldEndEditing(NSText textObject) => true;
    }

    [Register("NSText", true)]
    public partial class NSText : NSView
    {
        string text = string.Empty;

        public NSText()
        {
        }

        public NSText(CGRect frameRect) : base(frameRect)
        {
        }

        protected NSText(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSText(NSCoder coder) : base(coder)
        {
        }

        public virtual string Value
        {
            get => text;
            set => text = value ?? string.Empty;
        }

        public virtual NSFont Font { get; set; } = NSFont.UserFontOfSize(0);

        public virtual NSColor TextColor { get; set; } = NSColor.Text;

        public virtual NSColor BackgroundColor { get; set; } = NSColor.TextBackground;

        public virtual bool DrawsBackground { get; set; } = true;

        public virtual bool Editable { get; set; } = true;

        public virtual bool Selectable { get; set; } = true;

        public virtual bool RichText { get; set; }

        public virtual NSTextAlignment Alignment { get; set; }

        public virtual NSRange SelectedRange { get; set; }

        public virtual void ReplaceCharactersInRange(NSRange range, string aString)
        {
            var start = (int)Math.Min((long)range.Location, text.Length);
            var len = (int)Math.Min((long)range.Length, text.Length - start);
            text = text.Substring(0, start) + (aString ?? string.Empty) + text.Substring(start + len);
        }

        public virtual void SelectAll(NSObject sender)
        {
            SelectedRange = new NSRange(0, text.Length);
        }
    }

    [Register("NSTextView", true)]
    public partial class NSTextView : NSText
    {
        NSObject delegateObject;

        public NSTextView()
        {
        }

        public NSTextView(CGRect frameRect) : base(frameRect)
        {
        }

        protected NSTextView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSTextView(NSCoder coder) : base(coder)
        {
        }

        public virtual INSTextViewDelegate Delegate
        {
            get => delegateObject as INSTextViewDelegate;
            set => delegateObject = value as NSObject;
        }

        public virtual NSObject WeakDelegate
        {
            get => delegateObject;
            set => delegateObject = value;
        }

        public virtual string String
        {
            get => Value;
            set => Value = value;
        }

        public virtual CGSize TextContainerInset { get; set; }

        public virtual bool AllowsUndo { get; set; }

        public virtual bool AutomaticSpellingCorrectionEnabled { get; set; }

        public virtual void ReplaceCharactersInRangewithString(NSRange range, string str) => ReplaceCharactersInRange(range, str);

        public virtual void InsertText(NSObject insertString)
        {
            ReplaceCharactersInRange(SelectedRange, insertString?.ToString());
        }

        NSNotification Note(string name) => NSNotification.FromName(name, this);

        internal void UserBeginEditing()
        {
            Window?.MakeFirstResponder(this);
            Messaging.Send(delegateObject, "textDidBeginEditing:", Note("NSTextDidBeginEditingNotification"));
        }

        internal void UserChangeText(string text)
        {
            Value = text;
            Messaging.Send(delegateObject, "textDidChange:", Note("NSTextDidChangeNotification"));
        }

        internal void UserEndEditing()
        {
            Messaging.Send(delegateObject, "textDidEndEditing:", Note("NSTextDidEndEditingNotification"));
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
            Editable = !NibNo(e, "editable");
            RichText = !NibNo(e, "richText");
        }
    }
}
