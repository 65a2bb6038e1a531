using Foundation;

namespace ScanManagerReceipt.MYOB
{
    partial class MYOBImportWindowController
    {
        [Outlet]
        AppKit.NSButtonCell billButton { get; set; }

        [Outlet]
        ImageButton cancelButton { get; set; }

        [Outlet]
        MYOBComanyPopupButton comanyNamePopupButton { get; set; }

        [Outlet]
        AppKit.NSButton connectButton { get; set; }

        [Outlet]
        ImageButton disconnectButton { get; set; }

        [Outlet]
        AppKit.NSMatrix exportMatrixBox { get; set; }

        [Outlet]
        AppKit.NSTextField exportToLabel { get; set; }

        [Outlet]
        ImageButton grayOKButton { get; set; }

        [Outlet]
        AppKit.NSButton importCheckBox { get; set; }

        [Outlet]
        ImageButton okButton { get; set; }

        [Outlet]
        AppKit.NSMatrix oldexportMatrixBox { get; set; }

        [Outlet]
        AppKit.NSButtonCell spendMoneyButton { get; set; }

        [Outlet]
        AppKit.NSTextField subTitle { get; set; }

        [Outlet]
        AppKit.NSTextField title { get; set; }

        [Action("billButtonTapped:")]
        partial void billButtonTapped(Foundation.NSObject sender);

        [Action("cancelButtonTapped:")]
        partial void cancelButtonTapped(Foundation.NSObject sender);

        [Action("comanyNamePopupButtonTapped:")]
        partial void comanyNamePopupButtonTapped(Foundation.NSObject sender);

        [Action("connectButtonTapped:")]
        partial void connectButtonTapped(Foundation.NSObject sender);

        [Action("disconnectButtonTapped:")]
        partial void disconnectButtonTapped(Foundation.NSObject sender);

        [Action("importCheckBoxTapped:")]
        partial void importCheckBoxTapped(Foundation.NSObject sender);

        [Action("okButtonTapped:")]
        partial void okButtonTapped(Foundation.NSObject sender);

        [Action("spendMoneyButtonTapped:")]
        partial void spendMoneyButtonTapped(Foundation.NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (billButton != null)
            {
                billButton.Dispose();
                billButton = null;
            }

            if (cancelButton != null)
            {
                cancelButton.Dispose();
                cancelButton = null;
            }

            if (comanyNamePopupButton != null)
            {
                comanyNamePopupButton.Dispose();
                comanyNamePopupButton = null;
            }

            if (connectButton != null)
            {
                connectButton.Dispose();
                connectButton = null;
            }

            if (disconnectButton != null)
            {
                disconnectButton.Dispose();
                disconnectButton = null;
            }

            if (exportMatrixBox != null)
            {
                exportMatrixBox.Dispose();
                exportMatrixBox = null;
            }

            if (exportToLabel != null)
            {
                exportToLabel.Dispose();
                exportToLabel = null;
            }

            if (grayOKButton != null)
            {
                grayOKButton.Dispose();
                grayOKButton = null;
            }

            if (importCheckBox != null)
            {
                importCheckBox.Dispose();
                importCheckBox = null;
            }

            if (okButton != null)
            {
                okButton.Dispose();
                okButton = null;
            }

            if (spendMoneyButton != null)
            {
                spendMoneyButton.Dispose();
                spendMoneyButton = null;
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

            if (oldexportMatrixBox != null)
            {
                oldexportMatrixBox.Dispose();
                oldexportMatrixBox = null;
            }
        }
    }
}
