/*
 * Uploads a batch of receipts to Xero as bills or credit notes inside a sheet, and also provides
 * the login, logout and token refresh that the other Xero controllers call. A caller sets
 * Receipts, JpegFilesDelegate and onReceiptUploadEvent before the window loads. WindowDidLoad then
 * runs DoUpload, which refreshes the token, uploads each receipt with its image files and collects
 * receipts rejected for classification. Afterwards it shows a success message and closes after
 * five seconds, or closes at once when every receipt was rejected. Logins store tokens, companies
 * and a tenant in XeroConfig; ActionReceiver pulls an authorization code from a web view redirect.
 */
using System;
using AppKit;
using Foundation;
using ScanManagerReceipt.QuickBooks;
using DralaNia.Xero;
using ReceiptDB.Model;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using ReceiptDB;
using System.Linq;
using Xero.NetStandard.OAuth2.Client;
using DralaNia.QuickBooks;

namespace ScanManagerReceipt.Xero
{
    [Register("XeroUploadWindowController")]
    public class XeroUploadWindowController : NSWindowController
    {
        public XeroUploadWindowController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public XeroUploadWindowController(NSCoder coder) : base(coder)
        {
        }

		/// <summary>
		/// Per-run results of DoUpload, reset at the start of WindowDidLoad and LoginAndSend: the
		/// receipts rejected for classification, a flag that any were, and how many.
		/// </summary>
		private bool isExistInvalidClassification = false;
		private List<ReceiptInfo> invalidClassificationList = new List<ReceiptInfo>();
		private int invalidReceiptCount = 0;
		private bool uploadProcessing;

		[Outlet]
		private NSButton closeButton { get; set; }

		[Outlet]
		private ProcessingView processingView { get; set; }

		[Outlet]
		private NSTextField sendingLabel { get; set; }

		private void ReleaseDesignerOutlets()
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
		/// Appended to before each receipt's upload call and not cleared in this class, so it
		/// gathers every file path passed to an upload by this instance, including those whose
		/// upload then failed.
		/// </summary>
		public List<string> SentFiles { get; set; } = new List<string>();

		private ActionReceiver receiver = new ActionReceiver();

		/// <summary>
		/// Set by the owner: one returns the image file paths for a receipt; the other is called on
		/// the main thread after a receipt's upload call returns without throwing.
		/// </summary>
		public delegate string[] GetJpegFilesDelegate(ReceiptInfo info);
		public delegate void ReceiptUploadDelegate(ReceiptInfo info);

        public XeroUploadWindowController() : base("XeroUploadWindow")
        {
        }

		[Action("closebuttonTapp:")]
		void closebuttonTapp(NSObject sender)
		{
			CloseWindow();
		}

		/// <summary>
		/// Resets the per-run state, hides the close button during the transfer and closes at once
		/// when Receipts was never set. Each catch shows an alert and closes; a rejected refresh
		/// token instead clears both stored tokens, so IsLogin reports logged out afterwards.
		/// </summary>
		public override async void WindowDidLoad()
        {
            base.WindowDidLoad();
			invalidClassificationList.Clear();
			isExistInvalidClassification = false;
			invalidReceiptCount = 0;

			sendingLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("MESSAGE_TRANSFER_IN_PROGRESS");
          
			processingView?.StartProcessing();
			closeButton.Hidden = true;
			if (Receipts == null) 
			{
				CloseWindow();
				return;
			}
			try
			{
				await DoUpload();
				checkInvalidaClassification();
				// An empty Receipts array gives 0 rejections against Length 0, so it also closes
				// without the success message.
				if (isAllReceiptInvalid())
				{
					CloseWindow();
					return;
				}
				sendingLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("String_TransferSuccess");
				closeButton.Hidden = false;
				await WaitAndClose();

			}
			catch(XeroRefreshTokenException)
			{
				XeroConfig.Instance.AccessToken = String.Empty;
				XeroConfig.Instance.RefreshToken = String.Empty;

				CloseWindow();
			}
			catch (ArgumentOutOfRangeException)
			{
				using (NSAlert alert = new NSAlert())
				{
					alert.MessageText = LocalizeManager.Instance.GetLocalizedString("ErrorMessage_QB_BankAccount_Required");
					alert.RunModal();
				}
				
				CloseWindow();
			}
			catch (XeroUploadException e)
			{
				string type = !string.IsNullOrEmpty(e.Type) ? e.Type : "";
				string integrateMessage = string.Format("{0}\n{1}\n{2}", type, e.Message, e.Detail);
				
				using (NSAlert alert = new NSAlert())
				{
					alert.MessageText = integrateMessage;
					alert.RunModal();
				}
				
				CloseWindow();
			}
			catch (ApiException e)
			{
				string errorMessage = string.Empty;
				if (e.ErrorCode == 503 || e.ErrorCode == 429)
				{
					errorMessage = e.Message + "\n" + "ErrorCode : " + e.ErrorCode + "\n" + "Please wait try again later.";
				}
				if (e.ErrorCode == 403)
				{
					errorMessage = "The connection is timed out.\nPlease login to Xero again.";
				}
				using (NSAlert alert = new NSAlert())
				{
					alert.MessageText = errorMessage;
					alert.RunModal();
				}

				CloseWindow();
			}
			catch (Exception e)
			{
				using (NSAlert alert = new NSAlert())
				{
					alert.MessageText = e.Message.ToString();
					alert.RunModal();
				}
				
				CloseWindow();
			}
        }

