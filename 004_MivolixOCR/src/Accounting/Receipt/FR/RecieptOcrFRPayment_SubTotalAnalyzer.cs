/*
 * Uses the ENCA subtotal analyzer with the French payment analyzer as its parent and changes no
 * search behaviour.
 */
namespace Mivolix.OCR.Accounting.Receipt.FR
{
    /// <summary>
    /// レシート解析用のクラス
    /// 小計情報を探す
    /// </summary>
    public class RecieptOcrFRPayment_SubTotalAnalyzer : ENCA.RecieptOcrENCAPayment_SubTotalAnalyzer
    {
        #region Constructors
        public RecieptOcrFRPayment_SubTotalAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }
        #endregion
    }
}
