// Headless stand-in for Xamarin.Mac's AppKit.NSImageRep and NSBitmapImageRep: a bitmap of real pixels (decoded and
// encoded through SixLabors.ImageSharp) with the layout AppKit reports for it.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public enum NSBitmapImageFileType : ulong
    {
        Tiff = 0,
        Jpeg = 3,
        Png = 4,
    }

    [Register("NSImageRep", true)]
    public class NSImageRep : NSObject
    {
        protected NSImageRep()
        {
        }

        public virtual nint PixelsWide => 0;

        public virtual nint PixelsHigh => 0;

        public virtual nint BitsPerSample => 0;

        public virtual bool HasAlpha => false;

        public virtual string ColorSpaceName => null;

        /// <summary>Size in points (1/72 inch): the pixel size at 72 dpi.</summary>
        public virtual CGSize Size { get; set; }
    }

    [Register("NSBitmapImageRep", true)]
    public class NSBitmapImageRep : NSImageRep
    {
        internal NSBitmapImageRep(PixelBuffer buffer)
        {
            Buffer = buffer;
            Size = new CGSize(buffer.Width * 72.0 / buffer.DpiX, buffer.Height * 72.0 / buffer.DpiY);
        }

        /// <summary>
        /// A new bitmap of the given layout, all samples zero. planes must be IntPtr.Zero (the rep owns its pixels);
        /// rBytes and pBits may be 0 for the packed defaults. A colour space whose component count, with alpha,
        /// does not match spp gives no rep, as in AppKit (an exception here).
        /// </summary>
        public NSBitmapImageRep(IntPtr planes, nint width, nint height, nint bps, nint spp, bool alpha, bool isPlanar, string colorSpaceName, nint rBytes, nint pBits)
        {
            int components = colorSpaceName != null && colorSpaceName.Contains("CMYK") ? 4 : colorSpaceName != null && (colorSpaceName.Contains("White") || colorSpaceName.Contains("Black")) ? 1 : 3;
            if (planes != IntPtr.Zero || width <= 0 || height <= 0 || bps <= 0 || spp != components + (alpha ? 1 : 0))
            {
                throw new Exception("Could not initialize an instance of the type 'AppKit.NSBitmapImageRep': the native 'initWithBitmapDataPlanes:pixelsWide:pixelsHigh:bitsPerSample:samplesPerPixel:hasAlpha:isPlanar:colorSpaceName:bytesPerRow:bitsPerPixel:' method returned nil.");
            }
            Buffer = new PixelBuffer((int)width, (int)height, (int)bps, (int)spp, alpha, colorSpaceName)
            {
                IsPlanar = isPlanar,
            };
            if (pBits > 0)
            {
                Buffer.BitsPerPixel = (int)pBits;
            }
            Size = new CGSize((double)width, (double)height);
        }

        internal PixelBuffer Buffer { get; }

        public override nint PixelsWide => Buffer.Width;

        public override nint PixelsHigh => Buffer.Height;

        public override nint BitsPerSample => Buffer.BitsPerSample;

        public override bool HasAlpha => Buffer.HasAlpha;

        public override string ColorSpaceName => Buffer.ColorSpaceName;

        public nint SamplesPerPixel => Buffer.SamplesPerPixel;

        public bool IsPlanar => Buffer.IsPlanar;

        public nint BitsPerPixel => Buffer.BitsPerPixel;

        public nint BytesPerRow => Buffer.BytesPerRow;

        public override CGSize Size
        {
            get => base.Size;
            set
            {
                base.Size = value;
                // The point size fixes the resolution that the encoded file states.
                if (Buffer != null && value.Width > 0 && value.Height > 0)
                {
                    Buffer.DpiX = Buffer.Width * 72.0 / (double)value.Width;
                    Buffer.DpiY = Buffer.Height * 72.0 / (double)value.Height;
                }
            }
        }

        /// <summary>The bitmap encoded as a PNG, JPEG or TIFF file (properties are not read).</summary>
        public NSData RepresentationUsingTypeProperties(NSBitmapImageFileType storageType, NSDictionary properties)
        {
            PixelFileType type;
            switch (storageType)
            {
                case NSBitmapImageFileType.Png:
                    type = PixelFileType.Png;
                    break;
                case NSBitmapImageFileType.Jpeg:
                    type = PixelFileType.Jpeg;
                    break;
                case NSBitmapImageFileType.Tiff:
                    type = PixelFileType.Tiff;
                    break;
                default:
                    return null;
            }
            return NSData.FromArray(Buffer.Encode(type));
        }
    }
}
