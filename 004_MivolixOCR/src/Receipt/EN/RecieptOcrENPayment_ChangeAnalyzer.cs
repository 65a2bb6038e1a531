/*
 * Finds the change amount given back on a receipt. Change-keyword patterns followed by the
 * parent's price expression are searched, lines with words such as ITEM, % or Tendered are
 * skipped, and candidates whose parsed amount is 100 or more are refused. The matched amount is
 * made positive and stored on the parent as Change, or null when nothing fits; the payment-method
 * step reads this value.
 */
using System;

namespace Mivolix.OCR.Receipt.EN {
    internal class RecieptOcrENPayment_ChangeAnalyzer : AbsReceiptOcrPaymentElementAnalyzer {
        #region Field
        private string[] strTotalNGList = new string[] { "ITEM", "NUMBER", "%", "cash back", "saving", "save", "Tendered", "Discount" };
        #endregion

        #region プロパティ
        protected virtual string[] StrChangeList {
            get {
                // The third pattern tolerates OCR slips, matching "hange", "chanqe" or "chang" as
                // well as "change".
                return new string[] {
                    @"\bCHANGE.*" + Parent.PRICE_EXPRESSION,
                    @"CNG.*" + Parent.PRICE_EXPRESSION,
                    @"\bc?han[qg]e?.*" + Parent.PRICE_EXPRESSION,
                    @"\bCG\s*" + Parent.PRICE_EXPRESSION
                };
            }
        }

        protected string[] SearchChangeList {
            get {
                return StrChangeList;
            }
        }

        protected string[] IgnoreChnageList { get { return strTotalNGList; } }
        #endregion

        #region 関数
        public RecieptOcrENPayment_ChangeAnalyzer(RecieptOcrENPaymentAnalyzer parent) : base(parent) { }

        public override bool AnalyzeElementMethod() {

            var foundObj = OcrHelper.SearchString(this.Parent.OcredString, this.SearchChangeList, this.IgnoreChnageList, true, 0, ValidateChangeCandidate );

            AmountOcredObject price = null;
            if (foundObj != null) {
                price = this.Parent.SearchPrice(foundObj.OcredObj);
                if (price != null) {
                    price.Amount = Math.Abs(price.Amount);
                    OcredObject tmp = price;
                    this.Parent.OcredData.UpdateOcredObjectRect(ref tmp);
                }
            }

            this.Parent.Change = price;

            return price != null;
        }

        private bool ValidateChangeCandidate(ref CFoundObject canInfo) {
            // A candidate with no readable price counts as 0 and passes; e.g. 4.50 passes while
            // 125.00 or -100 is refused.
            var price = this.Parent.SearchPrice(canInfo.OcredObj)?.Amount ?? 0;
            if (Math.Abs(price) < 100) {
                return true;
            }
            else {
                return false;
            }
        }
        #endregion
    }
}
