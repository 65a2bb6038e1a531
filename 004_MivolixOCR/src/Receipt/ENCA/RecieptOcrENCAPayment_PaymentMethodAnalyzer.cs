/*
 * Chooses the payment method from keyword searches over the parent's OCR text, in fixed priority:
 * cash, then check, then an already found card type, then debit, then card, with cash as the
 * fallback. A positive change amount suppresses only the card-keyword step, so a mixed
 * cash-and-card receipt ends as cash. Each branch stores its result in Parent.PaymentMethod and
 * returns at once.
 */
using Mivolix.OCR.Receipt.EN;

namespace Mivolix.OCR.Receipt.ENCA
{
    class RecieptOcrENCAPayment_PaymentMethodAnalyzer : RecieptOcrENPayment_PaymentMethodAnalyzer
    {
        public RecieptOcrENCAPayment_PaymentMethodAnalyzer(RecieptOcrENCAPaymentAnalyzer parent) : base(parent)
        {
        }


        /// <summary>
        /// お釣りがあれば、CashとCardだったら、Cashにする。（変更の可能性あり）
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public override bool AnalyzeElementMethod()
        {
            PaymentMethodOcredObject obj = null;
            bool bMixedPaymentMethodCashCard = false;

            // お釣りがあれば、CashとCardだったら、Cashにする
            AmountOcredObject change = Parent.Change;
            // Change is set by the change analyzer, which comes earlier in the parent's array; any
            // positive amount counts as mixed payment.
            if (change != null && change.Amount > 0)
            {
                // mixed payment to "Cash" and "credit card"
                bMixedPaymentMethodCashCard = true;
            }

            //     Cashのキーワードを検索
            CFoundObject foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodCashList, IgnorePaymentMethodCashList);
            if (null != foundObj)
            {
                // Cash outranks every other method. A card type that has a name is discarded, so
                // the receipt does not keep card data with a cash method.
                obj = new PaymentMethodOcredObject(foundObj.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCash);
                Parent.PaymentMethod = obj;

                //data clean. remove all card data
                if (Parent?.CardType?.CardName != null)
                {
                    Parent.CardType = null;
                }

                return null != obj;
            }

            // Checkキーワードを検索
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodCheckList, IgnorePaymentMethodList);
            if (null != foundObj)
            {
                obj = new PaymentMethodOcredObject(foundObj.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCheck);
                Parent.PaymentMethod = obj;
                return null != obj;
            }

            // CardType.CardName があれば クレジットカードにする。（2013/03/21）
            if (null != Parent.CardType)
            {
                // Any card type found earlier makes this a card payment without a keyword match;
                // the object carries no source text.
                obj = new PaymentMethodOcredObject()
                {
                    PaymentMethod = PaymentMethodOcredObject.EnumPaymentMethod.eCard
                };
                Parent.PaymentMethod = obj;

                return null != obj;
            }

            //     Debitのキーワードを検索
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodDebitList, null);
            if (null != foundObj)
            {
                obj = new PaymentMethodOcredObject(foundObj.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eDebit);
                Parent.PaymentMethod = obj;
                return null != obj;
            }

            // Cash and Card の混合は Cash にしてしまう
            if (false == bMixedPaymentMethodCashCard)
            {
                foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodCardList, IgnorePaymentMethodList);
                if (null != foundObj)
                {
                    obj = new PaymentMethodOcredObject(foundObj.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCard);
                    Parent.PaymentMethod = obj;
                    return null != obj;
                }
            }

            // 不明な場合はCashにしてしまう
            obj = new PaymentMethodOcredObject()
            {
                PaymentMethod = PaymentMethodOcredObject.EnumPaymentMethod.eCash
            };
            obj.AdjustReliability(-50, "Unkown Payment Method");
            Parent.PaymentMethod = obj;
            return null != obj;
        }
    }
}
