using System;
using Foundation;
using AppKit;
using System.Linq;
using ScanManagerReceipt;

namespace ScanManagerReceipt.ApplicationSetting
{
    /// <summary>
    /// View class registered for the XIB; like QBView it has no state of its own and an empty
    /// Initialize.
    /// </summary>
    [Register("MYOBView")]
    public class MYOBView : NSView
    {
        #region Constructors

        // Called when created from unmanaged code
        public MYOBView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public MYOBView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

        /// <summary>
        /// Has no outlets to release, so the body stays empty.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
        }
	}
}
