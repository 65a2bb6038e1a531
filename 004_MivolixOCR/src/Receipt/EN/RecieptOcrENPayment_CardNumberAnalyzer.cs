namespace Mivolix.OCR.Receipt.EN {
    internal class RecieptOcrENPayment_CardNumberAnalyzer : AbsReceiptOcrPaymentElementAnalyzer {
        #region Field
        /// <summary>
        /// Patterns run in order, so an explicit CARD NO line wins over masked digits or account
        /// lines.
        /// </summary>
        private string[] strCardNumberList = new string[] { @"CARD.*(NO|#).*[0-9]{4}", @"(w|\*|x)+ ?[0-9]{4}\b", @"Credit.*[0-9|\/]{1,4}", @"\bACCT.*\d{4}.*\b", @"\bA((cc)|u)t.*\d{4}.*\b" };
        #endregion

        #region プロパティ
        protected virtual string[] SearchCardNumberList { get { return strCardNumberList; } }
        #endregion

        #region 関数
        public RecieptOcrENPayment_CardNumberAnalyzer(RecieptOcrENPaymentAnalyzer parent) : base(parent) { }

        public override bool AnalyzeElementMethod() {
            // Only card or debit payments carry a card number; any other method, or none yet,
            // clears a number left from an earlier run.
            if (this.Parent.PaymentMethod == null
                || (this.Parent.PaymentMethod.PaymentMethod != PaymentMethodOcredObject.EnumPaymentMethod.eCard
                    && this.Parent.PaymentMethod.PaymentMethod != PaymentMethodOcredObject.EnumPaymentMethod.eDebit)) {
                this.Parent.CardNumber = null;
                return false;
            }

            var foundString = OcrHelper.SearchString(this.Parent.OcredString, SearchCardNumberList);

            CardNumberOcredObject cardObj = null;

            if (foundString != null) {
                // Trims everything after the last run of four digits, so trailing text such as an
                // expiry or amount does not end up in the last four; a match without four digits
                // gives no card number.
                if (System.Text.RegularExpressions.Regex.IsMatch(foundString.OcredObj.Value, ".*\\d{4}.*")) {
                    var chiled = System.Text.RegularExpressions.Regex.Match(foundString.OcredObj.Value, ".*\\d{4}");
                    foundString.OcredObj.Value = chiled.Value;
                    // Keeps only the last four characters, the four digits.
                    foundString.OcredObj.Value = foundString.OcredObj.Value.Substring(foundString.OcredObj.Value.Length - 4, 4);
                    cardObj = new CardNumberOcredObject(foundString.OcredObj);
                    OcredObject tmp = cardObj;
                    this.Parent.OcredData.UpdateOcredObjectRect(ref tmp);
                }
            }

            this.Parent.CardNumber = cardObj;

            return cardObj != null;
        }
        #endregion
    }
}
