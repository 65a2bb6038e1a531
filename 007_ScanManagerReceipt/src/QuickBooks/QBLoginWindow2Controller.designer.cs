using AppKit;
using Foundation;

namespace ScanManagerReceipt.QuickBooks
{
	[Register("QBLoginWindow2Controller")]
	partial class QBLoginWindow2Controller
	{
		[Outlet]
		NSTextField accesscodelabel { get; set; }

		[Outlet]
		NSButton cancelButton { get; set; }

		[Outlet]
		NSTextField exsamplelabel { get; set; }

		[Outlet]
		ImageButton grayokButton { get; set; }

		[Outlet]
		NSTextField mainLabel { get; set; }

		[Outlet]
		NSButton okButton { get; set; }

		[Outlet]
		NSTextField QBTextField { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (accesscodelabel != null)
			{
				accesscodelabel.Dispose();
				accesscodelabel = null;
			}

			if (cancelButton != null)
			{
				cancelButton.Dispose();
				cancelButton = null;
			}

			if (exsamplelabel != null)
			{
				exsamplelabel.Dispose();
				exsamplelabel = null;
			}

			if (mainLabel != null)
			{
				mainLabel.Dispose();
				mainLabel = null;
			}

			if (okButton != null)
			{
				okButton.Dispose();
				okButton = null;
			}

			if (QBTextField != null)
			{
				QBTextField.Dispose();
				QBTextField = null;
			}

			if (grayokButton != null)
			{
				grayokButton.Dispose();
				grayokButton = null;
			}
		}
	}
}
