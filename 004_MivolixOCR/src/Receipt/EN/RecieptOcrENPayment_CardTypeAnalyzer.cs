/*
 * Identifies the one card brand a receipt names. Each brand's pattern list is searched across the
 * parent's OCR text in VISA, AMERICAN EXPRESS, MASTERCARD order, and a match for a second brand
 * discards the result. The chosen brand name goes into both the card-type object's name and its
 * Value, its rectangle is refreshed from the parent's OCR data, and it is stored on the parent,
 * where the payment-method and purchase-price steps read it.
 */
namespace Mivolix.OCR.Receipt.EN {
    public class RecieptOcrENPayment_CardTypeAnalyzer : AbsReceiptOcrPaymentElementAnalyzer {
        #region 内部クラス
        protected class CardSearchInfo {
            #region プロパティ
            public string CardName { get; private set; }

            public string[] SearchList { get; private set; }
            #endregion

            #region 関数
            public CardSearchInfo(string cardName, string[] searchList) {
                this.CardName = cardName;
                this.SearchList = searchList;
            }
            #endregion
        }
        #endregion

        #region Field
        /// <summary>
        /// The first VISA pattern uses lookarounds so that "debit visa" or "visa debit" does not
        /// count as a VISA match.
        /// </summary>
        protected string[] strCardType_VISA = new string[] { @"(?<!debit )visa(?! debit)", "VI\\*\\*", "VISA/MASTERCARD" };
        protected string[] strCardType_AMEX = new string[] { "AMEX|AMERICANE", "AMERICAN EXPRESS", "AM EXPRESS", "AMERICAN EXP" };
        protected string[] strCardType_MASTERCARD = new string[] { "MASTER.*CA|MSTRCARD" };
        #endregion

        #region プロパティ
        /// <summary>
        /// Builds a fresh array on every read, so it picks up whatever the protected list fields
        /// hold at that moment.
        /// </summary>
        protected CardSearchInfo[] SearchCardInfoList {
            get {
                return new CardSearchInfo[] {
                    new CardSearchInfo("VISA", strCardType_VISA),
                    new CardSearchInfo("AMERICAN EXPRESS", strCardType_AMEX),
                    new CardSearchInfo("MASTERCARD", strCardType_MASTERCARD),
                };
            }
        }
        #endregion

        #region 関数
        public RecieptOcrENPayment_CardTypeAnalyzer(RecieptOcrENPaymentAnalyzer parent) : base(parent) { }

        public override bool AnalyzeElementMethod() {
            CardTypeOcredObject cardType = null;
            foreach (var info in this.SearchCardInfoList) {
                CFoundObject foundObj = OcrHelper.SearchString(this.Parent.OcredString, info.SearchList);

                if (foundObj != null) {
                    if (cardType == null) {
                        cardType = new CardTypeOcredObject(foundObj.OcredObj, info.CardName);
                        cardType.Value = info.CardName;
                    }
                    else {
                        // Two brands matched, e.g. VISA and AMEX on one receipt, so the brand is
                        // ambiguous and no card type is reported.
                        cardType = null;
                        break;
                    }
                }
            }

            if (cardType != null) {
                OcredObject tmp = cardType;
                this.Parent.OcredData.UpdateOcredObjectRect(ref tmp);
            }

            this.Parent.CardType = cardType;

            return cardType != null;
        }
        #endregion
    }
}
