/*
 * Adds nothing to the ENCA finalizer beyond accepting the French payment analyzer as its parent.
 */
using Mivolix.OCR.Receipt.ENCA;

namespace Mivolix.OCR.Receipt.FR
{
    /// <summary>
    /// 解析の終了を行います。
    /// </summary>
    class RecieptOcrFRPayment_AnalizeFinalizer : RecieptOcrENCAPayment_AnalizeFinalizer
    {
        public RecieptOcrFRPayment_AnalizeFinalizer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }
    }
}
