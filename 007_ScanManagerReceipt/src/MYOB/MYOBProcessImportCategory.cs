/*
 * Window class registered as MYOBProcessImportCategory so the import sheet's nib can create it; it
 * only calls the base AwakeFromNib.
 */
using System;

using AppKit;

using Foundation;

using ReceiptDB;


using DralaNia.MYOB;

namespace ScanManagerReceipt.MYOB
{
    using ObjCRuntime;
    [Register("MYOBProcessImportCategory")]
    public class MYOBProcessImportCategory : NSWindow
    {
        public MYOBProcessImportCategory(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public MYOBProcessImportCategory(NSCoder coder) : base(coder) { }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
