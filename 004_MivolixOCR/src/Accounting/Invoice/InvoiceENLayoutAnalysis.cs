/*
 * Configures the invoice layout analysis for English documents by handing the English keyword
 * pattern set to its base constructor.
 */
using Mivolix.OCR.Accounting;
using Mivolix.OCR.Accounting.Invoice;
using Mivolix.OCR.Analyzer;
using Mivolix.OCR.Engine;
using Mivolix.OCR.Intermediate;

namespace Mivolix.OCR.Accounting.Invoice
{
    public class InvoiceENLayoutAnalysis : InvoiceLayoutAnalysis
    {
        public InvoiceENLayoutAnalysis()
            :base(new InvoiceENLayoutAnalysisRegexPattern())
        {
        }
    }
}
