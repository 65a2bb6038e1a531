using AppKit;
using Foundation;

namespace ScanManagerReceipt.QuickBooks
{
	[Register("QBLoginDialogController")]
	partial class QBLoginDialogController
	{
		[Outlet]
		NSButton cancelButton { get; set; }

		[Outlet]
		NSButton okButton { get; set; }

		[Outlet]
		ImageButton remindButton { get; set; }

		[Outlet]
		NSTextField subtitle { get; set; }

		[Outlet]
		NSTextField title { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (title != null)
			{
				title.Dispose();
				title = null;
			}

			if (subtitle != null)
			{
				subtitle.Dispose();
				subtitle = null;
			}

			if (okButton != null)
			{
				okButton.Dispose();
				okButton = null;
			}

			if (cancelButton != null)
			{
				cancelButton.Dispose();
				cancelButton = null;
			}

			if (remindButton != null)
			{
				remindButton.Dispose();
				remindButton = null;
			}
		}
	}
}
