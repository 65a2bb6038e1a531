/*
 * Binds the English card-type analyzer to the Canadian parent; all searching is inherited.
 */
using Mivolix.OCR.Receipt.EN;

namespace Mivolix.OCR.Receipt.ENCA
{
    public class RecieptOcrENCAPayment_CardTypeAnalyzer : RecieptOcrENPayment_CardTypeAnalyzer
    {
        public RecieptOcrENCAPayment_CardTypeAnalyzer(RecieptOcrENCAPaymentAnalyzer parent):base(parent)
        {
        }
    }
}
