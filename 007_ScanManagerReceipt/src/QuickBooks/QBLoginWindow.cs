/*
 * Window class registered under "QBLoginWindow" for nib loading. It adds no behavior of its own:
 * both constructors and AwakeFromNib only defer to NSWindow.
 */
using System;
using Foundation;
using ReceiptDB.Model;
using AppKit;
using WebKit;
using Newtonsoft.Json;

namespace ScanManagerReceipt.QuickBooks
{
    [Register("QBLoginWindow")]
    public class QBLoginWindow : NSWindow
    {
        public QBLoginWindow(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public QBLoginWindow(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
