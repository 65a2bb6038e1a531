/*
 * Drives the modal MYOB export window: the caller runs openWindow, which may first confirm
 * unreviewed receipts and then blocks until OK returns 1 or Cancel returns -1001. While the window
 * is up, WindowDidLoad refreshes the stored MYOB tokens if a login exists, then mirrors MYOBConfig
 * into the export-type radio cells and the import checkbox. Connect, disconnect and the company
 * popup change login state and MYOBConfig, and each one re-runs the layout logic. The controller's
 * own upload field provides IsLogin, LoginAsync and logout, and MYOBConfig.Instance is the state
 * shared with the rest of the app.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Foundation;
using AppKit;
using ReceiptDB.Model;
using System.Linq;
using CoreGraphics;
using DralaNia.MYOB;

namespace ScanManagerReceipt.MYOB
{
    [Register("MYOBImportWindowController")]
    public partial class MYOBImportWindowController : NSWindowController
    {
        #region Constructors

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public MYOBImportWindowController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public MYOBImportWindowController(IEnumerable<ReceiptInfo> reeipts,  IDataBaseController dataBaseController) : base("MYOBImportWindow")
        {
            receipts = reeipts;
        }
        #endregion

        IEnumerable<ReceiptInfo> receipts;
        /// <summary>
        /// Login helper shared by WindowDidLoad, UpdateWindow, connect and disconnect, so all of
        /// them see one login state.
        /// </summary>
        MYOBUploadWindowController upload = new MYOBUploadWindowController();

        /// <summary>
        /// Sets fixed and localized captions once the XIB outlets are connected; later visibility
        /// and state changes happen in WindowDidLoad and UpdateWindow.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            title.StringValue = "Select expense transaction";
            subTitle.StringValue = "Select the expense transaction you want to export and log in your MYOB Essentials\naccount if necessary.";

#pragma warning disable CS0618 // 型またはメンバーが古い形式です
            cancelButton.Title = LocalizeManager.Instance.GetLocalizedString("CANCEL", "");
            okButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_OK", "");
            grayOKButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_OK", "");
            disconnectButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_SELECT_DISCONNECT", "");

            importCheckBox.Title = LocalizeManager.Instance.GetLocalizedString("Import data from MYOB Essentials", "");
            importCheckBox.ToolTip = LocalizeManager.Instance.GetLocalizedString("You can import suppliers, expense accounts, and bank accounts from MYOB Essentials.", "");
#pragma warning restore CS0618 // 型またはメンバーが古い形式です

            exportToLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("MESSAGE_EXPORT_LABEL", "");
        }

        /// <summary>
        /// Opens the window.
        /// </summary>
        public nint openWindow(ReceiptEventArgs e)
        {
            // openWindow uses this separate uploader only to hold the selection while counting
            // unreviewed receipts.
            MYOBUploadWindowController MYOBUploader = new MYOBUploadWindowController();
            MYOBUploader.Receipts = e.SelectedReceipts.ToArray();

            // Confirmation of files to be sent behind the review page
            int noreviewCount = 0;
            foreach (var item in MYOBUploader.Receipts)
            {
                if (item.Status == DocumentStatus.New)
                {
                    noreviewCount++;
                }
            }
            // Any receipt still in New status triggers the confirmation. For example, three
            // selected receipts with one New gives noreviewCount 1, so the alert shows unless it
            // was suppressed earlier.
            if (noreviewCount != 0)
            {
                if (!CommonConfig.Instance.SuppressConfirmationBeforeSends)
                {
                    using (NSAlert alert = new NSAlert())
                    {
                        alert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_CONFIRM_NOREVIEW_DB", "");
                        alert.AddButton(LocalizeManager.Instance.GetLocalizedString("OK", ""));
                        alert.AddButton(LocalizeManager.Instance.GetLocalizedString("CANCEL", ""));
                        alert.ShowsSuppressionButton = true;

                        // NSAlert numbers its buttons from 1000 in the order they were added, so
                        // OK is 1000 and Cancel is 1001.
                        switch ((long)alert.RunModal())
                        {
                            // Cancel button was pressed
                            case 1001:
                                // Returns before the export window is ever run, so the caller gets
                                // 0 rather than the window's 1 or -1001.
                                return 0;
                            // OK button was pressed
                            default:
                                // [x] Don't confirm
                                if (alert.SuppressionButton.State == NSCellStateValue.On)
                                {
                                    // Persists the "don't ask again" choice, so later calls skip
                                    // the alert entirely.
                                    CommonConfig.Instance.SuppressConfirmationBeforeSends = true;
                                }
                                break;
                        }
                    }
                }
            }
            // Blocks until okButtonTapped or cancelButtonTapped calls StopModalWithCode, and
            // returns that code (1 or -1001).
            return NSApplication.SharedApplication.RunModalForWindow(Window);
        }



        /// <summary>
        /// Declared async void, so the window may already be visible while the token refresh below
        /// is still awaited.
        /// </summary>
        public async override void WindowDidLoad()
        {
            base.WindowDidLoad();

            // MYOB Tokens
            if (upload.IsLogin())
            {
                // Progress window
                var progress = new ProgressWindow2Controller();
                progress.ProgressTitle = "Proceccing...";
                // A sheet with an empty completion handler; it is dismissed explicitly by EndSheet
                // after the refresh.
                Window.BeginSheet(progress.Window, (result) => { });

                // Refreshing the token should not be displayed
                try
                {
                    // Update access token
                    var refreshToken = MYOBConfig.Instance.RefreshToken;
                    if (!string.IsNullOrEmpty(refreshToken))
                    {
                        // The refreshed access token is used right away to fetch the company list.
                        // Companies and both tokens are stored only when both calls succeed.
                        var authInfo = await MyObUploadHelper.RefreshAccessToken(refreshToken);
                        var compInfo = await MyObUploadHelper.GetCompanyInfoAsync(authInfo.AccessToken);
                        MYOBConfig.Instance.Companies = compInfo;
                        MYOBConfig.Instance.AccessToken = authInfo.AccessToken;
                        MYOBConfig.Instance.RefreshToken = authInfo.RefreshToken;
                    }
                    else
                    {
                        // With no refresh token there is nothing to renew, so the access token is
                        // cleared too.
                        MYOBConfig.Instance.AccessToken = string.Empty;
                        MYOBConfig.Instance.RefreshToken = string.Empty;
                    }
                }
                catch (Exception)
                {
                    // Any failure in refresh or company lookup wipes all stored MYOB settings, so
                    // UpdateWindow below may then show the logged-out layout.
                    MYOBConfig.Instance.RemoveAll();
                }

                // Progress window closed
                progress.Close();
                Window.EndSheet(progress.Window);
            }

            // There is no default case, so any other TransitionType leaves both cells in their XIB
            // state.
            switch (MYOBConfig.Instance.TransitionType)
            {
                case MYOBTransitionType.Bill:
                    billButton.State = NSCellStateValue.On;
                    spendMoneyButton.State = NSCellStateValue.Off;
                    break;
                case MYOBTransitionType.SpendMoney:
                    billButton.State = NSCellStateValue.Off;
                    spendMoneyButton.State = NSCellStateValue.On;
                    break;
            }

            if (MYOBConfig.Instance.ImportAccount == true)
            {
                importCheckBox.State = NSCellStateValue.On;
            }
            else
            {
                importCheckBox.State = NSCellStateValue.Off;
            }

            // Runs after the refresh block, so the button layout and company list reflect the
            // login state that the refresh left behind.
            this.UpdateWindow();
            // Old Essentials hides the regular export matrix and forces Bill, overwriting any
            // saved SpendMoney choice. The same block repeats after connecting and after a company
            // change.
            if (MYOBConfig.Instance.IsOldEssentials)
            {
                exportMatrixBox.Hidden = true;
                oldexportMatrixBox.Hidden = false;
                billButton.State = NSCellStateValue.On;
                spendMoneyButton.State = NSCellStateValue.Off;
                MYOBConfig.Instance.TransitionType = MYOBTransitionType.Bill;
            }
            else
            {
                exportMatrixBox.Hidden = false;
                oldexportMatrixBox.Hidden = true;
                spendMoneyButton.Enabled = true;
            }
        }

        /// <summary>
        /// Switches between logged-in and logged-out layouts. okButton and grayOKButton share a
        /// spot, and only one of them is visible at a time.
        /// </summary>
        private void UpdateWindow()
        {
            if (upload.IsLogin())
            {
                okButton.Hidden = false;
                grayOKButton.Hidden = true;
                connectButton.Hidden = true;
                disconnectButton.Hidden = false;
                comanyNamePopupButton.Reload();
            }
            else
            {
                connectButton.Hidden = false;
                disconnectButton.Hidden = true;
                // OK button
                grayOKButton.AlphaValue = (nfloat)0.5;
                grayOKButton.Enabled = false;
                okButton.Hidden = true;
                grayOKButton.Hidden = false;
                // Company list
                comanyNamePopupButton.RemoveAllItems();
            }
        }

        /// <summary>
        /// Re-types the base Window so callers get the registered MYOBImportWindow subclass.
        /// </summary>
        public new MYOBImportWindow Window
        {
            get { return (MYOBImportWindow)base.Window; }
        }

        partial void cancelButtonTapped(NSObject sender)
        {
            // The stop code is set before closing, so openWindow's RunModalForWindow returns
            // -1001.
            NSApplication.SharedApplication.StopModalWithCode(-1001);
            this.Window.Close();
        }

        partial void okButtonTapped(NSObject sender)
        {
            NSApplication.SharedApplication.StopModalWithCode(1);
            this.Window.Close();
        }

        /// <summary>
        /// Async void handler: the window stays responsive while LoginAsync is awaited behind the
        /// progress sheet.
        /// </summary>
        async partial void connectButtonTapped(NSObject sender)
        {
            // Progress window
            var progress = new ProgressWindow2Controller();
            progress.ProgressTitle = "Proceccing...";
            Window.BeginSheet(progress.Window, (result) => { });
            // Change button to enable cancel
            progress.ButtonState();

            // Cancellation token
            var tokenSource = new CancellationTokenSource();
            // Hands the token source to the progress controller so its cancel button can end
            // LoginAsync through the token passed below.
            progress.CancelToken = tokenSource;
            var token = tokenSource.Token;

            // MYOB Authorize
            await upload.LoginAsync(token);

            // Progress window close
            progress.CloseWindow();

            // Brings the app back to the front after login; the null-conditional skips this if
            // there is no shared application.
            NSApplication.SharedApplication?.ActivateIgnoringOtherApps(true);

            this.UpdateWindow();
            // Stores the popup's current selection in config after it is refreshed, before the
            // old-Essentials check reads the config.
            comanyNamePopupButton.Save();

            if (MYOBConfig.Instance.IsOldEssentials)
            {
                exportMatrixBox.Hidden = true;
                oldexportMatrixBox.Hidden = false;
                billButton.State = NSCellStateValue.On;
                spendMoneyButton.State = NSCellStateValue.Off;
                MYOBConfig.Instance.TransitionType = MYOBTransitionType.Bill;
            }
            else
            {
                exportMatrixBox.Hidden = false;
                oldexportMatrixBox.Hidden = true;
                spendMoneyButton.Enabled = true;
            }
        }

        partial void disconnectButtonTapped(NSObject sender)
        {
            // Logs out and immediately switches to the logged-out layout, which also empties the
            // company list.
            upload.logout();
            UpdateWindow();
        }

        partial void billButtonTapped(NSObject sender)
        {
            // Radio cell choices are written straight to config, with no OK needed.
            MYOBConfig.Instance.TransitionType = MYOBTransitionType.Bill;
        }

        partial void spendMoneyButtonTapped(NSObject sender)
        {
            MYOBConfig.Instance.TransitionType = MYOBTransitionType.SpendMoney;
        }

        partial void importCheckBoxTapped(NSObject sender)
        {
            // Mirrors the checkbox state into MYOBConfig.ImportAccount, which WindowDidLoad reads
            // back the next time the window opens.
            if (importCheckBox.State == NSCellStateValue.On)
            {
                MYOBConfig.Instance.ImportAccount = true;
            }
            else
            {
                MYOBConfig.Instance.ImportAccount = false;
            }
        }

        partial void comanyNamePopupButtonTapped(NSObject sender)
        {
            // Saves the newly picked company, then repeats the same old-Essentials check as
            // WindowDidLoad and connectButtonTapped.
            comanyNamePopupButton.Save();
            if (MYOBConfig.Instance.IsOldEssentials)
            {
                exportMatrixBox.Hidden = true;
                oldexportMatrixBox.Hidden = false;
                billButton.State = NSCellStateValue.On;
                spendMoneyButton.State = NSCellStateValue.Off;
                MYOBConfig.Instance.TransitionType = MYOBTransitionType.Bill;
            }
            else
            {
                exportMatrixBox.Hidden = false;
                oldexportMatrixBox.Hidden = true;
                spendMoneyButton.Enabled = true;
            }
        }
    }
}
