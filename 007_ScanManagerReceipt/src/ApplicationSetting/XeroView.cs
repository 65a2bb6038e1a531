using System;
using AppKit;
using Foundation;

namespace ScanManagerReceipt.ApplicationSetting
{
    public partial class XeroView : NSView
    {
        #region Constructors

        // Called when created from unmanaged code
        public XeroView(IntPtr handle) : base(handle)
        {
            // Both constructors share Initialize, so setup placed there runs however the view is
            // created.
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public XeroView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion
    }
}
