using System;
using Foundation;
using AppKit;

namespace ScanManagerReceipt.MYOB
{
    /// <summary>
    /// Window class for the export dialog, loaded from the nib.
    /// </summary>
    [Register("MYOBImportWindow")]
    public class MYOBImportWindow : NSWindow
    {
        #region Constructors
        // Called when created from unmanaged code
        public MYOBImportWindow(IntPtr handle) : base(handle)
        { }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public MYOBImportWindow(NSCoder coder) : base(coder)
        { }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        #endregion
    }
}
