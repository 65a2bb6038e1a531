// Headless stand-in for Xamarin.Mac's AppKit.NSEvent: events are only made by tests.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    [Register("NSEvent", true)]
    public class NSEvent : NSObject
    {
        /// <summary>Where the mouse is, in screen coordinates (a test may set it).</summary>
        public static CGPoint CurrentMouseLocation { get; set; }

        public virtual ushort KeyCode { get; set; }
    }
}
