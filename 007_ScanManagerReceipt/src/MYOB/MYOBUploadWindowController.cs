/*
 * Uploads a batch of receipts to the remote company file as bills or spend-money entries and
 * reports the outcome, and also handles signing in. The caller sets Receipts and JpegFilesDelegate
 * before the window loads. WindowDidLoad then refreshes the access token, sends each receipt with
 * its JPEG files, and lists the receipts whose category or payment account was not found. It
 * closes after a five-second pause, or at once if every receipt failed. LoginAsync and
 * LoginAndSend run the authorization flow and store the tokens and the first company in
 * MYOBConfig, which RefreshAccessToken and every helper built here read. ActionReceiver watches
 * the sign-in web view for the redirect that carries the authorization code.
 */
using AppKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;


using Newtonsoft.Json.Linq;

using ReceiptDB;
using ReceiptDB.Model;


using ScanManagerReceipt.QuickBooks;

using DralaNia.MYOB;

using WebKit;

using static DralaNia.MYOB.MyObUploadHelper;

using Foundation;

namespace ScanManagerReceipt.MYOB
{
    public partial class MYOBUploadWindowController : NSWindowController
    {
        public CancellationTokenSource CancelToken { get; set; }
        /// <summary>
        /// Set when any receipt failed because an account or bank account was not found;
        /// checkInvalidaClassification then opens the custom dialog.
        /// </summary>
        private bool isExistInvalidClassification;
        /// <summary>
        /// Receipts whose category was not found, and below, those whose payment account was not
        /// found. One receipt lands in both lists when both are missing, and the two lists fill the
        /// dialog text built at the end of DoUpload.
        /// </summary>
        private List<ReceiptInfo> invalidClassificationList = new List<ReceiptInfo>();
        private List<ReceiptInfo> invalidbankAccountList = new List<ReceiptInfo>();
        /// <summary>
        /// Counts every receipt that failed for any reason, so isAllReceiptInvalid can compare it
        /// with Receipts.Length.
        /// </summary>
        private int invalidReceiptCount;
        /// <summary>
        /// Paths are added before the upload call, so the list also holds the files of receipts
        /// whose upload then failed.
        /// </summary>
        public List<string> SentFiles { get; set; } = new List<string>();
        private bool uploadProcessing;
        private ActionReceiver receiver = new ActionReceiver();

        public MYOBUploadWindowController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public MYOBUploadWindowController(NSCoder coder) : base(coder)
        {
        }

        public MYOBUploadWindowController() : base("MYOBUploadWindow")
        {
        }

        
        public async override void WindowDidLoad()
        {
            base.WindowDidLoad();

            //transition view display.
            sendingLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("MESSAGE_TRANSFER_IN_PROGRESS");
            processingView?.StartProcessing();

            // The close button stays hidden until the batch has been processed.
            closeButton.Hidden = true;

            // Without receipts there is nothing to send, so the sheet ends at once.
            if (Receipts == null)
            {
                CloseWindow();
                return;
            }
            try
            {
                await DoUpload();
                // Runs after DoUpload so the flag reflects the whole batch.
                checkInvalidaClassification();
                // Example: if all three of three receipts failed, the count is 3, which equals
                // Receipts.Length, so the success message is skipped and the sheet closes.
                if (isAllReceiptInvalid())
                {
                    CloseWindow();
                    return;
                }
                sendingLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("String_TransferSuccess");
                closeButton.Hidden = false;
                await WaitAndClose();
            }
            catch (MyObRefreshTokenException)
            {
                // Clearing both tokens makes IsLogin false, so the next attempt has to sign in
                // again.
                MYOBConfig.Instance.AccessToken = string.Empty;
                MYOBConfig.Instance.RefreshToken = string.Empty;
                CloseWindow();
            }
            catch (ArgumentOutOfRangeException)
            {
                // An ArgumentOutOfRangeException from the upload is reported to the user as a
                // required bank account.
                using (var alert = new NSAlert())
                {
                    alert.MessageText = LocalizeManager.Instance.GetLocalizedString("ErrorMessage_MYOB_BankAccount_Required");
                    alert.RunModal();
                }
                CloseWindow();
            }
            catch (MyObUploadException e)
            {
                string message = string.Empty;
                // Error code 4224 gets a fixed message about the conversion month; any other code
                // shows the message taken from the response body.
                if (e.Code == "4224")
                {
                    message = "The receipts/invoices could not be sent because a date earlier than the conversion month was specified.";
                }
                else
                {
                    message = $"{e.Message}";
                }
                using (var alert = new NSAlert())
                {
                    alert.MessageText = message;
                    alert.RunModal();
                }
                CloseWindow();
            }
            catch (Exception ex)
            {
                using (var alert = new NSAlert())
                {
                    alert.MessageText = $"{ex}";
                    alert.RunModal();
                }
                CloseWindow();
            }
        }

