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

        public NSAttributedString(string str, NSDictionary attributes) : this(str)
        {
            if (attributes != null)
            {
                foreach (var kv in attributes)
                {
                    runs.Add(new Run { Name = kv.Key as NSString ?? new NSString(kv.Key.ToString()), Value = kv.Value, Range = new NSRange(0, text.Length) });
                }
            }
        }

        protected NSAttributedString(IntPtr handle) : base(handle)
        {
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

        public IReadOnlyList<Run> Runs => runs;

        /// <summary>The value of the attribute at the index, or null.</summary>
        public NSObject GetAttribute(string attribute, nint location, out NSRange effectiveRange)
        {
            var r = runs.LastOrDefault(x => x.Name == attribute && location >= x.Range.Location && location < x.Range.Location + x.Range.Length);
            effectiveRange = r?.Range ?? new NSRange(location, 1);
            return r?.Value;
        }

        public NSDictionary GetAttributes(nint location, out NSRange effectiveRange)
        {
            var d = new NSMutableDictionary();
            foreach (var r in runs.Where(x => location >= x.Range.Location && location < x.Range.Location + x.Range.Length))
            {
                d.SetObject(r.Value, r.Name);
            }
            effectiveRange = new NSRange(location, 1);
            return d;
        }

        public NSAttributedString Substring(nint start, nint len)
        {
            var s = new NSAttributedString(text.Substring((int)start, (int)len));
            foreach (var r in runs)
            {
                var a = Math.Max((long)r.Range.Location, (long)start);
                var b = Math.Min((long)(r.Range.Location + r.Range.Length), (long)(start + len));
                if (b > a)
                {
                    s.runs.Add(new Run { Name = r.Name, Value = r.Value, Range = new NSRange((nint)(a - start), (nint)(b - a)) });
                }
            }
            return s;
        }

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

        public NSMutableAttributedString(NSAttributedString other) : base(other?.Value ?? string.Empty)
        {
            if (other != null)
            {
                runs.AddRange(other.runs.Select(r => new Run { Name = r.Name, Value = r.Value, Range = r.Range }));
            }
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
            runs.Add(new Run { Name = attributeName, Value = value, Range = range });
        }

        public void AddAttributes(NSDictionary attrs, NSRange range)
        {
            foreach (var kv in attrs)
            {
                AddAttribute(kv.Key as NSString ?? new NSString(kv.Key.ToString()), kv.Value, range);
            }
        }

        public void RemoveAttribute(string name, NSRange range)
        {
            runs.RemoveAll(r => r.Name == name && r.Range.Location >= range.Location && r.Range.Location + r.Range.Length <= range.Location + range.Length);
        }

        public void SetString(string aString)
        {
            text = aString ?? string.Empty;
            runs.Clear();
        }

        public void Replace(NSRange range, string newValue)
        {
            text = text.Substring(0, (int)range.Location) + newValue + text.Substring((int)(range.Location + range.Length));
        }

        public void BeginEditing()
        {
        }

        public void EndEditing()
        {
        }
    }
}

namespace AppKit
{
    public static class NSStringAttributeKey
    {
        public static NSString Link { get; } = new NSString("NSLink");

        public static NSString Font { get; } = new NSString("NSFont");

        public static NSString ForegroundColor { get; } = new NSString("NSColor");

        public static NSString BackgroundColor { get; } = new NSString("NSBackgroundColor");

        public static NSString UnderlineStyle { get; } = new NSString("NSUnderline");

        public static NSString Attachment { get; } = new NSString("NSAttachment");

        public static NSString ParagraphStyle { get; } = new NSString("NSParagraphStyle");

        public static NSString ToolTip { get; } = new NSString("NSToolTip");
    }

    [Register("NSTextAttachment", true)]
    public class NSTextAttachment : NSObject
    {
        NSTextAttachmentCell cell;

        public NSTextAttachment()
        {
        }

        public NSTextAttachment(NSData contentData, string uti)
        {
            Contents = contentData;
        }

        public NSData Contents { get; set; }

        public NSImage Image
        {
            get => AttachmentCell.Image;
            set => AttachmentCell.Image = value;
        }

        /// <summary>Made on first use, as AppKit does.</summary>
        public NSTextAttachmentCell AttachmentCell
        {
            get => cell ?? (cell = new NSTextAttachmentCell { Attachment = this });
            set => cell = value;
        }
    }
}
