/*
 * Window class registered as "QBUploadWindow", which QBUploadWindowController casts its window to.
 * Its constructors and AwakeFromNib only defer to NSWindow.
 */
using System;
using Foundation;
using ReceiptDB.Model;
using AppKit;
using WebKit;
using Newtonsoft.Json;

namespace ScanManagerReceipt.QuickBooks
{
    [Register("QBUploadWindow")]
    public class QBUploadWindow : NSWindow
    {
        public QBUploadWindow(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public QBUploadWindow(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
