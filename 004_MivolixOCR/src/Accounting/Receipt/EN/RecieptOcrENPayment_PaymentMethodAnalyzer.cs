/*
 * Classifies how the receipt was paid by trying tests in a fixed priority: a cash-like tender line
 * with a price, check phrases, an already detected card brand, the word DEBIT, and, only when no
 * positive change was found, generic card words. Each test that succeeds stores its payment method
 * on the parent and returns at once, so the first match wins; if none succeeds the method defaults
 * to cash with lowered reliability. It reads the parent's change and card type, so those must be
 * set first, and it always returns true because every exit builds a payment object.
 */
namespace Mivolix.OCR.Accounting.Receipt.EN
{
    using Mivolix.OCR.Accounting;
    using Mivolix.OCR.Accounting.Receipt;
    using static Mivolix.OCR.Accounting.Receipt.PaymentMethodOcredObject;

    class RecieptOcrENPayment_PaymentMethodAnalyzer : AbsReceiptOcrPaymentElementAnalyzer
    {
        #region Search string list variables
        protected virtual string[] SearchPaymentMethodCashList
        {
            get 
            {
                // Gift card, point card and SBUX Card tenders with a price are classed as cash
                // here, alongside the parent's cash label.
                return new string[]
                {
                     Parent.PaymentCash + " .*"+ Parent.PRICE_EXPRESSION   // eg"CASH"
                   , "gift card .*"   + Parent.PRICE_EXPRESSION
                   , "point card.*"    +Parent.PRICE_EXPRESSION
                   , "SBUX Card.*"    +Parent.PRICE_EXPRESSION
                };
            }
        }

        /// <summary>
        /// Lines with cash back, cashier, change or cash card are not taken as a cash tender.
        /// </summary>
        protected virtual string[] IgnorePaymentMethodCashList
        {
            get
            {
                return new string[]
                {
                     "cash[ ]+back"
                   , "CASHIER"
                   , "change"
                   , "cash card"
                   , "CASH C?[HN]ANGE "
                };
            }
        }

        protected virtual string[] SearchPaymentMethodCheckList
        {
            get
            {
                return new string[]
                {
                     "Check total"
                   , "CHECK CARD TOTAL"
                   , "Personal Check"
                   , "CHECK TEND"
                };
            }
        }
        /// <summary>
        /// Shared by the check and generic card searches so that gift, point, birthday and greeting
        /// cards, the word "cards" and cash back lines do not count as a card or check payment.
        /// </summary>
        protected virtual string[] IgnorePaymentMethodList
        {
            get
            {
                return new string[]
                {
                     "cash[ ]+back"
                   , "CASHIER"
                   , "gift card"
                   , "point card"
                   , "birthday card"
                   , "change"
                   , "GREETING CARD"
                   , "cards"
                   , "cash card"
                };
            }
        }

        private string[] strPaymentMethod_Debit = new string[] { "DEBIT" };
        protected virtual string[] SearchPaymentMethodDebitList
        {
            get
            {
                return this.strPaymentMethod_Debit;
            }
        }

        /// <summary>
        /// Besides card words, "ACCT", "Acct", "Aut", "SWIPED" and "SETTLED TO" also mark a card
        /// payment, the first three matching the account lines the card-number analyzer reads.
        /// </summary>
        protected virtual string[] SearchPaymentMethodCardList
        {
            get
            {
                return new string[]
                {
                     @"\bcard\b"
                   , @"CARD TEND\b"
                   , @"\bccard\b"
                   , @"\bcredcard\b"
                   , "SWIPED"
                   , "ACCT"
                   , @"A((cc)|u)t"
                   , "SETTLED TO"
                };
            }
        }

        #endregion
        public RecieptOcrENPayment_PaymentMethodAnalyzer( RecieptOcrENPaymentAnalyzer parent )
            : base( parent )
        {
        }


        public override bool AnalyzeElementMethod()
        {
            PaymentMethodOcredObject payment = null;

            bool isChanged = false;
            // A null change makes the lifted comparison false, so only a positive change amount
            // sets the flag.
            if (Parent.Change?.Amount > 0)
            {
                isChanged = true;
            }

            // 支払方法 ： CASH
            // search candediates by SearchCashList
            CFoundObject found = OcrHelper.SearchString(this.Parent.OcredString
                                                       ,this.SearchPaymentMethodCashList
                                                       ,this.IgnorePaymentMethodCashList
                                                       );

            if ( null != found )
            {
                payment = new PaymentMethodOcredObject( found.OcredObj , PaymentMethodOcredObject.EnumPaymentMethod.eCash );
                this.Parent.PaymentMethod = payment;

                //Cashの場合カード種別はなしにする
                if (null != Parent?.CardType?.CardName)
                {
                    // Only a card type carrying a card name is cleared, so a detected brand does
                    // not stand alongside a cash payment.
                    Parent.CardType = null;
                }
                return ( null != payment );
            }

            // 支払方法 ： CHECK
            found = OcrHelper.SearchString(this.Parent.OcredString
                                          ,this.SearchPaymentMethodCheckList
                                          ,this.IgnorePaymentMethodList
                                          );

            if(null != found)
			{
				payment = new PaymentMethodOcredObject(found.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCheck);
				this.Parent.PaymentMethod = payment;

				return (null != payment);
			}

            // 支払方法 ： CARD
            if ( null != this.Parent.CardType )    // If the type of card was extracted , we assume it's card payment
            {
                // This payment object is built without a matched OCR object, since the evidence is
                // the card type found earlier.
                payment = new PaymentMethodOcredObject() { PaymentMethod = EnumPaymentMethod.eCard };
                this.Parent.PaymentMethod = payment;

                return ( null != payment );
            }
            // check debit
            found = OcrHelper.SearchString(this.Parent.OcredString
                                          ,this.SearchPaymentMethodDebitList
                                          ,null
                                          );

            if ( null != found )
            {
                payment = new PaymentMethodOcredObject( found.OcredObj
                                                      , PaymentMethodOcredObject.EnumPaymentMethod.eDebit
                                                      );
                this.Parent.PaymentMethod = payment;

                return ( null != payment );
            }
            // With positive change the loose card-word search is skipped; for example a receipt
            // with "CHANGE 2.50", "card" in a footer and no earlier match falls through to the
            // cash default.
            if (!isChanged)
            {
                // check credit
                found = OcrHelper.SearchString(this.Parent.OcredString
                , this.SearchPaymentMethodCardList
                , this.IgnorePaymentMethodList
                );

                if (null != found)
                {
                    payment = new PaymentMethodOcredObject(found.OcredObj
                                       , PaymentMethodOcredObject.EnumPaymentMethod.eCard
                    );
                    this.Parent.PaymentMethod = payment;

                    return (null != payment);
                } 
            }

            // If the payment method was not found, we treated it as PaymentMethod = "CASH"
            payment = new PaymentMethodOcredObject() { PaymentMethod = EnumPaymentMethod.eCash };
            // The guessed cash result has its reliability lowered by 50 with a reason text.
            payment.AdjustReliability(-50, "Unkown Payment Method");
            this.Parent.PaymentMethod = payment;

            return ( null != payment );
        }
    }
}