		/// <summary>
		/// Opens the custom Xero dialog only when DoUpload recorded at least one classification
		/// rejection.
		/// </summary>
		void checkInvalidaClassification()
		{
			if (isExistInvalidClassification)
			{
				using (NSAlert alert = new NSAlert())
				{
					int missingCount = Receipts.Where(x => String.IsNullOrEmpty(x.Category)).Count();
					int invalidCount = invalidClassificationList.Count();

					XeroCustomDialogController customDialog = new XeroCustomDialogController();
					customDialog.openWindow();
				}
			}
		}

		/// <summary>
		/// True when every receipt was rejected; for example, 3 receipts with 3 rejections gives 3
		/// == 3 and the sheet closes without a success message.
		/// </summary>
		private bool isAllReceiptInvalid()
		{
			return invalidReceiptCount == Receipts.Length;
		}

		/// <summary>
		/// Logged in here means only that a refresh token is stored; whether the server still
		/// accepts it is not checked.
		/// </summary>
		public bool IsLogin()
        {
            if(!string.IsNullOrEmpty(XeroConfig.Instance.RefreshToken))
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Static so the import controller can call it without a window. Does nothing when no
		/// refresh token is stored; otherwise both stored tokens are replaced by the ones returned.
		/// </summary>
		public static async Task RefreshAccessToken()
		{
			var refreshToken = XeroConfig.Instance.RefreshToken;
			if (!String.IsNullOrEmpty(refreshToken))
			{
				var info = await XEROUploadHelper.RefreshAccessToken(refreshToken);
				XeroConfig.Instance.RefreshToken = info.RefreshToken;
				XeroConfig.Instance.AccessToken = info.AccessToken;
			}
		}

		/// <summary>
		/// Hides the spinner and waits 5000 ms before closing; the close button shown meanwhile
		/// lets the user close earlier.
		/// </summary>
		async Task WaitAndClose()
		{
			processingView.Hidden = true;
			await Task.Delay(5000);
			CloseWindow();
		}

		public bool HasSent { get; set; }
		/// <summary>
		/// Refreshes first, then requires a non-empty access token; an empty one throws
		/// InvalidOperationException, which WindowDidLoad shows in an alert.
		/// </summary>
		async Task DoUpload()
		{
            await RefreshAccessToken();
            if (!String.IsNullOrEmpty(XeroConfig.Instance.AccessToken))
            {
                var helper = new XEROUploadHelper(XeroConfig.Instance.TenantId,XeroConfig.Instance.AccessToken);
                // When Receipts is null, Receipts?.Length is null and i < null is false, so the
                // loop does not run.
                for (int i = 0; i < Receipts?.Length; i++)
                {
                    // Only a classification rejection is caught per receipt, so that receipt is
                    // recorded and the loop goes on; any other exception ends the loop and reaches
                    // WindowDidLoad, skipping the remaining receipts and HasSent.
                    try
                    {
                        var files = JpegFilesDelegate?.Invoke(Receipts[i]);

                        SentFiles.AddRange(files);

                        // The stored transition type picks bill or credit note; any other value
                        // makes no upload call, but the receipt event below is still raised.
                        switch (XeroConfig.Instance.TransitionType)
                        {
                            case XeroTransitionType.Bill:
                                await helper.UploadBill(Receipts[i], files);
                                break;

                            case XeroTransitionType.CreditNote:
                                await helper.UploadCreditNote(Receipts[i], files);
                                break;

                        }

						// InvokeOnMainThread waits for the callback to finish, so the captured
						// loop variable i still refers to this receipt when it runs.
						InvokeOnMainThread(() =>
						{
							onReceiptUploadEvent?.Invoke(Receipts[i]);
						});
					}
					catch (XeroInvalidClassificationException ex)
					{
						invalidClassificationList.Add(Receipts[i]);
						isExistInvalidClassification = true;
						invalidReceiptCount++;

					}
                }
                
                // Builds one line per rejected receipt: a dash and the vendor, two spaces, the
                // current culture's short date, then the category in brackets, e.g. " -Cafe
                // (short date) (Meals)". DateIssued must have a value for every rejected receipt.
                string sendingText = "";
                foreach (var r in invalidClassificationList)
				{
					var dt = r.DateIssued.Value;

					var date = dt.ToString("d");

					sendingText += string.Format("{0}  {1} ({2})\n", " -" + r.Vendor, date, r.Category);
				}

				// The error dialog is called after every completed loop with the text and count,
				// even when the count is 0.
				XeroCustomDialogController customDialog = new XeroCustomDialogController();
				customDialog.errorDialog(sendingText, invalidClassificationList.Count);

				HasSent = true;
            }
            else
            {
                throw new InvalidOperationException("Access Token is empty");
            }
		}

		/// <summary>
		/// Runs the browser authentication; on success it stores the company list, both tokens and
		/// the first company's tenant, then returns true. A null result or any exception clears
		/// both tokens; a listener failure is rethrown as OperationCanceledException, and anything
		/// else returns false. Companies are fetched before the tokens are saved, so a failing
		/// company request leaves the tokens cleared.
		/// </summary>
		public async Task<bool> LoginAsync(CancellationToken ct)
        {
            try
            {
                var helper = new XEROUploadHelper();
				var authInfo = await helper.Authenticate(ct);
                if (authInfo == null)
                {
                    XeroConfig.Instance.AccessToken = string.Empty;
                    XeroConfig.Instance.RefreshToken = string.Empty;
                }
				else
				{
					var companies = await XEROUploadHelper.GetCompanyInfosAsync(authInfo.AccessToken);

					// save access token
					XeroConfig.Instance.Companies = companies;
					XeroConfig.Instance.AccessToken = authInfo.AccessToken;
					XeroConfig.Instance.RefreshToken = authInfo.RefreshToken;

					if (companies.Count > 0)
					{
						// With no companies, the previously stored TenantId is kept.
						XeroConfig.Instance.TenantId =  companies[0].TenantID.ToString();
					}
					return true;
				}

			}
			catch (System.Net.HttpListenerException e)
			{
				XeroConfig.Instance.AccessToken = string.Empty;
				XeroConfig.Instance.RefreshToken = string.Empty;
				throw new OperationCanceledException(e.ToString());
			}
			catch (Exception)
			{
				XeroConfig.Instance.AccessToken = string.Empty;
				XeroConfig.Instance.RefreshToken = string.Empty;
			}

            return false;
        }

		/// <summary>
		/// Revokes the stored refresh token with Xero, then clears the login settings; if that call
		/// fails, an Exception without a message is thrown and the local settings stay.
		/// </summary>
		public async Task logout()
		{
			try
			{
				await XEROUploadHelper.Logout(XeroConfig.Instance.RefreshToken);
				XeroConfig.Instance.RemoveAll();
			}
			catch (Exception ex)
			{
				throw new Exception();
			}

		}

		/// <summary>
		/// Shows a cancellable progress sheet over this window while authenticating, then stores
		/// the same data as LoginAsync and returns true; no receipts are uploaded here. Cancelling
		/// closes this window.
		/// </summary>
		public async Task<bool> LoginAndSend()
        {

			invalidClassificationList.Clear();
			isExistInvalidClassification = false;
			invalidReceiptCount = 0;
            CancellationTokenSource cts = new CancellationTokenSource();
			CancellationToken ct = cts.Token;

            ProgressWindow2Controller progress = new ProgressWindow2Controller();
            progress.ProgressTitle = "Proceccing...";
			Window.BeginSheet(progress.Window, a =>
			{
			});

            progress.ButtonState();
			// キャンセルボタン
			progress.CancelToken = cts;

			progress.OnCancelled += (sender, e) =>
			{
				CloseWindow();
			};
			try
			{

                var helper = new XEROUploadHelper();
				DralaNia.Xero.OAuth2Info authInfo;
				try
				{
					authInfo = await helper.Authenticate(ct);
				}
				finally
				{
					// Closed in finally, so the progress sheet goes away whether authentication
					// succeeds, returns null or throws.
					progress.Close();
				}
				// A null result clears both tokens and closes this sheet, then falls through to
				// return false.
				if (authInfo == null)
				{
					XeroConfig.Instance.AccessToken = string.Empty;
					XeroConfig.Instance.RefreshToken = string.Empty;
					CloseWindow();
				}
				else
				{
					var companies = await XEROUploadHelper.GetCompanyInfosAsync(authInfo.AccessToken);
					// save access token
					XeroConfig.Instance.Companies = companies;
					XeroConfig.Instance.AccessToken = authInfo.AccessToken;
					XeroConfig.Instance.RefreshToken = authInfo.RefreshToken;

					if (companies.Count > 0)
					{
						XeroConfig.Instance.TenantId = companies[0].TenantID.ToString();
					}
					return true;

				}
			}
			catch (System.Net.HttpListenerException e)
			{
				// Unlike LoginAsync, the stored tokens are left as they were before rethrowing.
				throw new OperationCanceledException(e.ToString());
			}
			catch (ArgumentOutOfRangeException)
			{
				// Ends the application's current modal session with code 1 before the alert starts
				// its own.
				NSApplication.SharedApplication.StopModalWithCode(1);
				using (NSAlert alert = new NSAlert())
				{
					alert.MessageText = LocalizeManager.Instance.GetLocalizedString("ErrorMessage_QB_BankAccount_Required");
					alert.RunModal();
				}
				CloseWindow();
			}
			catch (XeroUploadException e)
			{
				NSApplication.SharedApplication.StopModalWithCode(1);
				string type = !string.IsNullOrEmpty(e.Type) ? e.Type : "";
				string integrateMessage = string.Format("{0}\n{1}\n{2}", type, e.Message, e.Detail);

				using (NSAlert alert = new NSAlert())
				{
					alert.MessageText = integrateMessage;
					alert.RunModal();
				}
				CloseWindow();
			}
			catch (Exception e)
			{
				using (NSAlert alert = new NSAlert())
				{
					NSApplication.SharedApplication.StopModalWithCode(1);
					var error = e.ToString();
					alert.MessageText = error;
					alert.RunModal();
				}
				CloseWindow();
			}
			
			return false;
		}

        /// <summary>
        /// Null-conditional on both the window and its sheet parent, so it does nothing when the
        /// window was never loaded or is not attached as a sheet.
        /// </summary>
        void CloseWindow()
        {
            Window?.SheetParent?.EndSheet(Window);
        }

		public ReceiptInfo[] Receipts { get; set; }

		public GetJpegFilesDelegate JpegFilesDelegate { get; set; }


		public ReceiptUploadDelegate onReceiptUploadEvent { get; set; }

		/// <summary>
		/// Sets the localized close button title once the nib has loaded.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			closeButton.Title = LocalizeManager.Instance.GetLocalizedString("CLOSE");
		}

