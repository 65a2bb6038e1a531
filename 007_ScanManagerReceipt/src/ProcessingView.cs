/*
 * An image view that shows a spinning icon while work is in progress. AwakeFromNib builds a
 * sublayer holding the "icn_edit_scanning" image and a repeating rotation. StartProcessing shows
 * the view and attaches the rotation, and StopProcessing removes it and hides everything again.
 * The view starts hidden, so nothing appears until StartProcessing is called.
 */
using System;
using System.Runtime.Serialization.Json;
using AppKit;
using CoreGraphics;
using Foundation;
using ReceiptDB.Model;
using CoreAnimation;

namespace ScanManagerReceipt
{
    [Register("ProcessingView")]
    public class ProcessingView : NSImageView
    {
        CALayer animationLayer = new CALayer();
        CABasicAnimation rotateAnimation = CABasicAnimation.FromKeyPath("transform.rotation");

        #region Constructors
        public ProcessingView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ProcessingView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
            Hidden = true;
        }
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            try {
                rotateAnimation.From = NSObject.FromObject((nfloat)0);
                // One full turn per 2-second cycle; with infinite repeats the animation runs until
                // it is removed.
                rotateAnimation.To = NSObject.FromObject(-2 * Math.PI);

                rotateAnimation.Duration = 2.0;

                rotateAnimation.RepeatCount = float.PositiveInfinity;
                rotateAnimation.Cumulative = true;

                animationLayer.Frame = Frame;
                animationLayer.Contents = NSImage.ImageNamed("icn_edit_scanning")?.CGImage;
                // Centres the layer on half of the image's preferred size, for example (16,16) for
                // a 32×32 image, not on the view's centre.
                animationLayer.Position = new CGPoint(animationLayer.PreferredFrameSize().Width / 2, animationLayer.PreferredFrameSize().Height / 2);
                WantsLayer = true;
                Layer?.AddSublayer(animationLayer);
            }
            catch (System.Exception e)
            {
            }
        }

        public void StartProcessing()
        {
            Hidden = false;
            animationLayer.Hidden = false;
            // Adding an animation under an existing key replaces the earlier one, so repeated
            // Start calls do not stack rotations.
            animationLayer.AddAnimation(rotateAnimation, "ProcessingViewRotation");
        }
        public void StopProcessing()
        {
            animationLayer.RemoveAllAnimations();
            animationLayer.Hidden = true;
            Hidden = true;
        }
    }
}
