using Foundation;

namespace ScanManagerReceipt.Xero
{
	partial class XeroCustomDialogController
	{
		[Outlet]
		AppKit.NSTextField classificationErrorTextField { get; set; }

		[Outlet]
		AppKit.NSButton customDialogOKButton { get; set; }

		[Outlet]
		AppKit.NSTextField linkText { get; set; }

		[Outlet]
		AppKit.NSTextField xeroClassificationErrorTitle { get; set; }

		[Action ("customButtonTapped:")]
		partial void customButtonTapped (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (linkText != null) {
				linkText.Dispose ();
				linkText = null;
			}

			if (classificationErrorTextField != null) {
				classificationErrorTextField.Dispose ();
				classificationErrorTextField = null;
			}

			if (xeroClassificationErrorTitle != null) {
				xeroClassificationErrorTitle.Dispose ();
				xeroClassificationErrorTitle = null;
			}

			if (customDialogOKButton != null) {
				customDialogOKButton.Dispose ();
				customDialogOKButton = null;
			}
		}
	}
}
