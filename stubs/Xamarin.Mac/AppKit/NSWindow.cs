// Headless stand-in for Xamarin.Mac's AppKit.NSWindow and NSPanel: no screen. A window keeps its content view and
// controller, its title and frame, whether it is on screen, and its sheets; showing it prints one line to stderr.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    [Register("NSWindowDelegate", false)]
    public class NSWindowDelegate : NSObject
    {
        [Export("windowWillClose:")]
        public virtual void WillClose(NSNotification notification)
        {
        }
    }

    [Register("NSWindow", true)]
    public partial class NSWindow : NSResponder
    {
        internal static readonly List<NSWindow> VisibleWindows = new List<NSWindow>();
        NSView contentView;
        NSViewController contentViewController;
        CGRect frame = new CGRect(0, 0, 480, 360);
        Action<nint> sheetHandler;

        public NSWindow()
        {
        }

        protected NSWindow(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSWindow(NSCoder coder) : base(coder)
        {
        }

        public event EventHandler WillClose;

        public event EventHandler DidBecomeKey;

        public event EventHandler DidResize;

        public virtual string Title { get; set; } = string.Empty;

        public virtual NSColor BackgroundColor { get; set; }

        public virtual bool IsVisible => VisibleWindows.Contains(this);

        public virtual bool CanBecomeKeyWindow => true;

        public virtual bool CanBecomeMainWindow => !(this is NSPanel);

        public virtual NSObject Delegate { get; set; }

        public virtual NSWindowController WindowController { get; set; }

        public virtual NSResponder FirstResponder { get; private set; }

        public virtual NSWindow SheetParent { get; private set; }

        public virtual NSWindow AttachedSheet { get; private set; }

        public virtual string Identifier { get; set; }

        public virtual NSView ContentView
        {
            get => contentView;
            set
            {
                if (contentView == value)
                {
                    return;
                }
                if (contentView != null)
                {
                    if (IsVisible)
                    {
                        NSView.NotifyDisappear(contentView, null);
                    }
                    contentView.window = null;
                }
                contentView = value;
                if (value != null)
                {
                    value.RemoveFromSuperview();
                    value.window = this;
                    NSView.NotifyAppear(value, null);
                }
            }
        }

        public virtual NSViewController ContentViewController
        {
            get => contentViewController;
            set
            {
                contentViewController = value;
                if (value != null)
                {
                    ContentView = value.View;
                }
            }
        }

        public virtual void SetContentSize(CGSize aSize)
        {
            // This stub has no title bar or border, so the whole frame takes the content size. In
            // AppKit the frame of a titled window is larger than its content.
            frame.Size = aSize;
            contentView?.SetFrameSize(aSize);
            DidResize?.Invoke(this, EventArgs.Empty);
        }

        public virtual CGRect ConvertRectFromScreen(CGRect aRect) => new CGRect(aRect.X - frame.X, aRect.Y - frame.Y, aRect.Width, aRect.Height);

        public virtual bool MakeFirstResponder(NSResponder aResponder)
        {
            if (FirstResponder != null && FirstResponder != aResponder && !FirstResponder.ResignFirstResponder())
            {
                return false;
            }
            if (aResponder != null && !aResponder.BecomeFirstResponder())
            {
                return false;
            }
            FirstResponder = aResponder;
            return true;
        }

        /// <summary>Puts the window on screen and prints one line (kind: window, modal or sheet).</summary>
        internal void Show(string kind)
        {
            var wasVisible = IsVisible;
            if (!wasVisible)
            {
                VisibleWindows.Add(this);
                Console.Error.WriteLine($"[{kind}] {GetType().Name} \"{Title}\" shown");
            }
            else
            {
                VisibleWindows.Remove(this);
                VisibleWindows.Add(this);
            }
            if (!wasVisible)
            {
                NSView.NotifyAppear(contentView, null);
            }
            // This stub keeps no key window, so DidBecomeKey is raised on every Show, even for a
            // window already on screen. AppKit sends it only when the window actually becomes key.
            DidBecomeKey?.Invoke(this, EventArgs.Empty);
        }

        public virtual void MakeKeyAndOrderFront(NSObject sender) => Show("window");

        public virtual void OrderOut(NSObject sender)
        {
            if (VisibleWindows.Remove(this))
            {
                NSView.NotifyDisappear(contentView, null);
            }
        }

        public virtual void Close()
        {
            var n = NSNotification.FromName("NSWindowWillCloseNotification", this);
            WillClose?.Invoke(this, EventArgs.Empty);
            ObjCRuntime.Messaging.Send(Delegate, "windowWillClose:", n);
            NSNotificationCenter.DefaultCenter.PostNotification(n);
            var wasVisible = VisibleWindows.Remove(this);
            if (wasVisible)
            {
                Console.Error.WriteLine($"[window] {GetType().Name} \"{Title}\" closed");
                NSView.NotifyDisappear(contentView, null);
                NSApplication.SharedApplication.WindowClosed(this);
            }
        }

        /// <summary>Attaches the sheet; the handler gets the code EndSheet passes.</summary>
        public virtual void BeginSheet(NSWindow sheetWindow, Action<nint> completionHandler)
        {
            sheetWindow.SheetParent = this;
            sheetWindow.sheetHandler = completionHandler;
            AttachedSheet = sheetWindow;
            sheetWindow.Show("sheet");
        }

        public virtual void EndSheet(NSWindow sheetWindow) => EndSheet(sheetWindow, (nint)(long)NSModalResponse.Stop);

        /// <summary>Removes the sheet from the screen, then calls its completion handler with the code.</summary>
        public virtual void EndSheet(NSWindow sheetWindow, nint returnCode)
        {
            if (sheetWindow == null || sheetWindow.SheetParent != this)
            {
                return;
            }
            var handler = sheetWindow.sheetHandler;
            sheetWindow.sheetHandler = null;
            sheetWindow.SheetParent = null;
            if (AttachedSheet == sheetWindow)
            {
                AttachedSheet = null;
            }
            sheetWindow.OrderOut(this);
            handler?.Invoke(returnCode);
        }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (key == "contentView" && child is NSView v)
            {
                ContentView = v;
            }
        }

        internal override bool NibSetOutlet(string property, NSObject destination)
        {
            switch (property)
            {
                case "delegate":
                    Delegate = destination;
                    return true;
            }
            return false;
        }

        internal override void NibApply(XElement e)
        {
            Title = NibAttr(e, "title") ?? Title;
            Identifier = NibAttr(e, "identifier");
        }
    }

    [Register("NSPanel", true)]
    public partial class NSPanel : NSWindow
    {
        public NSPanel()
        {
        }
    }
}
