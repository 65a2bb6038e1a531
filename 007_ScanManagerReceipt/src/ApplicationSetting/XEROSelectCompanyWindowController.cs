/*
 * Runs a modal Xero account window: it refreshes the saved tokens, loads the company list, lets
 * the user connect or disconnect, and imports categories into the database. The caller blocks in
 * openWindow until the cancel handler stops the loop with code 0 or a successful import stops it
 * with code 1. WindowDidLoad refreshes tokens through the XeroConfig singleton before the first
 * UpdateWindow. After that, connect, disconnect and load all end by calling UpdateWindow, which
 * shows or hides controls according to the login state reported by the shared upload controller.
 */
using System;
using System.Linq;
using System.Threading;

using Foundation;
using AppKit;
using ScanManagerReceipt.Xero;

namespace ScanManagerReceipt.ApplicationSetting
{
	[Register ("XEROSelectCompanyWindowController")]
	public class XEROSelectCompanyWindowController : NSWindowController
	{
        /// <summary>
        /// Set only by the database constructor, so it stays null when the view is built through
        /// the handle or coder constructors; okButtonTapped passes it to each new import
        /// controller.
        /// </summary>
        IDataBaseController dataBase_;
        /// <summary>
        /// Holds the import controller from the latest OK press; each press replaces it.
        /// </summary>
        ScanManagerReceipt.Xero.XeroProcessImportCategoryController progress;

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
        ScanManagerReceipt.Xero.XeroComanyPopupButton selectCompany { get; set; }

        [Outlet]
        AppKit.NSTextField statusLabel { get; set; }

        [Outlet]
        AppKit.NSTextField subTitle { get; set; }

        [Outlet]
        AppKit.NSTextField title { get; set; }

        [Outlet]
        ScanManagerReceipt.Xero.XeroComanyPopupButton xeroSelectComany { get; set; }

        #region Constructors

        public XEROSelectCompanyWindowController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public XEROSelectCompanyWindowController (NSCoder coder) : base (coder)
		{
		}

        /// <summary>
        /// One upload controller shared by WindowDidLoad, connect, disconnect and UpdateWindow, so
        /// they all see the same login state.
        /// </summary>
        ScanManagerReceipt.Xero.XeroUploadWindowController upload = new ScanManagerReceipt.Xero.XeroUploadWindowController();
        /// <summary>
        /// Sets the fixed and localized captions. The title assignments further down run last, so
        /// both connect and disconnect end up with empty titles.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            title.StringValue = "Select Xero Account";
            subTitle.StringValue = "Select the Xero account that you export from.";
            label.StringValue = "RECEIPT_SELECT_COMPANYNAME".ToLocalize();
            disconnectButton.Title = "RECEIPT_SELECT_DISCONNECT".ToLocalize();

            loadlabel.Hidden = true;

            okQB.Title = "RECEIPT_OK".ToLocalize();
            grayOKButton.Title = "RECEIPT_OK".ToLocalize();
            canButton.Title = "CANCEL".ToLocalize();

            connectButton.Title = "";
            disconnectButton.Title = "";
        }

        /// <summary>
        /// Loads the window from the "XeroSelectCompanyWindow" nib and keeps the database for the
        /// import step.
        /// </summary>
        public XEROSelectCompanyWindowController(IDataBaseController dataBase)
            : base("XeroSelectCompanyWindow")
        {
            dataBase_ = dataBase;

        }


