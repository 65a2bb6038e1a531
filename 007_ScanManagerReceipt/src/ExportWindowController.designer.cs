using Foundation;
using ScanManagerReceipt.Export;

namespace ScanManagerReceipt
{
	partial class ExportWindowController
	{
		[Outlet]
		AppKit.NSTextField actionDescBody { get; set; }

		[Outlet]
		AppKit.NSTextField actionDescTitle { get; set; }

		[Outlet]
		AppKit.NSTextField backLabel { get; set; }

		[Outlet]
		ExportButton csvAUButton { get; set; }

		[Outlet]
		ExportButton csvButton { get; set; }

		[Outlet]
		AppKit.NSTextField csvDescriptionLabel { get; set; }

		[Outlet]
		AppKit.NSTextField csvTitleLabel { get; set; }

		[Outlet]
		AppKit.NSTextField descriptionLabel { get; set; }

		[Outlet]
		ExportButton exportAsImageButton { get; set; }

		[Outlet]
		ExportDescView exportDescView { get; set; }

		[Outlet]
		ExportButton imageAUButton { get; set; }

		[Outlet]
		AppKit.NSTextField imageDescriptionLabel { get; set; }

		[Outlet]
		AppKit.NSTextField imageTitleLabel { get; set; }

		[Outlet]
		ExportButton myobButton { get; set; }

		[Outlet]
		AppKit.NSImageView myOBCautionView { get; set; }

		[Outlet]
		ExportButton quickBooksButton { get; set; }

		[Outlet]
		AppKit.NSImageView quickBooksCautionView { get; set; }

		[Outlet]
		AppKit.NSTextField quickBooksDescriptionLabel { get; set; }

		[Outlet]
		AppKit.NSTextField quickBooksTitleLabel { get; set; }

		[Outlet]
		ExportButton quickenButton { get; set; }

		[Outlet]
		AppKit.NSImageView quickenCautionView { get; set; }

		[Outlet]
		AppKit.NSTextField selectionStatusText { get; set; }

		[Outlet]
		AppKit.NSTextField titleLabel { get; set; }

		[Outlet]
		ExportButton turbotaxButton { get; set; }

		[Outlet]
		AppKit.NSImageView turbotaxCautionView { get; set; }

		[Outlet]
		ExportButton xeroButton { get; set; }

		[Outlet]
		AppKit.NSImageView xeroCautionView { get; set; }

		[Action ("backButtonTapped:")]
		partial void backButtonTapped (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (actionDescBody != null) {
				actionDescBody.Dispose ();
				actionDescBody = null;
			}

			if (actionDescTitle != null) {
				actionDescTitle.Dispose ();
				actionDescTitle = null;
			}

			if (backLabel != null) {
				backLabel.Dispose ();
				backLabel = null;
			}

			if (csvAUButton != null) {
				csvAUButton.Dispose ();
				csvAUButton = null;
			}

			if (csvButton != null) {
				csvButton.Dispose ();
				csvButton = null;
			}

			if (csvDescriptionLabel != null) {
				csvDescriptionLabel.Dispose ();
				csvDescriptionLabel = null;
			}

			if (csvTitleLabel != null) {
				csvTitleLabel.Dispose ();
				csvTitleLabel = null;
			}

			if (descriptionLabel != null) {
				descriptionLabel.Dispose ();
				descriptionLabel = null;
			}

			if (exportAsImageButton != null) {
				exportAsImageButton.Dispose ();
				exportAsImageButton = null;
			}

			if (exportDescView != null) {
				exportDescView.Dispose ();
				exportDescView = null;
			}

			if (imageAUButton != null) {
				imageAUButton.Dispose ();
				imageAUButton = null;
			}

			if (imageDescriptionLabel != null) {
				imageDescriptionLabel.Dispose ();
				imageDescriptionLabel = null;
			}

			if (imageTitleLabel != null) {
				imageTitleLabel.Dispose ();
				imageTitleLabel = null;
			}

			if (quickBooksButton != null) {
				quickBooksButton.Dispose ();
				quickBooksButton = null;
			}

			if (quickBooksCautionView != null) {
				quickBooksCautionView.Dispose ();
				quickBooksCautionView = null;
			}

			if (quickBooksDescriptionLabel != null) {
				quickBooksDescriptionLabel.Dispose ();
				quickBooksDescriptionLabel = null;
			}

			if (quickBooksTitleLabel != null) {
				quickBooksTitleLabel.Dispose ();
				quickBooksTitleLabel = null;
			}

			if (quickenButton != null) {
				quickenButton.Dispose ();
				quickenButton = null;
			}

			if (quickenCautionView != null) {
				quickenCautionView.Dispose ();
				quickenCautionView = null;
			}

			if (selectionStatusText != null) {
				selectionStatusText.Dispose ();
				selectionStatusText = null;
			}

			if (titleLabel != null) {
				titleLabel.Dispose ();
				titleLabel = null;
			}

			if (turbotaxButton != null) {
				turbotaxButton.Dispose ();
				turbotaxButton = null;
			}

			if (turbotaxCautionView != null) {
				turbotaxCautionView.Dispose ();
				turbotaxCautionView = null;
			}

			if (myobButton != null) {
				myobButton.Dispose ();
				myobButton = null;
			}

			if (myOBCautionView != null) {
				myOBCautionView.Dispose ();
				myOBCautionView = null;
			}

			if (xeroCautionView != null) {
				xeroCautionView.Dispose ();
				xeroCautionView = null;
			}

			if (xeroButton != null) {
				xeroButton.Dispose ();
				xeroButton = null;
			}
		}
	}
}
