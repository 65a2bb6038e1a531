using System;
using AppKit;
using Foundation;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Flat button that paints its own background and title colours.
    /// </summary>
    [Register("ImageButton")]
    public class ImageButton : NSButton
    {
        NSColor titleColor;
        NSColor backgroundColor;

        public ImageButton(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public ImageButton(NSCoder coder) : base(coder)
        {
        }

        public NSColor TitleColor
        {
            get { return titleColor; }
            set
            {
                titleColor = value;
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Painted on the button's layer; null clears it.
        /// </summary>
        public NSColor BackgroundColor
        {
            get { return backgroundColor; }
            set
            {
                backgroundColor = value;
                WantsLayer = true;
                Layer.BackgroundColor = value?.CGColor;
            }
        }
    }
}
