/*
 * Tests receipt recognition at two depths. Ocr passes text lines to OcrImage.Make and runs the
 * full context on the resulting image: factory, a half-size resizer swapped in, and automatic
 * rotation. It then checks the vendor, date, amounts, taxes, currency, card and payment method.
 * Analyze skips the image entirely, giving a language's analyzer raw text and an empty character
 * list, so those tests check only the parsing of amounts, taxes, dates and payment.
 * ReceiptOrInvoice feeds characters straight to AccountingTypeOcrAnalyzer to check how a page is
 * classified.
 */
using System;
using System.Diagnostics;
using System.IO;
using Mivolix.OCR.Accounting;
using Mivolix.OCR.Accounting.Receipt;
using Mivolix.OCR.Intermediate;
using Mivolix.OCR.Parameter;
using Xunit;
using static Mivolix.OCR.Accounting.CurrencyOcredObject;
using static Mivolix.OCR.Accounting.Receipt.PaymentMethodOcredObject;

namespace Enterprise.Tests.Ocr
{
    public class ReceiptOcrTests
    {
        /// <summary>
        /// Halves the page with convert, as the receipt manager's resizer does with Core Image.
        /// </summary>
        private class HalfSizeResizer : IImageResizer
        {
            /// <summary>
            /// Scale and the 50% passed to convert describe the same shrink. Changing one without
            /// the other would make them disagree.
            /// </summary>
            public double Scale => 0.5;

            public void ResizeImage(string srcPath, out string destPath, OcrParameter parameter)
            {
                // The output always goes to half.png beside the source. Each Ocr call makes a new
                // folder, so runs don't overwrite each other's file.
                destPath = Path.Combine(Path.GetDirectoryName(srcPath), "half.png");
                // Arguments are passed as a list, so paths are not split or quoted by a shell.
                using (var p = Process.Start("/usr/bin/convert", new[] { srcPath, "-resize", "50%", destPath }))
                {
                    // Waiting ensures the resized file is complete before DoOcr reads it.
                    p.WaitForExit();
                }
            }
        }

        /// <summary>
        /// The receipt manager's path: the factory, its resizer, the rotation it passes, and Commercial
        /// (receipt or invoice, told by the page).
        /// </summary>
        private static ReceiptOcredData Ocr(AccountingOcrLanguage language, params string[] lines)
        {
            string image = OcrImage.Make(OcrImage.NewFolder(), lines);
            // The context is disposed when the helper returns, after the result has been taken.
            // Commercial leaves the choice between receipt and invoice to the page itself.
            using (var ctx = AccountingOcrContextFactory.Create(OcrImage.EngineDir, OcrImage.EngineDir, language, AccountingOcrType.Commercial))
            {
                // The resizer must be set before DoOcr for it to be used.
                ctx.ReceiptImageResizer = new HalfSizeResizer();
                var result = ctx.DoOcr(image, new AccountingOcrParameter() { Angle = RotationAngle.RotationAuto });
                // IsType fails the test unless the page produced receipt data, and returns the
                // result already cast.
                return Assert.IsType<ReceiptOcredData>(result);
            }
        }

        /// <summary>
        /// The receipt analysis for a language over text as the engine would read it.
        /// </summary>
        private static ReceiptOcredData Analyze(AccountingOcrLanguage language, string text)
        {
            // The empty character list means these analyses have no positions, so only values are
            // checked, never rectangles.
            return ReceiptOcrContextFactory.MakeReceiptOcrAnalyzer(language).AnalyzeMethod(new ChrInfoList(), text);
        }

        private static void AssertAmount(decimal expected, AmountOcredObject actual)
        {
            // Checking for null first makes a missing amount fail as an assertion instead of a
            // NullReferenceException.
            Assert.NotNull(actual);
            Assert.Equal(expected, actual.Amount);
        }

        [Fact]
        public void EnglishUSReceipt()
        {
            var r = Ocr(AccountingOcrLanguage.EN_US, "WALMART", "Tel 555-123-4567", "03/15/2019 10:42",
                "Subtotal 10.00", "Sales Tax 0.80", "Total 10.80", "VISA 10.80", "Card XXXX XXXX XXXX 1234");

            Assert.Equal("WALMART", r.Vendor.Value);
            // The phone number comes back as digits only; "Tel" and the hyphens are dropped.
            Assert.Equal("5551234567", r.TelNo.Value);
            // The time on the date line is dropped, leaving midnight of that day.
            Assert.Equal(new DateTime(2019, 3, 15), r.ReceiptDate.DateTime);
            AssertAmount(10.80m, r.Total);
            AssertAmount(0.80m, r.Tax);
            Assert.Equal("VISA", r.CardType.CardName);
            Assert.Equal("1234", r.CardNumber.Value);
            Assert.Equal(EnumPaymentMethod.Card, r.PaymentMethod.PaymentMethod);
            // The position ranges leave room for small differences in how the page is drawn and
            // read.
            Assert.InRange(r.Total.Left, 100, 150);
            Assert.InRange(r.Total.Width, 90, 140);
        }

