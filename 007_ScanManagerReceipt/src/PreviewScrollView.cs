using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Zoom notification raised by a pinch (magnify) gesture, as opposed to a zoom set by code.
    /// </summary>
    public class MagnifyEvent : EventArgs
    {
    }

    /// <summary>
    /// Scroll view that shows one image in its document view (an NSImageView from the nib).
    /// Scale is in percent of the whole-page fit: 100 shows the whole page, MaxScale four times
    /// that. Each scale change resizes the document view and raises OnZoom.
    /// </summary>
    [Register("PreviewScrollView")]
    public class PreviewScrollView : NSScrollView
    {
        const int kMinScale = 100;
        const int kMaxScale = 400;

        NSImage image;
        int scale = kMinScale;
        CGPoint scrollPercentage = CGPoint.Empty;

        public event EventHandler OnZoom;

        public PreviewScrollView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public PreviewScrollView(NSCoder coder) : base(coder)
        {
        }

        public NSImage Image
        {
            get { return image; }
            set
            {
                image = value;
                var imageView = DocumentView as NSImageView;
                if (imageView != null)
                {
                    imageView.Image = value;
                }
                UpdateDocumentSize();
            }
        }

        public int MinScale
        {
            get { return kMinScale; }
        }

        public int MaxScale
        {
            get { return kMaxScale; }
        }

        public int Scale
        {
            get { return scale; }
            set
            {
                scale = Math.Max(kMinScale, Math.Min(kMaxScale, value));
                UpdateDocumentSize();
                OnZoom?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Scroll position as a fraction (0 to 1) of the scrollable width and height.
        /// </summary>
        public CGPoint ScrollPercentage
        {
            get { return scrollPercentage; }
            set
            {
                scrollPercentage = new CGPoint(Clamp01(value.X), Clamp01(value.Y));
                ApplyScrollPosition();
            }
        }

        /// <summary>
        /// Sets the scale at which the image width fills the visible width.
        /// </summary>
        public void FitToWidth()
        {
            var page = PageFitFactor();
            var imageSize = image?.Size ?? CGSize.Empty;
            var visible = ContentSize;
            if (page <= 0 || imageSize.Width <= 0 || visible.Width <= 0)
            {
                return;
            }
            var widthFactor = visible.Width / imageSize.Width;
            Scale = (int)Math.Round(100 * (double)(widthFactor / page));
        }

        /// <summary>
        /// The factor that fits the whole image in the visible area; 0 without an image.
        /// </summary>
        nfloat PageFitFactor()
        {
            var imageSize = image?.Size ?? CGSize.Empty;
            var visible = ContentSize;
            if (imageSize.Width <= 0 || imageSize.Height <= 0 || visible.Width <= 0 || visible.Height <= 0)
            {
                return 0;
            }
            return (nfloat)Math.Min((double)(visible.Width / imageSize.Width), (double)(visible.Height / imageSize.Height));
        }

        void UpdateDocumentSize()
        {
            var documentView = DocumentView;
            if (documentView == null)
            {
                return;
            }
            var factor = PageFitFactor() * scale / 100;
            var imageSize = image?.Size ?? CGSize.Empty;
            documentView.SetFrameSize(new CGSize(imageSize.Width * factor, imageSize.Height * factor));
            ApplyScrollPosition();
        }

        void ApplyScrollPosition()
        {
            var documentView = DocumentView;
            if (documentView == null)
            {
                return;
            }
            var visible = ContentSize;
            var size = documentView.Frame.Size;
            var x = (nfloat)Math.Max(0, (double)(size.Width - visible.Width)) * scrollPercentage.X;
            var y = (nfloat)Math.Max(0, (double)(size.Height - visible.Height)) * scrollPercentage.Y;
            documentView.ScrollPoint(new CGPoint(x, y));
        }

        static nfloat Clamp01(nfloat value)
        {
            return (nfloat)Math.Max(0, Math.Min(1, (double)value));
        }
    }
}