        /// <summary>
        /// Opens the MYOBCustomDialogController window only when DoUpload marked a receipt with a
        /// missing category or bank account.
        /// </summary>
        private void checkInvalidaClassification()
        {
            if (isExistInvalidClassification)
            {
                using (var alert = new NSAlert())
                {
                    var count = Receipts.Where((x) => string.IsNullOrEmpty(x.Category)).Count();
                    var count2 = invalidClassificationList.Count();
                    MYOBCustomDialogController controller = new MYOBCustomDialogController();
                    controller.openWindow();
                }
            }
        }
        private bool isAllReceiptInvalid()
        {
            return this.invalidReceiptCount == Receipts.Length;
        }

        /// <summary>
        /// Being signed in only means a refresh token is stored; the access token is refreshed
        /// before each use.
        /// </summary>
        public bool IsLogin()
        {
            if(!string.IsNullOrEmpty(MYOBConfig.Instance.RefreshToken))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Trades the stored refresh token for a new access and refresh token pair and saves both.
        /// When no refresh token is stored, MYOBConfig is left unchanged.
        /// </summary>
        public async static Task RefreshAccessToken()
        {
            var reshToken = MYOBConfig.Instance.RefreshToken;
            if(!string.IsNullOrEmpty(reshToken))
            {
                DralaNia.MYOB.OAuth2Info authInfo;
                try
                {
                    // Only HTTP failures that carry a status code become
                    // MyObRefreshTokenException; other failures, such as ones with no response,
                    // pass through unchanged.
                    authInfo = await MyObUploadHelper.RefreshAccessToken(reshToken);
                }
                catch (System.Net.Http.HttpRequestException e) when (e.StatusCode != null)
                {
                    // The service refused the refresh token; callers catch this to sign in again.
                    throw new MyObRefreshTokenException(e);
                }
                // Both tokens are saved, so the next refresh uses the refresh token returned by
                // this one.
                MYOBConfig.Instance.AccessToken = authInfo.AccessToken;
                MYOBConfig.Instance.RefreshToken = authInfo.RefreshToken;
            }
        }
        
        /// <summary>
        /// Hides the spinner and leaves the success message on screen for five seconds before
        /// closing the sheet.
        /// </summary>
        async Task WaitAndClose()
        {
            processingView.Hidden = true;
            await Task.Delay(5000);
            CloseWindow();
        }

        public bool HasSent { get; set; }

        /// <summary>
        /// Receipts are sent one at a time in array order. A failure on one receipt is recorded and
        /// the loop moves on, so one bad receipt does not stop the batch.
        /// </summary>
        private async Task DoUpload()
        {
            await RefreshAccessToken();

            if (!string.IsNullOrEmpty(MYOBConfig.Instance.AccessToken))
            {
                MyObUploadHelper helper = new MyObUploadHelper(MYOBConfig.Instance.AccessToken,
                                                                MYOBConfig.Instance.CompanyURL,string.Empty,string.Empty,
                                                                MYOBConfig.Instance.IsOldEssentials);
                

                for (int i = 0; i < Receipts?.Length; i++)
                {
                    try
                    {
                        // JpegFilesDelegate maps a receipt to its image paths, and the same array
                        // goes into SentFiles and into the upload.
                        var files = JpegFilesDelegate?.Invoke(Receipts[i]);
                        SentFiles.AddRange(files);

                        // TransitionType chooses the record type. For any other value nothing is
                        // uploaded, but the event below still fires.
                        switch (MYOBConfig.Instance.TransitionType)
                        {
                            case MYOBTransitionType.Bill:
                                await helper.UploadBillCreateJson(this.Receipts[i], files);
                                break;
                            case MYOBTransitionType.SpendMoney:
                                await helper.UploadSpendMoneyCreateJson(this.Receipts[i], files);
                                break;
                        }
                        // The event is raised on the main thread so its handlers can update the
                        // UI.
                        InvokeOnMainThread(() => { onReceiptUploadEvent?.Invoke(Receipts[i]); });
                    }
                    catch(BankAccountNotFoundException)
                    {
                        invalidbankAccountList.Add(Receipts[i]);
                        isExistInvalidClassification = true;
                        invalidReceiptCount = invalidReceiptCount + 1; 
                    }
                    catch (AccountNotFoundException)
                    {
                        invalidClassificationList.Add(Receipts[i]);
                        isExistInvalidClassification = true;
                        invalidReceiptCount =invalidReceiptCount + 1;
                    }
                    catch(BankAndAccountNotFoundException)
                    {
                        invalidbankAccountList.Add(Receipts[i]);
                        invalidClassificationList.Add(Receipts[i]);
                        isExistInvalidClassification = true;
                        invalidReceiptCount = invalidReceiptCount + 1;
                    }
                    catch (Exception e) {
                        using (var alert = new NSAlert())
                        {
                            alert.MessageText = $"{e.Message}";

                            alert.RunModal();
                        }                        
                        invalidReceiptCount = invalidReceiptCount + 1;
                    }

                }

                // Builds one line per failed receipt, for example " -Vendor  date (category)",
                // with the date in the current culture's short date pattern.
                string categorydetaillist = "Classification \n";
                foreach (ReceiptInfo info in invalidClassificationList)
                {
                    DateTime datetime = info.DateIssued.Value;
                    string datestring = datetime.ToString("d");
                    categorydetaillist += string.Format("{0}  {1} ({2})\n", " -" + info.Vendor, datestring, info.Category);
                }

                string paymentAccountdetaillist = "Pay Account\n";
                foreach (ReceiptInfo info in invalidbankAccountList)
                {
                    DateTime datetime = info.DateIssued.Value;
                    string datestring = datetime.ToString("d");
                    paymentAccountdetaillist += string.Format("{0}  {1} ({2})\n", " -" + info.Vendor, datestring, info.PaymentAccount);
                }
                MYOBCustomDialogController controller = new MYOBCustomDialogController();
                // The dialog receives both texts plus the list sizes, for example 2 and 1 for two
                // missing categories and one missing payment account.
                controller.errorDialog(categorydetaillist, paymentAccountdetaillist, invalidClassificationList.Count, invalidbankAccountList.Count);
                // Set whenever the batch ran with an access token, even if every receipt failed.
                HasSent = true;
            }
            else
            {
                // Reached when there is still no access token after the refresh step;
                // WindowDidLoad shows this in its generic alert.
                throw new InvalidOperationException("Access Token is empty");
            }
        }

        /// <summary>
        /// Runs the authorization flow, then fetches the company list with the new access token. It
        /// saves the tokens, the companies, and the first company's URL and IsOldEssentials flag.
        /// It returns false with both tokens cleared when authorization returns null or any step
        /// fails. Only an HttpListenerException escapes, rethrown as OperationCanceledException.
        /// </summary>
        public async Task<bool> LoginAsync(CancellationToken ct)
        {
            try
            {
                MyObUploadHelper helper = new MyObUploadHelper();

                OAuth2Info authInfo =await helper.Authenticate(Setting.kClientID, Setting.kClientSecret,ct);

                if (authInfo == null)
                {
                    MYOBConfig.Instance.AccessToken = string.Empty;
                    MYOBConfig.Instance.RefreshToken = string.Empty;
                    goto FAIL;
                }

                var company =await MyObUploadHelper.GetCompanyInfoAsync(authInfo.AccessToken);

                MYOBConfig.Instance.Companies = company;
                MYOBConfig.Instance.AccessToken = authInfo.AccessToken;
                MYOBConfig.Instance.RefreshToken = authInfo.RefreshToken;

                // With no companies the tokens are still saved and true is returned, but
                // CompanyURL keeps whatever value it had before.
                if(company.Count > 0)
                {
                    MYOBConfig.Instance.CompanyURL = $"{company[0].CompanyURL}";
                    MYOBConfig.Instance.IsOldEssentials = company[0].IsOldEssentials;
                }
                return true;
            }
            catch (HttpListenerException e)
            {
                MYOBConfig.Instance.AccessToken = string.Empty;
                MYOBConfig.Instance.RefreshToken = string.Empty;
                throw new OperationCanceledException($"{e}");
            }
            catch (Exception)
            {
                MYOBConfig.Instance.AccessToken = string.Empty;
                MYOBConfig.Instance.RefreshToken = string.Empty;
                goto FAIL;
            }
        FAIL:
            return false;
        }

        public void logout()
        {
            MYOBConfig.Instance.RemoveAll();
        }

        /// <summary>
        /// Shows a cancellable progress sheet over this window while authorization runs, then saves
        /// the tokens and the first company's URL in the same way as LoginAsync. Any failure other
        /// than HttpListenerException shows an alert, ends the modal session with code 1, and
        /// closes the window before returning false.
        /// </summary>
        public async Task<bool> LoginAndSend()
        {
            // Resets the per-batch failure state before a new attempt.
            invalidClassificationList.Clear();
            isExistInvalidClassification = false;
            invalidReceiptCount = 0;
            CancellationTokenSource source = new CancellationTokenSource();
            CancellationToken ct = source.Token;
            ProgressWindow2Controller progress = new ProgressWindow2Controller();
            progress.ProgressTitle = "Proceccing...";

            this.Window.BeginSheet(progress.Window, (a) => { });
            progress.ButtonState();
            CancellationTokenSource cancelSource = source;
            // The progress sheet holds the source of the token passed to Authenticate, so its
            // cancel can stop authorization.
            progress.CancelToken = cancelSource;
            // Cancelling from the progress sheet also ends this window's sheet.
            progress.OnCancelled+= (object sender, EventArgs e)=>{
                CloseWindow();
            };

            try
            {
                MyObUploadHelper helper = new MyObUploadHelper();

                OAuth2Info authInfo;
                try
                {
                    authInfo = await helper.Authenticate(Setting.kClientID, Setting.kClientSecret,ct);
                }
                finally
                {
                    // The progress sheet closes as soon as authorization returns or throws, before
                    // the company lookup runs.
                    progress.Close();
                }

                if (authInfo == null)
                {
                    MYOBConfig.Instance.AccessToken = string.Empty;
                    MYOBConfig.Instance.RefreshToken = string.Empty;
                    goto FAIL;
                }

                var company = await MyObUploadHelper.GetCompanyInfoAsync(authInfo.AccessToken);

                MYOBConfig.Instance.Companies = company;
                MYOBConfig.Instance.AccessToken = authInfo.AccessToken;
                MYOBConfig.Instance.RefreshToken = authInfo.RefreshToken;

                if (company.Count > 0)
                {
                    MYOBConfig.Instance.CompanyURL = $"{company[0].CompanyURL}";
                }
                return true;
            }
            catch (HttpListenerException e)
            {
                // A listener failure is passed to the caller as cancellation; no alert is shown
                // and the window is not closed.
                throw new OperationCanceledException($"{e}");
            }
            catch(ArgumentOutOfRangeException)
            {
                NSApplication.SharedApplication.StopModalWithCode(1);
                using (var alert = new NSAlert())
                {
                    alert.MessageText = LocalizeManager.Instance.GetLocalizedString("ErrorMessage_MYOB_BankAccount_Required");
                    alert.RunModal();
                    goto FAIL;
                }
            }
            catch (MyObUploadException e)
            {
                NSApplication.SharedApplication.StopModalWithCode(1);
                string message = $"{e.Message}";
                using (var alert = new NSAlert())
                {
                    alert.MessageText = message;
                    alert.RunModal();
                    goto FAIL;
                }
            }
            catch (Exception e)
            {
                NSApplication.SharedApplication.StopModalWithCode(1);
                string message = $"{e}";
                using (var alert = new NSAlert())
                {
                    alert.MessageText = message;
                    alert.RunModal();
                    goto FAIL;
                }
            }
        FAIL:
            CloseWindow();
            return false;

        }

        /// <summary>
        /// Ends this window's sheet on its parent; the null checks make this do nothing when there
        /// is no window or it is not attached as a sheet.
        /// </summary>
        private void CloseWindow()
        {
            Window?.SheetParent?.EndSheet(Window);
        }

        /// <summary>
        /// Must be set before the window loads; WindowDidLoad closes at once when it is null.
        /// </summary>
        public ReceiptInfo[] Receipts { get; set; }
        public GetJpegFilesDelegate JpegFilesDelegate { get; set; }
        /// <summary>
        /// Returns the image file paths to upload with a receipt.
        /// </summary>
        public delegate string[] GetJpegFilesDelegate(ReceiptInfo info);

        /// <summary>
        /// Raised on the main thread after each receipt whose upload calls finished without an
        /// exception.
        /// </summary>
        public ReceiptUploadDelegate onReceiptUploadEvent { get; set; }
        public delegate void ReceiptUploadDelegate(ReceiptInfo info);

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            closeButton.Title = LocalizeManager.Instance.GetLocalizedString("CLOSE");
        }

