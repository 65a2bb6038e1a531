/*
 * Uses the EN card-type analyzer with the payment analyzer of this locale as its parent and adds
 * no search behaviour.
 */
namespace Mivolix.OCR.Accounting.Receipt.ENCA
{
    /// <summary>
    /// レシート解析用のクラス
    /// 使用カードの種類（名称）を探す
    /// </summary>
    public class RecieptOcrENCAPayment_CardTypeAnalyzer : EN.RecieptOcrENPayment_CardTypeAnalyzer
    {

        #region Constructors
        public RecieptOcrENCAPayment_CardTypeAnalyzer(RecieptOcrENCAPaymentAnalyzer parent) : base(parent)
        {
        }
        #endregion
    }
}
