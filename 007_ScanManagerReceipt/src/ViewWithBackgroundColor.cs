/*
 * Keeps the chosen colour and, on every set, turns on layer backing before writing the colour's
 * CGColor to the layer, since an NSView has no layer until WantsLayer is true. Setting null clears
 * the layer's colour.
 */
using System;
using AppKit;
using Foundation;

namespace ScanManagerReceipt
{
    /// <summary>
    /// A view filled with one colour, painted on its layer.
    /// </summary>
    [Register("ViewWithBackgroundColor")]
    public class ViewWithBackgroundColor : NSView
    {
        NSColor backgroundColor;

        public ViewWithBackgroundColor(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public ViewWithBackgroundColor(NSCoder coder) : base(coder)
        {
        }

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
