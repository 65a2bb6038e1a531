// Headless stand-in for Xamarin.Mac's AppKit.NSColor and NSFont: plain values (RGBA components; font name and size).
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    [Register("NSColor", true)]
    public class NSColor : NSObject
    {
        NSColor(nfloat red, nfloat green, nfloat blue, nfloat alpha, string name = null)
        {
            RedComponent = red;
            GreenComponent = green;
            BlueComponent = blue;
            AlphaComponent = alpha;
            ColorNameComponent = name;
        }

        public nfloat RedComponent { get; }

        public nfloat GreenComponent { get; }

        public nfloat BlueComponent { get; }

        public nfloat AlphaComponent { get; }

        public string ColorNameComponent { get; }

        public static NSColor FromRgb(nfloat red, nfloat green, nfloat blue) => new NSColor(red, green, blue, 1);

        public static NSColor FromRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);

        public static NSColor FromRgb(int red, int green, int blue) => new NSColor(red / 255f, green / 255f, blue / 255f, 1);

        public static NSColor FromRgba(int red, int green, int blue, int alpha) => new NSColor(red / 255f, green / 255f, blue / 255f, alpha / 255f);

        public static NSColor FromCalibratedRgb(nfloat red, nfloat green, nfloat blue) => new NSColor(red, green, blue, 1);

        public static NSColor FromCalibratedRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);

        public static NSColor FromDeviceRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);

        public static NSColor FromSrgb(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);

        public static NSColor FromCalibratedWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha);

        public static NSColor FromWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha);

        public static NSColor FromCGColor(CGColor cgColor)
        {
            var c = cgColor?.Components;
            if (c == null || c.Length == 0)
            {
                return Clear;
            }
            return c.Length >= 4 ? new NSColor(c[0], c[1], c[2], c[3]) : new NSColor(c[0], c[0], c[0], c.Length > 1 ? c[1] : 1);
        }

        public CGColor CGColor => new CGColor(RedComponent, GreenComponent, BlueComponent, AlphaComponent);

        public NSColor ColorWithAlphaComponent(nfloat alpha) => new NSColor(RedComponent, GreenComponent, BlueComponent, alpha);

        public NSColor UsingColorSpace(string colorSpaceName) => this;

        /// <summary>Makes this the drawing colour; nothing is drawn headless.</summary>
        public void Set()
        {
        }

        public void SetFill()
        {
        }

        public void SetStroke()
        {
        }

        public static NSColor White => new NSColor(1, 1, 1, 1, "whiteColor");

        public static NSColor Black => new NSColor(0, 0, 0, 1, "blackColor");

        public static NSColor Clear => new NSColor(0, 0, 0, 0, "clearColor");

        public static NSColor Red => new NSColor(1, 0, 0, 1, "redColor");

        public static NSColor Green => new NSColor(0, 1, 0, 1, "greenColor");

        public static NSColor Blue => new NSColor(0, 0, 1, 1, "blueColor");

        public static NSColor Gray => new NSColor(0.5f, 0.5f, 0.5f, 1, "grayColor");

        public static NSColor LightGray => new NSColor(2 / 3f, 2 / 3f, 2 / 3f, 1, "lightGrayColor");

        public static NSColor DarkGray => new NSColor(1 / 3f, 1 / 3f, 1 / 3f, 1, "darkGrayColor");

        public static NSColor Orange => new NSColor(1, 0.5f, 0, 1, "orangeColor");

        public static NSColor Yellow => new NSColor(1, 1, 0, 1, "yellowColor");

        public static NSColor ControlText => new NSColor(0, 0, 0, 1, "controlTextColor");

        public static NSColor DisabledControlText => new NSColor(0, 0, 0, 0.25f, "disabledControlTextColor");

        public static NSColor ControlBackground => new NSColor(1, 1, 1, 1, "controlBackgroundColor");

        public static NSColor Control => new NSColor(0.93f, 0.93f, 0.93f, 1, "controlColor");

        public static NSColor WindowBackground => new NSColor(0.93f, 0.93f, 0.93f, 1, "windowBackgroundColor");

        public static NSColor SelectedControl => new NSColor(0.7f, 0.84f, 1, 1, "selectedControlColor");

        public static NSColor Text => new NSColor(0, 0, 0, 1, "textColor");

        public static NSColor TextBackground => new NSColor(1, 1, 1, 1, "textBackgroundColor");

        public static NSColor SecondaryLabelColor => new NSColor(0, 0, 0, 0.5f, "secondaryLabelColor");

        public static NSColor LabelColor => new NSColor(0, 0, 0, 0.85f, "labelColor");

        public override bool IsEqual(NSObject anObject)
        {
            return anObject is NSColor c && c.RedComponent == RedComponent && c.GreenComponent == GreenComponent
                && c.BlueComponent == BlueComponent && c.AlphaComponent == AlphaComponent;
        }

        public override int GetHashCode() => HashCode.Combine(RedComponent, GreenComponent, BlueComponent, AlphaComponent);

        public override string Description => ColorNameComponent
            ?? FormattableString.Invariant($"NSCalibratedRGBColorSpace {(double)RedComponent} {(double)GreenComponent} {(double)BlueComponent} {(double)AlphaComponent}");
    }

    [Register("NSFont", true)]
    public class NSFont : NSObject
    {
        NSFont(string name, nfloat size, bool bold)
        {
            FontName = name;
            PointSize = size;
            IsBold = bold;
        }

        public string FontName { get; }

        public string FamilyName => FontName;

        public string DisplayName => FontName;

        public nfloat PointSize { get; }

        /// <summary>True for the bold system font.</summary>
        public bool IsBold { get; }

        public static nfloat SystemFontSize => 13;

        public static nfloat SmallSystemFontSize => 11;

        public static nfloat LabelFontSize => 10;

        public static NSFont SystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFont", fontSize == 0 ? SystemFontSize : fontSize, false);

        public static NSFont BoldSystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFontBold", fontSize == 0 ? SystemFontSize : fontSize, true);

        public static NSFont LabelFontOfSize(nfloat fontSize) => SystemFontOfSize(fontSize);

        public static NSFont UserFontOfSize(nfloat fontSize) => new NSFont("Helvetica", fontSize == 0 ? 12 : fontSize, false);

        public static NSFont FromFontName(string fontName, nfloat fontSize) => new NSFont(fontName, fontSize, fontName?.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0);

        public override bool IsEqual(NSObject anObject) => anObject is NSFont f && f.FontName == FontName && f.PointSize == PointSize;

        public override int GetHashCode() => HashCode.Combine(FontName, PointSize);

        public override string Description => $"\"{FontName} {(double)PointSize}pt\"";
    }
}
