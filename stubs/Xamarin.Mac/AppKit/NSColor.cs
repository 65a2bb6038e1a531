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

        public static NSColor FromRgb(int red, int green, int blue) => new NSColor(red / 255f, green / 255f, blue / 255f, 1);

        public static NSColor FromCalibratedWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha);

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

        /// <summary>Makes this the drawing colour; nothing is drawn headless.</summary>
        public void Set()
        {
        }

        public static NSColor White => new NSColor(1, 1, 1, 1, "whiteColor");

        public static NSColor Clear => new NSColor(0, 0, 0, 0, "clearColor");

        public static NSColor ControlText => new NSColor(0, 0, 0, 1, "controlTextColor");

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

        public nfloat PointSize { get; }

        /// <summary>True for the bold system font.</summary>
        public bool IsBold { get; }

        /// <summary>
        /// Fixed at 13 points here; AppKit reports the size from the system's settings.
        /// </summary>
        public static nfloat SystemFontSize => 13;

        public static NSFont SystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFont", fontSize == 0 ? SystemFontSize : fontSize, false);

        public static NSFont BoldSystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFontBold", fontSize == 0 ? SystemFontSize : fontSize, true);

        public override bool IsEqual(NSObject anObject) => anObject is NSFont f && f.FontName == FontName && f.PointSize == PointSize;

        public override int GetHashCode() => HashCode.Combine(FontName, PointSize);

        public override string Description => $"\"{FontName} {(double)PointSize}pt\"";
    }
}
