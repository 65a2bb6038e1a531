// Headless stand-in for Xamarin.Mac's CoreImage (CIImage, CIFilter, CIContext): images of real pixels and the one
// filter the code asks for, "CILanczosScaleTransform" (inputImage, inputScale, inputAspectRatio), handed to
// SixLabors.ImageSharp's Lanczos-3 resampler.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace CoreImage
{
    [Register("CIImage", true)]
    public class CIImage : NSObject
    {
        internal CIImage(PixelBuffer buffer)
        {
            Buffer = buffer;
        }

        internal PixelBuffer Buffer { get; }

        /// <summary>The image file at a file URL; null when it cannot be read.</summary>
        public static CIImage FromUrl(NSUrl url)
        {
            var path = url?.Path;
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
            {
                return null;
            }
            var buffer = PixelBuffer.Decode(System.IO.File.ReadAllBytes(path));
            return buffer == null ? null : new CIImage(buffer);
        }

        /// <summary>The pixel rectangle the image covers.</summary>
        public CGRect Extent => new CGRect(0, 0, Buffer.Width, Buffer.Height);
    }

    public class CIContextOptions
    {
    }

    [Register("CIContext", true)]
    public class CIContext : NSObject
    {
        public CIContext(CIContextOptions options)
        {
        }

        /// <summary>Renders the part fromRect (pixels, origin bottom left) of image.</summary>
        public CGImage CreateCGImage(CIImage image, CGRect fromRect)
        {
            if (image == null)
            {
                return null;
            }
            return new CGImage(image.Buffer.Crop((double)fromRect.X, (double)fromRect.Y, (double)fromRect.Width, (double)fromRect.Height));
        }
    }

    [Register("CIFilter", true)]
    public class CIFilter : NSObject
    {
        readonly Dictionary<string, NSObject> inputs = new Dictionary<string, NSObject>();

        CIFilter(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>The filter of that name; null for a name the stand-in does not know.</summary>
        public static CIFilter FromName(string filterName)
        {
            return filterName == "CILanczosScaleTransform" ? new CIFilter(filterName) : null;
        }

        /// <summary>Key-value coding of the filter's inputs; "outputImage" runs the filter.</summary>
        public override NSObject ValueForKey(NSString key)
        {
            if (key == "outputImage")
            {
                return OutputImage;
            }
            return inputs.TryGetValue(key, out var value) ? value : null;
        }

        public override void SetValueForKey(NSObject value, NSString key)
        {
            inputs[key] = value;
        }

        CIImage OutputImage
        {
            get
            {
                if (!(ValueForKey(new NSString("inputImage")) is CIImage input))
                {
                    return null;
                }
                double scale = ValueForKey(new NSString("inputScale")) is NSNumber s ? s.DoubleValue : 1;
                double aspect = ValueForKey(new NSString("inputAspectRatio")) is NSNumber a ? a.DoubleValue : 1;
                return new CIImage(input.Buffer.ScaleLanczos(scale * aspect, scale));
            }
        }
    }
}
