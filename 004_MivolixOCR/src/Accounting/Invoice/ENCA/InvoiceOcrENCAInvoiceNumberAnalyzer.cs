namespace Mivolix.OCR.Accounting.Invoice.ENCA
{
    /// <summary>
    /// Canadian invoice-number analyzer, with the bilingual Canadian keyword lists.
    /// </summary>
    public class InvoiceOcrENCAInvoiceNumberAnalyzer : InvoiceOcrInvoiceNumberAnalyzerBase
    {
        public InvoiceOcrENCAInvoiceNumberAnalyzer()
            : base(new InvoiceOcrENCAInvoiceNumberPatterns())
        {
        }
    }
}
