/*
 * Drives the Xero settings pane: a title, a connected or disconnected status line, connect and
 * disconnect buttons, a company popup, and a clickable link to a log folder. The login state from
 * this pane's own upload controller decides which button shows and what the status says. That
 * state is checked when the view wakes and again each time it appears. Connect runs the login
 * behind a progress sheet, and disconnect awaits the logout before updating. Two public methods
 * write a boolean auto-import flag to user defaults, but nothing here reads that flag.
 */
using System;
using AppKit;
using Foundation;
using ScanManagerReceipt.Xero;

namespace ScanManagerReceipt.ApplicationSetting
{
    public partial class XeroViewController : NSViewController
    {
        /// <summary>
        /// This pane's own Xero upload controller; every login call here goes through it.
        /// </summary>
        XeroUploadWindowController upload = new XeroUploadWindowController();

        #region Constructors

        // Called when created from unmanaged code
        public XeroViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public XeroViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public XeroViewController() : base("XeroView", NSBundle.MainBundle)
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
            maintitle.StringValue = LocalizeManager.Instance.GetLocalizedString("Xero Settings", "");
            label.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_SELECT_COMPANYNAME", "");
            disconnectButton.Title = "";
            connectButton.Title = "";
            // The link's whole range carries a file URL pointing to the log folder under the
            // current user's home directory. The path is built from the user name, not from a
            // home-directory lookup.
            var attributedString = new NSMutableAttributedString("See Xero Log");
            attributedString.AddAttribute(NSStringAttributeKey.Link, new NSString("file:///Users/" + System.Environment.UserName + "/.config/Mivolix/ScanSmart/ReceiptManager/log"), new NSRange(0, attributedString.Length));
            // The text field must allow attributed text and be selectable for the link to be
            // clickable. The plain string is cleared before the attributed value is set.
            logbutton.AllowsEditingTextAttributes = true;
            logbutton.StringValue = "";
            logbutton.AttributedStringValue = attributedString;
            logbutton.Selectable = true;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            UpdateWindow();
        }

        /// <summary>
        /// Stores true under the EnableAutoImport key in the standard user defaults, for any code
        /// that reads that key.
        /// </summary>
        public void EnableAutoImport()
        {
            var defaults = NSUserDefaults.StandardUserDefaults;
            defaults.SetBool(true, "EnableAutoImport");
        }

        /// <summary>
        /// Stores false under the same EnableAutoImport key.
        /// </summary>
        public void DisableAutoImport()
        {
            var defaults = NSUserDefaults.StandardUserDefaults;
            defaults.SetBool(false, "EnableAutoImport");
        }

        /// <summary>
        /// Besides swapping the connect and disconnect buttons and reloading or emptying the popup,
        /// this sets an English status line that is not localized.
        /// </summary>
        private void UpdateWindow()
        {
            if (upload.IsLogin())
            {
                connectButton.Hidden = true;
                disconnectButton.Hidden = false;
                comanyNamePopupButton.Reload();

                statusLabel.StringValue = "Status:Connected";
            }
            else
            {
                connectButton.Hidden = false;
                disconnectButton.Hidden = true;
                comanyNamePopupButton.RemoveAllItems();

                statusLabel.StringValue = "Status:Disconnected";
            }
        }

        /// <summary>
        /// Casts the base view, which throws if the nib's view is not a XeroView.
        /// </summary>
        public new XeroView View
        {
            get { return (XeroView)base.View; }
        }

        /// <summary>
        /// Saves the selected company as soon as the popup changes.
        /// </summary>
        partial void comanyNamePopupButtonTapped(NSObject sender)
        {
            comanyNamePopupButton.Save();
        }

        /// <summary>
        /// The sheet needs View.Window, so this only works while the view is shown. UpdateWindow
        /// runs after LoginAsync returns, whether the login succeeded or was cancelled.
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

        /// <summary>
        /// The logout is awaited here, so the buttons and status switch only after it completes.
        /// </summary>
        async partial void disconnectButtonTapped(NSObject sender)
        {
            await upload.logout();
            UpdateWindow();
        }
    }
}
