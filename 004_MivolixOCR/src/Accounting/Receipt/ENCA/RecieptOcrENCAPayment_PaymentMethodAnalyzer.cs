/*
 * Decides how a receipt was paid by running keyword searches over the parent's OCR text in a fixed
 * priority order. The first hit is stored as Parent.PaymentMethod, and the order is cash, cheque,
 * an already known card type, debit, then generic card words. The card-word search is skipped when
 * the parent holds a positive change amount. When nothing matches, cash is assumed with lowered
 * reliability, so a payment method is set on every path. The result depends on Parent.Change and
 * Parent.CardType as they stand when this runs, and a cash hit can clear CardType.
 */
using Mivolix.OCR.Accounting.Receipt.EN;

namespace Mivolix.OCR.Accounting.Receipt.ENCA
{
    class RecieptOcrENCAPayment_PaymentMethodAnalyzer : RecieptOcrENPayment_PaymentMethodAnalyzer
    {
        public RecieptOcrENCAPayment_PaymentMethodAnalyzer(RecieptOcrENCAPaymentAnalyzer parent) : base(parent)
        {
        }


        public override bool AnalyzeElementMethod()
        {
            PaymentMethodOcredObject Method = null;
            bool IsCash = false;

            // if change exists , consider paymentmethod is cash.
            if ((Parent.Change != null) && (Parent.Change.Amount > 0))
            {
                IsCash = true;
            }

            // Cash is tried first and uses its own ignore list, so a cash keyword beats any card
            // type found earlier.
            var foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodCashList, IgnorePaymentMethodCashList);
            if (foundObj != null)
            {
                Method = new PaymentMethodOcredObject(foundObj.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCash);
                Parent.PaymentMethod = Method;
                // A card name contradicts a cash result, so the card type is dropped to keep the
                // two parent fields consistent.
                if (Parent?.CardType?.CardName != null)
                {
                    Parent.CardType = null;
                }
                return Method != null;
            }

            // Cheque uses the general payment-method ignore list rather than the cash one.
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodCheckList, IgnorePaymentMethodList);
            if (foundObj != null)
            {
                Method = new PaymentMethodOcredObject(foundObj.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCheck);
                Parent.PaymentMethod = Method;
                return Method != null;
            }

            //if CardType is Debit or other , persist to process as Debit or Card.
            if (Parent.CardType != null)
            {
                // No matched text backs this result; it is inferred only from the existing card
                // type, so no OCR object is attached.
                Method = new PaymentMethodOcredObject()
                {
                    PaymentMethod = PaymentMethodOcredObject.EnumPaymentMethod.eCard
                };
                Parent.PaymentMethod = Method;
                return Method != null;
            }

            // Debit is searched with no ignore list.
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodDebitList);
            if (foundObj != null)
            {
                Method = new PaymentMethodOcredObject(foundObj.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eDebit);
                Parent.PaymentMethod = Method;
                return Method != null;
            }

            // With a positive change amount the card words are not tried, so such receipts fall
            // through to the cash default.
            if (!IsCash)
            {
                foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodCardList, IgnorePaymentMethodList);
                if (foundObj != null)
                {
                    Method = new PaymentMethodOcredObject(foundObj.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCard);
                    Parent.PaymentMethod = Method;
                    return Method != null;
                }
            }

            // initialize current paymentMethod to CASH because of no match always.
            Method = new PaymentMethodOcredObject()
            {
                PaymentMethod = PaymentMethodOcredObject.EnumPaymentMethod.eCash
            };
            // The -50 marks this default as a guess rather than a keyword match.
            Method.AdjustReliability(-50, "Unkown Payment Method");
            Parent.PaymentMethod = Method;

            return Method != null;
        }
    }
}
