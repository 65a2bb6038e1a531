using Foundation;

namespace ScanManagerReceipt.ApplicationSetting
{
    [Register("MYOBSelectCompanyWindowController")]
    partial class MYOBSelectCompanyWindowController
    {
        [Outlet]
        AppKit.NSButton button { get; set; }

        [Outlet]
        AppKit.NSButton canButton { get; set; }

        [Outlet]
        AppKit.NSButton cancelbutton { get; set; }

        [Outlet]
        AppKit.NSTextField companylabel { get; set; }

        [Outlet]
        AppKit.NSTextField companyLabel { get; set; }

        [Outlet]
        AppKit.NSButton connectButton { get; set; }

        [Outlet]
        AppKit.NSButton disconnectButton { get; set; }

        [Outlet]
        AppKit.NSButton grayOKButton { get; set; }

        [Outlet]
        AppKit.NSTextField importlabel { get; set; }

        [Outlet]
        AppKit.NSTextField label { get; set; }

        [Outlet]
        AppKit.NSTextField loadlabel { get; set; }

        [Outlet]
        AppKit.NSButton okQB { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator progressbutton { get; set; }

        [Outlet]
        ScanManagerReceipt.MYOB.MYOBComanyPopupButton selectCompanyPopupButton { get; set; }

        [Outlet]
        AppKit.NSTextField subTitle { get; set; }

        [Outlet]
        AppKit.NSTextField title { get; set; }

        [Action("cancelButton:")]
        partial void cancelButton(Foundation.NSObject sender);

        [Action("connectButtonTapped:")]
        partial void connectButtonTapped(Foundation.NSObject sender);

        [Action("disconnectButtonTapped:")]
        partial void disconnectButtonTapped(Foundation.NSObject sender);

        [Action("okButtonTapped:")]
        partial void okButtonTapped(Foundation.NSObject sender);

        [Action("selectCompanyPopupButtonTapped:")]
        partial void selectCompanyPopupButtonTapped(Foundation.NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (selectCompanyPopupButton != null)
            {
                selectCompanyPopupButton.Dispose();
                selectCompanyPopupButton = null;
            }

            if (button != null)
            {
                button.Dispose();
                button = null;
            }

            if (canButton != null)
            {
                canButton.Dispose();
                canButton = null;
            }

            if (cancelbutton != null)
            {
                cancelbutton.Dispose();
                cancelbutton = null;
            }

            if (companylabel != null)
            {
                companylabel.Dispose();
                companylabel = null;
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

            if (disconnectButton != null)
            {
                disconnectButton.Dispose();
                disconnectButton = null;
            }

            if (grayOKButton != null)
            {
                grayOKButton.Dispose();
                grayOKButton = null;
            }

            if (importlabel != null)
            {
                importlabel.Dispose();
                importlabel = null;
            }

            if (label != null)
            {
                label.Dispose();
                label = null;
            }

            if (loadlabel != null)
            {
                loadlabel.Dispose();
                loadlabel = null;
            }

            if (okQB != null)
            {
                okQB.Dispose();
                okQB = null;
            }

            if (progressbutton != null)
            {
                progressbutton.Dispose();
                progressbutton = null;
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
        }
    }
}
