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
    }

    [Register("NSText", true)]
    public partial class NSText : NSView
    {
        string text = string.Empty;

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

        public virtual bool RichText { get; set; }

        public virtual void ReplaceCharactersInRange(NSRange range, string aString)
        {
            // A range that starts or runs past the end of the text is clamped here, and the text
            // is replaced or appended without error. AppKit raises a range exception for a range
            // outside the string.
            var start = (int)Math.Min((long)range.Location, text.Length);
            var len = (int)Math.Min((long)range.Length, text.Length - start);
            text = text.Substring(0, start) + (aString ?? string.Empty) + text.Substring(start + len);
        }
    }

    [Register("NSTextView", true)]
    public partial class NSTextView : NSText
    {
        NSObject delegateObject;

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

        public virtual string String
        {
            get => Value;
            set => Value = value;
        }

        public virtual void ReplaceCharactersInRangewithString(NSRange range, string str) => ReplaceCharactersInRange(range, str);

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
            RichText = !NibNo(e, "richText");
        }
    }
}