		new public XeroUploadWindow Window
		{
			get { return (XeroUploadWindow)base.Window; }
		}
	}

    /// <summary>
    /// Watches a WebKit view during sign-in: when a loaded frame's URL has the same host as
    /// Setting.kRedirectURI and carries a code query value, it stores the code and raises
    /// GotAuthorizationCode.
    /// </summary>
    public class ActionReceiver : WebKit.WebFrameLoadDelegate
    {
		public string AuthorizationCode { get; set; }
		public string Realm { get; set; }

		public event EventHandler GotAuthorizationCode;

		public override void FinishedLoad(WebKit.WebView sender, WebKit.WebFrame forFrame)
		{
			try
			{
				var URI = new Uri(forFrame.DataSource.Request.Url.AbsoluteString);
				if (URI.Host == new Uri(Setting.kRedirectURI).Host)
				{
					// The leading ? is trimmed before parsing; for example "?code=abc&state=x"
					// yields code "abc".
					var queryResults = HttpUtil.ParseQueryString(URI.Query.TrimStart(new char[] { '?' }));
					var code = queryResults.Get("code");
					if (!String.IsNullOrEmpty(code))
					{
						AuthorizationCode = code;

						GotAuthorizationCode?.Invoke(this, EventArgs.Empty);
						// The handlers are dropped after the first call, so later loads of the
						// redirect page update AuthorizationCode without raising the event again.
						GotAuthorizationCode = null;
					}
				}
			}
			catch (Exception e)
			{
				// Any failure while reading the URL is shown in an alert instead of escaping the
				// WebKit callback.
				var error = e.ToString();
				using(NSAlert alert = new NSAlert())
				{
					alert.MessageText = error;
					alert.RunModal();
				}
			}
		}
    }

	/// <summary>
	/// Window class bound to the XeroUploadWindow nib; the controller's typed Window property casts
	/// to it.
	/// </summary>
	[Register("XeroUploadWindow")]
	public class XeroUploadWindow : NSWindow
	{
		public XeroUploadWindow (IntPtr handle) : base (handle)
		{
		}
		
		[Export ("initWithCoder:")]
		public XeroUploadWindow (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
}
