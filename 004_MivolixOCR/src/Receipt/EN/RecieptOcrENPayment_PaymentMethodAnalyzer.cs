/*
 * Decides how a receipt was paid by trying, in a fixed order, cash-like tenders, check wording, an
 * already detected card brand, DEBIT and generic card keywords, and stores the first hit on the
 * parent as PaymentMethod. When nothing matches, it falls back to cash with lowered reliability,
 * so the method always leaves a payment method set. It reads Change and CardType from the parent,
 * so those analyses must have run first for their values to count, and the cash branch can clear
 * CardType.
 */
namespace Mivolix.OCR.Receipt.EN {
    internal class RecieptOcrENPayment_PaymentMethodAnalyzer : AbsReceiptOcrPaymentElementAnalyzer {
        #region Field
        private string[] strPaymentMethod_Debit = new string[] { "DEBIT" };
        #endregion

        #region プロパティ
        protected virtual string[] SearchPaymentMethodCashList {
            get {
                // Parent.PaymentCash is followed by a space and a price; gift, point and SBUX
                // cards are grouped with cash here, not with card payment.
                return new string[] { Parent.PaymentCash + " .*" + Parent.PRICE_EXPRESSION,
                    "gift card .*" + Parent.PRICE_EXPRESSION,
                    "point card.*" + Parent.PRICE_EXPRESSION,
                    "SBUX Card.*" + Parent.PRICE_EXPRESSION
                };
            }
        }
        /// <summary>
        /// Keeps cash back, cashier and change lines from being read as a cash tender.
        /// </summary>
        protected virtual string[] IgnorePaymentMethodCashList {
            get { return new string[] { @"cash[ ]+back", "CASHIER", @"change", "cash card", "CASH C?[HN]ANGE " }; }
        }

        protected virtual string[] SearchPaymentMethodCheckList {
            get {
                return new string[] { @"Check total", "CHECK CARD TOTAL", "Personal Check", "CHECK TEND" };
            }
        }

        protected virtual string[] IgnorePaymentMethodList { get { return new string[] { @"cash[ ]+back", "CASHIER", "gift card", "point card", "birthday card", "change", "GREETING CARD", "cards", "cash card" }; } }

        protected virtual string[] SearchPaymentMethodDebitList { get { return strPaymentMethod_Debit; } }

        protected virtual string[] SearchPaymentMethodCardList { get { return new string[] { "\\bcard\\b", "CARD TEND\\b", "\\bccard\\b", "\\bcredcard\\b", "SWIPED", "ACCT", "A((cc)|u)t", "SETTLED TO" }; } }

        #endregion

        #region 関数
        public RecieptOcrENPayment_PaymentMethodAnalyzer(RecieptOcrENPaymentAnalyzer parent) : base(parent) { }

        public override bool AnalyzeElementMethod() {

            PaymentMethodOcredObject paymentMethod = null;
            bool isCardPayment = false;

            // A positive change amount sets this flag, and the flag only skips the generic
            // card-keyword search further down; e.g. with Change 3.25, a receipt naming only
            // "card" falls through to the cash default.
            if (this.Parent.Change?.Amount > 0) {
                isCardPayment = true;
            }

            // 現金の場合
            var cashFound = OcrHelper.SearchString(this.Parent.OcredString, this.SearchPaymentMethodCashList, this.IgnorePaymentMethodCashList);
            if (cashFound != null) {
                paymentMethod = new PaymentMethodOcredObject(cashFound.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCash);
                this.Parent.PaymentMethod = paymentMethod;
                // A cash tender overrides any brand found earlier, so the card brand is not kept
                // alongside a cash result.
                if (this.Parent?.CardType?.CardName != null) {
                    this.Parent.CardType = null;
                }

                return paymentMethod != null;
            }

            // 小切手の場合
            var checkFound = OcrHelper.SearchString(this.Parent.OcredString, this.SearchPaymentMethodCheckList, this.IgnorePaymentMethodList);
            if (checkFound != null) {
                paymentMethod = new PaymentMethodOcredObject(checkFound.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCheck);
                this.Parent.PaymentMethod = paymentMethod;
                return paymentMethod != null;
            }

            // A detected brand is enough to call it card payment; unlike the other branches, no
            // matched OCR object is passed to this result.
            if (this.Parent.CardType != null) {
                paymentMethod = new PaymentMethodOcredObject() {
                    PaymentMethod = PaymentMethodOcredObject.EnumPaymentMethod.eCard
                };

                this.Parent.PaymentMethod = paymentMethod;
                return paymentMethod != null;
            }

            // debit found
            var debitFound = OcrHelper.SearchString(this.Parent.OcredString, this.SearchPaymentMethodDebitList);
            if (debitFound != null) {
                paymentMethod = new PaymentMethodOcredObject(debitFound.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eDebit);
                this.Parent.PaymentMethod = paymentMethod;
                return paymentMethod != null;
            }

            //カード払いの確認
            if (!isCardPayment) {
                // Uses the broader ignore list so that lines such as "gift card" or "cards" do not
                // count as card payment.
                var cardFound = OcrHelper.SearchString(this.Parent.OcredString, this.SearchPaymentMethodCardList, this.IgnorePaymentMethodList);
                if (cardFound != null) {
                    paymentMethod = new PaymentMethodOcredObject(cardFound.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCard);
                    this.Parent.PaymentMethod = paymentMethod;
                    return paymentMethod != null;
                }
            }

            // 上記で判別できない場合は現金払いとする
            paymentMethod = new PaymentMethodOcredObject() {
                PaymentMethod = PaymentMethodOcredObject.EnumPaymentMethod.eCash
            };

            // The -50 marks this result as a guess rather than a match.
            paymentMethod.AdjustReliability(-50, "Unkown Payment Method");

            this.Parent.PaymentMethod = paymentMethod;

            return paymentMethod != null;
        }


        #endregion
    }
}
