/*
 * Extracts the last four digits of a card number from the receipt's OCR text, but only once the
 * parent already records a card or debit payment, so the payment-method analyzer must run first.
 * The first hit from the pattern list is cut down to its final four-digit run. It is then wrapped
 * as a card-number object, registered with the OCR data for its rectangle, and stored on the
 * parent. On any failure the parent's card number is set to null.
 */
using System.Text.RegularExpressions;
using static Mivolix.OCR.Accounting.Receipt.PaymentMethodOcredObject;

namespace Mivolix.OCR.Accounting.Receipt.EN
{
    class RecieptOcrENPayment_CardNumberAnalyzer : AbsReceiptOcrPaymentElementAnalyzer
    {
        protected virtual string[] SearchCardNumberList
        {
            get { return this.strCardNumberList; }
        }

        /// <summary>
        /// Patterns cover a "CARD NO" or "CARD #" line, masked digits such as "****1234" or "xxxx
        /// 1234", and "Credit", "ACCT", "Acct" or "Aut" lines; a hit with no four-digit run is
        /// dropped below.
        /// </summary>
        private string[] strCardNumberList = new string[] { @"CARD.*(NO|#).*[0-9]{4}"
                                                          , @"(w|\*|x)+ ?[0-9]{4}\b"
                                                          , @"Credit.*[0-9|\/]{1,4}"
                                                          , @"\bACCT.*\d{4}.*\b"
                                                          , @"\bA((cc)|u)t.*\d{4}.*\b"
        };

        public RecieptOcrENPayment_CardNumberAnalyzer( RecieptOcrENPaymentAnalyzer parent )
            :base( parent )
        {
        }

        public override bool AnalyzeElementMethod()
        {
            // A missing payment method, or one other than card or debit, clears any earlier card
            // number and reports failure.
            if ( null == this.Parent.PaymentMethod 
              || ( this.Parent.PaymentMethod.PaymentMethod != EnumPaymentMethod.eCard
                && this.Parent.PaymentMethod.PaymentMethod != EnumPaymentMethod.eDebit   ))
            {
                this.Parent.CardNumber = null;
                return false;
            }

            CFoundObject found  = OcrHelper.SearchString(this.Parent.OcredString
                                                        ,this.SearchCardNumberList
                                                        , null
                                                      );

            CardNumberOcredObject  cardNumObj = null;
            if ( null != found )
            {
                // Trims trailing text after the last run of four digits, so "CARD # 1234 APPROVED"
                // becomes "CARD # 1234"; a match without four digits gives no card number.
                if ( Regex.IsMatch(found.OcredObj.Value,".*\\d{4}.*") )
                {
                    Match matchNum = Regex.Match(found.OcredObj.Value,".*\\d{4}");
                    found.OcredObj.Value = matchNum.Value;

                    // Keeps the final four characters, the four digits, as the card digits.
                    found.OcredObj.Value = found.OcredObj.Value.Substring( found.OcredObj.Value.Length - 4 , 4 );

                    cardNumObj = new CardNumberOcredObject( found.OcredObj );
                    OcredObject obj = cardNumObj;
                    this.Parent.OcredData.UpdateOcredObjectRect(obj);
                }
            }

            this.Parent.CardNumber = cardNumObj;

            return ( null != cardNumObj );
        }
    }
}