        [Fact]
        public void EnglishCanadaReceipt()
        {
            var r = Ocr(AccountingOcrLanguage.EN_CA, "TIM HORTONS", "Mar 15, 2019 10:42", "Subtotal 20.00",
                "GST 5% 1.00", "PST 7% 1.40", "Total 22.40", "MASTERCARD 22.40", "Card XXXX XXXX XXXX 5678");

            Assert.Equal("TIM HORTONS", r.Vendor.Value);
            Assert.Equal(new DateTime(2019, 3, 15), r.ReceiptDate.DateTime);
            AssertAmount(22.40m, r.Total);
            // Tax is the sum of the parts: GST 1.00 plus PST 1.40 gives 2.40. The percentage on
            // each line is not taken as an amount.
            AssertAmount(2.40m, r.Tax);
            AssertAmount(1.00m, r.Tax_GST);
            AssertAmount(1.40m, r.Tax_PST);
            Assert.Null(r.Tax_HST);
            // CAD comes from the language, because the page shows no currency sign.
            Assert.Equal(EnumCurrencyType.CAD, r.Currency.CurrencyType);
            Assert.Equal("MASTERCARD", r.CardType.CardName);
            Assert.Equal("5678", r.CardNumber.Value);
            Assert.Equal(EnumPaymentMethod.Card, r.PaymentMethod.PaymentMethod);
        }

        [Fact]
        public void FrenchCanadaReceipt()
        {
            // French labels: TPS is read as GST and TVQ as QST, and the day comes first in the
            // date.
            var r = Ocr(AccountingOcrLanguage.FR_CA, "PHARMAPRIX", "15/03/2019 10:42", "Sous-total 20.00",
                "TPS 1.00", "TVQ 1.99", "Total 22.99", "VISA 22.99", "Carte XXXX XXXX XXXX 4321");

            Assert.Equal("PHARMAPRIX", r.Vendor.Value);
            Assert.Equal(new DateTime(2019, 3, 15), r.ReceiptDate.DateTime);
            AssertAmount(22.99m, r.Total);
            // Tax is TPS 1.00 plus TVQ 1.99, which gives 2.99.
            AssertAmount(2.99m, r.Tax);
            AssertAmount(1.00m, r.Tax_GST);
            AssertAmount(1.99m, r.Tax_QST);
            Assert.Equal("VISA", r.CardType.CardName);
            Assert.Equal("4321", r.CardNumber.Value);
            Assert.Equal(EnumPaymentMethod.Card, r.PaymentMethod.PaymentMethod);
        }

        [Fact]
        public void EnglishAustraliaReceipt()
        {
            // The "Total includes GST" line also starts with Total, yet it supplies only the GST.
            // The total stays 22.00.
            var r = Ocr(AccountingOcrLanguage.EN_AU, "WOOLWORTHS", "15/03/2019 10:42", "Total 22.00",
                "Total includes GST 2.00", "VISA 22.00", "Card XXXX XXXX XXXX 9876");

            Assert.Equal("WOOLWORTHS", r.Vendor.Value);
            Assert.Equal(new DateTime(2019, 3, 15), r.ReceiptDate.DateTime);
            AssertAmount(22.00m, r.Total);
            AssertAmount(2.00m, r.Tax);
            AssertAmount(2.00m, r.Tax_GST);
            Assert.Equal(EnumCurrencyType.AUD, r.Currency.CurrencyType);
            Assert.Equal("VISA", r.CardType.CardName);
            Assert.Equal("9876", r.CardNumber.Value);
            Assert.Equal(EnumPaymentMethod.Card, r.PaymentMethod.PaymentMethod);
        }

        /// <summary>
        /// Letters read for digits and a decimal comma still give the amount.
        /// </summary>
        [Theory]
        [InlineData("Total 1O.8O\n", 10.80)]
        [InlineData("TOTAL $ 12,50\n", 12.50)]
        public void AmountPatterns(string text, double total)
        {
            // Attribute arguments cannot be decimal, so totals arrive as double and are cast. The
            // first row reads the letter O as zero; the second reads the comma as the decimal
            // point.
            AssertAmount((decimal)total, Analyze(AccountingOcrLanguage.English, "STORE\n" + text).Total);
        }

        /// <summary>
        /// A credit line with fewer than four digits gives no card number.
        /// </summary>
        [Fact]
        public void CreditAmountIsNoCardNumber()
        {
            // The VISA line sets the card payment method. "Credit 12.50" has no four-digit group,
            // so no card number is read.
            var r = Analyze(AccountingOcrLanguage.English, "STORE\nTotal 12.50\nVISA 12.50\nCredit 12.50\n");

            Assert.Equal(EnumPaymentMethod.Card, r.PaymentMethod.PaymentMethod);
            Assert.Null(r.CardNumber);
        }

