// Headless stand-in for Xamarin.Mac's AppKit.NSImage: an image made of representations (here bitmaps of real pixels,
// see NSBitmapImageRep), read from files and streams through SixLabors.ImageSharp, drawn into other bitmaps with
// LockFocus/UnlockFocus and NSGraphicsContext, and written as TIFF.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    [Register("NSImage", true)]
    public partial class NSImage : NSObject
    {
        static readonly ConcurrentDictionary<string, NSImage> named = new ConcurrentDictionary<string, NSImage>();

        readonly List<NSImageRep> representations = new List<NSImageRep>();
        NSGraphicsContext focusContext;
        NSGraphicsContext previousContext;
        NSBitmapImageRep focusRep;
        CGSize size;

        public NSImage()
        {
        }

        /// <summary>An empty image of the given size in points; LockFocus gives it a bitmap of that many pixels.</summary>
        public NSImage(CGSize aSize)
        {
            size = aSize;
        }

        /// <summary>Reads a JPEG, PNG, TIFF, GIF or BMP file; throws when it is missing or no image, as Xamarin does.</summary>
        public NSImage(string fileName)
        {
            if (!LoadFrom(File.Exists(fileName) ? File.ReadAllBytes(fileName) : null))
            {
                throw InitFailed("initWithContentsOfFile:");
            }
        }

        [Export("initWithCoder:")]
        public NSImage(NSCoder coder) : base(coder)
        {
        }

        /// <summary>Reads the rest of the stream as an image file; throws when it is no image, as Xamarin does.</summary>
        public static NSImage FromStream(Stream stream)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            var image = new NSImage();
            if (!image.LoadFrom(memory.ToArray()))
            {
                throw InitFailed("initWithData:");
            }
            return image;
        }

        /// <summary>
        /// The image file named so (with or without its extension) in the main bundle's resources, the same object on
        /// every call; null when there is none.
        /// </summary>
        public static NSImage ImageNamed(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (named.TryGetValue(name, out var cached))
            {
                return cached;
            }
            var folder = NSBundle.MainBundle?.ResourcePath;
            if (string.IsNullOrEmpty(folder))
            {
                return null;
            }
            foreach (var candidate in new[] { "", ".png", ".tiff", ".tif", ".jpg", ".jpeg", ".gif", ".bmp" }.Select(ext => Path.Combine(folder, name + ext)))
            {
                if (File.Exists(candidate))
                {
                    var image = new NSImage();
                    if (image.LoadFrom(File.ReadAllBytes(candidate)))
                    {
                        return named.GetOrAdd(name, image);
                    }
                }
            }
            return null;
        }

        static Exception InitFailed(string selector)
        {
            return new Exception($"Could not initialize an instance of the type 'AppKit.NSImage': the native '{selector}' method returned nil.");
        }

        bool LoadFrom(byte[] bytes)
        {
            var buffer = bytes == null ? null : PixelBuffer.Decode(bytes);
            if (buffer == null)
            {
                return false;
            }
            AddRepresentation(new NSBitmapImageRep(buffer));
            return true;
        }

        /// <summary>Size in points; set from the first representation when it was not given.</summary>
        public CGSize Size
        {
            get => size;
            set => size = value;
        }

        public NSImageRep[] Representations() => representations.ToArray();

        public void AddRepresentation(NSImageRep imageRep)
        {
            if (imageRep == null)
            {
                return;
            }
            representations.Add(imageRep);
            if (size.Width == 0 && size.Height == 0)
            {
                size = imageRep.Size;
            }
        }

        NSBitmapImageRep Bitmap => representations.OfType<NSBitmapImageRep>().FirstOrDefault();

        /// <summary>The first bitmap as a Core Graphics image (null when there is none).</summary>
        public CGImage CGImage
        {
            get
            {
                var bitmap = Bitmap;
                return bitmap == null ? null : new CGImage(bitmap.Buffer);
            }
        }

        /// <summary>The first bitmap as an uncompressed TIFF file.</summary>
        public NSData AsTiff()
        {
            var bitmap = Bitmap;
            return bitmap == null ? null : NSData.FromArray(bitmap.Buffer.Encode(PixelFileType.Tiff));
        }

        /// <summary>Draws the whole image into rect of the current context (source over, opaque).</summary>
        public void Draw(CGRect rect)
        {
            Draw(rect, CGRect.Empty, NSCompositingOperation.SourceOver, 1);
        }

        /// <summary>Draws the part srcRect of the image (all of it when empty) into dstRect of the current context.</summary>
        public void Draw(CGRect dstRect, CGRect srcRect, NSCompositingOperation op, nfloat delta)
        {
            var context = NSGraphicsContext.CurrentContext?.CGContext;
            var bitmap = Bitmap;
            if (context == null || bitmap == null)
            {
                return;
            }
            context.DrawImage(bitmap.Buffer, (double)size.Width, (double)size.Height, dstRect, srcRect, op == NSCompositingOperation.Copy, (double)delta);
        }

        /// <summary>
        /// Makes a bitmap of the image's size (one pixel a point, holding what the image showed) the current drawing
        /// context until UnlockFocus.
        /// </summary>
        public void LockFocus()
        {
            var buffer = new PixelBuffer((int)Math.Ceiling((double)size.Width), (int)Math.Ceiling((double)size.Height), 8, 4, true, PixelBuffer.RgbSpace);
            focusRep = new NSBitmapImageRep(buffer) { Size = size };
            focusContext = NSGraphicsContext.FromBitmap(focusRep);
            var old = Bitmap;
            if (old != null)
            {
                focusContext.CGContext.DrawImage(old.Buffer, (double)size.Width, (double)size.Height, new CGRect(CGPoint.Empty, size), CGRect.Empty, true, 1);
            }
            previousContext = NSGraphicsContext.CurrentContext;
            NSGraphicsContext.CurrentContext = focusContext;
        }

        /// <summary>Ends LockFocus: the bitmap drawn into becomes the image's only representation.</summary>
        public void UnlockFocus()
        {
            if (focusContext == null)
            {
                return;
            }
            NSGraphicsContext.CurrentContext = previousContext;
            representations.Clear();
            representations.Add(focusRep);
            focusContext = null;
            previousContext = null;
            focusRep = null;
        }
    }
}
