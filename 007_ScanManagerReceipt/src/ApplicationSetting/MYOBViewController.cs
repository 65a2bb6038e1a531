/*
 * Drives the MYOB settings pane: localized titles, connect and disconnect buttons, and a company
 * popup. The pane keeps these in step with the login state reported by its own upload controller.
 * UpdateWindow runs when the view wakes and again each time it appears, so a login change made
 * while the pane was hidden shows once it is visible again. Connect runs the login behind a
 * progress sheet on the hosting window, disconnect logs out, and a popup choice is saved
 * immediately.
 */
using System;
using AppKit;
using Foundation;
using ScanManagerReceipt.MYOB;

namespace ScanManagerReceipt.ApplicationSetting
{
    public partial class MYOBViewController : NSViewController
    {
        /// <summary>
        /// This pane's own upload controller, a separate instance from the one the
        /// company-selection window creates; every login call here goes through it.
        /// </summary>
        MYOBUploadWindowController upload = new MYOBUploadWindowController();

        #region Constructors

        // Called when created from unmanaged code
        public MYOBViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public MYOBViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public MYOBViewController() : base("MYOBView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            UpdateWindow();
            maintitle.StringValue = LocalizeManager.Instance.GetLocalizedString("MYOB Settings", "");
            subtitle.StringValue = LocalizeManager.Instance.GetLocalizedString("MYOB Essentials", "");
            label.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_SELECT_COMPANYNAME", "");
            disconnectButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_SELECT_DISCONNECT", "");
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // The login may have changed while the pane was hidden, so the buttons and popup are
            // refreshed on every appearance.
            UpdateWindow();
        }

        /// <summary>
        /// When logged in, only the disconnect button shows and the popup reloads its companies.
        /// When logged out, only connect shows and the popup is emptied.
        /// </summary>
        private void UpdateWindow()
        {
            if (upload.IsLogin())
            {
                connectButton.Hidden = true;
                disconnectButton.Hidden = false;
                companyNamePopupButton.Reload();
            }
            else
            {
                connectButton.Hidden = false;
                disconnectButton.Hidden = true;
                companyNamePopupButton.RemoveAllItems();
            }
        }

        /// <summary>
        /// Casts the base view, which throws if the nib's view is not a MYOBView.
        /// </summary>
        public new MYOBView View
        {
            get { return (MYOBView)base.View; }
        }

        /// <summary>
        /// Saves the selected company as soon as the popup changes.
        /// </summary>
        partial void comapanyNamePopupButtonTapped(NSObject sender)
        {
            companyNamePopupButton.Save();
        }

        /// <summary>
        /// The sheet is attached to View.Window, so this only works while the view is in a window.
        /// UpdateWindow runs after LoginAsync returns, so it reflects the result even after a
        /// cancel.
        /// </summary>
        async partial void connectButtonTapped(NSObject sender)
        {
            ProgressWindow2Controller progress = new ProgressWindow2Controller();
            progress.ProgressTitle = "Proceccing...";
            View.Window.BeginSheet(progress.Window, a => { });
            progress.ButtonState();
            var cts = new System.Threading.CancellationTokenSource();
            progress.CancelToken = cts;
            var token = cts.Token;
            await upload.LoginAsync(token);
            progress.CloseWindow();
            NSApplication.SharedApplication?.ActivateIgnoringOtherApps(true);
            UpdateWindow();
        }

        // This command should deauthenticate you with MYOB Essentials API.


        partial void disconnectButtonTapped(NSObject sender)
        {
            // Logs out synchronously and then shows the connect button with an empty popup.
            upload.logout();
            UpdateWindow();
        }
    }
}
