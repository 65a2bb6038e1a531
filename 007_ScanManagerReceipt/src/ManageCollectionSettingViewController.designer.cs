using AppKit;
using Foundation;

namespace ScanManagerReceipt
{
    partial class ManageCollectionSettingViewController
    {
        [Outlet]
        ImageButton exportButton { get; set; }

        [Outlet]
        NSTextField exportDesc { get; set; }

        [Outlet]
        ImageButton importButton { get; set; }

        [Outlet]
        NSTextField importDesc { get; set; }

        [Outlet]
        NSTextField manageReceiptCollectionDesc { get; set; }

        [Outlet]
        NSTextField manageReceiptCollectionLabel { get; set; }

        [Action("exportButtonTapped:")]
        partial void exportButtonTapped(NSObject sender);

        [Action("importButtonTapped:")]
        partial void importButtonTapped(NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (manageReceiptCollectionLabel != null)
            {
                manageReceiptCollectionLabel.Dispose();
                manageReceiptCollectionLabel = null;
            }

            if (manageReceiptCollectionDesc != null)
            {
                manageReceiptCollectionDesc.Dispose();
                manageReceiptCollectionDesc = null;
            }

            if (exportDesc != null)
            {
                exportDesc.Dispose();
                exportDesc = null;
            }

            if (importDesc != null)
            {
                importDesc.Dispose();
                importDesc = null;
            }

            if (exportButton != null)
            {
                exportButton.Dispose();
                exportButton = null;
            }

            if (importButton != null)
            {
                importButton.Dispose();
                importButton = null;
            }
        }
    }
}
