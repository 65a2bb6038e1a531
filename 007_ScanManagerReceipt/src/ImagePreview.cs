using System;
using AppKit;
using Foundation;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Root view of the ImagePreview nib.
    /// </summary>
    [Register("ImagePreview")]
    public class ImagePreview : NSView
    {
        public ImagePreview(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public ImagePreview(NSCoder coder) : base(coder)
        {
        }
    }
}
