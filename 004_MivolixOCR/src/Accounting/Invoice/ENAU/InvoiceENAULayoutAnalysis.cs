/*
 * Supplies the Australian English keyword sets to the shared invoice layout analysis. The pattern
 * class routes each keyword property to one of three provider objects. The analysis class passes a
 * new pattern object to its base constructor, so the base layout analysis reads the AU date,
 * due-date and invoice-number keywords through these overrides.
 */
using Mivolix.OCR.Accounting.Invoice.EN;

namespace Mivolix.OCR.Accounting.Invoice.ENAU
{
    /////////////////////////////////////////////////////////////////////////////////////////////////
    #region InvoiceENAULayoutAnalysisRegexPattern
    public class InvoiceENAULayoutAnalysisRegexPattern : InvoiceENLayoutAnalysisRegexPattern
    {
        /// <summary>
        /// The field is typed as the EN pattern class but holds the AU subclass, so calls through
        /// it return the AU lists, which have the AU phrases in front of the EN ones.
        /// </summary>
        Mivolix.OCR.Accounting.Invoice.EN.InvoiceOcrENInvoiceNumberPatterns InvNoPatterns = new ENAU.InvoiceOcrENAUInvoiceNumberPatterns();
        /// <summary>
        /// A single AU date pattern instance provides both the invoice-date and the due-date
        /// keyword lists.
        /// </summary>
        DateAnalyzerENAUPatterns InvDatePatterns = new ENAU.DateAnalyzerENAUPatterns();
        /// <summary>
        /// Terms keywords come from the general EN provider, because no AU-specific terms patterns
        /// are used.
        /// </summary>
        ITermsKeywordSearchRegexPatterns TermsIns = new TermsENKeywordSearchRegexPatterns();

        public override string[] InvoiceDateSearchString => InvDatePatterns.InvoiceDateSearchStr;
        public override string[] InvoiceDateIgnoreSearchString => InvDatePatterns.InvoiceDateIgnoreSearchStr;
        /// <summary>
        /// Uses the layout-specific invoice-number list, not SearchInvoiceNumberKeywords, which is
        /// a different and longer AU list.
        /// </summary>
        public override string[] SearchInvoiceNumberKeyword => InvNoPatterns.SearchInvoiceNumberKeywordForLayoutAnalysis;
        public override string[] SearchInvoiceNumberIgnoreKeywords => InvNoPatterns.SearchInvoiceNumberIgnoreKeywords;

        public override string[] TermsSearchString => TermsIns.TermsSearchString;
        public override string[] TermsIgnoreSearchString => TermsIns.TermsIgnoreSearchString;
        public override string[] DueDateSearchString => InvDatePatterns.DueDateSearchStr;
        public override string[] DueDateIgnoreSearchString => InvDatePatterns.DueDateIgnoreSearchStr;
    }

    #endregion InvoiceENAULayoutAnalysisRegexPattern
    /////////////////////////////////////////////////////////////////////////////////////////////////

    /////////////////////////////////////////////////////////////////////////////////////////////////
    #region InvoiceENAULayoutAnalysis
    public class InvoiceENAULayoutAnalysis : InvoiceLayoutAnalysis
    {
        #region Public Method

        /// <summary>
        /// The pattern object is created per analysis instance and passed up, so no keyword state
        /// is shared between analyses.
        /// </summary>
        public InvoiceENAULayoutAnalysis() : base(new InvoiceENAULayoutAnalysisRegexPattern()) { }
        #endregion Public Method
    }
    #endregion InvoiceLayoutAnalysis
    /////////////////////////////////////////////////////////////////////////////////////////////////
}
