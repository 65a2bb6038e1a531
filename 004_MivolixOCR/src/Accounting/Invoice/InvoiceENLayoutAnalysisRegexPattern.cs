/*
 * Exposes the English keyword and ignore-keyword lists that the invoice layout analysis searches
 * for. Invoice-number lists come from the invoice-number pattern set, invoice-date and due-date
 * lists from the date pattern set, and terms lists from the English terms set. Each property reads
 * through to its source on every access, and all are virtual, so a subclass can replace single
 * lists.
 */
using Mivolix.OCR.Accounting.Invoice.EN;
using Mivolix.OCR.Analyzer;
using Mivolix.OCR.Intermediate;

namespace Mivolix.OCR.Accounting.Invoice
{
    public class InvoiceENLayoutAnalysisRegexPattern : IInvoiceLayoutAnalysisRegexPattern
    {
        private InvoiceOcrENInvoiceNumberPatterns InvNoPatterns = new InvoiceOcrENInvoiceNumberPatterns();
        private DateAnalyzerPatterns InvDatePatterns = new DateAnalyzerPatterns();
        private ITermsKeywordSearchRegexPatterns TermsIns = new TermsENKeywordSearchRegexPatterns();

        public virtual string[] InvoiceDateSearchString { get { return InvDatePatterns.InvoiceDateSearchStr; } }
        public virtual string[] InvoiceDateIgnoreSearchString { get { return InvDatePatterns.InvoiceDateIgnoreSearchStr; } }
        public virtual string[] SearchInvoiceNumberKeyword { get { return InvNoPatterns.SearchInvoiceNumberKeywordForLayoutAnalysis; } }
        public virtual string[] SearchInvoiceNumberIgnoreKeywords { get { return InvNoPatterns.SearchInvoiceNumberIgnoreKeywords; } }
        public virtual string[] TermsSearchString { get { return TermsIns.TermsSearchString; } }
        public virtual string[] TermsIgnoreSearchString { get { return TermsIns.TermsIgnoreSearchString; } }
        public virtual string[] DueDateSearchString { get { return InvDatePatterns.DueDateSearchStr; } }
        public virtual string[] DueDateIgnoreSearchString { get { return InvDatePatterns.DueDateIgnoreSearchStr; } }

    }
}
