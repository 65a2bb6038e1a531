using AppKit;
using Foundation;

namespace ScanManagerReceipt.QuickBooks
{
	[Register("ImportWindowController")]
	partial class ImportWindowController
	{
		[Outlet]
		NSButtonCell BillButtonState { get; set; }

		[Outlet]
		NSButton cancelButtonColor { get; set; }

		[Outlet]
		NSButton cancelQB { get; set; }

		[Outlet]
		NSButtonCell CheckButtonState { get; set; }

		[Outlet]
		NSTextField companyLabel { get; set; }

		[Outlet]
		NSButton connectButton { get; set; }

		[Outlet]
		NSButtonCell CreditButtonState { get; set; }

		[Outlet]
		NSButton disconnectButton { get; set; }

		[Outlet]
		NSButtonCell ExpenceButtonState { get; set; }

		[Outlet]
		NSTextField exportLabel { get; set; }

		[Outlet]
		ImageButton grayOKButton { get; set; }

		[Outlet]
		NSButton importButton { get; set; }

		[Outlet]
		NSTextField label { get; set; }

		[Outlet]
		NSButton okQB { get; set; }

		[Outlet]
		NSTextField subTitle { get; set; }

		[Outlet]
		NSTextField title { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (BillButtonState != null)
			{
				BillButtonState.Dispose();
				BillButtonState = null;
			}

			if (cancelButtonColor != null)
			{
				cancelButtonColor.Dispose();
				cancelButtonColor = null;
			}

			if (cancelQB != null)
			{
				cancelQB.Dispose();
				cancelQB = null;
			}

			if (CheckButtonState != null)
			{
				CheckButtonState.Dispose();
				CheckButtonState = null;
			}

			if (companyLabel != null)
			{
				companyLabel.Dispose();
				companyLabel = null;
			}

			if (connectButton != null)
			{
				connectButton.Dispose();
				connectButton = null;
			}

			if (CreditButtonState != null)
			{
				CreditButtonState.Dispose();
				CreditButtonState = null;
			}

			if (disconnectButton != null)
			{
				disconnectButton.Dispose();
				disconnectButton = null;
			}

			if (ExpenceButtonState != null)
			{
				ExpenceButtonState.Dispose();
				ExpenceButtonState = null;
			}

			if (grayOKButton != null)
			{
				grayOKButton.Dispose();
				grayOKButton = null;
			}

			if (importButton != null)
			{
				importButton.Dispose();
				importButton = null;
			}

			if (label != null)
			{
				label.Dispose();
				label = null;
			}

			if (okQB != null)
			{
				okQB.Dispose();
				okQB = null;
			}

			if (subTitle != null)
			{
				subTitle.Dispose();
				subTitle = null;
			}

			if (title != null)
			{
				title.Dispose();
				title = null;
			}

			if (exportLabel != null)
			{
				exportLabel.Dispose();
				exportLabel = null;
			}
		}
	}
}
