/*
 * Animates a split view's first two subviews to new frames so the divider lands at a given
 * position. It works out each pane's size along the split axis, clamps negative sizes to zero, and
 * asks the split view to re-tile once the animation ends.
 */
using System;
using CoreGraphics;
using AppKit;
using Foundation;

namespace ScanManagerReceipt
{
    public static class CocoaExtensions
    {
        /// <summary>
        /// Only Subviews 0 and 1 are resized, so the split view must have at least two. The divider
        /// index is used only to look up that divider's maximum position.
        /// </summary>
        public static void AnimatedSetPositionOfDivider(this NSSplitView splitView, float position, int divider)
        {
            var firstSubview = splitView.Subviews [0];
            var secondSubview = splitView.Subviews [1];

            var firstRect = firstSubview.Frame;
            var secondRect = secondSubview.Frame;

            // Resize the subviews
            if (splitView.IsVertical) {
                // A position of zero collapses the first pane. Otherwise the divider thickness is
                // subtracted. For example, width 500, thickness 1 and position 200 give a first
                // width of 199, and the next line gives a second width of 500 - 200 - 1 = 299.
                firstRect.Width = Math.Abs (position) < double.Epsilon ? (nfloat)0f : (nfloat)position - splitView.DividerThickness;
                secondRect.Width = Math.Abs ((double)((nfloat)position - splitView.MaxPositionOfDivider(divider))) < double.Epsilon ? (nfloat)0 : ((NSView)splitView).Bounds.Width - (nfloat)position - splitView.DividerThickness;
            }
            else {
                firstRect.Height = Math.Abs (position) < double.Epsilon ? (nfloat)0f : (nfloat)position - splitView.DividerThickness;
                secondRect.Height = Math.Abs ((double)((nfloat)position - splitView.MaxPositionOfDivider(divider))) < double.Epsilon ? (nfloat)0 : ((NSView)splitView).Bounds.Height - (nfloat)position -  splitView.DividerThickness;
            }

            // Positions smaller than the divider thickness, or past the bounds, would otherwise
            // produce negative sizes.
            firstRect.Width = (firstRect.Width < 0) ? 0 : firstRect.Width;
            firstRect.Height = (firstRect.Height < 0) ? 0 : firstRect.Height;
            secondRect.Width = (secondRect.Width < 0) ? 0 : secondRect.Width;
            secondRect.Height = (secondRect.Height < 0) ? 0 : secondRect.Height;

            var item1args = new NSMutableDictionary();

            // Both panes are unhidden before the zero-size check, so they stay visible even when
            // no animation runs.
            firstSubview.Hidden =
            secondSubview.Hidden = false;

            firstSubview.AutoresizesSubviews =
            secondSubview.AutoresizesSubviews = true;

            // If both views are 0 size, don't do the animation
            if ((firstRect.Width == 0 && firstRect.Height == 0) ||
                (secondRect.Width == 0 && secondRect.Height == 0))
                return;

            item1args [NSViewAnimation.TargetKey] = firstSubview;
			item1args [NSViewAnimation.EndFrameKey] = NSValue.FromCGRect (firstRect);

            var item2args = new NSMutableDictionary();
            item2args [NSViewAnimation.TargetKey] = secondSubview;
			item2args [NSViewAnimation.EndFrameKey] = NSValue.FromCGRect (secondRect);

            var animation = new NSViewAnimation (new NSDictionary[] { item1args, item2args });
            animation.Duration = 0.25;
            animation.StartAnimation ();
            // After the move, AdjustSubviews re-tiles the panes, and a redraw and relayout are
            // requested.
            animation.AnimationDidEnd += (sender, e) => {
                splitView.AdjustSubviews ();
                splitView.NeedsDisplay = true;
                splitView.NeedsLayout = true;
            };
        }


    }
}
