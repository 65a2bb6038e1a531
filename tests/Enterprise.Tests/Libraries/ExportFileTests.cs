/*
 * Writes receipts to QIF and TXF files in a per-test temporary folder and compares the files line
 * by line, then reads QIF category and account lists back with QifReader. TaxCategoryUtility,
 * built from the CategoryInformation.txt copied beside the tests, gives the tax category ids the
 * TXF writer takes. One test checks every row of that file. Receipt builds the same dated receipt
 * with a two-line comment each time, so only the amount and tax category vary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using QifUtility;
using ReceiptDB.Model;
using TfxUtility;
using Xunit;

namespace Enterprise.Tests.Libraries
{
    /// <summary>
    /// QIF (002) and TurboTax TXF (003) files written from receipts, and QIF lists read back.
    /// </summary>
    public class ExportFileTests : IDisposable
    {
        private static readonly string CategoryFile = Path.Combine(AppContext.BaseDirectory, "Data", "Libraries", "CategoryInformation.txt");
        /// <summary>
        /// Each test instance gets its own folder, and Dispose removes it with everything written
        /// inside.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("exports-").FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static ReceiptInfo Receipt(decimal total, int taxCategory = 0)
        {
            var d = new DateTime(2020, 3, 7);
            return new ReceiptInfo(d, d)
            {
                DateIssued = d, Total = total, Vendor = "ACME", Category = "Meals/Food", SubCategory = "Lunch",
                Comments = "changed" + Environment.NewLine + "second line", TaxCategory = taxCategory,
            };
        }

        [Fact]
        public void Qif_WritesReceiptsUnderAccount_AndReadsAccountsAndCategoriesBack()
        {
            var path = Path.Combine(dir, "out.qif");
            new QifWriter().Write(path, new[] { Receipt(12.5m), Receipt(-3m) }, true, "Wallet", "Cash");

            // The account header comes from the last two arguments, then one block follows per
            // receipt. Amounts are negated and given two decimals (12.5 gives -12.50, -3 gives
            // 3.00), and the date has no leading zeros. The / in the category becomes _ before
            // :Lunch, and only the first comment line is kept.
            Assert.Equal(new[] { "!Account", "NWallet", "TCash", "^", "!Type:Cash",
                "D3/7/2020", "T-12.50", "PACME", "Mchanged", "LMeals_Food:Lunch", "^",
                "D3/7/2020", "T3.00", "PACME", "Mchanged", "LMeals_Food:Lunch", "^" }, File.ReadAllLines(path));

            // Appends a category list (Office, then Meals) and an auto-switch account list after
            // the written transactions.
            File.AppendAllLines(path, new[] { "!Type:Cat", "NOffice", "D", "^", "NMeals", "^",
                "!Option:AutoSwitch", "!Account", "NVisa", "TCCard", "^", "NSavings", "TBank", "^", "!Clear:AutoSwitch" });
            new QifReader().Read(path, out List<string> categories, out List<Tuple<string, string>> accounts);

            // Both lists come back sorted by name. The Wallet account from the written header
            // counts alongside those in the auto-switch block, while the transaction category
            // Meals_Food is not a list entry.
            Assert.Equal(new[] { "Meals", "Office" }, categories);
            Assert.Equal(new[] { ("Savings", "Bank"), ("Visa", "CCard"), ("Wallet", "Cash") }, accounts.Select(a => (a.Item1, a.Item2)));
        }

        [Fact]
        public void Txf_WritesDetailAndSummaryWithTheCategoryNumber()
        {
            var categories = new TaxCategoryUtility(CategoryFile);
            var supplies = categories.GetID("Schedule C", "Supplies");
            var path = Path.Combine(dir, "out.txf");

            new TurboTaxWrite(CategoryFile).Write(path, new[] { Receipt(12.5m, supplies) });

            var lines = File.ReadAllLines(path);
            // A four-line header dated with today's date in M/d/yyyy.
            Assert.Equal(new[] { "V042", "AMivolixScanSmart", "D" + DateTime.Now.ToString("M/d/yyyy", CultureInfo.InvariantCulture), "^" }, lines.Take(4));
            // The same negated amount appears in a detail record and a summary record. The
            // detail's X line repeats the date and the unsigned total.
            Assert.Equal(new[] { "TD", "N301", "C1", "L1", "$-12.50", "X3/7/2020 MivolixScanSmart Receipt $12.50    detail", "^",
                "TS", "N301", "C1", "L1", "$-12.50", "^" }, lines.Skip(4));
        }

        [Fact]
        public void CategoryInformation_EveryLineGivesAPopupItemAndATxfNumber()
        {
            var categories = new TaxCategoryUtility(CategoryFile);
            // Fields are split on ^: columns 0 and 1 are schedule and category, and column 3 is
            // the id.
            var rows = File.ReadAllLines(CategoryFile).Select(l => l.Split('^')).ToList();

            Assert.Contains("Schedule C", categories.GetAllSchadule());
            // Every id appears once, so an id leads back to a single row.
            Assert.Equal(rows.Count, rows.Select(r => r[3]).Distinct().Count());
            foreach (var r in rows)
            {
                // The popup joins schedule and category with '-' and splits its title on it again.
                Assert.DoesNotContain('-', r[0] + r[1]);
                var id = int.Parse(r[3]);
                Assert.True(id >= 100, r[3]);
                Assert.Equal(id, categories.GetID(r[0], r[1]));
                Assert.Matches("^[0-9]{3}$", categories.GetNumberFromID(id));
            }
        }

        [Fact]
        public void QifAndTxf_WriteAmountsWithAPoint_WhateverTheCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // fr-FR writes decimals with a comma, so the assertions show whether the writers
            // format amounts independently of the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                new QifWriter().Write(Path.Combine(dir, "fr.qif"), new[] { Receipt(1234.5m) }, false, "", "");
                new TurboTaxWrite(CategoryFile).Write(Path.Combine(dir, "fr.txf"), new[] { Receipt(1234.5m, 301) });
            }
            finally
            {
                // Restored in finally, so a failing write does not leave fr-FR set for later tests
                // on this thread.
                CultureInfo.CurrentCulture = culture;
            }
            // QIF groups thousands with a comma (1,234.50) while TXF writes 1234.50 plain; both
            // are negated.
            Assert.Contains("T-1,234.50", File.ReadAllLines(Path.Combine(dir, "fr.qif")));
            Assert.Contains("$-1234.50", File.ReadAllLines(Path.Combine(dir, "fr.txf")));
        }
    }
}
