using Foundation;

namespace ScanManagerReceipt
{
  partial class ImagePreviewController
  {
    [Outlet]
    AppKit.NSMenuItem deleteCurrentPageMenuItem { get; set; }

    [Outlet]
    ImageButton fitPageButton { get; set; }

    [Outlet]
    AppKit.NSView hudPageView { get; set; }

    [Outlet]
    AppKit.NSImageView image { get; set; }

    [Outlet]
    AppKit.NSMenu imageMenu { get; set; }

    [Outlet]
    ImageButton menuButton { get; set; }

    [Outlet]
    ImageButton nextPageButton { get; set; }

    [Outlet]
    AppKit.NSTextField pageLabel { get; set; }

    [Outlet]
    FocusTextField pageTextField { get; set; }

    [Outlet]
    ViewWithBackgroundColor previewPane { get; set; }

    [Outlet]
    PreviewScrollView previewScrollView { get; set; }

    [Outlet]
    ImageButton prevPageButton { get; set; }

    [Outlet]
    AppKit.NSMenuItem rotateLeftMenuItem { get; set; }

    [Outlet]
    AppKit.NSMenuItem rotateRightMenuItem { get; set; }

    [Outlet]
    ImageButton showMenuButton { get; set; }

    [Outlet]
    ImageButton widthFitButton { get; set; }

    [Outlet]
    ImageButton zoomInButton { get; set; }

    [Outlet]
    ImageButton zoomOutButton { get; set; }

    [Outlet]
    AppKit.NSSlider zoomSlider { get; set; }

    [Action ("deletePageMenuPressed:")]
    partial void deletePageMenuPressed (Foundation.NSObject sender);

    [Action ("OnNextButtonTapped:")]
    partial void OnNextButtonTapped (Foundation.NSObject sender);

    [Action ("OnPrevButtonTapped:")]
    partial void OnPrevButtonTapped (Foundation.NSObject sender);

    [Action ("onPushFitPageButton:")]
    partial void onPushFitPageButton (Foundation.NSObject sender);

    [Action ("onPushSlider:")]
    partial void onPushSlider (Foundation.NSObject sender);

    [Action ("onPushWidthFitButton:")]
    partial void onPushWidthFitButton (Foundation.NSObject sender);

    [Action ("OnPushZoomIn:")]
    partial void OnPushZoomIn (Foundation.NSObject sender);

    [Action ("OnPushZoomOut:")]
    partial void OnPushZoomOut (Foundation.NSObject sender);

    [Action ("rotateLeftMenuPressed:")]
    partial void rotateLeftMenuPressed (Foundation.NSObject sender);

    [Action ("rotateRightMenuPressed:")]
    partial void rotateRightMenuPressed (Foundation.NSObject sender);

    [Action ("showMenuButtonPressed:")]
    partial void showMenuButtonPressed (Foundation.NSObject sender);
  }
}
