/*
 * Shows a progress sheet while contacts and accounts are pulled from Xero into the local receipt
 * database as vendors, categories and payment accounts. When the window loads it runs Import,
 * which refreshes the access token, fetches each list modified since the stored LastUpdateTime and
 * then saves this run's start time for the next one. If the token refresh is rejected, it logs in
 * again through a XeroUploadWindowController and repeats the fetches once. API and other errors
 * are reported in alerts, and the sheet closes when Import returns.
 */
using System;
using AppKit;
using Foundation;
using ReceiptDB;
using DralaNia.Xero;
using System.Threading.Tasks;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using ReceiptDB.Model;
using Xero.NetStandard.OAuth2.Client;

namespace ScanManagerReceipt.Xero
{
    [Register("XeroProcessImportCategoryController")]
    public class XeroProcessImportCategoryController : NSWindowController
    {
		private IDataBaseController dataBaseController;

		/// <summary>
		/// Used only for its login methods when the refresh token is rejected; its window is not
		/// shown by this class.
		/// </summary>
		XeroUploadWindowController upload = new XeroUploadWindowController();
		public XeroProcessImportCategoryController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public XeroProcessImportCategoryController (NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// Constructor used from code: loads the XeroProcessImportCategory nib and keeps the
		/// database controller whose DataBase the imports write to.
		/// </summary>
		public XeroProcessImportCategoryController(IDataBaseController dataBaseController)
			:base ("XeroProcessImportCategory")
		{
			this.dataBaseController = dataBaseController;
		}

		[Outlet]
		private NSImageView processinglabel { get; set; }

		[Outlet]
		private NSProgressIndicator progressButton { get; set; }

		[Outlet]
		private NSTextField sendingLabel { get; set; }

		/// <summary>
		/// Disposes each outlet and sets it to null, so later accesses see null; Import uses
		/// null-conditional calls on progressButton.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (processinglabel != null)
			{
				processinglabel.Dispose();
				processinglabel = null;
			}

			if (sendingLabel != null)
			{
				sendingLabel.Dispose();
				sendingLabel = null;
			}

			if (progressButton != null)
			{
				progressButton.Dispose();
				progressButton = null;
			}
		}

		/// <summary>
		/// Import catches its own errors and returns false instead of throwing, so the sheet is
		/// closed after it finishes whether the import succeeded or not.
		/// </summary>
		public override async void WindowDidLoad()
		{
			base.WindowDidLoad();

			sendingLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_IMPORTING");

			try
			{
				var CancelToken = new CancellationTokenSource();
				var ret = await Import(CancelToken);
				CloseWindow();
				
			}
			catch (Exception)
			{
			}
		}
     
		void CloseWindow()
        {
            Window.SheetParent?.EndSheet(Window);
        }
            
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}

		/// <summary>
		/// Hides the base property with a typed one; the cast assumes the nib's window is a
		/// XeroProcessImportCategory.
		/// </summary>
		new public XeroProcessImportCategory Window
		{
			get
			{
				return (XeroProcessImportCategory)base.Window;
			}
		}

