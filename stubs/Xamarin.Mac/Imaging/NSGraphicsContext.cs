// Headless stand-in for Xamarin.Mac's AppKit.NSGraphicsContext, NSAffineTransform and NSGraphics: drawing goes into
// real bitmaps (see CGContext). The current context is kept per thread, as in AppKit.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public enum NSCompositingOperation : ulong
    {
        Clear = 0,
        Copy = 1,
        SourceOver = 2,
    }

    [Register("NSGraphicsContext", true)]
    public class NSGraphicsContext : NSObject
    {
        [ThreadStatic]
        static NSGraphicsContext current;

        internal NSGraphicsContext(CGContext context)
        {
            CGContext = context;
        }

        public static NSGraphicsContext CurrentContext
        {
            get => current;
            set => current = value;
        }

        public CGContext CGContext { get; }

        /// <summary>A context that draws into the bitmap of the rep (user space in the rep's points).</summary>
        public static NSGraphicsContext FromBitmap(NSBitmapImageRep bitmapRep)
        {
            return new NSGraphicsContext(new CGContext(bitmapRep.Buffer, (double)bitmapRep.Size.Width, (double)bitmapRep.Size.Height));
        }

        public void SaveGraphicsState() => CGContext.SaveState();

        public void RestoreGraphicsState() => CGContext.RestoreState();

        public void FlushGraphics()
        {
        }
    }

    [Register("NSAffineTransform", true)]
    public class NSAffineTransform : NSObject
    {
        internal Affine Matrix = Affine.Identity;

        public NSAffineTransform()
        {
        }

        /// <summary>Turns the coordinates first, then applies the transform as it was (counter-clockwise for positive angles).</summary>
        public void RotateByDegrees(nfloat angle)
        {
            Matrix = Affine.Rotation((double)angle).Then(Matrix);
        }

        public void Translate(nfloat deltaX, nfloat deltaY)
        {
            Matrix = Affine.Translation((double)deltaX, (double)deltaY).Then(Matrix);
        }

        /// <summary>This transform, then transform.</summary>
        public void AppendTransform(NSAffineTransform transform)
        {
            Matrix = Matrix.Then(transform.Matrix);
        }

        /// <summary>Applies the transform to the current context's coordinates (before its own transform).</summary>
        public void Concat()
        {
            var context = NSGraphicsContext.CurrentContext?.CGContext;
            if (context != null)
            {
                context.Ctm = Matrix.Then(context.Ctm);
            }
        }
    }

    public static class NSGraphics
    {
        /// <summary>Fills rect in the current context with the fill colour last set there (black when none was).</summary>
        public static void RectFill(CGRect rect, NSCompositingOperation op)
        {
            var context = NSGraphicsContext.CurrentContext?.CGContext;
            context?.FillRect(rect, op == NSCompositingOperation.Clear ? default : context.FillColor, op != NSCompositingOperation.SourceOver);
        }
    }
}
