/*
 * Reads the receipt's subtotal. The pattern list holds hyphenated, joined and spaced SUB TOTAL
 * forms first, then NET TOTAL, then any SU[BH3] word followed by a price. The parsed amount is
 * stored on the parent as SubTotal, or null when nothing matched.
 */
namespace Mivolix.OCR.Receipt.EN {
    public class RecieptOcrENPayment_SubTotalAnalyzer : AbsReceiptOcrPaymentElementAnalyzer {
        #region プロパティ
        /// <summary>
        /// [BH3] lets OCR read B as H or 3, and TOTA. takes any last letter, e.g. TOTAI.
        /// </summary>
        protected virtual string[] SearchSubTotalList { get { return new string[] { @"SU[BH3]-TOTA..*" + Parent.PRICE_EXPRESSION, @"SU[BH3]TOTA..*" + Parent.PRICE_EXPRESSION, @"SU[BH3] TOTA..*" + Parent.PRICE_EXPRESSION, @"NET TOTA..*" + Parent.PRICE_EXPRESSION, @"SU[BH3].*" + Parent.PRICE_EXPRESSION }; } }
        #endregion

        #region 関数
        public RecieptOcrENPayment_SubTotalAnalyzer(RecieptOcrENPaymentAnalyzer parent) : base(parent) { }

        public override bool AnalyzeElementMethod() {
            CFoundObject foundObj = OcrHelper.SearchString(this.Parent.OcredString, this.SearchSubTotalList, null, true);

            AmountOcredObject price = null;
            if (foundObj != null) {
                price = this.Parent.SearchPrice(foundObj.OcredObj);
                OcredObject tmp = price;
                this.Parent.OcredData.UpdateOcredObjectRect(ref tmp);

            }

            this.Parent.SubTotal = price;

            return price != null;
        }
        #endregion
    }
}
