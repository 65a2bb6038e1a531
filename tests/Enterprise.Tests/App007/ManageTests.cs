/*
 * Drives the running receipt app's main window on the main thread to check browsing, editing,
 * reviewing, hiding vendors, combining, duplicating, deleting, filtering and searching receipts.
 * Each test seeds its own receipts through Add, which writes a three-byte page file into the image
 * folder and a database row, then reloads the list. Tests tag vendors with a fresh GUID so
 * receipts left by other tests in the shared collection don't disturb the checks. Private outlets
 * and controllers are reached by reflection through Part. Tests that change the list's filter,
 * search text, sort or column layout put it back in finally blocks, because every later test sees
 * the same list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;
using ObjCRuntime;
using ReceiptDB.Model;
using ScanManagerReceipt;
using Xunit;

namespace Enterprise.Tests.App007
{
    /// <summary>Browsing, editing, reviewing and managing receipts from the main window.</summary>
    [Collection("App007")]
    public class ManageTests
    {
        /// <summary>
        /// The running app shared by every test in the App007 collection, so whatever a test
        /// changes in its list, filter or saved layout carries over to the tests after it.
        /// </summary>
        private readonly AppFixture app;

        public ManageTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Looked up afresh on each use, on the main thread, as the first receipt-list child of the
        /// main window; First throws if no such child is present at that moment.
        /// </summary>
        private ReceiptListViewController List => app.OnMain(() => app.Main.ChildViewControllers.OfType<ReceiptListViewController>().First());

        /// <summary>
        /// The list controller's private table controller, which owns the grid, the filter combo
        /// and the search field used below.
        /// </summary>
        private NSObject Table => Part<NSObject>(List, "tableViewController");

        private static string ImageFolder => ReceiptDataUtility.GetReceiptDbImageFolder();

        /// <summary>Puts a receipt with one page (a file in the image folder) into the app's database and reloads the list.</summary>
        private ReceiptInfo Add(string vendor, decimal total, Action<ReceiptInfo> set = null, DateTime? created = null)
        {
            // A new GUID name keeps the page files of separate calls from colliding; the three
            // bytes are what the duplicate test later reads back from the copy's file.
            var file = Guid.NewGuid().ToString();
            File.WriteAllBytes(Path.Combine(ImageFolder, file), new byte[] { 1, 2, 3 });
            // Both constructor dates take the same value, so a caller can age a receipt; the
            // combine test relies on this to decide which receipt is the oldest.
            var date = created ?? DateTime.Now;
            var info = new ReceiptInfo(date, date) { Vendor = vendor, Total = total, Currency = "USD", Status = DocumentStatus.NotReviewed };
            // The callback runs after the defaults are set, so it can override status, currency or
            // any other field before the row is stored.
            set?.Invoke(info);
            // The page's ImageInfo names the file by its name alone, which is why the delete and
            // duplicate tests combine ImageFile with ImageFolder to reach it.
            var receipt = app.Main.DataBase.AddReceipt(info, new[] { new ImageInfo(0, 0, file, string.Empty) });
            // Without this reload the new row would not be listed, and Select or OpenEditor would
            // find index -1 for it.
            app.OnMain(() => List.UpdateTableView());
            return receipt;
        }

        private void Select(params ReceiptInfo[] receipts)
        {
            var grid = Part<NSTableView>(Table, "receiptTable");
            app.OnMain(() =>
            {
                // Maps each receipt to its row in the list's current order; a receipt hidden by
                // the filter or the search gives -1.
                var rows = receipts.Select(r => List.ReceiptList.FindIndex(x => x.Id == r.Id)).ToArray();
                // With extend false the new selection replaces any earlier one instead of adding
                // to it.
                grid.SelectRows(NSIndexSet.FromArray(rows), false);
            });
        }

        /// <summary>A right-click on the receipt table, then a click on the context menu's item with that title.</summary>
        private void ContextMenu(string title)
        {
            var grid = Part<NSTableView>(Table, "receiptTable");
            // Right-clicks the grid and finds the item by title in the menu that comes back; the
            // menu acts on whatever rows were selected beforehand.
            app.OnMain(() => Headless.Click(AppFixture.MenuItem(Headless.RightClick(grid), title)));
        }

        /// <summary>
        /// Sends an action selector straight to the given controller with no sender, as a button
        /// wired to it would, so tests need not find the button.
        /// </summary>
        private void Send(NSObject target, string selector) => app.OnMain(() => NSApplication.SharedApplication.SendAction(new Selector(selector), target, null));

        /// <summary>A double click on the receipt's row opens it in the editor.</summary>
        private NSViewController OpenEditor(ReceiptInfo receipt)
        {
            var grid = Part<NSTableView>(Table, "receiptTable");
            // The row index comes from the list's current order, so the receipt must be listed
            // under the present filter and search.
            app.OnMain(() => Headless.Click(grid, List.ReceiptList.FindIndex(x => x.Id == receipt.Id), doubleClick: true));
            // The edit controller is a child of the main window only once the double click has
            // opened it.
            var edit = app.OnMain(() => app.Main.ChildViewControllers.OfType<EditReceiptViewController>().First());
            // Tests work with the inner editor controller, which holds the fields and answers the
            // action selectors sent to it.
            return Part<NSViewController>(edit, "editorViewController");
        }

        /// <summary>
        /// Ids in the order the list shows them, which is what the sort assertions compare.
        /// </summary>
        private long[] Listed() => app.OnMain(() => List.ReceiptList.Select(r => r.Id).ToArray());

        /// <summary>
        /// Reads from the database rather than the list, and gives null once a receipt has been
        /// deleted or merged away.
        /// </summary>
        private ReceiptInfo Stored(long id) => app.Main.DataBase.Receipts().FirstOrDefault(r => r.Id == id);

        /// <summary>An outlet or part a controller keeps to itself (as its nib or its own code set it).</summary>
        private static T Part<T>(object owner, string name)
        {
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public;
            var type = owner.GetType();
            // Tries a property of that name first and falls back to a field, public or not, looked
            // up on the owner's runtime type.
            return (T)(type.GetProperty(name, flags)?.GetValue(owner) ?? type.GetField(name, flags)?.GetValue(owner));
        }

        [Fact]
        public void Browse_FilterSearchSortByColumn_WidthKeptWhenListComesBack()
        {
            // Zulu is reviewed and alpha is not, so filter choice 2 lists one and not the other;
            // both vendors share the text the search uses below.
            var zulu = Add("BrowseZulu", 1m, r => r.Status = DocumentStatus.Reviewed);
            var alpha = Add("BrowseAlpha", 2m);
            var combo = Part<NSComboBox>(Table, "filterComboBox");
            var search = Part<NSTextField>(Table, "searchTextField");
            var grid = Part<NSTableView>(Table, "receiptTable");
            NSTableColumn VendorColumn() => app.OnMain(() => grid.TableColumns().First(c => c.Identifier == "vendorCol"));
            try
            {
                // Starts from no sort, so the first header click gives ascending vendor order and
                // the second click reverses it, as the two asserts expect.
                app.OnMain(() => List.SortInfo = null);
                app.OnMain(() => Headless.Select(combo, 2));
                Assert.Contains(zulu.Id, Listed());
                Assert.DoesNotContain(alpha.Id, Listed());
                app.OnMain(() => Headless.Select(combo, 0));
                // Choice 0 lists everything again; the lower-case text still matches both vendors,
                // so the search ignores case.
                app.OnMain(() => Headless.TypeText(search, "browse"));
                app.OnMain(() => Headless.ClickHeader(grid, VendorColumn()));
                Assert.Equal(new[] { alpha.Id, zulu.Id }, Listed());
                app.OnMain(() => Headless.ClickHeader(grid, VendorColumn()));
                Assert.Equal(new[] { zulu.Id, alpha.Id }, Listed());

                // The editor's own table loads the layout the first time it appears; after that, the list saves its
                // widths when it goes away and reads them back when it returns.
                Send(OpenEditor(zulu), "closeEditorButtonTapped:");
                // Changed while the list is shown; the second editor round trip must save this
                // width on leaving and restore it on return.
                app.OnMain(() => VendorColumn().Width = 222);
                Send(OpenEditor(zulu), "closeEditorButtonTapped:");
                // The cast lets Assert.Equal compare 222 with the column's nfloat width as
                // doubles.
                Assert.Equal(222, (double)VendorColumn().Width);
            }
            finally
            {
                // Puts the shared list back to no sort and an empty search whether or not an
                // assert failed.
                app.OnMain(() => List.SortInfo = null);
                app.OnMain(() => Headless.TypeText(search, ""));
            }
        }

        [Fact]
        public void Edit_TypedFieldsSavedOnNext_UndoTakesBackLastChange_BackReturns()
        {
            // A fresh tag makes the search list only this test's two receipts.
            var mark = Guid.NewGuid().ToString("N");
            Add("Edit" + mark, 10m);
            Add("Edit" + mark, 20m);
            var search = Part<NSTextField>(Table, "searchTextField");
            app.OnMain(() => Headless.TypeText(search, mark));
            // Snapshot of the two listed receipts in list order; Next from the first is expected
            // to show the second.
            var receipts = app.OnMain(() => List.ReceiptList.ToArray());
            var editor = OpenEditor(receipts[0]);
            var total = Part<NSTextField>(editor, "totalText");
            var vendor = Part<NSComboBox>(editor, "vendorCombo");

            // Three edits in this order, total then vendor then total again; the single undo below
            // takes back only the last one, leaving 42.10.
            app.OnMain(() => Headless.TypeText(total, "42.10"));
            app.OnMain(() => Headless.TypeText(vendor, "EditRenamed" + mark));
            app.OnMain(() => Headless.TypeText(total, "55"));
            Send(editor, "undoButtonTapped:");
            Assert.Equal("42.10", app.OnMain(() => total.StringValue));
            // The invoice radio turns the receipt one off; a click turns the due-date box on.
            app.OnMain(() => Headless.Click(Part<NSButton>(editor, "invoiceButton")));
            app.OnMain(() => Headless.Click(Part<NSButton>(editor, "dueDateEnableCheckbox")));
            // Next stores the shown receipt's edits in the database and moves the editor on to
            // receipts[1].
            Send(editor, "goNextButtonTapped:");
            // Read right after Next and before Back, so it reflects what Next saved.
            var saved = Stored(receipts[0].Id);
            var shown = app.OnMain(() => Part<ReceiptInfo>(editor, "Receipt").Id);
            Send(editor, "goBackButtonTapped:");
            // After Back the first receipt is shown again, with its saved vendor name.
            var back = app.OnMain(() => vendor.StringValue);
            Send(editor, "closeEditorButtonTapped:");
            // Clears the search so later tests see all receipts.
            app.OnMain(() => Headless.TypeText(search, ""));

            Assert.Equal(42.10m, saved.Total);
            Assert.Equal(AccountingDocumentType.Invoice, saved.DocumentType);
            Assert.NotNull(saved.DueDate);
            Assert.Equal("EditRenamed" + mark, saved.Vendor);
            // An edited and saved receipt takes status Exporting rather than staying NotReviewed.
            Assert.Equal(DocumentStatus.Exporting, saved.Status);
            Assert.Equal(receipts[1].Id, shown);
            Assert.Equal("EditRenamed" + mark, back);
        }

        [Fact]
        public void Review_MarkReviewedNotReviewedAndAll()
        {
            var mark = Guid.NewGuid().ToString("N");
            var receipt = Add("Review" + mark, 1m);
            var other = Add("Review" + mark, 1m);
            // The context menu acts on the selected row, so the selection is made first.
            Select(receipt);
            ContextMenu("Mark as Reviewed");
            Assert.Equal(DocumentStatus.Reviewed, Stored(receipt.Id).Status);
            ContextMenu("Mark as Not Reviewed");
            Assert.Equal(DocumentStatus.NotReviewed, Stored(receipt.Id).Status);
            // The editor's review button marks the receipt shown and moves on to the next one not reviewed.
            var search = Part<NSTextField>(Table, "searchTextField");
            app.OnMain(() => Headless.TypeText(search, mark));
            var editor = OpenEditor(receipt);
            Send(editor, "markAsReviedButtonTapped:");
            Assert.Equal(DocumentStatus.Reviewed, Stored(receipt.Id).Status);
            // Two receipts are listed, so reviewing the first moves the editor to the other one.
            Assert.Equal(other.Id, app.OnMain(() => Part<ReceiptInfo>(editor, "Receipt").Id));
            Send(editor, "closeEditorButtonTapped:");
            // Moving on does not review the next receipt; only the one shown changed.
            Assert.NotEqual(DocumentStatus.Reviewed, Stored(other.Id).Status);
            // "All" means every receipt listed: here the two the search leaves.
            ContextMenu("Mark All as Reviewed");
            // The search is cleared only after the menu action, so All covered just the two listed
            // receipts.
            app.OnMain(() => Headless.TypeText(search, ""));
            Assert.Equal(DocumentStatus.Reviewed, Stored(receipt.Id).Status);
            Assert.Equal(DocumentStatus.Reviewed, Stored(other.Id).Status);
        }

        [Fact]
        public void HideVendor_FromEditor_GoneFromPickListButKept()
        {
            var editor = OpenEditor(Add("HideThisVendor", 1m));
            Send(editor, "deleteVendorButtonTapped:");
            // Read before closing, while the editor's combo is still loaded.
            var offered = app.OnMain(() => Part<NSComboBox>(editor, "vendorCombo").Values.Select(v => v.ToString()).ToArray());
            Send(editor, "closeEditorButtonTapped:");

            Assert.DoesNotContain("HideThisVendor", offered);
            // The asserts pin Vendors(true) as leaving out a hidden vendor and Vendors(false) as
            // still returning it.
            Assert.DoesNotContain("HideThisVendor", app.Main.DataBase.Vendors(true).Select(v => v.Value));
            Assert.Contains("HideThisVendor", app.Main.DataBase.Vendors(false).Select(v => v.Value));
        }

        [Fact]
        public void Combine_Confirmed_OldestKeepsSumsOfTotalTaxesAndTip_AllPages_OthersGone()
        {
            // Creation dates one, three and two days back make oldest the receipt that is kept,
            // whatever the selection order.
            var newer = Add("CombineNewer", 5.5m, r => { r.Currency = "CAD"; r.Tax = 0.5m; r.Tax_GST = 0.25m; r.Tax_PST = 0.25m; r.Tip = 1m; }, DateTime.Now.AddDays(-1));
            var oldest = Add("CombineOldest", 10.25m, r => { r.Currency = "CAD"; r.Tax = 1m; r.Tax_GST = 1m; r.Tip = 2m; r.ExportedState = 4; r.Status = DocumentStatus.Reviewed; }, DateTime.Now.AddDays(-3));
            var middle = Add("CombineMiddle", 4m, r => { r.Currency = "CAD"; r.Tax = 0.75m; r.Tax_Other = 0.75m; }, DateTime.Now.AddDays(-2));
            // Selected out of age order on purpose, so the kept receipt cannot come from selection
            // order.
            Select(newer, oldest, middle);
            // From the list's context menu.
            var list = List;
            // This right-click goes to the list controller's own view, not the grid used by
            // ContextMenu.
            app.OnMain(() => Headless.Click(AppFixture.MenuItem(Headless.RightClick(list.View), "Combine")));
            // Read straight after combining, before the editor that opened on the result is
            // closed.
            var kept = Stored(oldest.Id);
            // The result opens in the editor.
            var editor = Part<NSViewController>(app.OnMain(() => app.Main.ChildViewControllers.OfType<EditReceiptViewController>().First()), "editorViewController");
            Assert.Equal(oldest.Id, app.OnMain(() => Part<ReceiptInfo>(editor, "Receipt").Id));
            Send(editor, "closeEditorButtonTapped:");

            Assert.Null(Stored(newer.Id));
            Assert.Null(Stored(middle.Id));
            Assert.Equal("CombineOldest", kept.Vendor);
            // Each amount is the sum over the three: total 10.25+5.5+4 = 19.75, tax 1+0.5+0.75 =
            // 2.25, GST 1+0.25 = 1.25, PST 0.25, other 0.75, tip 2+1 = 3.
            Assert.Equal(new[] { 19.75m, 2.25m, 1.25m, 0.25m, 0.75m, 3m }, new[] { kept.Total, kept.Tax, kept.Tax_GST, kept.Tax_PST, kept.Tax_Other, kept.Tip });
            // The kept receipt's exported state of 4 is cleared to 0 by combining.
            Assert.Equal(0, (int)kept.ExportedState);
            // Reset to not reviewed, then opened in the editor (which marks an unread receipt as being reviewed).
            Assert.NotEqual(DocumentStatus.Reviewed, kept.Status);
            // The three pages, one from each merged receipt, now all belong to the kept id.
            Assert.Equal(3, app.Main.EnumReceiptImages(oldest.Id).Count());
        }

        [Fact]
        public void Duplicate_AddsUnreviewedCopyWithItsOwnImageFile()
        {
            // Exported and reviewed, so the copy's 0 and NotReviewed show both values are reset
            // rather than copied.
            var receipt = Add("DuplicateMe", 7m, r => { r.ExportedState = 1; r.Status = DocumentStatus.Reviewed; });
            Select(receipt);
            Send(List, "duplicateButtonTapped:");
            // The copy may appear only after the action returns, so the database is polled for up
            // to ten seconds.
            Assert.True(Headless.RunUntil(() => app.Main.DataBase.Receipts().Count(r => r.Vendor == "DuplicateMe") == 2, TimeSpan.FromSeconds(10)));

            var copy = app.Main.DataBase.Receipts().Single(r => r.Vendor == "DuplicateMe" && r.Id != receipt.Id);
            var original = app.Main.EnumReceiptImages(receipt.Id).Single().ImageFile;
            var copied = app.Main.EnumReceiptImages(copy.Id).Single().ImageFile;
            Assert.Equal(7m, copy.Total);
            Assert.Equal(DocumentStatus.NotReviewed, copy.Status);
            Assert.Equal(0, (int)copy.ExportedState);
            // The copy has its own page file name but holds the same three bytes that Add wrote.
            Assert.NotEqual(Path.GetFileName(original), Path.GetFileName(copied));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(ImageFolder, copied)));
        }

        [Fact]
        public void Delete_Confirmed_RemovesReceiptAndImageFile_CancelKeepsIt()
        {
            var receipt = Add("DeleteMe", 3m);
            var file = Path.Combine(ImageFolder, app.Main.EnumReceiptImages(receipt.Id).Single().ImageFile);
            Select(receipt);
            // AppKit numbers alert buttons from 1000, so 1001 is the second button; the next alert
            // takes this answer and the receipt and file stay.
            Headless.AlertAnswers.Enqueue(new AlertAnswer(1001));
            Send(List, "deleteButtonTapped:");
            Assert.NotNull(Stored(receipt.Id));
            Assert.True(File.Exists(file));

            Select(receipt);
            // With no answer queued this time, the delete goes through and removes the row, its
            // page file and its list entry.
            Send(List, "deleteButtonTapped:");
            Assert.Null(Stored(receipt.Id));
            Assert.False(File.Exists(file));
            Assert.DoesNotContain(receipt.Id, Listed());
        }

        [Fact]
        public void Filter_EachChoiceListsItsReceipts()
        {
            var mark = Guid.NewGuid().ToString("N");
            // Three receipts in distinct states: reviewed with exported state 4, an exporting
            // invoice, and a fresh NotReviewed one.
            var exported = Add("F" + mark, 1m, r => { r.Status = DocumentStatus.Reviewed; r.ExportedState = 4; });
            var edited = Add("F" + mark, 1m, r => { r.Status = DocumentStatus.Exporting; r.DocumentType = AccountingDocumentType.Invoice; });
            var fresh = Add("F" + mark, 1m);
            // Each filter choice index maps to the receipts it must list: 0 all, 1 and 3 the two
            // not exported, 2 and 4 the exported one, 5 all but the invoice, 6 only the invoice.
            var expected = new Dictionary<int, ReceiptInfo[]>
            {
                [0] = new[] { exported, edited, fresh },
                [1] = new[] { edited, fresh },
                [2] = new[] { exported },
                [3] = new[] { edited, fresh },
                [4] = new[] { exported },
                [5] = new[] { exported, fresh },
                [6] = new[] { edited },
            };
            var combo = Part<NSComboBox>(Table, "filterComboBox");
            try
            {
                foreach (var choice in expected)
                {
                    app.OnMain(() => Headless.Select(combo, choice.Key));
                    // Only this test's tagged receipts are compared, in id order, so other
                    // receipts and the list's sort do not matter.
                    var mine = app.OnMain(() => List.ReceiptList.Where(r => r.Vendor == "F" + mark).Select(r => r.Id).OrderBy(i => i).ToArray());
                    Assert.Equal(choice.Value.Select(r => r.Id).OrderBy(i => i), mine);
                }
            }
            finally
            {
                // Choice 0 lists everything, which the other tests rely on.
                app.OnMain(() => Headless.Select(combo, 0));
            }
        }

        [Fact]
        public void Search_MatchesShownColumnsOnly_InvoiceNumberWithCardNumberHidden()
        {
            // Invoice number and card number are set so each field's text can be searched on its
            // own.
            var receipt = Add("SearchVendor", 12.34m, r => { r.InvoiceNo = "INV-7781"; r.CardNumber = "4455"; });
            var search = Part<NSTextField>(Table, "searchTextField");
            bool Found(string text)
            {
                // Each call replaces the whole search text, so results do not narrow across calls.
                app.OnMain(() => Headless.TypeText(search, text));
                return Listed().Contains(receipt.Id);
            }
            try
            {
                // With the card column hidden, its text must no longer match.
                ShowColumn("cardNumberCol", false);
                // Lower-case text still finds the invoice number, and the total matches in its
                // 12.34 form.
                Assert.True(Found("inv-7781"));
                Assert.True(Found("12.34"));
                Assert.False(Found("4455"));
            }
            finally
            {
                ShowColumn("cardNumberCol", true);
                app.OnMain(() => Headless.TypeText(search, ""));
            }
        }

        /// <summary>Shows or hides a list column in the saved layout and rebuilds the columns, as closing the settings does.</summary>
        private void ShowColumn(string id, bool visible)
        {
            app.OnMain(() =>
            {
                var defaults = NSUserDefaults.StandardUserDefaults;
                // The saved layout is a dictionary of per-column dictionaries keyed by column id,
                // so both levels are copied into mutable ones, edited and written back.
                var columns = new NSMutableDictionary((NSDictionary)defaults.ValueForKey(new NSString("tableColumns")));
                var column = new NSMutableDictionary((NSDictionary)columns.ValueForKey(new NSString(id)));
                // IsVisible is stored as the bool's string form, "True" or "False".
                column.SetValueForKey(new NSString(visible.ToString()), new NSString("IsVisible"));
                columns.SetValueForKey(column, new NSString(id));
                defaults.SetValueForKey(columns, new NSString("tableColumns"));
                // Calls the table controller's private UpdateColumn so the grid picks up the
                // changed defaults at once.
                Table.GetType().GetMethod("UpdateColumn", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(Table, null);
            });
        }
    }
}
