/*
 * Extends the inherited purchase price analyzer for this locale by adding entries to its ignore
 * and purchase keyword lists. The search itself stays in the ENCA base class.
 */
using System.Linq;

namespace Mivolix.OCR.Accounting.Receipt.FR
{
    /// <summary>
    /// レシート解析用のクラス
    /// 購入価格情報を探す
    /// NOTE:SEARCH_ORDER -> {Purchase, TOTAL, IGNORECHANGE, CASH}
    /// </summary>
    public class RecieptOcrFRPayment_PurchasePriceAnalyzer : ENCA.RecieptOcrENCAPayment_PurchasePriceAnalyzer
    {
        /// <summary>
        /// These entries are appended after the base ignore list.
        /// </summary>
        protected override string[] IgnoreTotalList
        {
            get
            {
                return base.IgnoreTotalList.Concat(new string[] {
                    "Card Balance.", "Tip"
                }).ToArray();
            }
        }
        /// <summary>
        /// "ARGENT Media" is joined directly to the parent's price expression, with no space
        /// pattern in between.
        /// </summary>
        protected override string[] SearchPurchaseList
        {
            get
            {
                return base.SearchPurchaseList.Concat(new string[] {

                    "ARGENT Media"+Parent.PRICE_EXPRESSION
                }).ToArray();
            }
        }

        #region Constructors
        public RecieptOcrFRPayment_PurchasePriceAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }
        #endregion
    }
}
