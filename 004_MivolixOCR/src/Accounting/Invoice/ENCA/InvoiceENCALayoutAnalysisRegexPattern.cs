/*
 * Feeds the generic layout analysis with Canada/US keyword lists. Each overridden property
 * forwards to one of three helper objects created with each instance: an invoice number analyzer,
 * a date analyzer built on DateAnalyzerENCAPatterns and the English terms patterns.
 * InvoiceENCALayoutAnalysis only passes a fresh instance of this pattern class to the
 * InvoiceLayoutAnalysis base.
 */
using Mivolix.OCR.Accounting.Invoice.ENCA;
using Mivolix.OCR.Accounting.Invoice.EN;
namespace Mivolix.OCR.Accounting.Invoice.ENCA
{
    public class InvoiceENCALayoutAnalysisRegexPattern : InvoiceENLayoutAnalysisRegexPattern
    {
        InvoiceOcrENCAInvoiceNumberAnalyzer InvNoAnalyzerIns = new InvoiceOcrENCAInvoiceNumberAnalyzer();
        /// <summary>
        /// Passing DateAnalyzerENCAPatterns here gives the same patterns as passing null, because
        /// the date analyzer's constructor falls back to that class.
        /// </summary>
        InvoiceOcrENCADateAnalyzer InvDateAnalyzerIn = new InvoiceOcrENCADateAnalyzer(new DateAnalyzerENCAPatterns());
        /// <summary>
        /// The terms lists reuse the English patterns; there is no Canada variant for them.
        /// </summary>
        ITermsKeywordSearchRegexPatterns TermsIns = new TermsENKeywordSearchRegexPatterns();

        public override string[] InvoiceDateSearchString
        {
            get
            {
                return InvDateAnalyzerIn.InvoiceDateSearchStr;
            }
        }
        public override string[] InvoiceDateIgnoreSearchString 
        {
            get 
            {
                return InvDateAnalyzerIn.InvoiceDateIgnoreSearchStr;
            }
        }
        public override string[] SearchInvoiceNumberKeyword
        {
            get
            {
                return InvNoAnalyzerIns.SearchInvoiceNumberKeywordForLayoutAnalysis;
            }
        }
        public override string[] TermsSearchString
        {
            get
            {
                return TermsIns.TermsSearchString;
            }
        }
        public override string[] TermsIgnoreSearchString
        {
            get
            {
                return TermsIns.TermsIgnoreSearchString;
            }
        }
        public override string[] DueDateSearchString
        {
            get
            {
                // Due date lists come from the same date analyzer instance as the invoice date
                // lists above.
                return InvDateAnalyzerIn.DueDateSearchStr;
            }
        }
        public override string[] DueDateIgnoreSearchString
        {
            get
            {
                return InvDateAnalyzerIn.DueDateIgnoreSearchStr;
            }
        }
    }


    /// <summary>
    /// NorthAmerica ワード(文字列)レベル解析アナライザー
    /// </summary>
    public class InvoiceENCALayoutAnalysis : InvoiceLayoutAnalysis
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InvoiceENCALayoutAnalysis()
            : base(new InvoiceENCALayoutAnalysisRegexPattern())
        { }


    }
}