        /// <summary>
        /// Runs as async void, so an exception that escapes the try block is not seen by any
        /// caller. When already logged in, it exchanges the stored refresh token for new tokens and
        /// the company list behind a progress sheet, then updates the controls.
        /// </summary>
        public override async void WindowDidLoad()
        {
            base.WindowDidLoad();
            if (upload.IsLogin())
            {
                statusLabel.StringValue = "Status:Connected";
                connectButton.Hidden = true;
                ProgressWindow2Controller progress = new ProgressWindow2Controller();
                progress.ProgressTitle = "Proceccing...";
                // The sheet's completion handler does nothing; the sheet is closed explicitly
                // after the try block.
                this.Window.BeginSheet(progress.Window, (nint a) => { });

                try
                {
                    var refreshToken = XeroConfig.Instance.RefreshToken;
                    // With no stored refresh token, both tokens are set to empty instead of
                    // attempting a refresh.
                    if (!string.IsNullOrEmpty(refreshToken))
                    {
                        var authInfo = await DralaNia.Xero.XEROUploadHelper.RefreshAccessToken(refreshToken);
                        var companys = await DralaNia.Xero.XEROUploadHelper.GetCompanyInfosAsync(authInfo.AccessToken);
                        // A null or empty company list, for example Count 0, clears both tokens
                        // and leaves the stored Companies unchanged. Tokens and companies are only
                        // saved together when at least one company comes back.
                        if (companys != null && companys.Count > 0)
                        {
                            XeroConfig.Instance.Companies = companys;
                            XeroConfig.Instance.AccessToken = authInfo.AccessToken;
                            XeroConfig.Instance.RefreshToken = authInfo.RefreshToken;
                        }
                        else
                        {
                            XeroConfig.Instance.AccessToken = string.Empty;
                            XeroConfig.Instance.RefreshToken = string.Empty;
                        }
                    }
                    else
                    {
                        XeroConfig.Instance.AccessToken = string.Empty;
                        XeroConfig.Instance.RefreshToken = string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure during the refresh or the company fetch wipes the whole stored
                    // Xero configuration, not just the tokens.
                    XeroConfig.Instance.RemoveAll();

                }

                progress.Close();
                this.Window.EndSheet(progress.Window);
            }
            else
            {
                statusLabel.StringValue = "Status:Disconnected";
            }
            // Runs on both paths, so the controls reflect the login state after any token changes
            // made above.
            UpdateWindow();
        }
        /// <summary>
        /// Hides the base property so callers get the typed window; the cast throws if the nib's
        /// window is another class.
        /// </summary>
        public new XEROSelectCompanyWindow Window
        {
            get { return (XEROSelectCompanyWindow)base.Window; }
        }
         /// <summary>
         /// Ends the modal loop started in openWindow with code 0, which tells the caller no import
         /// was completed.
         /// </summary>
         [Export("cancelButton:")]
        void cancelButton(NSObject sender)
        {
            NSApplication.SharedApplication.StopModalWithCode(0);
            this.Window.Close();
        }

        /// <summary>
        /// Shows a cancellable progress sheet while LoginAsync runs. The cancellation token source
        /// is handed to the sheet so its cancel button can stop the login.
        /// </summary>
        [Export("connectButtonTapped:")]
        async void connectButtonTapped(NSObject sender)
        {
            ProgressWindow2Controller progress = new ProgressWindow2Controller();
            progress.ProgressTitle = "Proceccing...";
            this.Window.BeginSheet(progress.Window, (nint a) => { });
            progress.ButtonState();
            var c = new CancellationTokenSource();
            progress.CancelToken = c;
            var token = c.Token;

            await upload.LoginAsync(token);
            progress.CloseWindow();

            // Brings the app back to the front after login, since login may have moved focus to
            // another app; the null check skips this if there is no shared application.
            NSApplication.SharedApplication?.ActivateIgnoringOtherApps(true);
            UpdateWindow();

        }

        [Export("disconnectButtonTapped:")]
        async void disconnectButtonTapped(NSObject sender)
        {
            // Logs out, then refreshes the controls so the popup is cleared and the gray OK button
            // is shown.
            await upload.logout();
            UpdateWindow();
        }
        /// <summary>
        /// Dims and disables the controls during the import, then restores them to full alpha
        /// whether or not the import succeeded. Only a successful import closes the window.
        /// </summary>
        [Export("okButtonTapped:")]
        async void okButtonTapped(NSObject sender)
        {
            canButton.Enabled = false;
            selectCompany.Enabled = false;
            canButton.AlphaValue = 0.5f;
            okQB.Enabled = false;
            okQB.AlphaValue = 0.5f;
            disconnectButton.Enabled = false;
            disconnectButton.AlphaValue = 0.5f;
            label.AlphaValue = 0.5f;
            button.AlphaValue = 0.5f;
            ProgressWindow2Controller process = new ProgressWindow2Controller();
            process.ProgressTitle = "Importing...";
            this.Window.BeginSheet(process.Window, (nint a) => { });
            var c = new CancellationTokenSource();
            process.CancelToken = c;
            process.ButtonState();
            // A new import controller is created for every press, using the database given to the
            // constructor.
            progress = new ScanManagerReceipt.Xero.XeroProcessImportCategoryController(dataBase_);
            bool imported = false;
            try
            {
                // A failed or cancelled import keeps the window open; the import shows its error.
                imported = await progress.Import(c);
            }
            catch (Exception ex)
            {

            }


            process.CloseWindow();
            canButton.Enabled = true;
            selectCompany.Enabled = true;
            canButton.AlphaValue = 1.0f;
            okQB.Enabled = true;
            okQB.AlphaValue = 1.0f;
            disconnectButton.Enabled = true;
            disconnectButton.AlphaValue = 1.0f;
            label.AlphaValue = 1.0f;
            button.AlphaValue = 1.0f;
            if (!imported)
            {
                return;
            }
            // Code 1 ends the modal loop from openWindow and tells the caller the import finished.
            NSApplication.SharedApplication.StopModalWithCode(1);
            this.Window.Close();
        }
        /// <summary>
        /// Blocks until StopModalWithCode is called and returns that code: 1 after a successful
        /// import, 0 after cancel.
        /// </summary>
        public nint openWindow()
        {
            return NSApplication.SharedApplication.RunModalForWindow(this.Window);

        }
        [Export("selectCompanyButtonTapped:")]
        void selectCompanyButtonTapped(NSObject sender)
        {
            // Saves the chosen company whenever the popup selection changes.
            selectCompany.Save();
        }
        #endregion
        /// <summary>
        /// When logged in, shows the active OK button and disconnect, and reloads the company
        /// popup. Otherwise it shows connect and a disabled, dimmed gray OK button, and empties the
        /// popup so no stale company can be saved.
        /// </summary>
        private void UpdateWindow()
        {
            
            if (upload.IsLogin())
            {
                okQB.Hidden = false;
                grayOKButton.Hidden = true;
                connectButton.Hidden = true;
                disconnectButton.Hidden = false;
                statusLabel.StringValue = "Status:Connected";
                selectCompany.Reload();
            }
            else
            {
                connectButton.Hidden = false;
                disconnectButton.Hidden = true;
                okQB.Hidden = true;
                grayOKButton.Hidden = false;
                grayOKButton.Enabled = false;
                grayOKButton.AlphaValue = 0.5f;
                grayOKButton.Enabled = false;
                statusLabel.StringValue = "Status:Disconnected";

                selectCompany.RemoveAllItems();

            }
        }
        /// <summary>
        /// Disposes each outlet that is still set and clears its reference, so a repeated call
        /// skips the ones already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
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
            if (okQB != null)
            {
                okQB.Dispose();
                okQB = null;
            }
            if (grayOKButton != null)
            {
                grayOKButton.Dispose();
                grayOKButton = null;
            }
            if (cancelbutton != null)
            {
                cancelbutton.Dispose();
                cancelbutton = null;
            }
            if (progressbutton != null)
            {
                progressbutton.Dispose();
                progressbutton = null;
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
            if (selectCompany != null)
            {
                selectCompany.Dispose();
                selectCompany = null;
            }
            if (title != null)
            {
                title.Dispose();
                title = null;
            }
            if (xeroSelectComany != null)
            {
                xeroSelectComany.Dispose();
                xeroSelectComany = null;
            }
            if (subTitle != null)
            {
                subTitle.Dispose();
                subTitle = null;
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
            if (statusLabel != null)
            {
                statusLabel.Dispose();
                statusLabel = null;
            }
            if (importlabel != null)
            {
                importlabel.Dispose();
                importlabel = null;
            }
        }
    }
}
