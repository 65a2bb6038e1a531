using Foundation;

namespace ScanManagerReceipt.MYOB
{
    [Register("MYOBUploadWindowController")]
    partial class MYOBUploadWindowController
    {
        [Outlet]
        AppKit.NSButton closeButton { get; set; }

        [Outlet]
        ProcessingView processingView { get; set; }

        [Outlet]
        AppKit.NSTextField sendingLabel { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (processingView != null)
            {
                processingView.Dispose();
                processingView = null;
            }

            if (sendingLabel != null)
            {
                sendingLabel.Dispose();
                sendingLabel = null;
            }

            if (closeButton != null)
            {
                closeButton.Dispose();
                closeButton = null;
            }
        }
    }
}
