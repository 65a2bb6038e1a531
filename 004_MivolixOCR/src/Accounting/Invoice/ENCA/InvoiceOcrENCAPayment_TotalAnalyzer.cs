/*
 * Canadian total-amount analyzer that only narrows the EN total analyzer's parent to the Canadian
 * payment analyzer.
 */
using Mivolix.OCR.Accounting.Invoice.EN;

namespace Mivolix.OCR.Accounting.Invoice.ENCA
{
    public class InvoiceOcrENCAPayment_TotalAnalyzer : InvoiceOcrENPayment_TotalAnalyzer
    {
        public InvoiceOcrENCAPayment_TotalAnalyzer(InvoiceOcrENCAPaymentAnalyzer parent) : base(parent) { }
    }
}
