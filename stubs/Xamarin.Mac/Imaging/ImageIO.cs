// Headless stand-in for Xamarin.Mac's ImageIO.CGImageDestination: writes the images added to it as a TIFF, PNG or
// JPEG file (by type identifier) through SixLabors.ImageSharp when it is closed.
using System;
using System.Collections.Generic;
using System.IO;
using CoreGraphics;
using Foundation;

namespace ImageIO
{
    public class CGImageDestinationOptions
    {
    }

    public class CGImageDestination : IDisposable
    {
        readonly List<CGImage> images = new List<CGImage>();
        readonly string path;
        readonly PixelFileType type;

        CGImageDestination(string path, PixelFileType type)
        {
            this.path = path;
            this.type = type;
        }

        /// <summary>A destination for the file URL; null for a type other than public.tiff, public.png or public.jpeg.</summary>
        public static CGImageDestination Create(NSUrl url, string typeIdentifier, int imageCount)
        {
            PixelFileType type;
            switch (typeIdentifier)
            {
                case "public.tiff":
                    type = PixelFileType.Tiff;
                    break;
                case "public.png":
                    type = PixelFileType.Png;
                    break;
                case "public.jpeg":
                    type = PixelFileType.Jpeg;
                    break;
                default:
                    return null;
            }
            var path = url?.Path;
            return string.IsNullOrEmpty(path) ? null : new CGImageDestination(path, type);
        }

        public void AddImage(CGImage image, CGImageDestinationOptions options)
        {
            if (image != null)
            {
                images.Add(image);
            }
        }

        /// <summary>Writes the file (the first image added); false when there is none or it cannot be written.</summary>
        public bool Close()
        {
            if (images.Count == 0)
            {
                return false;
            }
            try
            {
                File.WriteAllBytes(path, images[0].Buffer.Encode(type));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
