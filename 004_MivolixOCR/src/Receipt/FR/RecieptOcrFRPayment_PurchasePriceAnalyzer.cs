/*
 * Extends purchase-price detection: "Card Balance." and "Tip" lines are ignored as totals, and
 * "ARGENT Media" followed by a price counts as a purchase amount.
 */
using System.Linq;
using Mivolix.OCR.Receipt.ENCA;

namespace Mivolix.OCR.Receipt.FR
{
    /// <summary>
    /// 購入金額を解析します
    /// </summary>
    public class RecieptOcrFRPayment_PurchasePriceAnalyzer : RecieptOcrENCAPayment_PurchasePriceAnalyzer
    {
        protected override string[] IgnoreTotalList
        {
            get
            {
                return base.IgnoreTotalList.Concat(new string[] { "Card Balance.", "Tip" }).ToArray();
            }
        }
        protected override string[] SearchPurchaseList
        {
            get {
                return base.SearchPurchaseList.Concat(new string[] { "ARGENT Media" + Parent.PRICE_EXPRESSION,

                }).ToArray();
            }
        }

        public RecieptOcrFRPayment_PurchasePriceAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }
    }
}
