/*
 * Runs a modal window where the user connects to MYOB, picks a company and starts an import. When
 * the window loads with a stored login, it refreshes the tokens and company list into MYOBConfig
 * behind a progress sheet. After that, UpdateWindow shows or hides the buttons to match the login
 * state. Connect and disconnect go through one shared upload controller and then refresh the
 * buttons. OK runs the category import with the other controls dimmed, and Cancel ends the
 * session. openWindow must be called to run the modal loop, and it returns the code that Cancel or
 * a successful import passes to StopModalWithCode.
 */
using System;
using AppKit;
using Foundation;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using ScanManagerReceipt.MYOB;
using DralaNia.MYOB;
using System.Threading;

namespace ScanManagerReceipt.ApplicationSetting
{
    public partial class MYOBSelectCompanyWindowController : NSWindowController
    {
        /// <summary>
        /// Database passed to each import controller. Only the constructor that takes a database
        /// sets it, so it stays null when the controller is built from a handle or a coder.
        /// </summary>
        IDataBaseController dataBase_;
        /// <summary>
        /// Import controller from the latest OK press; each press replaces it.
        /// </summary>
        MYOBProcessImportCategoryController progress_;
        /// <summary>
        /// Single source of login state for this window: IsLogin, LoginAsync and logout all go
        /// through this one instance.
        /// </summary>
        MYOBUploadWindowController upload = new MYOBUploadWindowController();

        #region Constructors

        public MYOBSelectCompanyWindowController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public MYOBSelectCompanyWindowController(NSCoder coder) : base(coder)
        {
        }

        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            title.StringValue = "Select MYOB Account";
            subTitle.StringValue = "Select the MYOB account that you export from.";
            label.StringValue = StringExtensions.ToLocalize("RECEIPT_SELECT_COMPANYNAME");
            disconnectButton.Title = StringExtensions.ToLocalize("RECEIPT_SELECT_DISCONNECT");
            loadlabel.Hidden = true;
            okQB.Title = StringExtensions.ToLocalize("RECEIPT_OK");
            grayOKButton.Title = StringExtensions.ToLocalize("RECEIPT_OK");
            canButton.Title = StringExtensions.ToLocalize("CANCEL");
        }

        /// <summary>
        /// Constructor for use from code: it loads the nib named MYOBSelectCompanyWindow and keeps
        /// the database that the import will need.
        /// </summary>
        public MYOBSelectCompanyWindowController(IDataBaseController dataBase)
            : base("MYOBSelectCompanyWindow")
        {
            dataBase_ = dataBase;
        }

        /// <summary>
        /// The method is async void, so AppKit does not wait for it, and the buttons are set only
        /// when UpdateWindow runs after the token refresh has finished or failed.
        /// </summary>
        public override async void WindowDidLoad()
        {
            base.WindowDidLoad();

            // The refresh runs only when a login is stored; otherwise the method goes straight to
            // UpdateWindow, which shows the connect button.
            if (upload.IsLogin())
            {
                ProgressWindow2Controller progress = new ProgressWindow2Controller();
                progress.ProgressTitle = "Proceccing...";
                Window.BeginSheet(progress.Window, a => { });

                try
                {
                    // The refresh token is exchanged for a new pair, and the company list is
                    // fetched with the new access token. Tokens and companies are stored only
                    // after both calls succeed, so if either call throws, the code jumps to the
                    // catch before anything is written.
                    var refresh = MYOBConfig.Instance.RefreshToken;
                    if(!string.IsNullOrEmpty(refresh))
                    { 
                        var info = await MyObUploadHelper.RefreshAccessToken(refresh);
                        var company = await MyObUploadHelper.GetCompanyInfoAsync(info.AccessToken);

                        MYOBConfig.Instance.Companies = company;
                        MYOBConfig.Instance.AccessToken = info.AccessToken;
                        MYOBConfig.Instance.RefreshToken = info.RefreshToken;
                    }
                    else
                    {
                        // Without a refresh token, the stored access token is cleared too, so no
                        // access token is kept without a way to renew it.
                        MYOBConfig.Instance.AccessToken = string.Empty;
                        MYOBConfig.Instance.RefreshToken = string.Empty;
                    }

                }
                catch (Exception e)
                {
                    // Any failure in the refresh or the company fetch wipes every stored MYOB
                    // setting through RemoveAll, not just the tokens.
                    MYOBConfig.Instance.RemoveAll();
                }

                // The sheet started before the try is taken down here, whether the refresh
                // succeeded or failed.
                progress.Close();
                Window.EndSheet(progress.Window);
            }

            UpdateWindow();
        }

