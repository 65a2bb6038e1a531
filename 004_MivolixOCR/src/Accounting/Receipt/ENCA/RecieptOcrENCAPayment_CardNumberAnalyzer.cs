
/*
 * Uses the EN card-number analyzer with the payment analyzer of this locale as its parent and
 * overrides no search behaviour.
 */
namespace Mivolix.OCR.Accounting.Receipt.ENCA
{
    /// <summary>
    /// レシート解析用のクラス
    /// カード番号探す
    /// </summary>
    internal class RecieptOcrENCAPayment_CardNumberAnalyzer : EN.RecieptOcrENPayment_CardNumberAnalyzer
    {
        #region Constructors
        public RecieptOcrENCAPayment_CardNumberAnalyzer(RecieptOcrENCAPaymentAnalyzer parent) : base(parent)
        {
        }
        #endregion
    }
}
