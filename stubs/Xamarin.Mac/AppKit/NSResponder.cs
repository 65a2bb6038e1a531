// Headless stand-in for Xamarin.Mac's AppKit.NSResponder: the event methods exist so subclasses can override them;
// nothing sends real events.
using System;
using Foundation;

namespace AppKit
{
    [Register("NSResponder", true)]
    public partial class NSResponder : NSObject
    {
        public NSResponder()
        {
        }

        protected NSResponder(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSResponder(NSCoder coder) : base(coder)
        {
        }

        public virtual NSResponder NextResponder { get; set; }

        public virtual NSMenu Menu { get; set; }

        [Export("becomeFirstResponder")]
        public virtual bool BecomeFirstResponder() => true;

        [Export("resignFirstResponder")]
        public virtual bool ResignFirstResponder() => true;

        [Export("keyDown:")]
        public virtual void KeyDown(NSEvent theEvent)
        {
            NextResponder?.KeyDown(theEvent);
        }

        [Export("mouseDown:")]
        public virtual void MouseDown(NSEvent theEvent)
        {
            NextResponder?.MouseDown(theEvent);
        }

        /// <summary>
        /// These three do nothing here, unlike AppKit, whose default NSResponder implementations
        /// pass the event on to the next responder.
        /// </summary>
        [Export("mouseEntered:")]
        public virtual void MouseEntered(NSEvent theEvent)
        {
        }

        [Export("mouseExited:")]
        public virtual void MouseExited(NSEvent theEvent)
        {
        }

        [Export("mouseMoved:")]
        public virtual void MouseMoved(NSEvent theEvent)
        {
        }
    }
}
