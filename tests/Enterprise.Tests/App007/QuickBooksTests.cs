/*
 * Exercises the app's accounting-service connection end to end against a local AccountingServer:
 * signing in from settings, sending receipts as bills, expenses, checks or vendor credits, signing
 * in again when tokens expire, showing send errors and importing lists. Each test starts the
 * server, optionally with edited sample data from Data, and seeds receipts that carry real JPEG
 * pages. Actions that open a modal window are queued with Later so the test thread can keep
 * polling; WaitModal finds the window and PasteRedirect plays the browser, following the authorize
 * URL the app opened and pasting the redirect's query into the login window. Assertions read the
 * server's recorded posts and state, the app's database and user defaults. Dispose clears the
 * stored tokens and account choices so the next test starts signed out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using AppKit;
using Foundation;
using ObjCRuntime;
using ReceiptDB.Model;
using ScanManagerReceipt;
using ScanManagerReceipt.ApplicationSetting;
using ScanManagerReceipt.QuickBooks;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace Enterprise.Tests.App007
{
    /// <summary>
    /// QuickBooks Online (connect/disconnect, send, import) through the running app against the
    /// accounting-services replacement. Sending is behind the licence check (the send menu items and buttons are
    /// disabled), so the main window's send method is called directly.
    /// </summary>
    [Collection("App007")]
    public class QuickBooksTests : IDisposable
    {
        /// <summary>
        /// The company id the tests expect the sign-in to store and to appear in every company API
        /// path.
        /// </summary>
        private const string Realm = "9130355377220016";
        private readonly AppFixture app;
        /// <summary>
        /// A fresh server for each test instance; each test calls Start itself, and Dispose
        /// releases it.
        /// </summary>
        private readonly AccountingServer server = new AccountingServer();
        /// <summary>
        /// Redirects are not followed, so PasteRedirect can read the Location header the authorize
        /// page answers with.
        /// </summary>
        private readonly HttpClient browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        private readonly ViewController vc;
        /// <summary>
        /// Authorize URLs already answered; each sign-in opens a new one, and PasteRedirect must
        /// never answer the same one twice.
        /// </summary>
        private readonly HashSet<string> usedUrls = new HashSet<string>();

        public QuickBooksTests(AppFixture app)
        {
            this.app = app;
            vc = app.Main;
        }

        public void Dispose()
        {
            app.OnMain(() =>
            {
                // Removes every sign-in value and account choice a test may have stored, so each
                // test begins signed out.
                foreach (var key in new[] { "AccessToken", "RefreshToken", "RealmId", "CompanyName", "SelectAccount", "PayAccountList" })
                {
                    NSUserDefaults.StandardUserDefaults.RemoveObject(key);
                }
            });
            server.Dispose();
            browser.Dispose();
        }

        [Fact]
        public void Settings_ConnectWithPastedRedirect_StoresTokensAndShowsCompany_DisconnectForgetsThem()
        {
            server.Start();
            // Opens the settings sheet through the list controller's action, then switches the
            // sheet to the service page.
            app.OnMain(() => Post("settingButtonTapped:", vc.ChildViewControllers.OfType<ReceiptListViewController>().First()));
            var settings = app.OnMain(() => vc.View.Window.AttachedSheet);
            app.OnMain(() => Post("QBButtonTapped:", settings.WindowController));
            var view = app.OnMain(() => AppFixture.Views<QBView>(settings.ContentView).First());
            // The first text field on that page shows the connected company's name.
            var company = app.OnMain(() => AppFixture.Views<NSTextField>(view).First());

            SignIn(() => Headless.Click(AppFixture.Button(view, "connectButtonTapped:")));

            Assert.Equal("Harbour Street Cafe", app.OnMain(() => company.StringValue));
            Assert.Equal(Realm, Default("RealmId"));
            Assert.StartsWith("quickbooks-refresh-", Default("RefreshToken"));
            // Exactly one token request is expected, the code exchange, carrying the server's
            // redirect URI.
            var token = server.Posts("quickbooks").Single();
            Assert.Equal("authorization_code", (string)token["form"]["grant_type"]);
            Assert.Equal(server.BaseUrl + "/quickbooks/redirect", (string)token["form"]["redirect_uri"]);

            app.OnMain(() => Headless.Click(AppFixture.Button(view, "disconnectButtonTapped:")));
            // Disconnect empties the company field and removes both stored defaults.
            Assert.Equal("", app.OnMain(() => company.StringValue));
            Assert.Null(Default("RefreshToken"));
            Assert.Null(Default("RealmId"));
            app.OnMain(() => Post("closeButtonTapped:", settings.WindowController));
        }

        [Fact]
        public void SendWindow_ConnectsThenSendsBillWithPageImage_FlagsExported_ThenImportsLists()
        {
            server.Start();
            var receipt = AddReceipt("Office Depot", "Office Expenses", "Stationery", null);
            // This vendor is new on every run, so the send must create it on the server before its
            // bill.
            var other = AddReceipt("New Vendor " + Guid.NewGuid().ToString("N"), "Vehicle", null, null);

            // Not signed in yet, so Send connects through the window; with import on, the list
            // import runs after the upload.
            Send("Bill", true, receipt, other);

            var posts = server.Posts("quickbooks");
            // Refreshed before sending; each bill has its page attached; an unknown vendor is created first.
            Assert.Equal(new[] { "authorization_code", "refresh_token" }, posts.Where(p => p["form"]?["grant_type"] != null).Take(2).Select(p => (string)p["form"]["grant_type"]));
            var bills = posts.Where(p => (string)p["path"] == "/quickbooks/v3/company/" + Realm + "/bill").ToList();
            Assert.All(bills, b => Assert.Equal(200, (int)b["status"]));
            // The first bill carries the server's vendor and account ids for the known vendor and
            // category, the 42.5 total and the receipt's issue date.
            Assert.Equal("41", (string)bills[0]["body"]["VendorRef"]["value"]);
            Assert.Equal("9", (string)bills[0]["body"]["Line"][0]["AccountBasedExpenseLineDetail"]["AccountRef"]["value"]);
            Assert.Equal(42.5m, (decimal)bills[0]["body"]["Line"][0]["Amount"]);
            Assert.Equal("2025-03-04", (string)bills[0]["body"]["TxnDate"]);
            // The second bill refers to the vendor the app created, read back from the server's
            // state by display name.
            var vendor = server.State()["quickbooks"]["Vendor"].AsArray().Single(v => (string)v["DisplayName"] == other.Vendor);
            Assert.Equal((string)vendor["Id"], (string)bills[1]["body"]["VendorRef"]["value"]);
            // One attachment per bill, each linked to a Bill and sent as JPEG, like the pages
            // AddReceipt wrote.
            var attachables = server.State()["quickbooks"]["Attachable"].AsArray();
            Assert.Equal(2, attachables.Count);
            Assert.All(attachables, a => Assert.Equal("Bill", (string)a["AttachableRef"][0]["EntityRef"]["type"]));
            Assert.Equal("image/jpeg", (string)attachables[0]["ContentType"]);
            // Each sent receipt gets the service's bit in its exported state.
            Assert.True(IsExported(receipt));
            Assert.True(IsExported(other));

            // The import after the send (the window's import box on).
            var db = vc.DataBase;
            Assert.Contains("Shell Canada", app.OnMain(() => db.Vendors(false).Select(v => v.Value).ToList()));
            Assert.Contains("Vehicle", app.OnMain(() => db.Categories(false).Select(c => c.Value).ToList()));
            // Imported payment accounts hold the bank and card accounts but not the Vehicle
            // expense account.
            var payment = app.OnMain(() => db.PaymentAccounts(false).Select(p => p.Value).ToList());
            Assert.Contains("Petty Cash", payment);
            Assert.Contains("Visa", payment);
            Assert.DoesNotContain("Vehicle", payment);
            Assert.Contains("Cheque", app.OnMain(() => db.PaymentMethods(false).Select(p => p.Value).ToList()));
        }

        [Theory]
        [InlineData("Expence", "Visa", "purchase", "CreditCard")]
        [InlineData("Check", "Chequing", "purchase", "Check")]
        [InlineData("Credit", null, "vendorcredit", null)]
        public void SendsExpenseCheckOrVendorCredit(string kind, string payAccount, string path, string paymentType)
        {
            server.Start();
            // Signs in directly through the upload window controller's login, so Send finds the
            // window already connected.
            SignIn(() => new QBUploadWindowController().login());
            // The pay account comes from the case; the vendor credit case has none.
            var receipt = AddReceipt("Shell Canada", "Vehicle", null, payAccount);

            Send(kind, false, receipt);

            // The transaction type picks the endpoint: purchase for expense and check,
            // vendorcredit for credit.
            var post = server.Posts("quickbooks").Single(p => (string)p["path"] == "/quickbooks/v3/company/" + Realm + "/" + path);
            Assert.Equal(200, (int)post["status"]);
            // Purchases carry PaymentType CreditCard or Check; the vendor credit carries none,
            // matching the null case value.
            Assert.Equal(paymentType, (string)post["body"]["PaymentType"]);
            // The category maps to the same account id in all three cases.
            Assert.Equal("10", (string)post["body"]["Line"][0]["AccountBasedExpenseLineDetail"]["AccountRef"]["value"]);
            Assert.True(IsExported(receipt));
        }

        [Fact]
        public void ExpiredRefreshToken_SignsInAgainAndSends()
        {
            server.Start();
            SignIn(() => new QBUploadWindowController().login());
            var receipt = AddReceipt("Office Depot", "Office Expenses", null, null);
            // Asks the server to expire every token, so the refresh before sending is refused.
            server.Hook("expire?service=quickbooks&what=all");

            Send("Bill", false, receipt);

            // Two code exchanges: the first sign-in and the one the login window asked for after
            // the refresh failed.
            Assert.Equal(2, server.Posts("quickbooks").Count(p => (string)p["form"]?["grant_type"] == "authorization_code"));
            Assert.Equal(200, (int)server.Posts("quickbooks").Single(p => ((string)p["path"]).EndsWith("/bill"))["status"]);
            Assert.True(IsExported(receipt));
        }

        /// <summary>
        /// The first case is refused by the app before any request, the second returns the server's
        /// validation fault text for an unknown category, the third gets the app's tax message when
        /// the server requires a tax code.
        /// </summary>
        [Theory]
        [InlineData("Expence", null, false, "A bank account is required. Please choose a pay account for this invoice/receipt.")]
        [InlineData("Bill", "No Such Account", false, "ValidationFault\nRequired param missing, need to supply the required value for the API\nRequired parameter Line.AccountBasedExpenseLineDetail.AccountRef is missing in the request")]
        [InlineData("Bill", "Office Expenses", true, "The sales tax rate could not be used by QuickBooks Online.")]
        public void SendErrors_ShownInAlert_ReceiptNotFlagged(string kind, string category, bool requireTaxCode, string message)
        {
            server.Start(requireTaxCode ? Data(d => d["quickbooks"]["requireTaxCode"] = true) : null);
            SignIn(() => new QBUploadWindowController().login());
            var receipt = AddReceipt("Office Depot", category, null, null);
            // Alert count before sending, so only alerts raised by this send are compared.
            int alerts = app.OnMain(() => Headless.ShownAlerts.Count);

            Send(kind, false, receipt);

            Assert.Contains(message, app.OnMain(() => Headless.ShownAlerts.Skip(alerts).Select(a => a.MessageText).ToList()));
            // No upload succeeded, so no page was attached.
            Assert.DoesNotContain(server.Posts("quickbooks"), p => (int)p["status"] == 200 && ((string)p["path"]).EndsWith("/upload"));
            Assert.False(IsExported(receipt));
        }

        [Fact]
        public void CanadianReceiptWithoutSalesTax_Refused_NothingSent()
        {
            server.Start();
            SignIn(() => new QBUploadWindowController().login());
            // A CAD receipt with no sales tax chosen.
            var receipt = AddReceipt("Shell Canada", "Vehicle", null, null, "CAD");
            int alerts = app.OnMain(() => Headless.ShownAlerts.Count);

            Send("Bill", false, receipt);

            Assert.Equal(new[] { "No sales tax selected." }, app.OnMain(() => Headless.ShownAlerts.Skip(alerts).Select(a => a.MessageText).ToList()));
            // No request reached the company API paths; only sign-in traffic is recorded.
            Assert.DoesNotContain(server.Posts("quickbooks"), p => ((string)p["path"]).Contains("/v3/"));
            Assert.False(IsExported(receipt));
        }

        [Fact]
        public void ImportWindow_SignsInAgainWhenRefreshRefused_ImportsVendorsAccountsAndTaxRates_StopsAtAnUnreadableRate()
        {
            // Adds a tax code referring to rate 99, another after it with rate 7, and a vendor
            // only this test knows; the import is expected to stop at the first code and never
            // store the second.
            server.Start(Data(d =>
            {
                var codes = d["quickbooks"]["TaxCode"].AsArray();
                codes.Add(new JsonObject { ["Id"] = "8", ["Name"] = "Broken Tax", ["SalesTaxRateList"] = JsonNode.Parse("{\"TaxRateDetail\":[{\"TaxRateRef\":{\"value\":\"99\"}}]}") });
                codes.Add(new JsonObject { ["Id"] = "9", ["Name"] = "After Broken", ["SalesTaxRateList"] = JsonNode.Parse("{\"TaxRateDetail\":[{\"TaxRateRef\":{\"value\":\"7\"}}]}") });
                d["quickbooks"]["Vendor"].AsArray().Add(new JsonObject { ["Id"] = "43", ["DisplayName"] = "Import Window Vendor" });
            }));
            SignIn(() => new QBUploadWindowController().login());
            app.OnMain(() =>
            {
                // On a Mac the receipt table saved its column defaults at launch; the stand-in never asks it to.
                if (NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("tableColumns")) == null)
                {
                    // Writes the default column layout only when none is saved yet.
                    ScanManagerReceipt.ReceiptTable.ReceiptTableUtility.SaveDefaultColumn();
                }
            });
            nint result = 0;
            // openWindow runs the window modally and returns only when it closes, so it is queued
            // with Later and its result polled.
            Later(() => result = new ImportServiceWindowController(vc, false).openWindow());
            var window = WaitModal(w => w.WindowController is ImportServiceWindowController);
            // Starting the import opens the company picker as a further modal window.
            Later(() => Post("import:", window.WindowController));
            var select = WaitModal(w => w.WindowController is SelectCompanyWindowController);
            // Tokens expire while the picker is up, so the refresh that follows its confirmation
            // is refused.
            server.Hook("expire?service=quickbooks&what=all");
            Later(() => Headless.Click(AppFixture.Button(select.ContentView, "okButtonTapped:")));
            // The refused refresh token asks for a sign-in, then the import runs with the new tokens.
            PasteRedirect();
            // Waits for the import window's modal run to end and hand back its result.
            app.Until(() => result != 0);

            Assert.Equal(1, result);
            var db = vc.DataBase;
            Assert.Contains("Import Window Vendor", app.OnMain(() => db.Vendors(false).Select(v => v.Value).ToList()));
            Assert.Contains("Stationery", app.OnMain(() => db.SubCategories("Office Expenses").Select(c => c.Value).ToList()));
            var taxes = app.OnMain(() => db.SaleTaxes(false).ToList());
            // That tax code's combined rate is stored as 12.
            Assert.Equal(12m, taxes.Single(t => t.Name == "GST/PST BC").Rate);
            // The code listed after the unreadable one is never imported.
            Assert.DoesNotContain(taxes, t => t.Name == "After Broken");
        }

        // ---- driving the app ----

        private string Default(string key) => app.OnMain(() => NSUserDefaults.StandardUserDefaults.StringForKey(key));

        private static void Post(string action, NSObject target)
        {
            // Sends the selector to the target with no sender, as a control wired to it would.
            NSApplication.SharedApplication.SendAction(new Selector(action), target, null);
        }

        /// <summary>Runs the action on the main thread without waiting (it may run a modal window).</summary>
        private static void Later(Action action) => NSApplication.SharedApplication.BeginInvokeOnMainThread(action);

        /// <summary>
        /// Starts a sign-in and plays the person at the browser: the opened authorize page redirects with
        /// ?code=...&amp;realmId=..., which is pasted into the login window and confirmed.
        /// </summary>
        private void SignIn(Action connect)
        {
            // Set when connect comes back; connect runs modally, so it is queued while
            // PasteRedirect answers the login window it opens.
            bool returned = false;
            Later(() =>
            {
                connect();
                returned = true;
            });
            PasteRedirect();
            app.Until(() => returned);
        }

        private NSWindow PasteRedirect()
        {
            // Waits until the login window is the modal one.
            var login = WaitModal(w => w.WindowController is QBLoginWindow2Controller);
            // The newest opened URL on the server not yet answered, so a second sign-in in the
            // same test never reuses the first URL.
            var url = app.Wait(() => Headless.OpenedUrls.LastOrDefault(u => u.StartsWith(server.BaseUrl) && !usedUrls.Contains(u)));
            usedUrls.Add(url);
            // The app must open the authorize page with the test client id and the code response
            // type.
            Assert.StartsWith(server.BaseUrl + "/quickbooks/oauth2/authorize?client_id=test-client&response_type=code", url);
            // The server answers with a redirect, and only its query is pasted, as the person at
            // the browser would.
            var query = browser.GetAsync(url).Result.Headers.Location.Query;
            app.OnMain(() =>
            {
                // The query goes into the login field whose action is QBTextFieldTapped:, then OK
                // confirms it.
                Headless.TypeText(AppFixture.Views<NSTextField>(login.ContentView).Single(t => t.Action?.Name == "QBTextFieldTapped:"), query);
                Headless.Click(AppFixture.Button(login.ContentView, "okButtonTapped:"));
            });
            // Returned so Send can tell which login windows it has already answered.
            return login;
        }

        /// <summary>
        /// Sends the receipt as the send method does: in the window, opened with no type saved and so showing Bill,
        /// the person clicks the transaction type's cell (and the import box when it is not as <paramref name="import"/> says),
        /// connects when signed out and signs in again whenever the login window asks; then waits for the upload
        /// sheet (and the import after it) to end.
        /// </summary>
        private void Send(string kind, bool import, params ReceiptInfo[] receipts)
        {
            // The send method is private and reached by reflection; it runs the send window
            // modally and returns only when the whole send has ended.
            var send = typeof(ViewController).GetMethod("SendToQuickBooks", BindingFlags.NonPublic | BindingFlags.Instance);
            bool returned = false;
            Later(() =>
            {
                // Receipts are read again by id so the method gets the database's current rows.
                send.Invoke(vc, new object[] { new ReceiptEventArgs(receipts.Select(r => vc.DataBase.ReceiptInfoAtId(r.Id)).ToArray()) });
                returned = true;
            });
            var window = WaitModal(w => w.WindowController is ImportWindowController);
            var types = app.OnMain(() => AppFixture.Views<NSMatrix>(window.ContentView).Single());
            // Names of the actions of the cells that are on, to check which transaction type is
            // chosen.
            Func<string[]> chosen = () => app.OnMain(() => types.Cells.Where(c => c.State == NSCellStateValue.On).Select(c => ((NSActionCell)c).Action.Name).ToArray());
            Assert.Equal(new[] { "billButtonTapped:" }, chosen());
            app.OnMain(() =>
            {
                // A type's cell is found by its action, the lower-cased kind plus ButtonTapped:,
                // so "Check" gives checkButtonTapped:.
                Headless.Click(types, types.Cells.Single(c => ((NSActionCell)c).Action.Name == kind.ToLowerInvariant() + "ButtonTapped:"));
                var importBox = AppFixture.Button(window.ContentView, "importButtonTapped:");
                // The import box is clicked only when its state differs from the one wanted.
                if ((importBox.State == NSCellStateValue.On) != import)
                {
                    Headless.Click(importBox);
                }
            });
            // A radio matrix: the clicked cell alone is on.
            Assert.Equal(new[] { kind.ToLowerInvariant() + "ButtonTapped:" }, chosen());
            // Login windows already answered, so the loop below answers each new one exactly once.
            var handled = new HashSet<NSWindow>();
            // The connect button shows only when signed out; then the sign-in runs and the test
            // waits for OK to become visible.
            if (app.OnMain(() => !AppFixture.Button(window.ContentView, "connectButtonTapped:").Hidden))
            {
                Later(() => Headless.Click(AppFixture.Button(window.ContentView, "connectButtonTapped:")));
                handled.Add(PasteRedirect());
                app.Until(() => !AppFixture.Button(window.ContentView, "okButtonTapped:").Hidden);
            }
            Later(() => Headless.Click(AppFixture.Button(window.ContentView, "okButtonTapped:")));
            // Polls until the send has returned with no modal window or sheet left ("done"), or
            // until a new login window is up ("login"), which is answered before polling again.
            while (app.Wait(() => returned && NSApplication.SharedApplication.ModalWindow == null && vc.View.Window.AttachedSheet == null ? "done"
                : NSApplication.SharedApplication.ModalWindow is QBLoginWindow2 w && !handled.Contains(w) ? "login" : null) == "login")
            {
                handled.Add(PasteRedirect());
            }
        }

        private ReceiptInfo AddReceipt(string vendor, string category, string subCategory, string paymentAccount, string currency = "USD")
        {
            // Each receipt gets a real 20 by 30 JPEG page, so the upload has an image to attach.
            var file = Guid.NewGuid().ToString("N") + ".jpg";
            using (var image = new Image<Rgb24>(20, 30))
            {
                image.SaveAsJpeg(Path.Combine(ReceiptDataUtility.GetReceiptDbImageFolder(), file));
            }
            // A fixed day, which the bill's TxnDate assertion depends on.
            var day = new DateTime(2025, 3, 4);
            var receipt = new ReceiptInfo(day, day)
            {
                Vendor = vendor, Category = category, SubCategory = subCategory, PaymentAccount = paymentAccount,
                DateIssued = day, Total = 42.5m, Currency = currency,
            };
            // Added on the main thread; the page's two names are both the file name.
            return app.OnMain(() => vc.DataBase.AddReceipt(receipt, new[] { new ImageInfo(0, 0, file, file) }));
        }

        private bool IsExported(ReceiptInfo receipt)
        {
            // Exported means the service's bit is set in the stored ExportedState, whatever the
            // other bits hold.
            return app.OnMain(() => (vc.DataBase.ReceiptInfoAtId(receipt.Id).ExportedState & (int)ExportedService.QuickBooks) != 0);
        }

        private static string Data(Action<JsonNode> change)
        {
            // Edits a copy of the sample data and writes it to a fresh temp file, whose path is
            // handed to Start.
            var data = JsonNode.Parse(File.ReadAllText(AccountingServer.SampleData));
            change(data);
            var file = Path.Combine(Path.GetTempPath(), "quickbooks-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, data.ToJsonString());
            return file;
        }

        private NSWindow WaitModal(Func<NSWindow, bool> match)
        {
            // Polls until the modal window is one the predicate accepts, then returns that window.
            return app.Wait(() => NSApplication.SharedApplication.ModalWindow is NSWindow w && match(w) ? w : null);
        }
    }
}
