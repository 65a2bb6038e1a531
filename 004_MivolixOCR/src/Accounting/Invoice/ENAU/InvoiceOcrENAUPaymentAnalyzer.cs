/*
 * Reads Australian totals and taxes by extending the EN payment analyzer with extra total keywords
 * and ignore phrases, each placed ahead of the inherited list. The constructor fills
 * ElementAnalyzers with a total analyzer followed by a tax analyzer.
 */
using Mivolix.OCR.Accounting.Invoice.EN;
using System.Linq;

namespace Mivolix.OCR.Accounting.Invoice.ENAU
{
    /////////////////////////////////////////////////////////////////////////////////////////////////
    #region InvoiceOcrENParser
    public class InvoiceOcrENAUPaymentAnalyzer : InvoiceOcrENPaymentAnalyzer
    {
        #region Total
        /// <summary>
        /// The AU total labels are regexes. The alternation covers "Total claim amount", "Total
        /// Paid", "Total of this invoice" and "Total amount".
        /// </summary>
        public override string[] searchTotalKeywordList => new string[]{
            "net amount due",
            @"Total (claim amount|Paid|of this invoice|amount)",
            @"Total Amount Due\s*including GST"
        }.Concat(base.searchTotalKeywordList).ToArray();

        #endregion total


        /// <summary>
        /// Phrases that contain the word total or an amount but are placed in the ignore list ahead
        /// of the inherited ignore phrases.
        /// </summary>
        public override string[] ignoreTotalList => new string[] { "TAXABLE TOTAL :", "Total Includes GST of", "A transaction fee of" }.Concat(base.ignoreTotalList).ToArray();

        /// <summary>
        /// Total runs before tax in this array, and each element analyzer gets this payment
        /// analyzer as its parent.
        /// </summary>
        public override void InitializeElementAnalyzer()
        {
            ElementAnalyzers = new InvoiceOcrPaymentAnalyzerBase.AbsInvoiceOcrPaymentElementAnalyzer[]{
                new InvoiceOcrENAUPayment_TotalAnalyzer(this),
                new InvoiceOcrENAUPayment_TaxAnalyzer(this),
            };
        }
        /// <summary>
        /// Calls InitializeElementAnalyzer in the constructor, so ElementAnalyzers is already set
        /// when the constructor returns.
        /// </summary>
        public InvoiceOcrENAUPaymentAnalyzer() { InitializeElementAnalyzer(); }
    }
    #endregion InvoiceOcrENParser
    /////////////////////////////////////////////////////////////////////////////////////////////////
}
