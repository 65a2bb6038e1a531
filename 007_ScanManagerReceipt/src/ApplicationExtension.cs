/*
 * Reads activation flags through native calls at launch and hosts a sheet that copies QuickBooks
 * Online vendors, accounts, payment methods and sales taxes into the local receipt database. The
 * import controller starts as soon as its window loads. It refreshes the access token, builds a
 * helper from the RealmId and AccessToken stored in user defaults, runs four imports in a fixed
 * order and then ends the sheet. When a QBORefreshTokenException is thrown, it logs in through a
 * QBUploadWindowController and retries the whole import once.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;

using System.Threading.Tasks;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Registered under the name "AppDelegate" so the main nib can create and bind this delegate.
    /// </summary>
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        private QuickBooks.QBUploadWindowController upload = new QuickBooks.QBUploadWindowController();

        public AppDelegate()
        {
        }

		/// <summary>
		/// Calls LMVerify first, then copies three yes/no answers and the remaining trial value
		/// into the static ActivationStatus. Only after all of that does it post a notification, so
		/// observers always read a complete set.
		/// </summary>
		static void ValidateLicense()
		{
			try
			{
				// If this or any later native call throws, the empty catch drops the exception.
				// Flags already written keep their new values, the rest keep their old ones, and
				// no notification is posted.
				UnsafeNativeMethods.LMVerify();
				if (UnsafeNativeMethods.LMIsAvailableNotReadOnlyMode())
				{
					ActivationStatus.IsAvailable = true;
				}
				else
				{
					ActivationStatus.IsAvailable = false;
				}
				
				if (UnsafeNativeMethods.LMIsShowTrialInfoOnReceiptManager())
				{
					ActivationStatus.IsShowTraial = true;
				}
				else
				{
					ActivationStatus.IsShowTraial = false;
				}
				if (UnsafeNativeMethods.LMCanActivate())
				{
					ActivationStatus.CanActivate = true;
				}
				else
				{
					ActivationStatus.CanActivate = false;
				}
				ActivationStatus.traialDateRemains = UnsafeNativeMethods.LMTraialDateRemains();
				// Posted with a null object. Listeners get no payload and must read
				// ActivationStatus themselves.
				NSNotificationCenter.DefaultCenter.PostNotificationName("LMNotificationDidValidateLicense", null);
			}
			catch (Exception)
			{
			}
		}

        /// <summary>
        /// The main window is up; the licence flags are read and announced to the screens.
        /// </summary>
        public override void DidFinishLaunching(NSNotification notification)
        {
            ValidateLicense();
        }

        public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
        {
            // Returning true makes AppKit quit the application once its last window closes.
            return true;
        }

        public override void WillTerminate(NSNotification notification)
        {
        }

        [Outlet]
        NSMenuItem aboutAppMenuItem { get; set; }

        [Outlet]
        NSMenuItem hideAppMenuItem { get; set; }

        [Outlet]
        NSMenuItem hideOtherMenuItem { get; set; }

        [Outlet]
        NSMenuItem quitAppMenuItem { get; set; }

        [Outlet]
        NSMenuItem showAllMenuItem { get; set; }

        /// <summary>
        /// Disposes each menu outlet and sets it to null. The null checks make a second call do
        /// nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (aboutAppMenuItem != null)
            {
                aboutAppMenuItem.Dispose();
                aboutAppMenuItem = null;
            }
            if (hideAppMenuItem != null)
            {
                hideAppMenuItem.Dispose();
                hideAppMenuItem = null;
            }
            if (hideOtherMenuItem != null)
            {
                hideOtherMenuItem.Dispose();
                hideOtherMenuItem = null;
            }
            if (quitAppMenuItem != null)
            {
                quitAppMenuItem.Dispose();
                quitAppMenuItem = null;
            }
            if (showAllMenuItem != null)
            {
                showAllMenuItem.Dispose();
                showAllMenuItem = null;
            }
        }
    }

    /// <summary>
    /// Window class with only constructors. It is registered by name so the "ProcessImportCategory"
    /// nib can instantiate it, which the controller's Window cast depends on.
    /// </summary>
    [Register("ProcessImportCategory")]
    public class ProcessImportCategory : NSWindow
    {
        #region Constructors
        public ProcessImportCategory(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public ProcessImportCategory(NSCoder coder) : base(coder)
        {
        }
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }

    [Register("ProcessImportCategoryController")]
    public class ProcessImportCategoryController : NSWindowController
    {
        /// <summary>
        /// Supplied by the constructor. Each import step reads its DataBase and returns without
        /// work when that is null.
        /// </summary>
        IDataBaseController dataBaseController;

        /// <summary>
        /// Used only on the retry path in Import, to log in again after a refresh-token failure.
        /// </summary>
        ScanManagerReceipt.QuickBooks.QBUploadWindowController upload = new ScanManagerReceipt.QuickBooks.QBUploadWindowController();


        #region Constructors

        // Called when created from unmanaged code
        public ProcessImportCategoryController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ProcessImportCategoryController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public ProcessImportCategoryController(IDataBaseController dataBaseController) : base("ProcessImportCategory")
        {
            this.dataBaseController = dataBaseController;
        }

        /// <summary>
        /// Being async void, control returns to AppKit at the first await. The sheet closes after
        /// Import finishes, whether it returned true or false. An exception escaping Import leaves
        /// the sheet open.
        /// </summary>
        public override async void WindowDidLoad()
        {
            base.WindowDidLoad();
            sendingLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_IMPORTING", "");
            try
            {
                await Import();
                CloseWindow();
            }
            catch (Exception)
            {
            }
        }

        void CloseWindow()
        {
            // SheetParent is null when the window was not presented as a sheet, and then nothing
            // closes it.
            var sheetParent = this.Window.SheetParent;
            if (sheetParent != null)
                sheetParent.EndSheet(this.Window);
        }
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        //strongly typed window accessor
        public new ProcessImportCategory Window
        {
            // The cast throws if the nib's window is not a ProcessImportCategory.
            get { return (ProcessImportCategory)base.Window; }
        }

        /// <summary>
        /// Returns true after a full import on the first try or after the login retry. Returns
        /// false when a non-token error was shown in an alert, or when login did not succeed.
        /// </summary>
        public async Task<bool> Import()
        {

            // The null-conditional call tolerates a missing outlet. The finally block stops the
            // animation on every path, including both early returns.
            progressButton?.StartAnimation(this);
            try
            {
                var isLogin = false;

                string errorLog = "";
                try
                {
                    // Refreshed first, so the helper gets the new access token.
                    await QuickBooks.QBUploadWindowController.RefreshAccessToken();
                    // The helper reads RealmId and AccessToken from user defaults at this point,
                    // after the refresh call above has finished.
                    var helper = new DralaNia.QuickBooks.QBUploadHelper(Foundation.NSUserDefaults.StandardUserDefaults.StringForKey("RealmId"), Foundation.NSUserDefaults.StandardUserDefaults.StringForKey("AccessToken"));
                    // The order is vendors, accounts, payment methods, then sales tax. An
                    // exception in one step skips the later steps, while rows already written stay
                    // in the database.
                    await this.ImportQuickbooksOnlineVendors(dataBaseController.DataBase, helper);
                    await this.ImportQuickbooksOnlineAccounts(dataBaseController.DataBase, helper);
                    await this.ImportQuickbooksOnlinePaymentMethod(dataBaseController.DataBase, helper);
                    await this.ImportQuickbooksOnlineSalesTax(dataBaseController.DataBase, helper);
                    return true;
                }
                catch (DralaNia.QuickBooks.QBORefreshTokenException)
                {
                    // Only this exception type leads to the login retry. Any other type shows an
                    // alert and ends with false.
                    isLogin = true;
                }
                catch (Exception EX)
                {
                    // ToString includes the exception type and stack trace, so the alert shows the
                    // full text.
                    errorLog = EX.ToString();
                    using (var alert = new NSAlert())
                    {
                        alert.MessageText = errorLog;
                        alert.RunModal();
                    }
                }
                if (isLogin == true)
                {
                    try
                    {
                        // If login finishes but IsLogin is false, control falls through to return
                        // false with no message.
                        upload.login();
                        if (upload.IsLogin())
                        {
                            // A fresh helper re-reads user defaults, so it uses whatever RealmId
                            // and AccessToken the login stored.
                            var helper = new DralaNia.QuickBooks.QBUploadHelper(Foundation.NSUserDefaults.StandardUserDefaults.StringForKey("RealmId"), Foundation.NSUserDefaults.StandardUserDefaults.StringForKey("AccessToken"));
                            await this.ImportQuickbooksOnlineVendors(dataBaseController.DataBase, helper);
                            await this.ImportQuickbooksOnlineAccounts(dataBaseController.DataBase, helper);
                            await this.ImportQuickbooksOnlinePaymentMethod(dataBaseController.DataBase, helper);
                            await this.ImportQuickbooksOnlineSalesTax(dataBaseController.DataBase, helper);
                            return true;
                        }
                    }
                    catch (Exception EX)
                    {
                        errorLog = EX.ToString();
                        using (var alert = new NSAlert())
                        {
                            alert.MessageText = errorLog;
                            alert.RunModal();
                        }
                    }
                }
            }
            finally
            {
                progressButton?.StopAnimation(this);
            }
            return false;
        }

        async Task ImportQuickbooksOnlineVendors(ReceiptDB.ReceiptDataBase dataBase, DralaNia.QuickBooks.QBUploadHelper helper)
        {
            if (dataBase == null)
                return;
            if (helper == null)
                return;

            // Every vendor name is passed to VendorValuesId. Nothing else from the vendor record
            // is stored.
            var vendors = (await helper.GetVendorListAsync());
            foreach (var vendor in vendors)
            {
                dataBase.VendorValuesId(vendor.Name, true);
            }
        }

        async Task ImportQuickbooksOnlineSalesTax(ReceiptDB.ReceiptDataBase dataBase, DralaNia.QuickBooks.QBUploadHelper helper)
        {
            if (dataBase == null)
                return;
            if (helper == null)
                return;
            var taxList = await helper.GetSalesTaxAsync();
            foreach (var tax in taxList)
            {
                // A negative rate ends the whole loop, not just this tax. For example, with three
                // taxes where the second's rate is -1, only the first is stored.
                var rate = await helper.GetTaxRate(tax.RateIdList);
                if (rate < 0)
                    return;
                // The name entry is created before its rate is updated.
                dataBase.SalesTaxNamesId(tax.Name, true);
                dataBase.UpdateSalesTaxRate(tax.Name, rate);
            }
        }

        async Task ImportQuickbooksOnlineAccounts(ReceiptDB.ReceiptDataBase dataBase, DralaNia.QuickBooks.QBUploadHelper helper)
        {
            if (dataBase == null)
                return;
            if (helper == null)
                return;
            var accounts = await helper.GetAccountListAsync();
            // Top-level accounts become categories, direct children become subcategories under
            // their parent's name, and certain types also become payment accounts.
            foreach (var category in accounts)
            {
                if (category.ParentId == null)
                {
                    // Skips a top-level account whose name already matches the Value of an
                    // existing category. Two QuickBooks accounts with the same name therefore
                    // produce one category.
                    var accountInfo = dataBase.Categories(false).Where(x => x.Value == category.Name).Any();
                    if (!accountInfo)
                        dataBase.CategoryValuesId(category.Name, null, true);
                }
                else
                {
                    // The parent must be top-level in the same list. For example, with A at the
                    // top, B under A and C under B, the code stores A and the pair A/B, and C is
                    // not added as a category.
                    var parentAccount = accounts.Where(x => x.Id == category.ParentId && x.ParentId == null).FirstOrDefault();
                    if (parentAccount != null)
                        dataBase.CategoryValuesId(parentAccount.Name, category.Name, true);
                }
                // This check is independent of the level test, so a sub-account of type Bank,
                // Other Current Asset or Credit Card is also added as a payment account.
                if (category.AccountType == "Bank" || category.AccountType == "Other Current Asset" || category.AccountType == "Credit Card")
                {
                    dataBase.PaymentAccountValuesId(category.Name, true);
                }
            }
        }
        async Task ImportQuickbooksOnlinePaymentMethod(ReceiptDB.ReceiptDataBase dataBase, DralaNia.QuickBooks.QBUploadHelper helper)
        {
            if (dataBase == null)
                return;
            if (helper == null)
                return;
            // Only each payment method's Name is stored.
            var payMethods = (await helper.GetPaymentMethodsAsync());
            foreach (var paymentMethod in payMethods)
            {
                dataBase.PaymentMethodValuesId(paymentMethod.Name, true);
            }
        }

        [Outlet]
        NSImageView processinglabel { get; set; }

        [Outlet]
        NSProgressIndicator progressButton { get; set; }

        [Outlet]
        NSTextField sendingLabel { get; set; }

        /// <summary>
        /// Disposes the three outlets and sets each to null. The null checks make repeated calls
        /// harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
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
    }
}
