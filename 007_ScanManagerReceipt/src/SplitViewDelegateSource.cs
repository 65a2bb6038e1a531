/*
 * A split view delegate that limits divider drags and resize sharing with two fixed minimum
 * widths: 170 for the list pane and 350 for the preview pane.
 */
using System;
using AppKit;
using Foundation;

/* Prevents the two splitview's sub views from being resized to a dimension smaller than desired. */
namespace ScanManagerReceipt
{
    public class SplitViewDelegateSource : NSSplitViewDelegate
    {
        readonly nfloat kListViewMinWidth = 170;
        readonly nfloat kPreviewMinWidth = 350;
     
        [Export("splitView:constrainMaxCoordinate:ofSubviewAt:")]
        public override nfloat SetMaxCoordinateOfSubview(NSSplitView splitView, nfloat proposedMaximumPosition, nint subviewDividerIndex)
        {
            // For example, a proposed maximum of 1000 stops the divider at 650, leaving 350 for
            // the preview.
            return proposedMaximumPosition - kPreviewMinWidth;
        }

        [Export("splitView:constrainMinCoordinate:ofSubviewAt:")]
        public override nfloat SetMinCoordinateOfSubview(NSSplitView splitView, nfloat proposedMinimumPosition, nint subviewDividerIndex)
        {
            // For example, a proposed minimum of 0 becomes 170.
            return proposedMinimumPosition + kListViewMinWidth;
        }
     
        [Export("splitView:shouldAdjustSizeOfSubview:")]
        public override bool ShouldAdjustSize(NSSplitView splitView, NSView view)
        {
             nfloat width = view.Frame.Size.Width;
             // During a resize, a pane at or below its minimum width is not resized further. Any
             // subview other than the first two may always be resized.
             if (view == splitView.ArrangedSubviews[0])
                  return width > kListViewMinWidth;
             else if (view == splitView.ArrangedSubviews[1])
                  return width > kPreviewMinWidth;
             return true;
        } 
    }
 }
