/*
 * Uploads a batch of receipts to QuickBooks Online from a sheet window and signs in again when
 * needed. WindowDidLoad drives the run: DoUpload renews the stored tokens, then sends each receipt
 * with the image files that JpegFilesDelegate returns, using the entry kind in payMethod_. The
 * tokens, realm id and company name live in NSUserDefaults, which the static refresh, both login
 * flows and logout all share. When DoUpload throws QBORefreshTokenException, LoginAndSend opens a
 * modal login window. Its ActionReceiver raises GotAuthorizationCode once AccessCodeEntered parses
 * the query, and the handler then stores new tokens and runs the upload again.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ReceiptDB.Model;
using DralaNia.QuickBooks;
using Foundation;
using AppKit;
using WebKit;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http.Headers;
using ScanManagerReceipt.ReceiptTable;

namespace ScanManagerReceipt.QuickBooks
{
    [Register("QBUploadWindowController")]
    public class QBUploadWindowController : NSWindowController
    {
        /// <summary>
        /// Recreated by login and LoginAndSend. Their handlers end the modal session and close it
        /// on success and on error.
        /// </summary>
        private QBLoginWindow2Controller loginWindow;

        /// <summary>
        /// Entry kind for uploads. It starts from the stored "SelectAccount" preference, and the
        /// payMethod constructor replaces it. A value outside the four cases in DoUpload uploads
        /// nothing for a receipt.
        /// </summary>
        private string payMethod_ = NSUserDefaults.StandardUserDefaults.StringForKey("SelectAccount");

        /// <summary>
        /// The paths are added before each upload is awaited, so the list also holds the files of a
        /// receipt whose upload then threw.
        /// </summary>
        public List<string> SentFiles { get; set; } = new List<string>();

        /// <summary>
        /// Set once an authorization code arrives during LoginAndSend. If it is still false when
        /// the modal login returns, the sheet is closed there, because no upload will follow.
        /// </summary>
        private bool uploadProcessing = false;

        public QBUploadWindowController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public QBUploadWindowController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Uses the given entry kind instead of the stored preference and loads the QBUploadWindow
        /// nib.
        /// </summary>
        public QBUploadWindowController(string payMethod) : base("QBUploadWindow")
        {
            payMethod_ = payMethod;
        }

        public QBUploadWindowController() : base("QBUploadWindow")
        {
        }

		/// <summary>
		/// Runs when the nib loads, so the upload starts as soon as the sheet appears. Because the
		/// method is async void, every failure has to be caught here. Each catch shows an alert and
		/// closes the sheet, except the refresh-token case, which hands control to LoginAndSend.
		/// </summary>
		public override async void  WindowDidLoad()
		{
			base.WindowDidLoad();

            sendingLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("MESSAGE_TRANSFER_IN_PROGRESS", "");
            processingView?.StartProcessing();
            closeButton.Hidden = true;

            // With nothing to send, the sheet closes at once and no alert is shown.
            if (Receipts == null)
            {
                CloseWindow();
                return;
            }

            try
            {
                await DoUpload();
                sendingLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("String_TransferSuccess", "");
                closeButton.Hidden = false;
                await WaitAndClose();

            }
            catch (QBORefreshTokenException e)
            {
                // Re-authorize through the login window. Its handler runs DoUpload again over the
                // whole Receipts array.
                LoginAndSend();
            }
            catch (ArgumentOutOfRangeException e)
            {
                // An ArgumentOutOfRangeException from the upload is reported with the localized
                // bank-account message instead of its own text.
                using (var alert = new NSAlert())
                {
                    alert.MessageText = LocalizeManager.Instance.GetLocalizedString("ErrorMessage_QB_BankAccount_Required", "");
                    alert.RunModal();
                }
                CloseWindow();
            }
            catch (QBOUploadException e)
            {
                string type = !string.IsNullOrEmpty(e.Type) ? e.Type : "";
                var message = $"{type}\n{e.Message}\n{e.Detail}";

                // Code "6000" with a detail that mentions "tax rate" gets the localized sales-tax
                // message. Any other upload error shows its type, message and detail on three
                // lines, with an empty first line when no type is set.
                if(e.Code == "6000" && e.Detail.Contains("tax rate"))
                {
                    message = LocalizeManager.Instance.GetLocalizedString("SALESTAX_FAILED", "");
                }

                using (var alert = new NSAlert())
                {
                    alert.MessageText = message;
                    alert.RunModal();
                }
                CloseWindow();
            }
            catch (Exception e)
            {
                using (var alert = new NSAlert())
                {
                    alert.MessageText = e.ToString();
                    alert.RunModal();
                }
                CloseWindow();
            }
        }

        /// <summary>
        /// Signed in means a non-empty refresh token is stored; the access token is not checked.
        /// </summary>
        public bool IsLogin()
        {
            if (!string.IsNullOrEmpty(NSUserDefaults.StandardUserDefaults.StringForKey("RefreshToken")))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the company name saved at login, or an empty NSString when none is stored.
        /// </summary>
        public NSString CompanyName()
        {
            if (NSUserDefaults.StandardUserDefaults.StringForKey("CompanyName") != null)
            {
                return (NSString)NSUserDefaults.StandardUserDefaults.StringForKey("CompanyName");
            }
            return new NSString("");
        }

        /// <summary>
        /// Static, so other code can renew tokens without a window. It exchanges the stored refresh
        /// token and writes back both returned tokens, the refresh token included. With no refresh
        /// token stored, nothing is written and the access token already stored is used as it is.
        /// </summary>
        public static async Task RefreshAccessToken()
        {
            await new Setting().InitAsync();
            NSUserDefaults.StandardUserDefaults.StringForKey("AccessToken");
            string refreshToken = NSUserDefaults.StandardUserDefaults.StringForKey("RefreshToken");
            NSUserDefaults.StandardUserDefaults.StringForKey("RealmId");

            if (!string.IsNullOrEmpty(refreshToken))
            {
                var info = await QBUploadHelper.RefreshAccessToken(refreshToken);
                NSUserDefaults.StandardUserDefaults.SetString(info.AccessToken, "AccessToken");
                NSUserDefaults.StandardUserDefaults.SetString(info.RefreshToken, "RefreshToken");
                NSUserDefaults.StandardUserDefaults.Synchronize();
            }
        }

        /// <summary>
        /// Hides the progress view and keeps the success text up for five seconds before the sheet
        /// ends; the now-visible close button can end it sooner.
        /// </summary>
        private async Task WaitAndClose()
        {
            processingView.Hidden = true;
            await Task.Delay(5000);
            CloseWindow();
        }

        public bool HasSent { get; set; }

        /// <summary>
        /// Renews the tokens, then uploads the receipts one at a time in array order, awaiting each
        /// before the next. The first failure reaches the caller and skips the remaining receipts,
        /// so HasSent is set only after every receipt went through.
        /// </summary>
        private async Task DoUpload()
        {
            await RefreshAccessToken();

            var access_token = NSUserDefaults.StandardUserDefaults.StringForKey("AccessToken");
            var realm_id = NSUserDefaults.StandardUserDefaults.StringForKey("RealmId");

            if (!string.IsNullOrEmpty(access_token))
            {
                var helper = new QBUploadHelper(realm_id, access_token);
                // Receipts?.Length is null when Receipts is null, and comparing null with i is
                // false, so a null array uploads nothing.
                for (int i = 0; Receipts?.Length > i; i++)
                {
                    var jpegFiles = JpegFilesDelegate?.Invoke(Receipts[i]);
                    SentFiles.AddRange(jpegFiles);

                    switch (payMethod_)
                    {
                        case "Bill":
                            await helper.UploadBill(Receipts[i], jpegFiles);
                            break;
                        case "Expence":
                            await helper.UploadExpence(Receipts[i], jpegFiles);
                            break;
						case "Check":
						    await helper.UploadCheck(Receipts[i], jpegFiles);
						    break;
                        case "Credit":
                            await helper.UploadVendorCredit(Receipts[i], jpegFiles);
                            break;
                    }
                    // The progress callback runs on the main thread after each receipt, whatever
                    // thread the await resumed on.
                    InvokeOnMainThread(() =>
                    {
                        onReceiptUploadEvent?.Invoke(Receipts[i]);
                    });
                }

                HasSent = true;

            }
            else
            {
                // The callers report this through their generic exception alert.
                throw new InvalidOperationException("Access Token is empty");
            }
        }

        /// <summary>
        /// Shows the login window modally and stores new credentials without uploading.
        /// RunModalForWindow blocks until the GotAuthorizationCode handler ends the modal session
        /// after storing the tokens.
        /// </summary>
        public void login()
        {
            try
            {
                var state = Guid.NewGuid().ToString("N");

                loginWindow = new QBLoginWindow2Controller();

                // The receiver is shared by every login attempt. Clearing its handler first stops
                // a handler attached by an earlier login or LoginAndSend from running again.
                receiver.ResetEventHandler();

                receiver.GotAuthorizationCode += async (object o, EventArgs e) =>
                {
                    receiver.loginProcessing = true;
                    try
                    {
                        var authInfo = await QBUploadHelper.GetAccessToken(receiver.AuthorizationCode);

                        NSUserDefaults.StandardUserDefaults.SetString(authInfo.AccessToken, "AccessToken");
                        NSUserDefaults.StandardUserDefaults.SetString(authInfo.RefreshToken, "RefreshToken");
                        NSUserDefaults.StandardUserDefaults.SetString(receiver.Realm, "RealmId");

                        var helper = new QBUploadHelper(receiver.Realm, authInfo.AccessToken);
                        // A failed company-name lookup is ignored, so the sign-in still counts as
                        // successful.
                        try
                        {
                            var name = await helper.GetCompanyName();
                            if (name != null)
                                NSUserDefaults.StandardUserDefaults.SetString(new NSString(name), "CompanyName");
                        }
                        catch (Exception e2)
                        {
                        }
                        NSUserDefaults.StandardUserDefaults.Synchronize();

                        // Ends the modal session started below so RunModalForWindow returns, then
                        // closes the login window.
                        NSApplication.SharedApplication.StopModalWithCode(1);
                        loginWindow?.Close();
                    }
                    catch(Exception e2)
                    {
                        using (var alert = new NSAlert())
                        {
                            alert.MessageText = LocalizeManager.Instance.GetLocalizedString("ERRORMESSAGE_FOR_LOGIN_FAILED", "");
                            alert.AddButton(LocalizeManager.Instance.GetLocalizedString("OK", ""));
                            // 1000 is AppKit's return value for the first button, here the only
                            // one, OK. Pressing it clears loginProcessing.
                            if ((long)alert.RunModal() == 1000)
                            {
                                receiver.loginProcessing = false;
                            }
                        }
                    }
                };
                // Reset before the modal session starts, then given to the login window together
                // with the handler.
                receiver.loginProcessing = false;
                loginWindow.Receiver = receiver;
                NSApplication.SharedApplication.RunModalForWindow(loginWindow.Window);
            }
            catch (Exception e)
            {
                using (var alert = new NSAlert())
                {
                    alert.MessageText = LocalizeManager.Instance.GetLocalizedString("ERRORMESSAGE_FOR_LOGIN_FAILED", "");
                    alert.AddButton(LocalizeManager.Instance.GetLocalizedString("OK", ""));
                    // Pressing OK returns and leaves the upload sheet open; any other result
                    // closes it.
                    if ((long)alert.RunModal() == 1000)
                    {
                        return;
                    }
                }
                CloseWindow();
            }
        }
        
        /// <summary>
        /// Removes the stored tokens, realm id and company name, so IsLogin reports false
        /// afterwards.
        /// </summary>
        public void logout()
        {
            NSUserDefaults.StandardUserDefaults.RemoveObject("AccessToken");
            NSUserDefaults.StandardUserDefaults.RemoveObject("RefreshToken");
            NSUserDefaults.StandardUserDefaults.RemoveObject("RealmId");
            NSUserDefaults.StandardUserDefaults.RemoveObject("CompanyName");
        }

        /// <summary>
        /// Login flow used after a refresh-token failure. Once the code is exchanged and the
        /// credentials are stored, it runs DoUpload again and then closes the sheet.
        /// </summary>
        public void LoginAndSend()
        {
            try
            {
                var state = Guid.NewGuid().ToString("N");

                loginWindow = new QBLoginWindow2Controller();

                receiver.ResetEventHandler();

                receiver.GotAuthorizationCode += async (object o, EventArgs e) =>
                {
                    receiver.loginProcessing = true;
                    // Marks that the handler now owns closing the sheet, so the check after the
                    // modal loop does not close it early.
                    uploadProcessing = true;

                    try
                    {
                        var authInfo = await QBUploadHelper.GetAccessToken(receiver.AuthorizationCode);

                        NSUserDefaults.StandardUserDefaults.SetString(authInfo.AccessToken, "AccessToken");
                        NSUserDefaults.StandardUserDefaults.SetString(authInfo.RefreshToken, "RefreshToken");
                        NSUserDefaults.StandardUserDefaults.SetString(receiver.Realm, "RealmId");

                        var helper = new QBUploadHelper(receiver.Realm, authInfo.AccessToken);
                        // Unlike in login, a failing company-name lookup here aborts the upload
                        // through the generic catch.
                        var name = await helper.GetCompanyName();
                        if (name != null)
                            NSUserDefaults.StandardUserDefaults.SetString(new NSString(name), "CompanyName");
                        NSUserDefaults.StandardUserDefaults.Synchronize();
                        await DoUpload();
                        NSApplication.SharedApplication.StopModalWithCode(1);
                        loginWindow?.Close();
                    }
                    catch(ArgumentOutOfRangeException errex)
                    {
                        NSApplication.SharedApplication.StopModalWithCode(1);
                        loginWindow?.Close();

                        using (var alert = new NSAlert())
                        {
                            alert.MessageText = LocalizeManager.Instance.GetLocalizedString("ErrorMessage_QB_BankAccount_Required", "");
                            alert.RunModal();
                        }                        
                    }
                    catch (QBOUploadException exp)
                    {
                        NSApplication.SharedApplication.StopModalWithCode(1);
                        loginWindow?.Close();

                        string type = !string.IsNullOrEmpty(exp.Type) ? exp.Type : "";
                        var message = $"{type}\n{exp.Message}\n{exp.Detail}";
                        
                        using (var alert = new NSAlert())
                        {
                            alert.MessageText = message;
                            alert.RunModal();
                        }
                    }
                    catch(Exception ex2)
                    {
                        NSApplication.SharedApplication.StopModalWithCode(1);
                        loginWindow?.Close();

                        var message = ex2.ToString();
                        
                        using (var alert = new NSAlert())
                        {
                            alert.MessageText = message;
                            alert.RunModal();
                        }
                    }
                    // Reached after success and after every handled error, so the sheet closes on
                    // every path once an authorization code has arrived.
                    receiver.loginProcessing = false;
                    CloseWindow();
                };
                
                loginWindow.Receiver = receiver;
                NSApplication.SharedApplication.RunModalForWindow(loginWindow.Window);
                // No code arrived before the modal session ended, so the handler will not close
                // the sheet.
                if (!uploadProcessing)
                {
                    CloseWindow();
                }
            }
            
            catch
            {
                // Any failure while setting up the login closes the sheet without an alert.
                CloseWindow();
            }
        }

        /// <summary>
        /// Ends the sheet on its parent; nothing happens when the window is not attached as a
        /// sheet.
        /// </summary>
        private void CloseWindow()
        {
            Window?.SheetParent?.EndSheet(Window);
        }

        /// <summary>
        /// Must be set before the window loads, because WindowDidLoad closes at once when it is
        /// null.
        /// </summary>
        public ReceiptInfo[] Receipts { get; set; }
        /// <summary>
        /// Maps a receipt to the image file paths sent with it; those paths are also collected into
        /// SentFiles.
        /// </summary>
        public GetJpegFilesDelegate JpegFilesDelegate { get; set; }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            closeButton.Title = LocalizeManager.Instance.GetLocalizedString("CLOSE", "");
        }

        /// <summary>
        /// Typed view of the controller's window; the cast assumes the nib's window is a
        /// QBUploadWindow.
        /// </summary>
        public new QBUploadWindow Window
        {
            get { return (QBUploadWindow)base.Window; }
        }

        public delegate string[] GetJpegFilesDelegate(ReceiptInfo info);

        public delegate void ReceiptUploadDelegate(ReceiptInfo info);

        /// <summary>
        /// Invoked on the main thread after each receipt finishes uploading.
        /// </summary>
        public ReceiptUploadDelegate onReceiptUploadEvent { get; set; }

        [Outlet]
        NSButton closeButton { get; set; }

        [Outlet]
        ProcessingView processingView { get; set; }

        [Outlet]
        NSTextField sendingLabel { get; set; }

        [Action("closebuttonTapp:")]
        void closebuttonTapp(NSObject sender)
        {
            CloseWindow();
        }

        /// <summary>
        /// Disposes each outlet and clears its field, skipping any that are already null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (processingView != null)
            {
                processingView.Dispose();
                processingView = null;
            }

            if (sendingLabel != null)
            {
                sendingLabel.Dispose();
                sendingLabel = null;
            }

            if (closeButton != null)
            {
                closeButton.Dispose();
                closeButton = null;
            }
        }
        
        /// <summary>
        /// One receiver reused by both login flows. ResetEventHandler clears the old handler before
        /// each flow attaches its own.
        /// </summary>
        private ActionReceiver receiver = new ActionReceiver(); 
    }

    /// <summary>
    /// Carries the authorization code and realm id from the login window to the controller's
    /// handler through GotAuthorizationCode.
    /// </summary>
    public class ActionReceiver : WebFrameLoadDelegate
    {
        /// <summary>
        /// Set by the controller while a code exchange is running.
        /// </summary>
        public bool loginProcessing = false;

        public string AuthorizationCode
        {
            get;set;
        }

        public string Realm
        {
            get; set;
        }

        public event EventHandler GotAuthorizationCode;

        /// <summary>
        /// Drops every subscriber, not just one, so the next += leaves a single handler.
        /// </summary>
        public void ResetEventHandler()
        {
            GotAuthorizationCode = null;
        }

        /// <summary>
        /// Parses the query string and stores "code" and "realmId", then raises the event; for
        /// example "?code=abc&amp;realmId=42" gives AuthorizationCode "abc" and Realm "42". A
        /// missing parameter yields null. A null input or any other failure before the handler's
        /// first await shows the exception text in an alert.
        /// </summary>
        public void AccessCodeEntered(string AccessCode)
        {
            try
            {
                var code = HttpUtil.ParseQueryString(AccessCode.TrimStart('?')).Get("code");
                var realm = HttpUtil.ParseQueryString(AccessCode.TrimStart('?')).Get("realmId");
                AuthorizationCode = code;
                Realm = realm;
                GotAuthorizationCode?.Invoke(this, EventArgs.Empty);
            }
            catch(Exception e)
            {
                var message = e.ToString();

                using (var alert = new NSAlert())
                {
                    alert.MessageText = message;
                    alert.RunModal();
                }
            }
        }
    }

    /// <summary>
    /// Small string helpers: query-string parsing and Base64 encoding.
    /// </summary>
    public static class HttpUtil
    {
        /// <summary>
        /// Splits on '&amp;' and then '=', unescapes both parts and turns '+' into spaces; a pair
        /// without '=' is stored under a null key. Values are split on ',' into separate entries,
        /// so "a=1,2" adds "1" and "2" under "a", and Get("a") joins them back as "1,2".
        /// </summary>
        public static NameValueCollection ParseQueryString(this string query)
        {
            query = query.TrimStart('?');

            var nvc = new NameValueCollection();
            string[] pairs = query.Split('&');

            foreach (string pair in pairs)
            {
                string[] item = pair.Split('=');
                string key = item.Length == 1 ? null : Uri.UnescapeDataString(item[0]).Replace('+', ' ');
                string[] values = Uri.UnescapeDataString(item.Length == 1 ? item[0] : item[1]).Replace('+', ' ').Split(',');

                foreach (string value in values)
                {
                    nvc.Add(key, value);
                }
            }

            return nvc;
        }

        public static string Base64Encode(string plainText)
        {
            // Encodes the UTF-8 bytes as Base64, so "ab" becomes "YWI=".
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }
    }    
}
