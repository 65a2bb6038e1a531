/*
 * Decides the payment method from OCR text, adding French cash and debit keywords to the inherited
 * lists. AnalyzeElementMethod tries cash keywords, then check, then debit, then the card type
 * already found, then card keywords. If none decide, it falls back to cash at 50 points less.
 * Every path sets Parent.PaymentMethod and returns true, and a positive change amount blocks only
 * the two card steps.
 */
using System.Linq;

namespace Mivolix.OCR.Accounting.Receipt.FR
{
    /// <summary>
    /// レシート解析用のクラス
    /// 完了支払い方法を探す
    /// </summary>
    internal class RecieptOcrFRPayment_PaymentMethodAnalyzer : ENCA.RecieptOcrENCAPayment_PaymentMethodAnalyzer
    {
        protected override string[] SearchPaymentMethodDebitList
        {
            get
            {
                // "D.?BIT" allows one character or none between D and BIT, so "DEBIT", "DÉBIT" and
                // "DBIT" all match.
                return base.SearchPaymentMethodDebitList.Concat(new string[] {
                    "CARTE\\sDBIT","D.?BIT"
                }).ToArray();
            }
        }

        protected override string[] SearchPaymentMethodCashList
        {
            get
            {
                // Each cash keyword must be followed, within the same match, by the parent's price
                // expression.
                return base.SearchPaymentMethodCashList.Concat(new string[] {
                    "COMPTANT .*"+Parent.PRICE_EXPRESSION,
                    "ARGENT .*" + Parent.PRICE_EXPRESSION
                }).ToArray();
            }
        }
        #region Constructors
        public RecieptOcrFRPayment_PaymentMethodAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }
        #endregion
        public override bool AnalyzeElementMethod()
        {
            var paymentMethod = default(PaymentMethodOcredObject);
            var isForceCash = false;
            var change = Parent.Change;
            // Change given back points to cash, so a positive change amount keeps card evidence
            // from deciding.
            if (change != null && change.Amount > 0)
            {
                isForceCash = true;
            }
            var oResult = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodCashList, IgnorePaymentMethodCashList, false);
            if (oResult != null)
            {
                paymentMethod = new PaymentMethodOcredObject(oResult.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCash);
                Parent.PaymentMethod = paymentMethod;
                // A cash match clears a named card type, so the card and cash results do not
                // conflict.
                if (Parent?.CardType?.CardName != null)
                {
                    Parent.CardType = null;
                }
                return true;
            }
            oResult = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodCheckList, IgnorePaymentMethodList, false);
            if (oResult != null)
            {
                paymentMethod = new PaymentMethodOcredObject(oResult.OcredObj
                    , PaymentMethodOcredObject.EnumPaymentMethod.eCheck);
                Parent.PaymentMethod = paymentMethod;
                return true;
            }
            // Debit keywords are searched with no ignore list.
            oResult = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodDebitList, null, false);
            if (oResult != null)
            {
                paymentMethod = new PaymentMethodOcredObject(oResult.OcredObj
                    , PaymentMethodOcredObject.EnumPaymentMethod.eDebit);
                Parent.PaymentMethod = paymentMethod;
                return true;
            }

            if ((Parent.CardType != null) && (!isForceCash))
            {
                // Interac is the only card name treated as debit. These results carry no OCR
                // object.
                if (Parent.CardType?.Value == "Interac")
                {
                    paymentMethod = new PaymentMethodOcredObject()
                    {
                        PaymentMethod = PaymentMethodOcredObject.EnumPaymentMethod.eDebit
                    };
                }
                else
                {
                    paymentMethod = new PaymentMethodOcredObject()
                    {
                        PaymentMethod = PaymentMethodOcredObject.EnumPaymentMethod.eCard
                    };
                }

                Parent.PaymentMethod = paymentMethod;
                return true;
            }
            if (!isForceCash)
            {
                oResult = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodCardList, IgnorePaymentMethodList, false);
                if (oResult != null)
                {
                    paymentMethod = new PaymentMethodOcredObject(oResult.OcredObj
                        , PaymentMethodOcredObject.EnumPaymentMethod.eCard);
                    Parent.PaymentMethod = paymentMethod;
                    return true;
                }
            }
            paymentMethod = new PaymentMethodOcredObject()
            {
                PaymentMethod = PaymentMethodOcredObject.EnumPaymentMethod.eCash
            };
            // Nothing matched, so cash is assumed with low reliability.
            paymentMethod.AdjustReliability(-50, "Unkown Payment Method");
            Parent.PaymentMethod = paymentMethod;
            return true;
        }
    }
}
