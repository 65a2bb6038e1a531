/*
 * Uses the EN change analyzer with the payment analyzer of this locale as its parent and overrides
 * none of its search lists.
 */
namespace Mivolix.OCR.Accounting.Receipt.ENCA
{
    /// <summary>
    /// レシート解析用のクラス
    /// "CHANGE "で始まる場所を探す
    /// あくまでCHANGEが先頭でなければならない
    /// </summary>
    internal class RecieptOcrENCAPayment_ChangeAnalyzer : EN.RecieptOcrENPayment_ChangeAnalyzer
    {
        #region Constructors
        public RecieptOcrENCAPayment_ChangeAnalyzer(RecieptOcrENCAPaymentAnalyzer parent) : base(parent)
        {
        }
        #endregion
    }
}
