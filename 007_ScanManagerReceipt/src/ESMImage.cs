using System;
using AppKit;

namespace ScanManagerReceipt
{
    /// <summary>
    /// A loaded page image with the pixel size of its source bitmap. Disposing it disposes the
    /// image.
    /// </summary>
    public class ESMImage : IDisposable
    {
        public NSImage Value { get; set; }

        public int PixelWidth { get; set; }

        public int PixelHeight { get; set; }

        public void Dispose()
        {
            Value?.Dispose();
            Value = null;
        }
    }
}
