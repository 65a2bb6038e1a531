/*
 * Uses the ENCA subtotal analysis unchanged and only binds it to the French payment analyzer.
 */
using Mivolix.OCR.Receipt.EN;
using Mivolix.OCR.Receipt.ENCA;

namespace Mivolix.OCR.Receipt.FR
{
    /// <summary>
    /// 小計を解析します。
    /// </summary>
    public class RecieptOcrFRPayment_SubTotalAnalyzer : RecieptOcrENCAPayment_SubTotalAnalyzer
    {
        public RecieptOcrFRPayment_SubTotalAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }
    }
}
