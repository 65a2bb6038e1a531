/*
 * Extracts the last four digits of a card number, but only after a card or debit payment method
 * was found. It appends masked-number and French and English label forms to the base patterns.
 * Masks of 13 or more characters are rejected through the NG list.
 */
using Mivolix.OCR.Receipt.EN;
using System.Linq;

namespace Mivolix.OCR.Receipt.FR
{
    class RecieptOcrFRPayment_CardNumberAnalyzer : RecieptOcrENPayment_CardNumberAnalyzer
    {
        /// <summary>
        /// Masks of 13 or more stars, x's or dots before four digits are rejected; the search
        /// patterns accept only 2 to 12.
        /// </summary>
        string[] CardNumberNGList = new string[]{
                @"(\*{13,}|x{13,}|\.{13,}) ?[0-9]{4}\b",

        };
        protected override string[] SearchCardNumberList
        {
            get
            {
                return base.SearchCardNumberList
                    .Concat(new string[] { 
                        //以下 fr 用
				        @"(\*{2,12}|x{2,12}|\.{2,12}) ?[0-9]{4}\b",
                        @"Last\s4\sdigits\:\s?[0-9]{4}\b",
                        @"Card Nu[nm]ber\:?\s*.{12,16}\d{4}\b",
                        @"CREDIT CARD \#?\:\s*((A C )|(\d{4}))\*\s?\d{4}\b",
                       @"CARTE DE CREDIT\:\s*\d{4}\*\d{4}\b"

         }).ToArray();
            }
        }

        public RecieptOcrFRPayment_CardNumberAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }

        public override bool AnalyzeElementMethod()
        {
            // Without a card or debit payment method, any earlier card number is cleared and the
            // search is skipped. This relies on the payment-method analyzer having already set
            // Parent.PaymentMethod.
            if(Parent.PaymentMethod == null
                || (Parent.PaymentMethod.PaymentMethod != PaymentMethodOcredObject.EnumPaymentMethod.eCard
                    && Parent.PaymentMethod.PaymentMethod != PaymentMethodOcredObject.EnumPaymentMethod.eDebit))
            {
                Parent.CardNumber = null ;
                return false;
            }

            CFoundObject foundObj = OcrHelper.SearchString(Parent.OcredString, SearchCardNumberList, CardNumberNGList, false, 0, null,null, 1);
            CardNumberOcredObject cardNumberOcred = null;

            if(foundObj != null)
            {
                // Every pattern added here ends in four digits, so keeping the last four
                // characters leaves just those digits, e.g. "****1234" to "1234".
                foundObj.OcredObj.Value = foundObj.OcredObj.Value.Substring(foundObj.OcredObj.Value.Length - 4, 4);

                cardNumberOcred = new CardNumberOcredObject(foundObj.OcredObj);

                OcredObject ocredObject = cardNumberOcred;
                Parent.OcredData.UpdateOcredObjectRect(ref ocredObject);
            }

            // Null is stored when nothing matched, so a stale card number never survives.
            Parent.CardNumber = cardNumberOcred;
            return cardNumberOcred != null;
        }        
    }
}
