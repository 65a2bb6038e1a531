namespace Mivolix.OCR.Accounting.Invoice.EN
{
    /// <summary>
    /// US date analyzer: bundles the invoice-date, terms and due-date analyzers, run in that
    /// order so the due date can be derived from the invoice date and terms.
    /// </summary>
    public class InvoiceOcrENDateAnalyzer : InvoiceOcrDateAnalyzerBase
    {
        /// <summary>
        /// When a null pattern is passed, the US patterns are used.
        /// </summary>
        public InvoiceOcrENDateAnalyzer(DateAnalyzerPatterns pattern)
            : base(pattern ?? new DateAnalyzerPatterns())
        {
        }

        public override void InitializeElementAnalyzer()
        {
            ElementAnalyzers = new AbsInvoiceOcrDateElementAnalyzer[]
            {
                new InvoiceOcrENDate_InvoiceDateAnalyzer(this),
                new InvoiceOcrDate_TermsAnalyzerBase(this, new TermsENReplaceRegexPatterns()),
                new InvoiceOcrENDate_DueDateAnalyzer(this),
            };
        }
    }

    /// <summary>
    /// US invoice-date analyzer; the base class does the search.
    /// </summary>
    public class InvoiceOcrENDate_InvoiceDateAnalyzer : InvoiceOcrDate_InvoiceDateAnalyzerBase
    {
        public InvoiceOcrENDate_InvoiceDateAnalyzer(InvoiceOcrENDateAnalyzer parent)
            : base(parent)
        {
        }
    }

    /// <summary>
    /// US due-date analyzer; the base class does the search.
    /// </summary>
    public class InvoiceOcrENDate_DueDateAnalyzer : InvoiceOcrDate_DueDateAnalyzerBase
    {
        public InvoiceOcrENDate_DueDateAnalyzer(InvoiceOcrENDateAnalyzer parent)
            : base(parent)
        {
        }
    }
}
