/*
 * Drives the accounting OCR end to end on rendered invoice pages. Page draws a bold vendor heading
 * and text lines into a PNG with the convert tool, and Ocr opens a context for a language and
 * document type, runs it on that image and requires invoice data back. Each test then checks the
 * fields read from the page. Dates are written from Issued in each locale's own format, so the
 * expected DateTime values come from the same value. Facts cover US, Canadian English, Canadian
 * French and Australian layouts; theories check which label wins for due date, invoice number and
 * total.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Enterprise.Tests.Ocr;
using Mivolix.OCR.Accounting;
using Mivolix.OCR.Accounting.Invoice;
using Xunit;
using static Mivolix.OCR.Accounting.CurrencyOcredObject;

namespace Enterprise.Tests.Invoice
{
    public class InvoiceOcrTests
    {
        /// <summary>
        /// Forty days back, so the invoice date and every due date written here (at most 30 days
        /// later) lie before today. Today has no time of day, so it compares equal to the date-only
        /// values read from the page.
        /// </summary>
        private static readonly DateTime Issued = DateTime.Today.AddDays(-40);

        private static string D(DateTime date, string format)
        {
            // Invariant culture keeps the output the same on any test machine: the MMM format
            // always gives an English abbreviated month, and / and - stay as written.
            return date.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An invoice page: the vendor in large bold type, then the lines, drawn with convert.
        /// </summary>
        private static string Page(string vendor, string[] lines)
        {
            string path = Path.Combine(OcrImage.NewFolder(), "invoice.png");
            // The height grows 64 pixels per line plus 180 for the heading and margins, so eight
            // lines give a 1400x692 canvas. The vendor is drawn at 60 points with its baseline at
            // y=100, and body text at 34 points.
            var args = new List<string> { "-size", $"1400x{lines.Length * 64 + 180}", "xc:white", "-fill", "black",
                "-font", "DejaVu-Sans-Bold", "-pointsize", "60", "-annotate", "+60+100", vendor,
                "-font", "DejaVu-Sans", "-pointsize", "34" };
            for (int i = 0; i < lines.Length; i++)
            {
                // Line i gets its baseline at 200+64i, so index 1 sits at y=264. Each % is doubled
                // because -annotate treats % as the start of an escape, so "Sales Tax (8%)" is
                // drawn as written.
                args.AddRange(new[] { "-annotate", $"+60+{200 + i * 64}", lines[i].Replace("%", "%%") });
            }
            args.Add(path);
            // Arguments go through ArgumentList one element each, so texts with spaces, colons or
            // $ reach convert unsplit and no shell is involved.
            var info = new ProcessStartInfo("/usr/bin/convert") { UseShellExecute = false };
            args.ForEach(info.ArgumentList.Add);
            using (var p = Process.Start(info))
            {
                // Waiting makes sure the PNG has been written before its path is handed to the
                // OCR.
                p.WaitForExit();
            }
            return path;
        }

        /// <summary>
        /// The receipt manager's path with the engine stand-in; Commercial lets the page tell
        /// receipt from invoice.
        /// </summary>
        private static InvoiceOcredData Ocr(AccountingOcrLanguage language, AccountingOcrType type, string vendor, params string[] lines)
        {
            // Both directory arguments are OcrImage.EngineDir. The context is disposed after its
            // single DoOcr call, so each page gets a fresh one.
            using (var ctx = AccountingOcrContextFactory.Create(OcrImage.EngineDir, OcrImage.EngineDir, language, type))
            {
                // IsType fails the test when the page is read as any other kind of data, for
                // example a receipt under Commercial, instead of returning a result of the wrong
                // type.
                return Assert.IsType<InvoiceOcredData>(ctx.DoOcr(Page(vendor, lines), new AccountingOcrParameter()));
            }
        }

        private static InvoiceOcredData OcrUS(params string[] lines)
        {
            // Fixed English language, Invoice type and vendor, for tests that vary only the body
            // lines.
            return Ocr(AccountingOcrLanguage.English, AccountingOcrType.Invoice, "Acme Supply Co.", lines);
        }

        private static void AssertAmount(decimal expected, AmountOcredObject actual)
        {
            // Checked first so that a missing field fails as null and not as a
            // NullReferenceException.
            Assert.NotNull(actual);
            Assert.Equal(expected, actual.Amount);
        }

        [Fact]
        public void EnglishUSInvoice()
        {
            // Commercial type means the page itself must be recognised as an invoice before these
            // fields exist.
            var r = Ocr(AccountingOcrLanguage.EN_US, AccountingOcrType.Commercial, "Acme Supply Co.", "INVOICE",
                "Invoice #: INV-10452", "Invoice Date: " + D(Issued, "MM/dd/yyyy"), "Terms: Net 30",
                "Due Date: " + D(Issued.AddDays(30), "MM/dd/yyyy"), "Subtotal    $100.00", "Sales Tax (8%)    $8.00", "Total Due    $108.00");

            Assert.Equal("Acme Supply Co.", r.Vendor.Value);
            Assert.Equal("INV-10452", r.InvoiceNo.Value);
            Assert.Equal(Issued, r.InvoiceDate.DateTime);
            Assert.Equal(Issued.AddDays(30), r.DueDate.DateTime);
            Assert.Equal(30, r.Terms.Int);
            AssertAmount(108.00m, r.Total);
            AssertAmount(100.00m, r.SubTotal);
            AssertAmount(8.00m, r.Tax);
            // The number follows "Invoice #: ", which starts at x=60, so its box starts to the
            // right of the label. Its line has its baseline at 264, and 34-point glyphs rise to
            // about 230, inside 220 to 260.
            Assert.InRange(r.InvoiceNo.Left, 200, 320);
            Assert.InRange(r.InvoiceNo.Top, 220, 260);
        }

        [Fact]
        public void EnglishCanadaInvoice()
        {
            var r = Ocr(AccountingOcrLanguage.EN_CA, AccountingOcrType.Commercial, "Maple Leaf Supplies Ltd.", "INVOICE",
                "Invoice No.: 5521", "Invoice Date: " + D(Issued, "MMM d, yyyy"), "Terms: Net 15",
                "Due Date: " + D(Issued.AddDays(15), "MMM d, yyyy"), "Subtotal    $200.00", "GST 5%:    $10.00", "PST 7%:    $14.00", "Total    $224.00");

            Assert.Equal("Maple Leaf Supplies Ltd.", r.Vendor.Value);
            Assert.Equal("5521", r.InvoiceNo.Value);
            Assert.Equal(Issued, r.InvoiceDate.DateTime);
            Assert.Equal(Issued.AddDays(15), r.DueDate.DateTime);
            Assert.Equal(15, r.Terms.Int);
            AssertAmount(224.00m, r.Total);
            // Tax is the sum of the two tax lines, 10.00 + 14.00 = 24.00, while each line is also
            // kept in its own field. Plain $ amounts must still come out as CAD.
            AssertAmount(24.00m, r.Tax);
            AssertAmount(10.00m, r.Tax_GST);
            AssertAmount(14.00m, r.Tax_PST);
            Assert.Equal(EnumCurrencyType.CAD, r.Currency.CurrencyType);
        }

        [Fact]
        public void FrenchCanadaInvoice()
        {
            // French layout: comma decimals with $ after the amount, year-first dates, and terms
            // written as "Net 30 jours".
            var r = Ocr(AccountingOcrLanguage.FR_CA, AccountingOcrType.Commercial, "Boulangerie Laval Inc.", "FACTURE",
                "No facture : F-2231", "Date de facture : " + D(Issued, "yyyy-MM-dd"), "Conditions de paiement : Net 30 jours",
                "Date d'échéance : " + D(Issued.AddDays(30), "yyyy-MM-dd"), "Sous-total    100,00 $", "TPS (5 %)    5,00 $", "TVQ (9,975 %)    9,98 $", "Total    114,98 $");

            Assert.Equal("Boulangerie Laval Inc.", r.Vendor.Value);
            Assert.Equal("F-2231", r.InvoiceNo.Value);
            Assert.Equal(Issued, r.InvoiceDate.DateTime);
            Assert.Equal(Issued.AddDays(30), r.DueDate.DateTime);
            Assert.Equal(30, r.Terms.Int);
            AssertAmount(114.98m, r.Total);
            // 5.00 TPS + 9.98 TVQ = 14.98, with the TVQ amount stored under Tax_QST.
            AssertAmount(14.98m, r.Tax);
            AssertAmount(5.00m, r.Tax_GST);
            AssertAmount(9.98m, r.Tax_QST);
            Assert.Equal(EnumCurrencyType.CAD, r.Currency.CurrencyType);
        }

        [Fact]
        public void EnglishAustraliaInvoice()
        {
            // "Terms: 14 days" has no "Net", yet Terms must still read 14.
            var r = Ocr(AccountingOcrLanguage.EN_AU, AccountingOcrType.Commercial, "Koala Trading Pty Ltd", "TAX INVOICE",
                "Invoice Number: 7788", "Invoice Date: " + D(Issued, "dd/MM/yyyy"), "Terms: 14 days",
                "Due Date: " + D(Issued.AddDays(14), "dd/MM/yyyy"), "Subtotal    $100.00", "GST    $10.00", "Total Amount Due    $110.00");

            Assert.Equal("Koala Trading Pty Ltd", r.Vendor.Value);
            Assert.Equal("7788", r.InvoiceNo.Value);
            Assert.Equal(Issued, r.InvoiceDate.DateTime);
            Assert.Equal(Issued.AddDays(14), r.DueDate.DateTime);
            Assert.Equal(14, r.Terms.Int);
            AssertAmount(110.00m, r.Total);
            // With a single GST line, the total tax and the GST field both carry 10.00.
            AssertAmount(10.00m, r.Tax);
            AssertAmount(10.00m, r.Tax_GST);
            Assert.Equal(EnumCurrencyType.AUD, r.Currency.CurrencyType);
        }

        /// <summary>
        /// With no due-date label, the due date is the date on the page that is the invoice date
        /// plus the terms; another date is not taken.
        /// </summary>
        [Fact]
        public void DueDateFromTerms()
        {
            // The page has Issued, Issued+3 and Issued+30 and no due-date label. With Terms 30,
            // only Issued+30 matches, so the shipping date is passed over.
            var r = OcrUS("Invoice No: 3301", "Invoice Date: " + D(Issued, "MM/dd/yyyy"), "Terms: Net 30",
                "Shipped " + D(Issued.AddDays(3), "MM/dd/yyyy"), "Pay before " + D(Issued.AddDays(30), "MM/dd/yyyy"), "Total    $50.00");

            Assert.Equal(30, r.Terms.Int);
            Assert.Equal(Issued, r.InvoiceDate.DateTime);
            Assert.Equal(Issued.AddDays(30), r.DueDate.DateTime);
        }

        /// <summary>
        /// The number beside an invoice label, not a customer number or the invoice date; a title
        /// "INVOICE" followed by a number labels it too.
        /// </summary>
        [Theory]
        [InlineData("Customer No: 55512", "Invoice No. 77120", "77120")]
        [InlineData("INVOICE 40817", "Thank you", "40817")]
        [InlineData("Invoice #: A-5531", "Invoice Date: 01/15/2026", "A-5531")]
        public void InvoiceNumberKeywords(string line1, string line2, string number)
        {
            // Each row puts a distracting number beside the answer: a customer number first, no
            // other number, or a date under another invoice label. Every page also gets a total
            // line.
            Assert.Equal(number, OcrUS(line1, line2, "Total    $50.00").InvoiceNo.Value);
        }

        /// <summary>
        /// "Sub Total" is not the total; a "Total" below the subtotal is another line's amount and
        /// the largest amount is used; with no tax line the tax is total less subtotal.
        /// </summary>
        [Theory]
        [InlineData("Sub Total    $500.00", "Sales Tax    $40.00", "Total    $540.00")]
        [InlineData("Subtotal    $500.00", "Total    $540.00", "Thank you")]
        [InlineData("Subtotal    $500.00", "Deposit Total    $100.00", "Please pay    $540.00")]
        public void TotalVersusSubtotal(string line1, string line2, string line3)
        {
            // In every row 540 - 500 = 40. The first row reads the tax line, while the other two
            // have none and must derive it. In the third row, "Deposit Total" (100) has the label
            // but is smaller than the unlabeled 540.
            var r = OcrUS("Invoice No: 3301", line1, line2, line3);

            AssertAmount(540.00m, r.Total);
            AssertAmount(500.00m, r.SubTotal);
            AssertAmount(40.00m, r.Tax);
        }
    }
}
