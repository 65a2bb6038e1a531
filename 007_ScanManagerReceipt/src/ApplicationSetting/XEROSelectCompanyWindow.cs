/*
 * Defines the native window class registered under the Xero company-selection name. It only
 * forwards its constructors and AwakeFromNib to NSWindow and adds nothing of its own.
 */
using System;
using AppKit;
using Foundation;

namespace ScanManagerReceipt.ApplicationSetting
{
    [Register("XEROSelectCompanyWindow")]
    public partial class XEROSelectCompanyWindow : NSWindow
    {
        public XEROSelectCompanyWindow(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public XEROSelectCompanyWindow(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

        }
    }
}