        /// <summary>
        /// Casts the base window. The cast throws if the nib's window is not a
        /// MYOBSelectCompanyWindow.
        /// </summary>
        public new MYOBSelectCompanyWindow Window
        {
            get { return (MYOBSelectCompanyWindow)base.Window; }
        }

        /// <summary>
        /// Blocks in an application-modal session until StopModalWithCode is called, then returns
        /// that code: 0 from Cancel, or 1 after a successful import.
        /// </summary>
        public nint openWindow()
        {
            return NSApplication.SharedApplication.RunModalForWindow(Window);
        }

        /// <summary>
        /// When logged in, the real OK button replaces the grey one and the popup reloads. When
        /// logged out, the grey OK shows disabled at half opacity and the popup is emptied, so no
        /// company can be picked.
        /// </summary>
        private void UpdateWindow()
        {
            if (upload.IsLogin())
            {
                okQB.Hidden = false;
                grayOKButton.Hidden = true;

                connectButton.Hidden = true;
                disconnectButton.Hidden = false;
                selectCompanyPopupButton.Reload();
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
                selectCompanyPopupButton.RemoveAllItems();
            }
        }

        /// <summary>
        /// The modal session is stopped before the window is closed, so that openWindow returns 0.
        /// </summary>
        partial void cancelButton(NSObject sender)
        {
            NSApplication.SharedApplication.StopModalWithCode(0);// (OK);
            Window.Close();
        }

        /// <summary>
        /// UpdateWindow runs after LoginAsync returns, so the buttons match whatever login state
        /// results, including after a cancel.
        /// </summary>
        async partial void connectButtonTapped(NSObject sender)
        {
            
            ProgressWindow2Controller progress = new ProgressWindow2Controller();
            progress.ProgressTitle = "Proceccing...";
            Window.BeginSheet(progress.Window, a => {  });
            progress.ButtonState();
            // The source goes to the progress sheet and its token goes to LoginAsync, which ties
            // the sheet to the running login.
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
            // Logs out synchronously and then switches the buttons to the connect state.
            upload.logout();
            UpdateWindow();
        }

        async partial void okButtonTapped(NSObject sender)
        {
            

            // Every action control is disabled and set to half opacity for the duration of the
            // import. The label and the button outlet are only dimmed, not disabled. All of them
            // are restored after the import, whatever its result.
            canButton.Enabled = false;
            selectCompanyPopupButton.Enabled = false;

            canButton.AlphaValue = 0.5f;
            okQB.Enabled = false;

            okQB.AlphaValue = 0.5f;
            disconnectButton.Enabled = false;

            disconnectButton.AlphaValue = 0.5f;
            label.AlphaValue = 0.5f; 
            button.AlphaValue = 0.5f;

            ProgressWindow2Controller process = new ProgressWindow2Controller();
            process.ProgressTitle = "Importing...";
            Window.BeginSheet(process.Window, a => {  });

            var cts = new System.Threading.CancellationTokenSource();
            process.CancelToken = cts;
            process.ButtonState();
            // A fresh import controller is created on each press, using the database from the
            // constructor.
            progress_ = new MYOBProcessImportCategoryController(dataBase_);
            bool imported = false;
            try
            {
                // A failed or cancelled import keeps the window open; the import shows its error.
                imported = await progress_.Import(cts);
            }
            catch (Exception e)
            {
                
            }
            // Cleanup runs whether the import succeeded, failed or threw, because the catch above
            // swallows the exception.
            process.CloseWindow();
            canButton.Enabled = true;
            selectCompanyPopupButton.Enabled = true;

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

            // Code 1 tells the caller of openWindow that the import finished.
            NSApplication.SharedApplication.StopModalWithCode(1);// (OK);
            Window.Close();
        }

        /// <summary>
        /// The chosen company is saved as soon as it changes, before OK starts the import.
        /// </summary>
        partial void selectCompanyPopupButtonTapped(NSObject sender)
        {
            selectCompanyPopupButton.Save();
        }
    }
}
