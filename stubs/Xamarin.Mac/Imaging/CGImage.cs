// Headless stand-in for Xamarin.Mac's CoreGraphics.CGImage: an immutable bitmap of real pixels.
using System;

namespace CoreGraphics
{
    public class CGImage : IDisposable
    {
        internal CGImage(PixelBuffer buffer)
        {
            Buffer = buffer;
        }

        internal PixelBuffer Buffer { get; }

        public nint BitsPerPixel => Buffer.BitsPerPixel;

        public void Dispose()
        {
        }
    }
}
