using Mivolix.OCR.Accounting.Invoice.EN;
using System.Linq;

namespace Mivolix.OCR.Accounting.Invoice.ENCA
{
    /// <summary>
    /// Canadian payment analysis: the total, then the sales taxes by kind (GST/HST, PST, QST).
    /// </summary>
    public class InvoiceOcrENCAPaymentAnalyzer : InvoiceOcrENPaymentAnalyzer
    {
        /// <summary>
        /// Tax totals such as "Total GST/HST" are never the invoice total.
        /// </summary>
        public override string[] ignoreTotalList
        {
            get
            {
                return base.ignoreTotalList.Concat(new string[]
                {
                    @"\bTotal\s*(GST|HST|PST|QST|TPS|TVQ|TVH|TVP)",
                }).ToArray();
            }
        }

        public override void InitializeElementAnalyzer()
        {
            // The total runs before the taxes, which drop any amount equal to the total.
            ElementAnalyzers = new InvoiceOcrPaymentAnalyzerBase.AbsInvoiceOcrPaymentElementAnalyzer[]
            {
                new InvoiceOcrENCAPayment_TotalAnalyzer(this),
                new InvoiceOcrENCAPayment_TaxAnalyzer(this),
            };
        }

        public InvoiceOcrENCAPaymentAnalyzer()
        {
            InitializeElementAnalyzer();
        }
    }
}
