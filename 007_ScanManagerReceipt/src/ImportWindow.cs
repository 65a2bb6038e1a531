/*
 * Native window class registered as "ImportWindow" so a nib can create it; both constructors and
 * AwakeFromNib only defer to NSWindow.
 */
using System;
using Foundation;

namespace ScanManagerReceipt
{
    [Register("ImportWindow")]
    public class ImportWindow : AppKit.NSWindow
    {
        public ImportWindow (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public ImportWindow(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
