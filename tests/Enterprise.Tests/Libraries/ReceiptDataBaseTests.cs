/*
 * Tests run ReceiptDataBase against a real SQLite file in a temporary folder. xUnit makes a new
 * instance of the class for each test, so every test gets its own folder. Dispose removes that
 * folder afterwards. Each test builds receipts with NewReceipt and Pages and opens the file
 * through Open, which always runs InitializeDataBase before the constructor. Two tests write the
 * file through a raw SqliteConnection first: one builds a version-1 schema by hand and the other
 * stamps a newer version. This lets them check how InitializeDataBase upgrades or rebuilds a file
 * through its question callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using ReceiptDB;
using ReceiptDB.Model;
using Xunit;

namespace Enterprise.Tests.Libraries
{
    /// <summary>
    /// The receipt database (005) as 007 uses it: one file, opened once, receipts with page images.
    /// </summary>
    public class ReceiptDataBaseTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no hyphens, which gives each test instance
        /// a folder name of its own.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "receiptdb-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The file sits two folders below dir. Open creates no folder first, so tests that use it
        /// rely on InitializeDataBase to create the path.
        /// </summary>
        private string DbPath => Path.Combine(dir, "ReceiptManager", "receipt.db");

        public void Dispose()
        {
            // Pooled connections can keep the database file open after the ReceiptDataBase is
            // disposed. Clearing them first lets the recursive delete remove the file.
            SqliteConnection.ClearAllPools();
            // The delete is recursive, so the nested folder and the database file go with it.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        /// <summary>
        /// Uses a fixed timestamp, so the dates read back can be compared exactly. Every pick-list
        /// value the other tests look up is filled in here.
        /// </summary>
        private static ReceiptInfo NewReceipt(string vendor, decimal total)
        {
            // DateIssued takes only now.Date, so a receipt reads back at midnight of that day.
            var now = new DateTime(2020, 3, 7, 10, 0, 0);
            return new ReceiptInfo(now, now)
            {
                Vendor = vendor, Total = total, DateIssued = now.Date, Currency = "USD",
                Category = "Meals", SubCategory = "Lunch", PaymentMethod = "Card", CardType = "Visa",
                CardNumber = "1234", Status = DocumentStatus.Confirmed, Comments = "first line",
            };
        }

        /// <summary>
        /// The first test reads page numbers 1 and 2 back in the order the files were given. Page
        /// numbering therefore comes from the database, not from the zeros passed here.
        /// </summary>
        private static ImageInfo[] Pages(params string[] files) =>
            files.Select(f => new ImageInfo(0, 0, f, f + ".ocr.png")).ToArray();

        private ReceiptDataBase Open()
        {
            // Initialization must succeed before the constructor opens the file. A fresh file
            // raises no question, so no callback is passed.
            Assert.True(ReceiptDataBase.InitializeDataBase(DbPath));
            return new ReceiptDataBase(DbPath);
        }

        [Fact]
        public void Receipt_AddReadUpdateQueryDelete()
        {
            using (var db = Open())
            {
                // AddReceipt returns the stored receipt. Its Id is what the later image, update
                // and delete calls use.
                var added = db.AddReceipt(NewReceipt("ACME", 12.5m), Pages("a.jpg", "b.jpg"));
                Assert.NotNull(added);
                Assert.Equal(new[] { 1L, 2L }, db.EnumReceiptImages(added.Id).Select(i => i.PageNumber));
                Assert.Equal("b.jpg", db.EnumReceiptImages(added.Id).Last().ImageFile);

                added.Total = 20.25m;
                added.Vendor = "Other Shop";
                // Only the listed columns are written. The read that follows checks that the
                // category, payment and status values from the add are still there.
                Assert.True(db.UpdateReceiptInfo(added, new[] { "Total", "Vendor" }));
                var read = db.Receipts().Single();
                // Comparing one tuple checks seven fields in a single assertion and reports them
                // all together when it fails.
                Assert.Equal((20.25m, "Other Shop", "Meals", "Lunch", "Card", "Visa", DocumentStatus.Confirmed),
                    (read.Total, read.Vendor, read.Category, read.SubCategory, read.PaymentMethod, read.CardType, read.Status));
                Assert.Equal(new DateTime(2020, 3, 7), read.DateIssued);

                // Deleting the receipt also removes its image rows, so enumerating by the old Id
                // gives an empty result.
                db.DeleteReceipt(added.Id);
                Assert.Empty(db.Receipts());
                Assert.Empty(db.EnumReceiptImages(added.Id));
            }
            // Opening the existing file again is accepted as the current version.
            Assert.Equal(ReceiptDataBase.InitizaliseError.NoError, ReceiptDataBase.CheckDataBaseVersion(DbPath));
        }

        [Fact]
        public void PickLists_FilledByAddReceipt_HiddenByUpdateVisible()
        {
            using (var db = Open())
            {
                // Adding a receipt puts its vendor, card type and category/subcategory into the
                // pick lists without any separate call.
                db.AddReceipt(NewReceipt("ACME", 1m), Pages("a.jpg"));
                Assert.Contains("ACME", db.Vendors().Select(v => v.Value));
                Assert.Contains("Visa", db.CardTypes().Select(v => v.Value));
                Assert.Contains("Lunch", db.SubCategories("Meals").Select(v => v.Value));
                // A lookup without create adds no subcategory.
                Assert.Equal(0, db.CategoryValuesId("Meals", "Dinner", false));
                // Passing false here lists hidden values too, so Dinner's absence shows that the
                // lookup without create did not add it.
                Assert.DoesNotContain("Dinner", db.SubCategories("Meals", false).Select(v => v.Value));

                // UpdateVisible takes the pick-list entry as it was read back and reports success
                // as true.
                Assert.True(db.UpdateVisible(db.Vendors().Single(v => v.Value == "ACME"), false));
                Assert.True(db.UpdateVisible(db.Categories().Single(v => v.Value == "Meals"), false));
                // Vendors(true) leaves hidden values out, while Vendors(false) still returns them,
                // so hiding keeps the row.
                Assert.DoesNotContain("ACME", db.Vendors(true).Select(v => v.Value));
                Assert.Contains("ACME", db.Vendors(false).Select(v => v.Value));
                Assert.DoesNotContain("Meals", db.Categories(true).Select(v => v.Value));

                // Using a hidden value again shows it again.
                db.AddReceipt(NewReceipt("ACME", 2m), Pages("b.jpg"));
                // The second AddReceipt uses the same vendor and category, and both are visible
                // again afterwards.
                Assert.Contains("ACME", db.Vendors(true).Select(v => v.Value));
                Assert.Contains("Meals", db.Categories(true).Select(v => v.Value));
            }
        }

        [Fact]
        public void CombineReceipt_MovesPagesAndDeletesTheOthers()
        {
            using (var db = Open())
            {
                var target = db.AddReceipt(NewReceipt("ACME", 1m), Pages("a.jpg"));
                var other = db.AddReceipt(NewReceipt("ACME", 2m), Pages("b.jpg", "c.jpg"));
                // The new total is only set in memory. After the merge the stored receipt has 3,
                // so CombineReceipt also saves the target's fields.
                target.Total = 3m;

                Assert.True(db.CombineReceipt(target, new List<ReceiptInfo> { other }));

                var left = db.Receipts().Single();
                Assert.Equal((target.Id, 3m), (left.Id, left.Total));
                // The other receipt's pages come after the target's, in their own order. They are
                // renumbered from 1 to 3 under the target Id.
                Assert.Equal(new[] { "a.jpg", "b.jpg", "c.jpg" }, db.EnumReceiptImages(target.Id).Select(i => i.ImageFile));
                Assert.Equal(new[] { 1L, 2L, 3L }, db.EnumReceiptImages(target.Id).Select(i => i.PageNumber));
            }
        }

        [Fact]
        public void InitializeDataBase_UpgradesVersion1File()
        {
            // The raw connection does not create missing folders, so the path is made here before
            // opening.
            Directory.CreateDirectory(Path.GetDirectoryName(DbPath));
            // Turning pooling off closes the file on dispose, before InitializeDataBase opens it.
            using (var con = new SqliteConnection($"Data Source={DbPath};Pooling=False"))
            {
                con.Open();
                var cmd = con.CreateCommand();
                // Builds a version-1 file by hand. The Id 0 rows with a NULL value are what the
                // DEFAULT 0 foreign ids point at. Total is text, PaymentMethod is an integer code,
                // and user_version marks the file as version 1.
                cmd.CommandText = string.Join(";",
                    "CREATE TABLE Vendor (Id INTEGER PRIMARY KEY, Value TEXT UNIQUE, IsPreset INTEGER DEFAULT 0, IsVisible INTEGER DEFAULT 1)",
                    "CREATE TABLE Currency (Id INTEGER PRIMARY KEY, Value TEXT UNIQUE, IsPreset INTEGER DEFAULT 0, IsVisible INTEGER DEFAULT 1)",
                    "CREATE TABLE CardType (Id INTEGER PRIMARY KEY, Value TEXT UNIQUE, IsPreset INTEGER DEFAULT 0, IsVisible INTEGER DEFAULT 1)",
                    "CREATE TABLE CardNumber (Id INTEGER PRIMARY KEY, Value TEXT UNIQUE, IsPreset INTEGER DEFAULT 0, IsVisible INTEGER DEFAULT 1)",
                    "CREATE TABLE Category (Id INTEGER PRIMARY KEY, ParentId INTEGER DEFAULT 0, Value TEXT, IsPreset INTEGER DEFAULT 0, IsVisible INTEGER DEFAULT 1)",
                    "CREATE TABLE Image (Id INTEGER PRIMARY KEY, ReceiptId INTEGER DEFAULT 0, PageNumber INTEGER DEFAULT 1, RotateType INT DEFAULT 0, ImageFile TEXT NOT NULL, OCRTargetFile TEXT)",
                    "CREATE TABLE Tel (Id INTEGER PRIMARY KEY, VendorId INTEGER DEFAULT 0, Value TEXT, IsPreset INTEGER DEFAULT 0, IsVisible INTEGER DEFAULT 1)",
                    "CREATE TABLE URL (Id INTEGER PRIMARY KEY, VendorId INTEGER DEFAULT 0, Value TEXT, IsPreset INTEGER DEFAULT 0, IsVisible INTEGER DEFAULT 1)",
                    "CREATE TABLE Receipt (Id INTEGER PRIMARY KEY, Status INT DEFAULT 0, UploadStatus INT DEFAULT 0, ReceiptDate DATETIME DEFAULT NULL, ReceiptDateRect TEXT, " +
                    "VendorId INTEGER DEFAULT 0, VendorRect TEXT, VendorTelId INTEGER DEFAULT 0, VendorTelRect TEXT, VendorURLId INTEGER DEFAULT 0, VendorURLRect TEXT, " +
                    "CurrencyId INTEGER DEFAULT 0, CategoryId INTEGER DEFAULT 0, Total TEXT, TotalRect TEXT, Tax TEXT, TaxRect TEXT, Tip TEXT, TaxType INT DEFAULT 0, " +
                    "ExpenseType INT DEFAULT 0, PaymentMethod INT DEFAULT 0, CardTypeId INTEGER DEFAULT 0, CardTypeRect TEXT, CardNumberId INTEGER DEFAULT 0, " +
                    "CardNumberRect TEXT, CreatedDate DATETIME NOT NULL, ModifiedDate DATETIME NOT NULL, Comments TEXT)",
                    "INSERT INTO Vendor (Id, Value, IsPreset) VALUES (0, NULL, 1), (1, 'OldShop', 0)",
                    "INSERT INTO Currency (Id, Value, IsPreset) VALUES (0, NULL, 1), (1, 'USD', 1), (2, 'CAD', 1)",
                    "INSERT INTO CardType (Id, Value, IsPreset) VALUES (0, NULL, 1)",
                    "INSERT INTO CardNumber (Id, Value, IsPreset) VALUES (0, NULL, 1)",
                    "INSERT INTO Category (Id, ParentId, Value, IsPreset) VALUES (0, 0, NULL, 1)",
                    "INSERT INTO Tel (Id, VendorId, Value, IsPreset) VALUES (0, 0, NULL, 1)",
                    "INSERT INTO URL (Id, VendorId, Value, IsPreset) VALUES (0, 0, NULL, 1)",
                    "INSERT INTO Receipt (Id, Status, ReceiptDate, VendorId, CurrencyId, Total, TaxType, PaymentMethod, CreatedDate, ModifiedDate) " +
                    "VALUES (1, 2, '2019-05-06 00:00:00', 1, 1, '9.99', 5, 0, '2019-05-06 00:00:00', '2019-05-06 00:00:00')",
                    "PRAGMA user_version = 1");
                // One call runs all the statements, which are joined with semicolons.
                cmd.ExecuteNonQuery();
            }
            // Collects every question InitializeDataBase asks, so the test can check which ones
            // came up.
            var asked = new List<ReceiptDataBase.InitizaliseError>();

            // The callback answers yes to each question, which allows the upgrade.
            Assert.True(ReceiptDataBase.InitializeDataBase(DbPath, e => { asked.Add(e); return true; }));

            // An old file raises exactly one question, Exist_OldVersion.
            Assert.Equal(new[] { ReceiptDataBase.InitizaliseError.Exist_OldVersion }, asked);
            using (var db = new ReceiptDataBase(DbPath))
            {
                var r = db.Receipts().Single();
                // Checks the converted values. Vendor id 1 reads as OldShop, the text '9.99' as
                // 9.99, payment code 0 as "Cash", TaxType 5 as TaxCategory 5 and Status 2 as
                // Confirmed.
                Assert.Equal(("OldShop", 9.99m, "Cash", 5, DocumentStatus.Confirmed, new DateTime(2019, 5, 6)),
                    (r.Vendor, r.Total, r.PaymentMethod, r.TaxCategory, r.Status, r.DateIssued.Value));
                // The old Currency table held only USD and CAD, so AUD must have been added during
                // the upgrade.
                Assert.Contains("AUD", db.Currencies().Select(c => c.Value));
                Assert.Equal(ReceiptDataBase.CurrentDBVersion, db.Version);
            }
        }

        [Fact]
        public void InitializeDataBase_RebuildsFileOfNewerVersion_WhenAllowed()
        {
            using (var db = Open())
            {
                // This receipt exists only to show that the rebuild discards the old contents.
                db.AddReceipt(NewReceipt("ACME", 1m), Pages("a.jpg"));
            }
            using (var con = new SqliteConnection($"Data Source={DbPath};Pooling=False"))
            {
                con.Open();
                var cmd = con.CreateCommand();
                // The test depends on 6 being above CurrentDBVersion, which makes the file look
                // newer than the code.
                cmd.CommandText = "PRAGMA user_version = 6";
                cmd.ExecuteNonQuery();
            }
            // With every question refused, initialization reports failure.
            Assert.False(ReceiptDataBase.InitializeDataBase(DbPath, e => false));

            // Only the newer-version question is accepted. Success means the file is rebuilt.
            Assert.True(ReceiptDataBase.InitializeDataBase(DbPath, e => e == ReceiptDataBase.InitizaliseError.Exist_NewVersion));

            Assert.Equal(ReceiptDataBase.InitizaliseError.NoError, ReceiptDataBase.CheckDataBaseVersion(DbPath));
            using (var db = new ReceiptDataBase(DbPath))
            {
                Assert.Empty(db.Receipts());
                // The rebuilt file accepts new receipts.
                Assert.NotNull(db.AddReceipt(NewReceipt("New", 2m), Pages("b.jpg")));
            }
        }

        [Fact]
        public void UpdateReceiptInfo_AccountListedFirst_ClearsCardNotAccount()
        {
            using (var db = Open())
            {
                var r = db.AddReceipt(NewReceipt("ACME", 1m), Pages("a.jpg"));
                // The receipt still carries Visa and 1234 from NewReceipt in memory when the
                // account is set.
                r.PaymentAccount = "Checking";

                // The order of the names matters: PaymentAccount is listed before the card fields.
                db.UpdateReceiptInfo(r, new[] { "PaymentAccount", "CardType", "CardNumber" });

                var read = db.ReceiptInfoAtId(r.Id);
                Assert.Equal("Checking", read.PaymentAccount);
                // The card values come back empty even though the in-memory receipt still has
                // them, while the account stays.
                Assert.True(string.IsNullOrEmpty(read.CardType) && string.IsNullOrEmpty(read.CardNumber));
            }
        }
    }
}
