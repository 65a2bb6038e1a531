using AppKit;
using Foundation;

namespace ScanManagerReceipt
{
    [Register("ApplicationSettingDialogController")]
    partial class ApplicationSettingDialogController
    {
        [Outlet]
        ImageButton closeButton { get; set; }

        [Outlet]
        NSBox detailViewBox { get; set; }

        [Outlet]
        ImageButton languageCurrencySettingButton { get; set; }

        [Outlet]
        NSButton languageIcon { get; set; }

        [Outlet]
        ImageButton manageDisplayColumnButton { get; set; }

        [Outlet]
        NSButton manageDisplayIcon { get; set; }

        [Outlet]
        ImageButton manageReceiptCollectionButton { get; set; }

        [Outlet]
        NSButton manageReceiptIcon { get; set; }

        [Outlet]
        ImageButton myOBButton { get; set; }

        [Outlet]
        NSButton myoBImage { get; set; }

        [Outlet]
        ImageButton QBButton { get; set; }

        [Outlet]
        NSButton QBIcon { get; set; }

        [Outlet]
        ImageButton QuickenCollaboration { get; set; }

        [Outlet]
        NSButton QuickenIcon { get; set; }

        [Outlet]
        ImageButton upgradeFunctionButton { get; set; }

        [Outlet]
        NSButton upgradeIcon { get; set; }

        [Outlet]
        ImageButton xeroButton { get; set; }

        [Outlet]
        NSButton xeroImage { get; set; }

        [Action("closeButtonTapped:")]
        partial void closeButtonTapped(NSObject sender);

        [Action("languageSettingButtonTapped:")]
        partial void languageSettingButtonTapped(NSObject sender);

        [Action("manageColumnButtonTapped:")]
        partial void manageColumnButtonTapped(NSObject sender);

        [Action("manageReceiptButtonTapped:")]
        partial void manageReceiptButtonTapped(NSObject sender);

        [Action("myObButtonTapped:")]
        partial void myObButtonTapped(NSObject sender);

        [Action("QBButtonTapped:")]
        partial void QBButtonTapped(NSObject sender);

        [Action("QuickenButtonTapped:")]
        partial void QuickenButtonTapped(NSObject sender);

        [Action("upgradeFunctionButtonTapped:")]
        partial void upgradeFunctionButtonTapped(NSObject sender);

        [Action("xeroButtonTapped:")]
        partial void xeroButtonTapped(NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (closeButton != null)
            {
                closeButton.Dispose();
                closeButton = null;
            }

            if (detailViewBox != null)
            {
                detailViewBox.Dispose();
                detailViewBox = null;
            }

            if (languageCurrencySettingButton != null)
            {
                languageCurrencySettingButton.Dispose();
                languageCurrencySettingButton = null;
            }

            if (languageIcon != null)
            {
                languageIcon.Dispose();
                languageIcon = null;
            }

            if (manageDisplayColumnButton != null)
            {
                manageDisplayColumnButton.Dispose();
                manageDisplayColumnButton = null;
            }

            if (manageDisplayIcon != null)
            {
                manageDisplayIcon.Dispose();
                manageDisplayIcon = null;
            }

            if (manageReceiptCollectionButton != null)
            {
                manageReceiptCollectionButton.Dispose();
                manageReceiptCollectionButton = null;
            }

            if (manageReceiptIcon != null)
            {
                manageReceiptIcon.Dispose();
                manageReceiptIcon = null;
            }

            if (myOBButton != null)
            {
                myOBButton.Dispose();
                myOBButton = null;
            }

            if (myoBImage != null)
            {
                myoBImage.Dispose();
                myoBImage = null;
            }

            if (QBButton != null)
            {
                QBButton.Dispose();
                QBButton = null;
            }

            if (QBIcon != null)
            {
                QBIcon.Dispose();
                QBIcon = null;
            }

            if (QuickenCollaboration != null)
            {
                QuickenCollaboration.Dispose();
                QuickenCollaboration = null;
            }

            if (QuickenIcon != null)
            {
                QuickenIcon.Dispose();
                QuickenIcon = null;
            }

            if (upgradeFunctionButton != null)
            {
                upgradeFunctionButton.Dispose();
                upgradeFunctionButton = null;
            }

            if (upgradeIcon != null)
            {
                upgradeIcon.Dispose();
                upgradeIcon = null;
            }

            if (xeroButton != null)
            {
                xeroButton.Dispose();
                xeroButton = null;
            }

            if (xeroImage != null)
            {
                xeroImage.Dispose();
                xeroImage = null;
            }
        }
    }
}
