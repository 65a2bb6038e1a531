/*
 * Window class registered with the Objective-C runtime as MYOBLoginWindow so its nib can create
 * it; it adds nothing to NSWindow.
 */
using AppKit;
using Foundation;
namespace ScanManagerReceipt.MYOB
{
    using System;
    using ObjCRuntime;
    [Register("MYOBLoginWindow")]
    public class MYOBLoginWindow: NSWindow
    {
        public MYOBLoginWindow(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public MYOBLoginWindow(NSCoder coder) : base(coder) { }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
