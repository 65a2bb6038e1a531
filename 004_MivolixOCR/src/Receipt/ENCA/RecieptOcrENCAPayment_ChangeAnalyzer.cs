/*
 * Binds the English change analyzer to the Canadian parent; behaviour is inherited.
 */
using Mivolix.OCR.Receipt.EN;

namespace Mivolix.OCR.Receipt.ENCA
{
    class RecieptOcrENCAPayment_ChangeAnalyzer : RecieptOcrENPayment_ChangeAnalyzer
    {
        public RecieptOcrENCAPayment_ChangeAnalyzer(RecieptOcrENCAPaymentAnalyzer parent) : base(parent)
        {
        }
    }
}