        /// <summary>
        /// Change and the cash handed over are not the total; paid in cash.
        /// </summary>
        [Fact]
        public void ChangeIsNotTotal()
        {
            // Cash 20.00 is the largest amount, yet the total stays 10.80. Change 9.20 is 20.00
            // minus 10.80.
            var r = Analyze(AccountingOcrLanguage.English, "STORE\nSubtotal 10.00\nTax 0.80\nTotal 10.80\nCash 20.00\nChange 9.20\n");

            AssertAmount(10.80m, r.Total);
            AssertAmount(9.20m, r.Change);
            Assert.Equal(EnumPaymentMethod.Cash, r.PaymentMethod.PaymentMethod);
        }

        /// <summary>
        /// Taxable amounts and registration numbers are not taxes; HST is Canada's one-line tax.
        /// </summary>
        [Theory]
        [InlineData(AccountingOcrLanguage.English, "Taxable 10.00\nTax 0.80\n", 0.80)]
        [InlineData(AccountingOcrLanguage.CanadianEnglish, "GST# 123456789 RT0001\nHST 13% 1.30\n", 1.30)]
        public void TaxKeywords(AccountingOcrLanguage language, string taxLines, double tax)
        {
            // Every row uses the same total line. Only the tax lines differ: a Taxable amount and
            // a GST registration number must both be skipped.
            var r = Analyze(language, "STORE\nSubtotal 10.00\n" + taxLines + "Total 11.30\n");

            AssertAmount((decimal)tax, r.Tax);
            // Only the Canadian row has HST; its single line fills both Tax and Tax_HST and leaves
            // GST empty.
            if (language == AccountingOcrLanguage.CanadianEnglish)
            {
                AssertAmount((decimal)tax, r.Tax_HST);
                Assert.Null(r.Tax_GST);
            }
        }

        /// <summary>
        /// Two Canadian tax parts of the same amount both count.
        /// </summary>
        [Fact]
        public void CanadianTaxPartsOfTheSameAmount()
        {
            var r = Analyze(AccountingOcrLanguage.CanadianEnglish, "STORE\nSubtotal 20.00\nGST 5% 1.00\nPST 5% 1.00\nTotal 22.00\n");

            // The two 1.00 lines are both kept, not merged as duplicates, so Tax is 2.00.
            AssertAmount(2.00m, r.Tax);
            AssertAmount(1.00m, r.Tax_GST);
            AssertAmount(1.00m, r.Tax_PST);
        }

        /// <summary>
        /// A receipt scanned on the day it was printed keeps that day.
        /// </summary>
        [Fact]
        public void DateOfToday()
        {
            // The invariant culture keeps the slashes and digit order fixed whatever the machine's
            // culture is.
            var line = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            var r = Analyze(AccountingOcrLanguage.English, "STORE\n" + line + "\nTotal 10.80\n");

            Assert.Equal(DateTime.Today, r.ReceiptDate.DateTime);
        }

        /// <summary>
        /// Dates in the formats receipts print; one in the future is never the receipt date.
        /// </summary>
        [Theory]
        [InlineData("03/15/2019 10:42")]
        [InlineData("Mar 15, 2019")]
        [InlineData("August 15, 2019", 8)]
        [InlineData("2019-03-15 Next visit 04/15/2099")]
        public void DatePatterns(string line, int month = 3)
        {
            // Month defaults to 3 and only the August row passes 8. In the last row the date in
            // 2099 lies in the future and is skipped, so the 2019-03-15 date is used.
            var r = Analyze(AccountingOcrLanguage.English, "STORE\n" + line + "\nTotal 10.80\n");

            Assert.Equal(new DateTime(2019, month, 15), r.ReceiptDate.DateTime);
        }

        /// <summary>
        /// An invoice-only label, or two invoice words, make the page an invoice.
        /// </summary>
        [Theory]
        [InlineData("STORE\nTotal 10.80\nVISA 10.80", AccountingOcrType.Receipt)]
        [InlineData("ACME LTD\nTerms\nTotal 10.80", AccountingOcrType.Receipt)]
        [InlineData("ACME LTD\nInvoice No. 1234\nTotal 10.80", AccountingOcrType.Invoice)]
        [InlineData("ACME LTD\nBill To\nDue Date 04/15/2019", AccountingOcrType.Invoice)]
        public void ReceiptOrInvoice(string text, AccountingOcrType expected)
        {
            // The classifier reads a character list, so the text is split into one entry per
            // character, newlines included.
            var chars = new ChrInfoList();
            foreach (char c in text)
            {
                chars.Add(new chrinfo(c.ToString()));
            }
            var data = new IntermediateOcredData() { ChrInfoList = chars };

            // "Terms" alone is one invoice word and stays a receipt. "Invoice No." is an
            // invoice-only label. "Bill To" together with "Due Date" gives two invoice words.
            Assert.Equal(expected, new AccountingTypeOcrAnalyzer().DoAnalyze(data));
        }
    }
}
