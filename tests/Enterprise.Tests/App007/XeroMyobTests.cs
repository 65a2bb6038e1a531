/*
 * Each test starts the local accounting server, signs in by taking the URL that the app hands to
 * Headless and fetching it with an HttpClient, and adds receipts that each have a small JPEG page.
 * It then drives the list's send action or the import window through their modal windows, and
 * reads back the server's recorded posts and state, the database and each receipt's exported
 * flags. A modal loop blocks the main thread, so an action that starts one is queued with
 * BeginInvokeOnMainThread. The test thread then polls for the modal window before posting buttons
 * to it. A ModalStarted handler answers both services' custom dialogs and records their texts.
 * Dispose clears both services' stored settings and the related defaults, stops the server and
 * deletes any changed sample-data file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using ObjCRuntime;
using ReceiptDB.Model;
using ScanManagerReceipt;
using ScanManagerReceipt.ApplicationSetting;
using ScanManagerReceipt.MYOB;
using ScanManagerReceipt.Xero;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace Enterprise.Tests.App007
{
    /// <summary>
    /// Xero and MYOB (send, import, connect) through the running app against the accounting-services replacement. The
    /// app runs in en-US: the region only hides the Xero/MYOB buttons and menu items, so their actions are sent
    /// directly (past the licence check that disables the menu items).
    /// </summary>
    [Collection("App007")]
    public class XeroMyobTests : IDisposable
    {
        /// <summary>
        /// A payment account name that the import is expected to bring in.
        /// </summary>
        private const string Visa = "Business Visa";
        private readonly AppFixture app;
        /// <summary>
        /// A new server for each test instance; every test calls Start, some with a changed data
        /// file.
        /// </summary>
        private readonly AccountingServer server = new AccountingServer();
        /// <summary>
        /// Plays the browser during sign-in by fetching the URL the app opened.
        /// </summary>
        private readonly HttpClient browser = new HttpClient();
        private readonly ViewController vc;
        private readonly ReceiptListViewController list;
        /// <summary>
        /// One entry per custom dialog seen, holding its text fields joined by newlines.
        /// </summary>
        private readonly List<string> dialogTexts = new List<string>();
        /// <summary>
        /// Set by Data when a test changes the sample data, so Dispose can delete the file.
        /// </summary>
        private string dataFile;

        public XeroMyobTests(AppFixture app)
        {
            this.app = app;
            vc = app.Main;
            list = app.OnMain(() => vc.ChildViewControllers.OfType<ReceiptListViewController>().First());
            // Attached for the whole test, so any custom dialog is answered; Dispose detaches it.
            Headless.ModalStarted += CloseCustomDialog;
        }

        public void Dispose()
        {
            Headless.ModalStarted -= CloseCustomDialog;
            app.OnMain(() =>
            {
                // Clearing stored tokens, choices and defaults makes the next test sign in and
                // choose from scratch.
                XeroConfig.Instance.RemoveAll();
                MYOBConfig.Instance.RemoveAll();
                NSUserDefaults.StandardUserDefaults.RemoveObject("LastUpdateTime");
                NSUserDefaults.StandardUserDefaults.RemoveObject("XERO_TransitionType");
                NSUserDefaults.StandardUserDefaults.RemoveObject("MYOB_TransitionType");
                NSUserDefaults.StandardUserDefaults.RemoveObject("IsOldEssentials");
            });
            server.Dispose();
            browser.Dispose();
            if (dataFile != null)
            {
                File.Delete(dataFile);
            }
        }

        [Fact]
        public void Xero_SettingsConnectsInBrowser_ListsOrganisations_ChoosesOne_Disconnects()
        {
            server.Start();
            var settings = OpenSettings("xeroButtonTapped:", out var view);
            ClickAndSignIn(view);
            // Waits for the popup to list both organisations; connecting makes the first one
            // current.
            var popup = app.Wait(() => AppFixture.Views<XeroComanyPopupButton>(view).FirstOrDefault(p => p.ItemCount == 2));
            Assert.Equal(new[] { "Harbour Street Cafe", "Demo Company (AU)" }, app.OnMain(() => popup.ItemTitles));
            Assert.Equal("4a7c2d1e-8b9f-4c3a-a1d2-3e4f5a6b7c8d", app.OnMain(() => XeroConfig.Instance.TenantId));
            // Choosing the second item switches the stored tenant id to that organisation.
            app.OnMain(() => Headless.Select(popup, 1));
            Assert.Equal("0f1e2d3c-4b5a-6978-8a9b-0c1d2e3f4a5b", app.OnMain(() => XeroConfig.Instance.TenantId));
            // The tokens are kept encrypted.
            Assert.DoesNotContain("xero-refresh-", app.OnMain(() => NSUserDefaults.StandardUserDefaults.StringForKey("XERO_RefreshToken")));

            // Disconnecting empties the popup, clears the refresh token and posts a revocation to
            // the server.
            app.OnMain(() => Headless.Click(AppFixture.Button(view, "disconnectButtonTapped:")));
            app.Until(() => AppFixture.Views<XeroComanyPopupButton>(view).Single().ItemCount == 0);
            Assert.Equal("", app.OnMain(() => XeroConfig.Instance.RefreshToken));
            Assert.Contains(server.Posts("xero"), p => (string)p["path"] == "/xero/identity/connect/revocation");
            CloseSettings(settings);
        }

        [Fact]
        public void Myob_SettingsConnectsInBrowser_ListsCompanyFiles_ChoosesOne_Disconnects()
        {
            server.Start();
            var settings = OpenSettings("myObButtonTapped:", out var view);
            ClickAndSignIn(view);
            // The AccountRight file and the Essentials business that is not cancelled.
            var popup = app.Wait(() => AppFixture.Views<MYOBComanyPopupButton>(view).FirstOrDefault(p => p.ItemCount == 2));
            // The popup lists the AccountRight file first and the Essentials business second.
            Assert.Equal(new[] { "Harbour Street Cafe", "Harbour Street Cafe (Essentials)" }, app.OnMain(() => popup.ItemTitles));
            // Choosing the Essentials business sets the company URL to its path under the base URL
            // and marks it as an old-Essentials business.
            app.OnMain(() => Headless.Select(popup, 1));
            Assert.Equal(server.BaseUrl + "/myob/au/essentials/businesses/1001234", app.OnMain(() => MYOBConfig.Instance.CompanyURL));
            Assert.True(app.OnMain(() => MYOBConfig.Instance.IsOldEssentials));

            app.OnMain(() => Headless.Click(AppFixture.Button(view, "disconnectButtonTapped:")));
            // These are read right away, without waiting, so disconnecting clears the token and
            // the popup before the click returns.
            Assert.Equal("", app.OnMain(() => MYOBConfig.Instance.RefreshToken));
            Assert.Equal(0, app.OnMain(() => popup.ItemCount));

            // Connecting again makes the first file current again, with its own API.
            ClickAndSignIn(view);
            app.Until(() => popup.ItemCount == 2);
            Assert.Equal(server.BaseUrl + "/myob/accountright/c0ffee00-1111-4222-8333-444455556666", app.OnMain(() => MYOBConfig.Instance.CompanyURL));
            Assert.False(app.OnMain(() => MYOBConfig.Instance.IsOldEssentials));
            CloseSettings(settings);
        }

        [Fact]
        public void Xero_SendsBillWithPageImage_FlagsExported_ThenImportsContactsAndAccounts()
        {
            server.Start();
            // Signs in directly through the upload controller's login, without opening settings.
            SignIn(() => new XeroUploadWindowController().LoginAsync(CancellationToken.None));
            var receipt = AddReceipt("Bean Supplier " + Guid.NewGuid().ToString("N"), "Office Expenses");
            var second = AddReceipt("Officeworks", "Entertainment");
            app.OnMain(() => NSUserDefaults.StandardUserDefaults.SetInt(1, "XERO_TransitionType"));

            // Both receipts go in one send; the bill cell is chosen in the window.
            Send("sendToXeroClicked:", "billButtonTapped:", new[] { receipt, second });

            // The first invoice post belongs to the first receipt. Its contact is the vendor, the
            // line's account code comes from the category, the amount is the receipt total of
            // 42.5, and the date is the receipt's issue date.
            var bill = server.Posts("xero").First(p => (string)p["path"] == "/xero/api.xro/2.0/Invoices");
            Assert.Equal(200, (int)bill["status"]);
            var item = bill["body"]["Invoices"][0];
            Assert.Equal("ACCPAY", (string)item["Type"]);
            Assert.Equal(receipt.Vendor, (string)item["Contact"]["Name"]);
            Assert.Equal("453", (string)item["LineItems"][0]["AccountCode"]);
            Assert.Equal(42.5m, (decimal)item["LineItems"][0]["UnitAmount"]);
            Assert.Equal("2025-03-04", (string)item["Date"]);
            // The invoice id comes from the server's stored state; the attachment is posted under
            // that invoice as a JPEG, the page that AddReceipt saved.
            var id = (string)server.State()["xero"]["Invoices"][0]["InvoiceID"];
            var attachment = server.Posts("xero").Single(p => ((string)p["path"]).StartsWith("/xero/api.xro/2.0/Invoices/" + id + "/Attachments/"));
            Assert.Equal(200, (int)attachment["status"]);
            Assert.Equal("image/jpeg", (string)attachment["contentType"]);
            // One invoice post per receipt.
            Assert.Equal(2, server.Posts("xero").Count(p => (string)p["path"] == "/xero/api.xro/2.0/Invoices"));
            Assert.True(IsExported(receipt, ExportedService.Xero));
            Assert.True(IsExported(second, ExportedService.Xero));

            // The import after the send: contacts (the new one too), every account, bank-type accounts as payment.
            var db = vc.DataBase;
            Assert.Contains(receipt.Vendor, app.OnMain(() => db.Vendors(false).Select(v => v.Value).ToList()));
            Assert.Contains("Caltex Woolworths", app.OnMain(() => db.Vendors(false).Select(v => v.Value).ToList()));
            Assert.Contains("Motor Vehicle Expenses", app.OnMain(() => db.Categories(false).Select(c => c.Value).ToList()));
            var payment = app.OnMain(() => db.PaymentAccounts(false).Select(p => p.Value).ToList());
            Assert.Contains(Visa, payment);
            Assert.Contains("PayPal", payment);
            // Entertainment is imported as an account but not as a payment account, because only
            // bank-type accounts become payment accounts.
            Assert.DoesNotContain("Entertainment", payment);
        }

        /// <summary>
        /// Once a receipt was open in the editor and the editor is closed, a send from the list sends the list's selection.
        /// </summary>
        [Theory]
        [InlineData("sendToXeroClicked:", "Entertainment", ExportedService.Xero)]
        [InlineData("sendToMYOBItemClicked:", "Office Supplies", ExportedService.Myob)]
        public void SendFromListAfterEditorClosed_SendsListSelection(string menuAction, string category, ExportedService service)
        {
            server.Start();
            if (service == ExportedService.Xero)
            {
                SignIn(() => new XeroUploadWindowController().LoginAsync(CancellationToken.None));
            }
            else
            {
                SignIn(() => new MYOBUploadWindowController().LoginAsync(CancellationToken.None));
            }
            var edited = AddReceipt("Edited Shop", category);
            var listed = AddReceipt("Listed Shop", category);
            // The private table controller is read by reflection, so a renamed field makes
            // GetValue fail with a null reference.
            var tableController = (NSViewController)typeof(ReceiptListViewController).GetField("tableViewController", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
            // Double-clicking the edited receipt's row opens it in the editor, which is then
            // closed before the send.
            app.OnMain(() => Headless.Click(AppFixture.Views<NSTableView>(tableController.View).First(), list.ReceiptList.FindIndex(r => r.Id == edited.Id), doubleClick: true));
            var editor = app.OnMain(() => vc.ChildViewControllers.OfType<EditReceiptViewController>().First());
            app.OnMain(() => Headless.Click(AppFixture.Button(editor.View, "closeEditorButtonTapped:")));

            // Only the listed receipt is selected, so only it may be flagged, and the receipt last
            // open in the editor must not be.
            Send(menuAction, "billButtonTapped:", new[] { listed });

            Assert.True(IsExported(listed, service));
            Assert.False(IsExported(edited, service));
        }

        [Fact]
        public void Xero_SpendMoneyChoice_SendsCreditNote()
        {
            server.Start();
            SignIn(() => new XeroUploadWindowController().LoginAsync(CancellationToken.None));
            var receipt = AddReceipt("Credit Shop", "Entertainment");

            // Choosing spend money for this service sends a credit note and stores that choice in
            // the service's config.
            Send("sendToXeroClicked:", "spendMoneyButtonTapped:", new[] { receipt });

            var note = server.Posts("xero").Single(p => (string)p["path"] == "/xero/api.xro/2.0/CreditNotes");
            Assert.Equal("ACCPAYCREDIT", (string)note["body"]["CreditNotes"][0]["Type"]);
            Assert.Equal(XeroTransitionType.CreditNote, app.OnMain(() => XeroConfig.Instance.TransitionType));
            Assert.True(IsExported(receipt, ExportedService.Xero));
        }

        [Fact]
        public void Xero_CategoryNotAnAccount_ListedInDialog_NotFlagged_OthersSent()
        {
            server.Start();
            SignIn(() => new XeroUploadWindowController().LoginAsync(CancellationToken.None));
            // The category "Not An Account" names no account on the server.
            var receipt = AddReceipt("Unknown Category Shop", "Not An Account");
            var good = AddReceipt("Officeworks", "Office Expenses");

            Send("sendToXeroClicked:", "billButtonTapped:", new[] { receipt, good });

            // The skipped receipt appears in the custom dialog as " -vendor" with its category in
            // brackets, and only the other receipt's invoice is posted.
            Assert.Contains(dialogTexts, t => t.Contains(" -Unknown Category Shop") && t.Contains("(Not An Account)"));
            Assert.Single(server.Posts("xero"), p => (string)p["path"] == "/xero/api.xro/2.0/Invoices");
            Assert.False(IsExported(receipt, ExportedService.Xero));
            Assert.True(IsExported(good, ExportedService.Xero));
        }

        [Theory]
        [InlineData("fail-next?status=503&service=xero", "Error Shop", "ErrorCode : 503\nPlease wait try again later.")]
        [InlineData("fail-next?status=403&service=xero", "Error Shop", "Please login to Xero again.")]
        [InlineData(null, " ", "ValidationException\nA validation exception occurred\nA Contact must be specified for this type of transaction")]
        public void Xero_ServiceErrors_ShownInAlert_ReceiptNotFlagged(string hook, string vendor, string message)
        {
            server.Start();
            SignIn(() => new XeroUploadWindowController().LoginAsync(CancellationToken.None));
            // A blank vendor passes the send's empty check and the service refuses the contact.
            var receipt = AddReceipt(vendor, "Office Expenses");
            int alerts = AlertCount();

            // The hook is installed in beforeOk, after the window is up and just before OK. The
            // sign-in and window set-up requests therefore succeed, and the send itself meets the
            // failure.
            Send("sendToXeroClicked:", "billButtonTapped:", new[] { receipt }, hook == null ? null : () => server.Hook(hook));

            // Only alerts shown after the count taken earlier are searched.
            Assert.Contains(Alerts(alerts), a => a.Contains(message));
            Assert.False(IsExported(receipt, ExportedService.Xero));
        }

        [Fact]
        public void Xero_RefreshTokenExpired_TokensCleared_NothingSent()
        {
            server.Start();
            SignIn(() => new XeroUploadWindowController().LoginAsync(CancellationToken.None));
            var receipt = AddReceipt("Expired Shop", "Office Expenses");

            // Expiring every token makes the send's refresh fail, which clears the stored tokens,
            // so no API request goes out.
            Send("sendToXeroClicked:", "billButtonTapped:", new[] { receipt }, () => server.Hook("expire?service=xero&what=all"));

            Assert.Equal("", app.OnMain(() => XeroConfig.Instance.RefreshToken));
            Assert.DoesNotContain(server.Posts("xero"), p => ((string)p["path"]).Contains("/api.xro/"));
            Assert.False(IsExported(receipt, ExportedService.Xero));
        }

        [Fact]
        public void Xero_ImportWindow_ImportsContactsAndAccounts()
        {
            var contact = "Import Contact " + Guid.NewGuid().ToString("N");
            // The server starts from a copy of the sample data with one extra contact under a
            // unique name.
            server.Start(Data(d => d["xero"]["Contacts"].AsArray().Add(new JsonObject { ["ContactID"] = Guid.NewGuid().ToString(), ["Name"] = contact })));
            SignIn(() => new XeroUploadWindowController().LoginAsync(CancellationToken.None));

            // The import window's modal run must return 1 after OK.
            Assert.Equal(1, ImportFromWindow("xeroButtonTapped:", null));

            Assert.Contains(contact, app.OnMain(() => vc.DataBase.Vendors(false).Select(v => v.Value).ToList()));
            Assert.Contains(Visa, app.OnMain(() => vc.DataBase.PaymentAccounts(false).Select(p => p.Value).ToList()));
            // A successful import stores the time of the update.
            Assert.NotNull(app.OnMain(() => XeroConfig.Instance.LastUpdateTime));
        }

        /// <summary>
        /// A failed import shows its error and keeps the organisation window open; OK again imports.
        /// </summary>
        [Fact]
        public void Xero_ImportWindow_FailedImportKeepsWindowOpen_OkAgainImports()
        {
            server.Start();
            SignIn(() => new XeroUploadWindowController().LoginAsync(CancellationToken.None));

            Assert.Equal(1, ImportFromWindow("xeroButtonTapped:", () =>
            {
                // The company selection window is modal at this point; its OK button is found
                // before the failure is queued.
                var select = app.OnMain(() => NSApplication.SharedApplication.ModalWindow);
                var ok = app.OnMain(() => AppFixture.Button(select.ContentView, "okButtonTapped:"));
                var alerts = AlertCount();
                server.Hook("fail-next?status=503&service=xero");
                app.OnMain(() => Headless.Click(ok));
                // Waits for the failure alert and for OK to be enabled again; the same window is
                // still modal, and the second OK that ImportFromWindow posts then imports.
                app.Until(() => AlertCount() > alerts && app.OnMain(() => ok.Enabled));
                Assert.Same(select, app.OnMain(() => NSApplication.SharedApplication.ModalWindow));
            }));
        }

        [Fact]
        public void Myob_SendsBill_CreatesMissingSupplier_FlagsExported_ThenImportsSuppliersAndAccounts()
        {
            server.Start();
            SignIn(() => new MYOBUploadWindowController().LoginAsync(CancellationToken.None));
            var receipt = AddReceipt("New Supplier " + Guid.NewGuid().ToString("N"), "Office Supplies");

            // The vendor is unique, so no supplier exists on the server yet.
            Send("sendToMYOBItemClicked:", "billButtonTapped:", new[] { receipt });

            var posts = server.Posts("myob");
            // The missing supplier is created first, with status 201. The bill then refers to that
            // new supplier's UID, and its line account is the category's account.
            var supplier = posts.Single(p => ((string)p["path"]).EndsWith("/Contact/Supplier"));
            Assert.Equal(receipt.Vendor, (string)supplier["body"]["CompanyName"]);
            Assert.Equal(201, (int)supplier["status"]);
            var bill = posts.Single(p => ((string)p["path"]).EndsWith("/Purchase/Bill/Service"));
            Assert.Equal(201, (int)bill["status"]);
            var uid = (string)server.State()["myob"]["Supplier"].AsArray().Single(s => (string)s["CompanyName"] == receipt.Vendor)["UID"];
            Assert.Equal(uid, (string)bill["body"]["Supplier"]["UID"]);
            Assert.Equal("e0000000-0000-4000-8000-000000006200", (string)bill["body"]["Lines"][0]["Account"]["UID"]);
            Assert.Equal("2025-03-04", (string)bill["body"]["Date"]);
            Assert.True(IsExported(receipt, ExportedService.Myob));

            // The import after the send: suppliers (individuals by first and last name) and accounts.
            Assert.Contains("Jane Citizen", app.OnMain(() => vc.DataBase.Vendors(false).Select(v => v.Value).ToList()));
            Assert.Contains("Business Credit Card", app.OnMain(() => vc.DataBase.PaymentAccounts(false).Select(p => p.Value).ToList()));
        }

        [Fact]
        public void Myob_SendsSpendMoneyFromThePaymentAccount()
        {
            server.Start();
            SignIn(() => new MYOBUploadWindowController().LoginAsync(CancellationToken.None));
            // The third argument names the bank account that the spend-money transaction is paid
            // from.
            var receipt = AddReceipt("Officeworks", "Office Supplies", "Business Credit Card");

            Send("sendToMYOBItemClicked:", "spendMoneyButtonTapped:", new[] { receipt });

            // The transaction's account is the one named by the receipt's payment account, and its
            // contact is an existing supplier. The amount is sent as the string "42.5".
            var txn = server.Posts("myob").Single(p => ((string)p["path"]).EndsWith("/Banking/SpendMoneyTxn"));
            Assert.Equal(201, (int)txn["status"]);
            Assert.Equal("e0000000-0000-4000-8000-000000002110", (string)txn["body"]["Account"]["UID"]);
            Assert.Equal("f0000000-0000-4000-8000-000000000001", (string)txn["body"]["Contact"]["UID"]);
            Assert.Equal("42.5", (string)txn["body"]["Lines"][0]["Amount"]);
            Assert.True(IsExported(receipt, ExportedService.Myob));
        }

        [Fact]
        public void Myob_OldEssentialsBusiness_SendsBillThroughItsApi_CreatesMissingContact()
        {
            server.Start();
            SignIn(() => new MYOBUploadWindowController().LoginAsync(CancellationToken.None));
            var receipt = AddReceipt("Old Api Supplier " + Guid.NewGuid().ToString("N"), "Office Supplies");

            // No type action, because this window offers no transaction type after the second
            // company, the old-Essentials business, is chosen.
            Send("sendToMYOBItemClicked:", null, new[] { receipt },
                choose: w => Headless.Select(AppFixture.Views<MYOBComanyPopupButton>(w.ContentView).Single(), 1));

            // The contact is created and the bill posted under the business's own paths, with the
            // API version header set to "v1".
            var posts = server.Posts("myob");
            Assert.Equal(201, (int)posts.Single(p => (string)p["path"] == "/myob/au/essentials/businesses/1001234/contacts")["status"]);
            var bill = posts.Single(p => (string)p["path"] == "/myob/au/essentials/businesses/1001234/purchases/bills");
            Assert.Equal(201, (int)bill["status"]);
            Assert.Equal("v1", (string)bill["x-myobapi-version"]);
            Assert.Equal("e0000000-0000-4000-8000-000000006200", (string)bill["body"]["data"]["attributes"]["lineItems"][0]["account"]["id"]);
            Assert.True(IsExported(receipt, ExportedService.Myob));
        }

        [Fact]
        public void Myob_RefreshTokenExpired_TokensCleared_NothingSent()
        {
            server.Start();
            SignIn(() => new MYOBUploadWindowController().LoginAsync(CancellationToken.None));
            var receipt = AddReceipt("Officeworks", "Office Supplies");
            int alerts = AlertCount();

            // Same as the other service: all tokens expire, the tokens are cleared, and no request
            // reaches a company-file path.
            Send("sendToMYOBItemClicked:", "billButtonTapped:", new[] { receipt }, () => server.Hook("expire?service=myob&what=all"));

            Assert.Equal("", app.OnMain(() => MYOBConfig.Instance.RefreshToken));
            Assert.DoesNotContain(server.Posts("myob"), p => ((string)p["path"]).Contains("/accountright/"));
            Assert.False(IsExported(receipt, ExportedService.Myob));
        }

        [Fact]
        public void Myob_UnknownAccountAndBankAccount_ListedInDialog_NothingSent()
        {
            server.Start();
            SignIn(() => new MYOBUploadWindowController().LoginAsync(CancellationToken.None));
            // Neither the category nor the payment account exists on the server.
            var receipt = AddReceipt("Officeworks", "No Such Account", "No Such Bank");

            Send("sendToMYOBItemClicked:", "spendMoneyButtonTapped:", new[] { receipt });

            // Both unknown names appear in one custom dialog and no transaction is posted.
            Assert.Contains(dialogTexts, t => t.Contains("(No Such Account)") && t.Contains("(No Such Bank)"));
            Assert.DoesNotContain(server.Posts("myob"), p => ((string)p["path"]).EndsWith("/Banking/SpendMoneyTxn"));
            Assert.False(IsExported(receipt, ExportedService.Myob));
        }

        [Fact]
        public void Myob_DateBeforeConversionMonth_ServiceErrorShown_NotFlagged()
        {
            server.Start();
            SignIn(() => new MYOBUploadWindowController().LoginAsync(CancellationToken.None));
            // The date lies before the conversion month set in the server's sample data, so the
            // server refuses the bill with 400.
            var receipt = AddReceipt("Officeworks", "Office Supplies", null, new DateTime(2024, 6, 30));
            int alerts = AlertCount();

            Send("sendToMYOBItemClicked:", "billButtonTapped:", new[] { receipt });

            // The error body (code 4224) reaches the alert through the per-receipt handler.
            Assert.Contains(Alerts(alerts), a => a == "DateBeforeConversionMonth The date is earlier than the conversion month");
            Assert.Equal(400, (int)server.Posts("myob").Single(p => ((string)p["path"]).EndsWith("/Purchase/Bill/Service"))["status"]);
            Assert.False(IsExported(receipt, ExportedService.Myob));
        }

        [Fact]
        public void Myob_ImportWindow_RefreshesBeforeImporting_WhenTheAccessTokenHasExpired()
        {
            var supplier = "Import Supplier " + Guid.NewGuid().ToString("N");
            // The server starts from a copy of the sample data with one extra supplier under a
            // unique name.
            server.Start(Data(d => d["myob"]["Supplier"].AsArray().Add(new JsonObject { ["UID"] = Guid.NewGuid().ToString(), ["CompanyName"] = supplier })));
            SignIn(() => new MYOBUploadWindowController().LoginAsync(CancellationToken.None));
            int alerts = AlertCount();

            // Only the access token expires, just before OK; the import refreshes it and succeeds
            // without any alert.
            Assert.Equal(1, ImportFromWindow("myobButtonTapped:", () => server.Hook("expire?service=myob&what=access")));

            Assert.Empty(Alerts(alerts));
            Assert.Contains(supplier, app.OnMain(() => vc.DataBase.Vendors(false).Select(v => v.Value).ToList()));
            Assert.Contains("Business Cheque Account", app.OnMain(() => vc.DataBase.PaymentAccounts(false).Select(p => p.Value).ToList()));
        }

        // ---- driving the app ----

        private void CloseCustomDialog(NSWindow window)
        {
            // Records the dialog's texts, then queues the press of its custom button, so the press
            // runs inside the dialog's modal loop and not before it.
            if (window is XeroCustomDialog || window is MYOBCustomDialog)
            {
                dialogTexts.Add(string.Join("\n", AppFixture.Views<NSTextField>(window.ContentView).Select(t => t.StringValue)));
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() => Post("customButtonTapped:", window.WindowController));
            }
        }

        private static void Post(string action, NSObject target)
        {
            // Sends at once to the target with a null sender, so it must run on the main thread.
            NSApplication.SharedApplication.SendAction(new Selector(action), target, null);
        }

        private void PostLater(string action, NSObject target)
        {
            // Used from the test thread for actions that start or end a modal loop, which would
            // otherwise block or race with it.
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() => Post(action, target));
        }

        /// <summary>Selects the receipts, sends the menu action, clicks the transaction type's cell (none where the window
        /// offers no choice) after whatever choose does, and presses OK, then waits until the upload sheet and the import
        /// after it are over.</summary>
        private void Send(string menuAction, string typeAction, ReceiptInfo[] receipts, Action beforeOk = null, Action<NSWindow> choose = null)
        {
            // Selects each receipt's row by its index in the list's receipts, so AddReceipt's
            // table refresh must have happened; a receipt that is not listed gives index -1.
            var tableController = (NSViewController)typeof(ReceiptListViewController).GetField("tableViewController", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
            app.OnMain(() => AppFixture.Views<NSTableView>(tableController.View).First().SelectRows(
                NSIndexSet.FromArray(receipts.Select(receipt => list.ReceiptList.FindIndex(r => r.Id == receipt.Id)).ToArray()), false));
            bool returned = false;
            // The menu action runs a modal window, so it is queued; returned only becomes true
            // once the action comes back, after the window and the upload are over.
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                Post(menuAction, tableController);
                returned = true;
            });
            // The send window's controller is of the import-window type for either service.
            var window = WaitModal(w => w.WindowController is XeroImportWindowController || w.WindowController is MYOBImportWindowController);
            app.OnMain(() =>
            {
                // choose runs first. Then the single visible NSMatrix must hold exactly one cell
                // whose action matches the type; Single fails when there is none or more than one.
                choose?.Invoke(window);
                if (typeAction != null)
                {
                    var types = AppFixture.Views<NSMatrix>(window.ContentView).Single(m => !m.Hidden);
                    Headless.Click(types, types.Cells.Single(c => ((NSActionCell)c).Action.Name == typeAction));
                }
            });
            // beforeOk runs on the test thread with the window up; OK is then queued for the
            // window's controller.
            beforeOk?.Invoke();
            PostLater("okButtonTapped:", window.WindowController);
            // Done once the queued action has returned, no modal window is left and no sheet is
            // attached to the main window.
            app.Until(() => returned && NSApplication.SharedApplication.ModalWindow == null && vc.View.Window.AttachedSheet == null);
        }

        /// <summary>Opens the import window as Settings does, picks the service, waits for its refresh and presses OK.</summary>
        private nint ImportFromWindow(string serviceAction, Action beforeOk)
        {
            nint result = 0;
            bool returned = false;
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                // openWindow runs modally, so it is queued, and its return value is kept for the
                // caller.
                result = new ImportServiceWindowController(vc, false).openWindow();
                returned = true;
            });
            var window = WaitModal(w => w.WindowController is ImportServiceWindowController);
            // Choosing the service leads to the company selection window, which is waited for
            // before beforeOk runs.
            PostLater(serviceAction, window.WindowController);
            var select = WaitModal(w => w.WindowController is XEROSelectCompanyWindowController || w.WindowController is MYOBSelectCompanyWindowController);
            beforeOk?.Invoke();
            PostLater("okButtonTapped:", select.WindowController);
            // Returns only after openWindow itself has returned, with the value it gave.
            app.Until(() => returned);
            return result;
        }

        private NSWindow OpenSettings(string serviceAction, out NSView view)
        {
            app.OnMain(() => Post("settingButtonTapped:", list));
            // The settings sheet is attached once the action returns, so it can be read right
            // away.
            var settings = app.OnMain(() => vc.View.Window.AttachedSheet);
            app.OnMain(() => Post(serviceAction, settings.WindowController));
            // The first Xero or MYOB view in the sheet is the service's pane.
            view = app.OnMain(() => AppFixture.Views<NSView>(settings.ContentView).First(v => v is XeroView || v is MYOBView));
            return settings;
        }

        private void CloseSettings(NSWindow settings)
        {
            app.OnMain(() => Post("closeButtonTapped:", settings.WindowController));
            app.Until(() => vc.View.Window.AttachedSheet == null);
        }

        private void ClickAndSignIn(NSView view)
        {
            SignIn(() =>
            {
                // The connect button starts the sign-in itself, so the task returned is already
                // complete and true; SignIn's own waits show whether the connection finished.
                Headless.Click(AppFixture.Button(view, "connectButtonTapped:"));
                return Task.FromResult(true);
            });
        }

        /// <summary>Starts a sign-in and plays the browser: the service's page redirects to the app's listener.</summary>
        private void SignIn(Func<Task<bool>> login)
        {
            // Counts the URLs opened before the login, so only a URL opened by this sign-in is
            // taken.
            int seen = app.OnMain(() => Headless.OpenedUrls.Count);
            var done = app.OnMain(login);
            // A sign-in whose listener can't start (port taken) ends at once without opening the browser.
            var url = app.Wait(() => Headless.OpenedUrls.Skip(seen).FirstOrDefault() ?? (done.IsFaulted ? "" : null));
            Assert.StartsWith(server.BaseUrl, url);
            // HttpClient follows the service page's redirect to the app's listener, which
            // completes the sign-in; a failing status throws.
            browser.GetAsync(url).Result.EnsureSuccessStatusCode();
            // Waits until the login task ends and no sheet sits on top of the main window's sheet.
            app.Until(() => done.IsCompleted && vc.View.Window.AttachedSheet?.AttachedSheet == null);
            Assert.True(done.Result);
        }

        private ReceiptInfo AddReceipt(string vendor, string category, string paymentAccount = null, DateTime? date = null)
        {
            var file = Guid.NewGuid().ToString("N") + ".jpg";
            // A blank 20 by 30 JPEG saved in the database's image folder becomes the receipt's
            // only page, the one sent as the attachment.
            using (var image = new Image<Rgb24>(20, 30))
            {
                image.SaveAsJpeg(Path.Combine(ReceiptDataUtility.GetReceiptDbImageFolder(), file));
            }
            // The fixed default date lets the payload assertions compare against a known day.
            var day = date ?? new DateTime(2025, 3, 4);
            var receipt = new ReceiptInfo(day, day)
            {
                Vendor = vendor, Category = category, PaymentAccount = paymentAccount, DateIssued = day, Total = 42.5m, Currency = "AUD",
            };
            // Added on the main thread, and the table is refreshed so Send can find the receipt's
            // row.
            return app.OnMain(() =>
            {
                var added = vc.DataBase.AddReceipt(receipt, new[] { new ImageInfo(0, 0, file, file) });
                list.UpdateTableView();
                return added;
            });
        }

        private bool IsExported(ReceiptInfo receipt, ExportedService service)
        {
            // ExportedState is a bit set, and the service's value is used as a mask; any set bit
            // means the receipt was flagged for that service.
            return app.OnMain(() => (vc.DataBase.ReceiptInfoAtId(receipt.Id).ExportedState & (int)service) != 0);
        }

        private int AlertCount() => app.OnMain(() => Headless.ShownAlerts.Count);

        /// <summary>
        /// The messages of alerts shown from index from onward.
        /// </summary>
        private List<string> Alerts(int from) => app.OnMain(() => Headless.ShownAlerts.Skip(from).Select(a => a.MessageText).ToList());

        /// <summary>A copy of the sample data, changed.</summary>
        private string Data(Action<JsonNode> change)
        {
            // Reads the server's sample data, applies the change and writes it to a uniquely named
            // temporary file; only the last file made is deleted in Dispose.
            var data = JsonNode.Parse(File.ReadAllText(AccountingServer.SampleData));
            change(data);
            dataFile = Path.Combine(Path.GetTempPath(), "accounting-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(dataFile, data.ToJsonString());
            return dataFile;
        }

        private NSWindow WaitModal(Func<NSWindow, bool> match)
        {
            // Returns the current modal window once it matches and has no sheet attached; null
            // keeps Wait polling.
            return app.Wait(() => NSApplication.SharedApplication.ModalWindow is NSWindow w && w.AttachedSheet == null && match(w) ? w : null);
        }
    }
}
