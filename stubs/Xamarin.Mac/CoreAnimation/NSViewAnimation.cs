// Headless stand-in for Xamarin.Mac's AppKit.NSAnimation and NSViewAnimation: StartAnimation moves each target view
// to its end frame at once and posts AnimationDidEnd to the main loop (non-blocking, as NSViewAnimation runs).
using System;
using Foundation;

namespace AppKit
{
    [Register("NSAnimation", true)]
    public class NSAnimation : NSObject
    {
        public double Duration { get; set; }

        public event EventHandler AnimationDidEnd;

        public virtual void StartAnimation()
        {
            BeginInvokeOnMainThread(() => AnimationDidEnd?.Invoke(this, EventArgs.Empty));
        }
    }

    [Register("NSViewAnimation", true)]
    public class NSViewAnimation : NSAnimation
    {
        readonly NSDictionary[] viewAnimations;

        public NSViewAnimation(NSDictionary[] viewAnimations)
        {
            this.viewAnimations = viewAnimations ?? new NSDictionary[0];
        }

        public static NSString TargetKey { get; } = new NSString("NSViewAnimationTargetKey");

        public static NSString EndFrameKey { get; } = new NSString("NSViewAnimationEndFrameKey");

        public override void StartAnimation()
        {
            foreach (var animation in viewAnimations)
            {
                if (animation?[TargetKey] is NSView view && animation[EndFrameKey] is NSValue frame)
                {
                    view.Frame = frame.CGRectValue;
                }
            }
            base.StartAnimation();
        }
    }
}
