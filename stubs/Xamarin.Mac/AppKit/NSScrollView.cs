// Headless stand-in for Xamarin.Mac's AppKit.NSScrollView and NSClipView: a scroll view holds a clip view that holds
// the document view; scrolling moves the clip view's origin.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    [Register("NSClipView", true)]
    public partial class NSClipView : NSView
    {
        public NSClipView()
        {
        }

        protected NSClipView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSClipView(NSCoder coder) : base(coder)
        {
        }

        public virtual void ScrollToPoint(CGPoint newOrigin)
        {
            Bounds = new CGRect(newOrigin, Bounds.Size);
        }
    }
}
