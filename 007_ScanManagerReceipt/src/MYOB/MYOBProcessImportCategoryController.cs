/*
 * Runs as a sheet that pulls the account list and vendor list from the remote company file into
 * the local receipt database, then closes itself. WindowDidLoad starts Import at once. Import
 * refreshes the access token, builds a MyObUploadHelper from MYOBConfig and runs both imports. If
 * the refresh token is refused, it signs in again through an MYOBUploadWindowController and
 * retries with the new settings. Any other error is shown in an alert and Import returns false.
 */
using AppKit;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using ReceiptDB;
using Foundation;
using DralaNia.MYOB;

namespace ScanManagerReceipt.MYOB
{
    using static MyObUploadHelper;
    [Register("MYOBProcessImportCategoryController")]
    public partial class MYOBProcessImportCategoryController : NSWindowController
    {
        /// <summary>
        /// Only the constructor that takes a database controller sets this, and Import reads its
        /// DataBase for both imports.
        /// </summary>
        private IDataBaseController dataBaseController;

        /// <summary>
        /// Here it is used only for LoginAsync and IsLogin after a refused refresh token; its
        /// window is not opened by this class.
        /// </summary>
        MYOBUploadWindowController upload = new MYOBUploadWindowController();

        public MYOBProcessImportCategoryController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public MYOBProcessImportCategoryController(NSCoder coder) : base(coder)
        {
        }

        public MYOBProcessImportCategoryController(IDataBaseController dataBaseController ) : base("MYOBProcessImportCategory")
        {
            this.dataBaseController = dataBaseController;
        }
        public async override void WindowDidLoad()
        {
            base.WindowDidLoad();

            sendingLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_IMPORTING");

            try
            {
                CancellationTokenSource source = new CancellationTokenSource();
                // Import is awaited before CloseWindow, so the sheet stays up through the whole
                // import, including any sign-in retry and error alert.
                await Import(source);
                CloseWindow();
            }
            catch(Exception)
            {

            }
        }

        private void CloseWindow()
        {
            // EndSheet on the parent dismisses this window; when the window is not attached as a
            // sheet, SheetParent is null and nothing happens.
            Window.SheetParent?.EndSheet(Window);
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        public new MYOBProcessImportCategory Window
        {
            get { return (MYOBProcessImportCategory)base.Window; }
        }

        public async Task<bool> Import(CancellationTokenSource CancelToken)
        {
            // Both the start and the stop use null-conditional calls in case the outlet is not
            // connected, and the finally block stops the indicator on every exit path.
            progressButton?.StartAnimation(this);
            try
            {
                // 0 means no retry; the MyObRefreshTokenException handler sets it to 1 to select
                // the sign-in branch below.
                int caseCode = 0;
                try
                {
                    // Refreshed first, so the helper gets the new access token.
                    await MYOBUploadWindowController.RefreshAccessToken();
                    var helper = new MyObUploadHelper(MYOBConfig.Instance.AccessToken,
                                                        MYOBConfig.Instance.CompanyURL,
                                                        string.Empty, string.Empty,
                                                        MYOBConfig.Instance.IsOldEssentials);
   
                    await ImportMYOBAccounts(dataBaseController.DataBase, helper);             
                    await ImportMYOBVendors(dataBaseController.DataBase, helper);

                    return true;
                }catch (MyObRefreshTokenException)
                {
                    caseCode = 1;
                }
                catch (Exception error)
                {
                    string error_msg = $"{error}";

                    using (var alert = new NSAlert())
                    {
                        alert.MessageText = error_msg;

                        alert.RunModal();
                        // caseCode is still 0 here, so the switch does nothing and Import returns
                        // false after the alert.
                        goto END_PROC;
                    }
                }
            END_PROC:
                switch (caseCode)
                {
                    case 1:
                        try
                        {
                            var token = CancelToken.Token;
                            // LoginAsync stores the new tokens and company URL in MYOBConfig, so
                            // the helper below is built from those and not from the values that
                            // failed.
                            await upload.LoginAsync(token);
                            // IsLogin only checks that a refresh token is stored. LoginAsync
                            // clears it on failure, so a failed sign-in makes Import return false
                            // without an alert.
                            if (upload.IsLogin())
                            {
                                var helper = new MyObUploadHelper(MYOBConfig.Instance.AccessToken,
                                                                    MYOBConfig.Instance.CompanyURL,
                                                                    string.Empty, string.Empty,
                                                                    MYOBConfig.Instance.IsOldEssentials);

                                await ImportMYOBVendors(dataBaseController.DataBase, helper);
                                await ImportMYOBAccounts(dataBaseController.DataBase, helper);

                                return true;
                            }
                        }catch(Exception error)
                        {
                            string error_msg = $"{error}";
                            using (var alert = new NSAlert())
                            {
                                alert.MessageText = error_msg;

                                alert.RunModal();
                                goto END_PROC_2;
                            }
                        }
                    END_PROC_2:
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

        async Task ImportMYOBVendors(ReceiptDataBase dataBase, MyObUploadHelper helper)
        {
            // Returns quietly when there is no database to write to or no helper to fetch with.
            if (dataBase == null) return;
            if (helper == null) return;
            List<SupplierInfo> suppplierList =await helper.GetVendorListAsync();
            // A null list counts as nothing to import.
            if (suppplierList != null)
            {
                foreach (SupplierInfo supplier in suppplierList)
                {
                    // Only the supplier name is passed on; other fields of SupplierInfo are not
                    // stored here.
                    dataBase.VendorValuesId(supplier.supplierName, true);
                }
            }
         }

        async Task ImportMYOBAccounts(ReceiptDataBase dataBase, MyObUploadHelper helper)
        {
            if (dataBase == null) return;
            if (helper == null) return;
            List<AccountInfo> accounts = await helper.GetAccountListListAsync();

            if (accounts != null)
            {
                foreach (AccountInfo account in accounts)
                {
                    // Each account supplies both a category name and a payment account name, so
                    // one entry can add to two local lists. The category is written with a null
                    // second argument.
                    dataBase.CategoryValuesId(account.accountName, null, true);
                    dataBase.PaymentAccountValuesId(account.bankaccountName, true);
                }
            }
        }
    }
}
