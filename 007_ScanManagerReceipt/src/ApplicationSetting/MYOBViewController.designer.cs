using Foundation;

namespace ScanManagerReceipt.ApplicationSetting
{
    [Register("MYOBViewController")]
    partial class MYOBViewController
    {
        [Outlet]
        AppKit.NSTextField companyLabel { get; set; }

        [Outlet]
        ScanManagerReceipt.MYOB.MYOBComanyPopupButton companyNamePopupButton { get; set; }

        [Outlet]
        AppKit.NSButton connectButton { get; set; }

        [Outlet]
        AppKit.NSButton disconnectButton { get; set; }

        [Outlet]
        AppKit.NSButton itemupload { get; set; }

        [Outlet]
        AppKit.NSTextField label { get; set; }

        [Outlet]
        AppKit.NSTextField maintitle { get; set; }

        [Outlet]
        AppKit.NSTextField subtitle { get; set; }

        [Action("comapanyNamePopupButtonTapped:")]
        partial void comapanyNamePopupButtonTapped(Foundation.NSObject sender);

        [Action("connectButtonTapped:")]
        partial void connectButtonTapped(Foundation.NSObject sender);

        [Action("disconnectButtonTapped:")]
        partial void disconnectButtonTapped(Foundation.NSObject sender);

        void ReleaseDesignerOutlets()
        {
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

            if (disconnectButton != null)
            {
                disconnectButton.Dispose();
                disconnectButton = null;
            }

            if (itemupload != null)
            {
                itemupload.Dispose();
                itemupload = null;
            }

            if (label != null)
            {
                label.Dispose();
                label = null;
            }

            if (maintitle != null)
            {
                maintitle.Dispose();
                maintitle = null;
            }

            if (subtitle != null)
            {
                subtitle.Dispose();
                subtitle = null;
            }

            if (companyNamePopupButton != null)
            {
                companyNamePopupButton.Dispose();
                companyNamePopupButton = null;
            }
        }
    }
}
