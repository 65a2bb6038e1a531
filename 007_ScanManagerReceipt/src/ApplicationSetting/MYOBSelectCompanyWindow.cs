/*
 * Defines the native window class registered under the MYOB company-selection name. It only
 * forwards its constructors and AwakeFromNib to NSWindow and adds no behaviour of its own.
 */
using System;
using AppKit;
using Foundation;

namespace ScanManagerReceipt.ApplicationSetting
{
    [Register("MYOBSelectCompanyWindow")]
    public partial class MYOBSelectCompanyWindow : NSWindow
    {
        public MYOBSelectCompanyWindow(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public MYOBSelectCompanyWindow(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

        }
    }
}
