// Headless stand-in for Xamarin.Mac's NSAttributedString, NSMutableAttributedString, NSTextAttachment and
// NSStringAttributeKey: text with attribute runs (name, value, range); nothing is laid out.
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;

namespace Foundation
{
    [Register("NSAttributedString", true)]
    public class NSAttributedString : NSObject
    {
        /// <summary>An attribute over a range of the text.</summary>
        public sealed class Run
        {
            public NSString Name;
            public NSObject Value;
            public NSRange Range;
        }

        internal string text = string.Empty;
        internal readonly List<Run> runs = new List<Run>();

        public NSAttributedString()
        {
        }

        public NSAttributedString(string str)
        {
            text = str ?? throw new ArgumentNullException(nameof(str));
        }

        /// <summary>One attachment character (U+FFFC) carrying the attachment.</summary>
        public static NSAttributedString FromAttachment(NSTextAttachment attachment)
        {
            var s = new NSAttributedString("\uFFFC");
            s.runs.Add(new Run { Name = NSStringAttributeKey.Attachment, Value = attachment, Range = new NSRange(0, 1) });
            return s;
        }

        public string Value => text;

        public nint Length => text.Length;

        /// <summary>
        /// Checks the text and only the number of attribute runs, not their names, values or
        /// ranges. Cocoa compares the attributes themselves.
        /// </summary>
        public override bool IsEqual(NSObject anObject) => anObject is NSAttributedString a && a.text == text && a.runs.Count == runs.Count;

        public override int GetHashCode() => text.GetHashCode();

        public override string Description => text;

        public override string ToString() => text;
    }

    [Register("NSMutableAttributedString", true)]
    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString()
        {
        }

        public NSMutableAttributedString(string str) : base(str)
        {
        }

        public void Append(NSAttributedString attrString)
        {
            var offset = text.Length;
            text += attrString.text;
            runs.AddRange(attrString.runs.Select(r => new Run { Name = r.Name, Value = r.Value, Range = new NSRange(r.Range.Location + offset, r.Range.Length) }));
        }

        public void AddAttribute(NSString attributeName, NSObject value, NSRange range)
        {
            if (range.Location < 0 || range.Location + range.Length > text.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(range), "NSMutableRLEArray objectAtIndex:effectiveRange:: Out of bounds");
            }
            // Each call adds a run, so runs of one attribute name can overlap. Cocoa instead
            // replaces that attribute's value over the range.
            runs.Add(new Run { Name = attributeName, Value = value, Range = range });
        }
    }
}

namespace AppKit
{
    public static class NSStringAttributeKey
    {
        public static NSString Link { get; } = new NSString("NSLink");

        public static NSString Attachment { get; } = new NSString("NSAttachment");
    }

    [Register("NSTextAttachment", true)]
    public class NSTextAttachment : NSObject
    {
        NSTextAttachmentCell cell;

        public NSTextAttachment()
        {
        }

        /// <summary>Made on first use, as AppKit does.</summary>
        public NSTextAttachmentCell AttachmentCell
        {
            get => cell ?? (cell = new NSTextAttachmentCell { Attachment = this });
            set => cell = value;
        }
    }
}
