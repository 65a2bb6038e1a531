/*
 * Registers a plain NSView subclass under the name ManageColumnSettingView for nib loading. Both
 * constructors call an empty Initialize hook, and the class adds no behavior.
 */
using Foundation;
using System;
using AppKit;
using ReceiptDB;
using TfxUtility;

namespace ScanManagerReceipt
{
    [Foundation.Register("ManageColumnSettingView")]
    public class ManageColumnSettingView : NSView
    {
        public ManageColumnSettingView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ManageColumnSettingView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {

        }

    }
}