        public new MYOBUploadWindow Window
        {
            get { return (MYOBUploadWindow)base.Window; }
        }

        [Action("closebuttonTapp:")]
        private void closebuttonTapp(NSObject sender)
        {
            CloseWindow();
        }
    }

    /// <summary>
    /// Watches every finished frame load in the sign-in web view. When the page's host matches the
    /// redirect URI's host and the query has a non-empty code, it stores the code and raises
    /// GotAuthorizationCode.
    /// </summary>
    public class ActionReceiver : WebFrameLoadDelegate
    {
        public string AuthorizationCode
        {
            get; set;
        }

        public string Realm
        {
            get; set;
        }

        public event EventHandler GotAuthorizationCode;
         

        public override void FinishedLoad(WebView sender, WebFrame forFrame)
        {
            try
            {
                Uri uri = new Uri(forFrame.DataSource.Request.Url.AbsoluteString);

                
                // Only the host is compared, so any path on that host counts. For example, a query
                // of ?code=abc&state=x sets AuthorizationCode to "abc".
                if (uri.Host == new Uri(Setting.kRedirectURI).Host)
                {
                    string code = uri.Query.TrimStart('?').ParseQueryString().Get("code");

                    if(!string.IsNullOrEmpty(code))
                    {
                        AuthorizationCode = code;
                        GotAuthorizationCode?.Invoke(this, EventArgs.Empty);
                        // The handlers are removed after firing, so a later load with a code still
                        // stores it but notifies no one.
                        GotAuthorizationCode = null;
                    }

                }
            }
            catch(Exception e)
            {
                // A failure while reading or parsing the URL is shown in an alert instead of
                // leaving the WebKit callback.
                string message = $"{e}";
                using (var alert = new NSAlert())
                {
                    alert.MessageText = message;
                    alert.RunModal();
                }
            }
        }

    }
}
