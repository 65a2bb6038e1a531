/*
 * Binds the English card-number analyzer to the Canadian parent; all searching is inherited.
 */
using Mivolix.OCR.Receipt.EN;

namespace Mivolix.OCR.Receipt.ENCA
{
    class RecieptOcrENCAPayment_CardNumberAnalyzer : RecieptOcrENPayment_CardNumberAnalyzer
    {
        public RecieptOcrENCAPayment_CardNumberAnalyzer(RecieptOcrENCAPaymentAnalyzer parent) : base(parent)
        {
        }
    }
}
