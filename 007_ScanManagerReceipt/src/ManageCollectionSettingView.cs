/*
 * Registers a plain NSView subclass under the name ManageCollectionSettingView for nib loading.
 * Both constructors call an empty Initialize hook, and the class adds no behavior.
 */
using Foundation;
using System;
using AppKit;
using ReceiptDB;
using TfxUtility;

namespace ScanManagerReceipt
{
    [Foundation.Register("ManageCollectionSettingView")]
    public class ManageCollectionSettingView : NSView
    {
        public ManageCollectionSettingView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ManageCollectionSettingView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {

        }

    }
}
