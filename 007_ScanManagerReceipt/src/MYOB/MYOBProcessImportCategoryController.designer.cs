using Foundation;

namespace ScanManagerReceipt.MYOB
{
    partial class MYOBProcessImportCategoryController
    {
        [Outlet]
        AppKit.NSImageView processinglabel { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator progressButton { get; set; }

        [Outlet]
        AppKit.NSTextField sendingLabel { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (processinglabel != null)
            {
                processinglabel.Dispose();
                processinglabel = null;
            }

            if (sendingLabel != null)
            {
                sendingLabel.Dispose();
                sendingLabel = null;
            }

            if (progressButton != null)
            {
                progressButton.Dispose();
                progressButton = null;
            }
        }
    }
}
