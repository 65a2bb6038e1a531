/*
 * Exercises the settings sheet of the running app. Each test opens the sheet from the receipt
 * list, picks a tab by sending its selector, and drives controls through Headless on the main
 * thread. It then closes the sheet and checks NSUserDefaults, the saved column settings, the
 * database or the list's table. Closing is what saves and applies most changes, so the assertions
 * come after Close. The constructor takes a snapshot of four defaults keys. Dispose writes them
 * back, opens and closes the sheet once so the list takes its columns from them again, and then
 * resets Headless.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using AppKit;
using Foundation;
using ObjCRuntime;
using ScanManagerReceipt;
using ScanManagerReceipt.ApplicationSetting;
using ScanManagerReceipt.ReceiptTable;
using Xunit;

namespace Enterprise.Tests.App007
{
    /// <summary>The settings sheet (language and currency, columns, back up and restore, management items, QIF categories).</summary>
    [Collection("App007")]
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Column identifiers the list must show once the default currency is CAD.
        /// </summary>
        private static readonly string[] CanadianTaxColumns = { "gstCol", "hstCol", "pstCol", "qstCol", "otherCol" };
        private readonly AppFixture app;
        private readonly ViewController main;
        /// <summary>
        /// Each key's value as it was at construction; a null value means the key was unset, so
        /// Dispose removes the key instead of writing null.
        /// </summary>
        private readonly Dictionary<string, NSObject> savedDefaults;

        public SettingsTests(AppFixture app)
        {
            this.app = app;
            // Read before a sheet is open: the stand-in's main window is the key one, the sheet while it is up.
            main = app.Main;
            // Read on the main thread before any test step changes them.
            savedDefaults = app.OnMain(() => new[] { "tableColumns", "defaultCurrency", "defaultOcrLanguage", "suppressImportServiceWindow" }
                .ToDictionary(k => k, k => NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString(k))));
        }

        /// <summary>Puts the defaults back and lets the list take its columns from them again, as closing the sheet does.</summary>
        public void Dispose()
        {
            app.OnMain(() =>
            {
                foreach (var pair in savedDefaults)
                {
                    // An unset key is removed so it falls back to the app's own default instead of
                    // holding a stored null.
                    if (pair.Value == null)
                    {
                        NSUserDefaults.StandardUserDefaults.RemoveObject(pair.Key);
                    }
                    else
                    {
                        NSUserDefaults.StandardUserDefaults.SetValueForKey(pair.Value, new NSString(pair.Key));
                    }
                }
            });
            // Reopening and closing the sheet after the restore makes the list rebuild its columns
            // from the restored defaults.
            Close(Open());
            Headless.Reset();
        }

        private ReceiptListViewController List => app.OnMain(() => main.ChildViewControllers.OfType<ReceiptListViewController>().First());

        /// <summary>
        /// Unlike the helper of the same name in the scan tests, this one does not switch to the
        /// main thread, so every caller must already be running on it.
        /// </summary>
        private static void Send(NSObject target, string selector) => NSApplication.SharedApplication.SendAction(new Selector(selector), target, null);

        /// <summary>
        /// The sheet must be attached by the time the action returns, because the cast reads the
        /// window controller of the sheet on the list's window right away.
        /// </summary>
        private ApplicationSettingDialogController Open() => app.OnMain(() =>
        {
            var list = List;
            Send(list, "settingButtonTapped:");
            return (ApplicationSettingDialogController)list.View.Window.AttachedSheet.WindowController;
        });

        private void Close(ApplicationSettingDialogController dialog) => app.OnMain(() => Send(dialog, "closeButtonTapped:"));

        /// <summary>The pane shown in the sheet after a tab is chosen.</summary>
        private static NSView Pane(ApplicationSettingDialogController dialog, string tab)
        {
            // The tab selector swaps the content of the first NSBox in the dialog, and that box's
            // content view is the pane; this must run on the main thread.
            Send(dialog, tab);
            return StartTests.FindView<NSBox>(dialog.Window.ContentView).ContentView;
        }

        /// <summary>
        /// Depth first, with the view itself before its children; unlike FindView it yields every
        /// match instead of only the first.
        /// </summary>
        private static IEnumerable<T> All<T>(NSView view) where T : NSView =>
            (view is T t ? new[] { t } : new T[0]).Concat(view.Subviews.SelectMany(All<T>));

        /// <summary>
        /// The identifiers of the list table's columns, in display order, read after the list
        /// rebuilt them.
        /// </summary>
        private string[] ListColumns() => app.OnMain(() => StartTests.FindView<NSTableView>(List.View).TableColumns().Select(c => c.Identifier).ToArray());

        private string Default(string key) => app.OnMain(() => NSUserDefaults.StandardUserDefaults.StringForKey(key));

        /// <summary>
        /// Reads the saved column settings again on each call; Single fails when the identifier is
        /// missing or appears twice.
        /// </summary>
        private ReceiptTableColumnItem Column(string id) => app.OnMain(() => ReceiptTableUtility.LoadColumnSettings().Single(c => c.Identifier == id));

        /// <summary>Runs the action when a modal run starts for a window of the given controller type.</summary>
        private static Action<NSWindow> OnModal<T>(Action<T> action) => w =>
        {
            // Windows of any other controller type are ignored, so one handler can stay attached
            // while other modal runs come and go.
            if (w.WindowController is T c)
            {
                action(c);
            }
        };

        /// <summary>The table of one tab of the management items pane.</summary>
        private static NSTableView TabTable(NSView pane, string tab) =>
            StartTests.FindView<NSTableView>(StartTests.FindView<NSTabView>(pane).Items.First(i => i.Identifier.ToString() == tab).View);

        /// <summary>
        /// Matches on the localized title, so this depends on the strings of the app's current
        /// language.
        /// </summary>
        private static NSButton Button(NSView view, string titleKey) =>
            All<NSButton>(view).First(b => b.Title == LocalizeManager.Instance.GetLocalizedString(titleKey, ""));

        [Fact]
        public void LanguageAndCurrency_SavedAndCadShowsCanadianTaxColumnsInList()
        {
            var dialog = Open();
            app.OnMain(() =>
            {
                // Depth-first order makes the currency popup the first popup found and the
                // language popup the second.
                var popups = All<NSPopUpButton>(Pane(dialog, "languageSettingButtonTapped:")).ToArray();
                // Item 1 of the language popup is the one that the assertion below expects to save
                // as en_CA.
                Headless.Select(popups[1], 1);
                // The currency is picked by its title, so the position of CAD in the list doesn't
                // matter.
                Headless.Select(popups[0], Array.IndexOf(popups[0].ItemTitles, "CAD"));
            });
            Close(dialog);

            Assert.Equal("en_CA", Default("defaultOcrLanguage"));
            Assert.Equal("CAD", Default("defaultCurrency"));
            // The column pane, loaded when the sheet opened, must not put back the columns it showed then.
            Assert.All(CanadianTaxColumns, id => Assert.Contains(id, ListColumns()));
        }

        [Fact]
        public void DisplayColumns_HiddenAndMovedUp_SavedOnCloseAndAppliedToList()
        {
            var dialog = Open();
            app.OnMain(() =>
            {
                var pane = Pane(dialog, "manageColumnButtonTapped:");
                var table = StartTests.FindView<NSTableView>(pane);
                // The data source's Records are in row order, so an index found in them is also a
                // table row index.
                var rows = ((TableViewDataSource)table.DataSource).Records;
                // The first column holds the visibility checkbox; writing false hides the comment
                // column.
                Headless.EditCell(table, rows.FindIndex(r => r.identifier == "commentCol"), table.TableColumns()[0], new NSNumber(false));
                table.SelectRow(rows.FindIndex(r => r.identifier == "vendorCol"), false);
                // With the vendor row selected, the Up button moves it one place toward the start.
                Headless.Click(All<NSButton>(pane).First(b => b.Title == "Up"));
            });
            // The date column's order is read before closing, while the saved settings still hold
            // the old layout. After the move, the vendor column takes over that value: with date
            // at 3 and vendor at 4, vendor becomes 3 and sits just before date in the list.
            var date = Column("dateCol").Order;
            Close(dialog);

            Assert.False(Column("commentCol").IsVisible);
            Assert.Equal(date, Column("vendorCol").Order);
            var columns = ListColumns().ToList();
            Assert.DoesNotContain("commentCol", columns);
            Assert.Equal(columns.IndexOf("dateCol") - 1, columns.IndexOf("vendorCol"));
        }

        [Fact]
        public void DisplayColumns_HiddenThenShownAgain_ComesBackInItsPlaceWithItsWidth()
        {
            var before = Column("vendorCol");
            // Two sheet rounds, first hiding the vendor column and then showing it again, each
            // saved on its own close.
            foreach (var show in new[] { false, true })
            {
                var dialog = Open();
                app.OnMain(() =>
                {
                    var table = StartTests.FindView<NSTableView>(Pane(dialog, "manageColumnButtonTapped:"));
                    var rows = ((TableViewDataSource)table.DataSource).Records;
                    Headless.EditCell(table, rows.FindIndex(r => r.identifier == "vendorCol"), table.TableColumns()[0], new NSNumber(show));
                });
                Close(dialog);
            }

            var after = Column("vendorCol");
            // The column comes back with the same order and width it had before it was hidden,
            // directly after the date column.
            Assert.Equal(before.Order, after.Order);
            Assert.Equal(before.Width, after.Width);
            var columns = ListColumns().ToList();
            Assert.Equal(columns.IndexOf("dateCol") + 1, columns.IndexOf("vendorCol"));
        }

        [Fact]
        public void Collection_BackedUpThenRestored_ReopensDatabaseAndReloadsList()
        {
            var file = Path.Combine(app.Home, "backup.rctdt");
            var dialog = Open();
            // The save panel answer is queued before the click, so the export's save panel takes
            // it instead of waiting for input.
            Headless.SavePanelAnswers.Enqueue(file);
            app.OnMain(() => Headless.Click(Button(Pane(dialog, "manageReceiptButtonTapped:"), "RECEIPT_EXPORT")));
            // The export runs in a sheet on the dialog; waiting up to 20 seconds for that sheet to
            // go away means the backup file has been written.
            Assert.True(SpinWait.SpinUntil(() => app.OnMain(() => dialog.Window.AttachedSheet == null), TimeSpan.FromSeconds(20)));

            var oldDataBase = main.DataBase;
            // A receipt added after the backup must vanish after the restore, which shows that the
            // restored file replaced the data.
            oldDataBase.AddReceipt(new ReceiptDB.Model.ReceiptInfo(DateTime.Now, DateTime.Now) { Vendor = "AfterBackup" }, new ReceiptDB.Model.ImageInfo[0]);
            app.OnMain(() => List.UpdateTableView());
            Headless.OpenPanelAnswers.Enqueue(new[] { file });
            // 1000 is the AppKit value for the first alert button, so the confirmation alert is
            // answered with its first button.
            Headless.AlertAnswers.Enqueue(new AlertAnswer(1000));
            app.OnMain(() => Headless.Click(Button(dialog.Window.ContentView, "RECEIPT_IMPORT")));

            // A successful restore closes the settings sheet, opens a new database object and
            // leaves the old one without a connection.
            Assert.Null(app.OnMain(() => List.View.Window.AttachedSheet));
            Assert.NotSame(oldDataBase, main.DataBase);
            Assert.Null(oldDataBase.Connection);
            var vendors = app.OnMain(() => List.ReceiptList.Select(r => r.Vendor).ToList());
            Assert.Contains("ACME", vendors);
            Assert.DoesNotContain("AfterBackup", vendors);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Restore_OfFileThatIsNoCollection_IsRefusedAndKeepsDatabase(bool zip)
        {
            var file = Path.Combine(app.Home, "other.rctdt");
            // The file is deleted first because ZipFile.Open in Create mode fails on an existing
            // file.
            File.Delete(file);
            if (zip)
            {
                using (var archive = ZipFile.Open(file, ZipArchiveMode.Create))
                {
                    // A zip whose only entry sits at the database's path but is empty, next to a
                    // plain text file in the other case: neither is a collection.
                    archive.CreateEntry("image/receipt.db");
                }
            }
            else
            {
                File.WriteAllText(file, "not a collection");
            }
            var dataBase = main.DataBase;
            var dialog = Open();
            Headless.OpenPanelAnswers.Enqueue(new[] { file });
            Headless.AlertAnswers.Enqueue(new AlertAnswer(1000));
            app.OnMain(() => Headless.Click(Button(Pane(dialog, "manageReceiptButtonTapped:"), "RECEIPT_IMPORT")));

            // The last alert shown carries the localized import-failure text.
            Assert.Equal(LocalizeManager.Instance.GetLocalizedString("MESSAGE_FAILS_TO_IMPORT_DB", ""), Headless.ShownAlerts.Last().MessageText);
            // The same database object stays in use and its receipts are untouched.
            Assert.Same(dataBase, main.DataBase);
            Assert.Contains("ACME", dataBase.Receipts().Select(r => r.Vendor));
            Close(dialog);
        }

        [Fact]
        public void ManagementItems_ListedFromDatabaseAndDisplayBoxesHideThem()
        {
            var db = main.DataBase;
            // Adds one item of each managed kind whose name starts with "Mgmt", so each tab below
            // has a row to find.
            db.VendorValuesId("MgmtVendor", true);
            db.CategoryValuesId("MgmtCat", "MgmtSub", true);
            db.PaymentAccountValuesId("MgmtAccount", true);
            db.PaymentMethodValuesId("MgmtMethod", true);
            db.SalesTaxNamesId("MgmtTax", true);
            var dialog = Open();
            app.OnMain(() =>
            {
                var pane = Pane(dialog, "QuickenButtonTapped:");
                foreach (var tab in new[] { "vendorName", "classificationName", "paymentName", "paymentMethodName", "salesTaxName" })
                {
                    var table = TabTable(pane, tab);
                    // Column 1 of each row holds the name and column 0 the visibility checkbox.
                    // FindIndex gives -1 when nothing matches, and the tab's name is passed as the
                    // message of the assertion that follows.
                    var row = Headless.ReadTable(table).FindIndex(r => r[1].StartsWith("Mgmt"));
                    Assert.True(row >= 0, tab);
                    Headless.EditCell(table, row, table.TableColumns()[0], new NSNumber(false));
                }
            });
            Close(dialog);

            // After the sheet is closed, each item and the subcategory under the category come
            // back from the database marked not visible.
            Assert.False(db.Vendors(false).Single(v => v.Value == "MgmtVendor").IsVisible);
            Assert.False(db.Categories(false).Single(c => c.Value == "MgmtCat").IsVisible);
            Assert.False(db.SubCategories("MgmtCat", false).Single(c => c.Value == "MgmtSub").IsVisible);
            Assert.False(db.PaymentAccounts(false).Single(a => a.Value == "MgmtAccount").IsVisible);
            Assert.False(db.PaymentMethods(false).Single(m => m.Value == "MgmtMethod").IsVisible);
            Assert.False(db.SaleTaxes(false).Single(t => t.Name == "MgmtTax").IsVisible);
        }

        [Fact]
        public void QuickenCategories_ImportedFromQifFileOnManagementItemsTab()
        {
            var qif = Path.Combine(app.Home, "categories.qif");
            // A QIF category list with two records, each ending in "^"; the second uses a colon,
            // so QifAuto becomes a category with QifFuel as its subcategory.
            File.WriteAllText(qif, "!Type:Cat\nNQifTravel\nE\n^\nNQifAuto:QifFuel\nE\n^\n");
            Headless.OpenPanelAnswers.Enqueue(new[] { qif });
            // The open panel answer is queued first, and this handler presses the import window's
            // QIF button once that window runs modally.
            var quicken = OnModal<ImportServiceWindowController>(c => Send(c, "quickenButton:"));
            Headless.ModalStarted += quicken;
            var dialog = Open();
            try
            {
                app.OnMain(() => Headless.Click(Button(Pane(dialog, "QuickenButtonTapped:"), "MESSAGE_IMPORT_ACCOUNT")));
            }
            finally
            {
                // Detached in finally, so the handler can't fire during later tests even when the
                // click throws.
                Headless.ModalStarted -= quicken;
            }
            // Read while the sheet is still open, to show that the management list picked up the
            // imported category without being reopened.
            var shown = app.OnMain(() => Headless.ReadTable(TabTable(dialog.Window.ContentView, "classificationName")).Select(r => r[1]).ToList());
            Close(dialog);

            var db = main.DataBase;
            Assert.Contains("QifTravel", db.Categories().Select(c => c.Value));
            Assert.Contains("QifFuel", db.SubCategories("QifAuto").Select(c => c.Value));
            Assert.Contains("QifTravel", shown);
        }

        [Fact]
        public void StartupImportWindow_InAustralia_OffersServicesAndRemembersShowAtStart()
        {
            ImportServiceWindowController window = null;
            // When the import window goes modal, the handler keeps it, clicks the "Show this
            // window" checkbox and presses close.
            var close = OnModal<ImportServiceWindowController>(c =>
            {
                window = c;
                Headless.Click(All<NSButton>(c.Window.ContentView).First(b => b.Title.StartsWith("Show this window")));
                Send(c, "closeButton:");
            });
            Headless.ModalStarted += close;
            nint code;
            try
            {
                code = app.OnMain(() =>
                {
                    var culture = CultureInfo.CurrentCulture;
                    // The window is created while the current culture is en-AU, so it offers the
                    // region's services; the old culture is put back in finally.
                    CultureInfo.CurrentCulture = new CultureInfo("en-AU");
                    try
                    {
                        // Cleared first so that a suppression left by an earlier run can't keep
                        // the window from opening.
                        NSUserDefaults.StandardUserDefaults.SetBool(false, "suppressImportServiceWindow");
                        return new ImportServiceWindowController(main, true).openWindow();
                    }
                    finally
                    {
                        CultureInfo.CurrentCulture = culture;
                    }
                });
            }
            finally
            {
                Headless.ModalStarted -= close;
            }

            // The value returned by the modal run when it is ended with the close button.
            Assert.Equal(-1001, (long)code);
            // Clicking the checkbox set the class-wide suppression flag.
            Assert.True(ImportServiceWindowController.suppressOpenWindowState);
            var buttons = All<NSButton>(window.Window.ContentView).Where(b => !b.Hidden).Select(b => b.GetType().Name).ToList();
            // Exactly two visible image buttons: the services offered in this region.
            Assert.Equal(2, buttons.Count(n => n == nameof(ImageButton)));
        }
    }
}
