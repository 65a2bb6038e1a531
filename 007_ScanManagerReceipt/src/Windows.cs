/*
 * Two NSWindow subclasses that let the named nib windows be created as managed types. Register
 * supplies the Objective-C class name the nib refers to, the IntPtr constructor wraps an existing
 * native window, and the initWithCoder: constructor serves nib loading.
 */
using System;
using AppKit;
using Foundation;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Window of the ApplicationSettingDialog nib.
    /// </summary>
    [Register("ApplicationSettingDialog")]
    public class ApplicationSettingDialog : NSWindow
    {
        public ApplicationSettingDialog(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public ApplicationSettingDialog(NSCoder coder) : base(coder)
        {
        }
    }

    /// <summary>
    /// Window of the Qifwindow nib.
    /// </summary>
    [Register("Qifwindow")]
    public class Qifwindow : NSWindow
    {
        public Qifwindow(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public Qifwindow(NSCoder coder) : base(coder)
        {
        }
    }
}
