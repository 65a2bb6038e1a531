// Headless stand-in for Xamarin.Mac's AppKit.NSWindow: no screen; a window keeps its content view, title, sheets.
using System;
using Foundation;

namespace AppKit
{
    [Register("NSWindow", true)]
    public partial class NSWindow : NSResponder
    {
        NSView contentView;

        public NSWindow()
        {
        }

        protected NSWindow(IntPtr handle) : base(handle)
        {
        }

        protected NSWindow(NSObjectFlag t) : base(t)
        {
        }

        [Export("initWithCoder:")]
        public NSWindow(NSCoder coder) : base(coder)
        {
        }

        public virtual NSView ContentView
        {
            get => contentView;
            set
            {
                if (contentView != null)
                {
                    contentView.window = null;
                }
                contentView = value;
                if (value != null)
                {
                    value.RemoveFromSuperview();
                    value.window = this;
                }
            }
        }
    }
}
