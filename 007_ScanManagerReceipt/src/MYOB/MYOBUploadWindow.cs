/*
 * Window class registered as MYOBUploadWindow so the upload nib can create it; it only calls the
 * base AwakeFromNib.
 */
using AppKit;
using Foundation;
namespace ScanManagerReceipt.MYOB
{
    using System;
    using ObjCRuntime;

    [Register("MYOBUploadWindow")]
    public class MYOBUploadWindow : NSWindow
    {
        public MYOBUploadWindow(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public MYOBUploadWindow(NSCoder coder) : base(coder) { }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

    }
}
