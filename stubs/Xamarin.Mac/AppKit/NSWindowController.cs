// Headless stand-in for Xamarin.Mac's AppKit.NSWindowController: a controller made with a nib name loads
// Resources/<name>.xib the first time Window is read (outlets, actions, AwakeFromNib, then WindowDidLoad).
using System;
using System.Linq;
using Foundation;

namespace AppKit
{
    [Register("NSWindowController", true)]
    public partial class NSWindowController : NSResponder
    {
        NSWindow window;
        bool loading;

        protected NSWindowController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSWindowController(NSCoder coder) : base(coder)
        {
        }

        public NSWindowController(string windowNibName)
        {
            WindowNibName = windowNibName;
        }

        public virtual string WindowNibName { get; }

        /// <summary>The window; read first, it loads the nib.</summary>
        public virtual NSWindow Window
        {
            get
            {
                if (window == null && !loading && WindowNibName != null)
                {
                    loading = true;
                    try
                    {
                        WindowWillLoad();
                        LoadWindow();
                        if (window == null)
                        {
                            // When the nib gives no window, this stub makes an empty NSWindow, and
                            // LoadWindow also takes the first top-level window when the window
                            // outlet is not set. AppKit uses only the window outlet and leaves
                            // Window null without it.
                            window = new NSWindow();
                        }
                        window.WindowController = this;
                        WindowDidLoad();
                    }
                    finally
                    {
                        loading = false;
                    }
                }
                return window;
            }
            set
            {
                window = value;
                if (value != null)
                {
                    value.WindowController = this;
                }
            }
        }

        [Export("loadWindow")]
        public virtual void LoadWindow()
        {
            var top = NibLoader.LoadNib(WindowNibName, this);
            if (window == null)
            {
                window = top?.OfType<NSWindow>().FirstOrDefault();
            }
        }

        [Export("windowWillLoad")]
        public virtual void WindowWillLoad()
        {
        }

        [Export("windowDidLoad")]
        public virtual void WindowDidLoad()
        {
        }

        [Export("showWindow:")]
        public virtual void ShowWindow(NSObject sender)
        {
            Window?.MakeKeyAndOrderFront(sender);
        }

        [Export("close")]
        public virtual void Close()
        {
            window?.Close();
        }

        internal override bool NibSetOutlet(string property, NSObject destination)
        {
            if (property == "window" && destination is NSWindow w)
            {
                window = w;
                w.WindowController = this;
                return true;
            }
            return false;
        }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (key == "window" && child is NSWindow w)
            {
                window = w;
                w.WindowController = this;
            }
        }
    }
}