		/// <summary>
		/// Returns true only when all three fetches succeed and LastUpdateTime has been advanced;
		/// every failure path ends at return false, with the spinner stopped by the finally block.
		/// </summary>
		public async Task<bool> Import(CancellationTokenSource CancelToken)
		{
			progressButton?.StartAnimation(this);

			try
			{
				// Set to 1 only when a XeroRefreshTokenException escapes the first attempt, which
				// selects the login-and-retry branch after the first try block is left.
				uint error_code = 0; 
				try
				{
					// Replaces both stored tokens before the helper is built, so the helper gets
					// the fresh access token.
					await XeroUploadWindowController.RefreshAccessToken();
					var helper = new XEROUploadHelper(XeroConfig.Instance.TenantId, XeroConfig.Instance.AccessToken);
					// Taken before the fetch, so what changes on the server while it runs is asked
					// for again next time.
					var importStarted = DateTime.Now;
					// The three fetches run in sequence with the same filter; if any one throws,
					// LastUpdateTime is not moved, so the next run asks for the same span again.
					await ImportXeroVendors(dataBaseController.DataBase, helper, XeroConfig.Instance.LastUpdateTime);
					await ImportXeroAccounts(dataBaseController.DataBase, helper, XeroConfig.Instance.LastUpdateTime);
					await ImportXeroPaymentMethod(dataBaseController.DataBase, helper, XeroConfig.Instance.LastUpdateTime);

					// Local time is stored (the helper sends it as UTC), so the next import asks only
					// for changes after the start of this one.
					XeroConfig.Instance.LastUpdateTime = importStarted;
					return true;

				}
				catch (XeroRefreshTokenException)
				{
					error_code = 1;
				}
				catch (ApiException e)
				{
					string errorMessage = string.Empty;
					// Only 503 and 429 (wait and retry) and 403 (log in again) fill the message;
					// other codes leave it empty.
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
				}

				catch (Exception e)
				{
					var error = e.ToString();
					using (NSAlert alert = new NSAlert())
					{
						alert.MessageText = error;
						alert.RunModal();
					}
				}

				// Retry path: an interactive login stores new tokens and a tenant, then the
				// fetches run once more without another refresh, since the login has just supplied
				// a fresh access token. If the login fails or leaves no refresh token, control
				// falls through to return false.
				switch (error_code)
				{
					case 1:
						try
						{
							var ct = CancelToken.Token;
							await upload.LoginAsync(ct);
							if (upload.IsLogin())
							{
								// Built after the login so it uses the TenantId the login took
								// from the first company.
								var helper = new XEROUploadHelper(XeroConfig.Instance.TenantId, XeroConfig.Instance.AccessToken);
								var importStarted = DateTime.Now;
								await ImportXeroVendors(dataBaseController.DataBase, helper, XeroConfig.Instance.LastUpdateTime);
								await ImportXeroAccounts(dataBaseController.DataBase, helper, XeroConfig.Instance.LastUpdateTime);
								await ImportXeroPaymentMethod(dataBaseController.DataBase, helper, XeroConfig.Instance.LastUpdateTime);

								XeroConfig.Instance.LastUpdateTime = importStarted;
								return true;
							}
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
						}
						catch (Exception e)
						{
							var error = e.ToString();
							using (NSAlert alert = new NSAlert())
							{
								alert.MessageText = error;
								alert.RunModal();
							}
						}
						break;
					default:
						break;
				}
			}
			finally
			{
				progressButton?.StopAnimation(this);
			}

			return false;
		}

		/// <summary>
		/// Passes each contact name fetched since modifiedSince to VendorValuesId with true; a null
		/// database, helper or contact list makes it a no-op.
		/// </summary>
		async Task ImportXeroVendors(ReceiptDataBase dataBase, XEROUploadHelper helper, DateTime? modifiedSince)
		{
			if (dataBase == null)
			{
				return;
			}

			if (helper == null)
			{
				return;
			}

			// import vendre
			var contactList = await helper.GetContactListAsync(modifiedSince);

			if (contactList != null)
			{
				foreach (var contact in contactList)
				{
					dataBase.VendorValuesId(contact.Name, true);
				}
			}
		}

		/// <summary>
		/// Every account name goes to CategoryValuesId; accounts whose bank type is credit card,
		/// bank or PayPal are also passed to PaymentAccountValuesId. For example, a BANK account
		/// named Checking is sent to both, while an expense account is sent only as a category.
		/// </summary>
		async Task ImportXeroAccounts(ReceiptDataBase dataBase, XEROUploadHelper helper, DateTime? modifiedSince)
		{
			if (dataBase == null)
			{
				return;
			}

			if (helper == null)
			{
				return;
			}
			var xeroAccounts = await helper.GetAccountListAsync(modifiedSince);
			foreach (var xeroAccount in xeroAccounts)
			{
				dataBase.CategoryValuesId(xeroAccount.Name, null, true);

				if (xeroAccount.BankAccountType == global::Xero.NetStandard.OAuth2.Model.Accounting.Account.BankAccountTypeEnum.CREDITCARD ||
				   xeroAccount.BankAccountType == global::Xero.NetStandard.OAuth2.Model.Accounting.Account.BankAccountTypeEnum.BANK ||
					xeroAccount.BankAccountType == global::Xero.NetStandard.OAuth2.Model.Accounting.Account.BankAccountTypeEnum.PAYPAL)
				{
					dataBase.PaymentAccountValuesId(xeroAccount.Name, true);
				}
			}
		}

		/// <summary>
		/// Fetches payment methods with the same modifiedSince filter after the same null checks as
		/// the other imports.
		/// </summary>
		async Task ImportXeroPaymentMethod(ReceiptDataBase dataBase, XEROUploadHelper helper, DateTime? modifiedSince)
		{
			if (dataBase == null)
			{
				return;
			}

			if (helper == null)
			{
				return;
			}
			// import payment
			var xeroPayments = await helper.GetPaymentMethodsAsync(modifiedSince);
			foreach (var xeroPayment in xeroPayments)
			{
			}
		}
	}

	/// <summary>
	/// Window class bound to the XeroProcessImportCategory nib; the controller's typed Window
	/// property casts to it.
	/// </summary>
	[Register("XeroProcessImportCategory")]
	public class XeroProcessImportCategory : NSWindow
	{
		public XeroProcessImportCategory (IntPtr handle) : base (handle)
		{
		}
		
		[Export ("initWithCoder:")]
		public XeroProcessImportCategory (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
}
