/*
 * An AppKit view that a nib can create by the registered name LanguageSettingView; both
 * constructors run an empty Initialize hook, and the view adds no behaviour of its own.
 */
using System;
using Foundation;
using AppKit;

namespace ScanManagerReceipt
{
    [Register("LanguageSettingView")]
    public class LanguageSettingView : NSView
    {
        #region Constructors
        public LanguageSettingView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public LanguageSettingView(NSCoder coder) : base(coder)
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
