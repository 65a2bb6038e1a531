/*
 * Chooses the payment method by trying evidence in a fixed order. First cash, check and debit
 * keywords are tried. Then the card brand found earlier is used, unless change was given. Then
 * card keywords are tried, again only without change. Otherwise it defaults to cash with reduced
 * reliability. Every path sets Parent.PaymentMethod to a new object, so the method always returns
 * true.
 */
using Mivolix.OCR.Receipt.EN;
using Mivolix.OCR.Receipt.ENCA;
using System.Linq;

namespace Mivolix.OCR.Receipt.FR
{
    class RecieptOcrFRPayment_PaymentMethodAnalyzer : RecieptOcrENCAPayment_PaymentMethodAnalyzer
    {
        /// <summary>
        /// "D.?BIT" accepts any one character or none between D and BIT, so misread accents still
        /// match.
        /// </summary>
        protected override string[] SearchPaymentMethodDebitList
        {
            get
            {
                return base.SearchPaymentMethodDebitList
                    .Concat(new string[]  {
	//以下 fr 用
                     "CARTE\\sDBIT",
                     "D.?BIT"
                }).ToArray();
            }
        }

        /// <summary>
        /// Cash keywords count only when a price follows them on the line.
        /// </summary>
        protected override string[] SearchPaymentMethodCashList
        {
            get
            {
                return base.SearchPaymentMethodCashList
                    .Concat(new string[]  {
    
                     "COMPTANT .*" + Parent.PRICE_EXPRESSION,
					 "ARGENT .*" + Parent.PRICE_EXPRESSION


                }).ToArray();
            }
        }

        public RecieptOcrFRPayment_PaymentMethodAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }

        /// <summary>
        /// 支払い方法を検索します。
        /// </summary>
        /// <returns></returns>
        public override bool AnalyzeElementMethod()
        {
            PaymentMethodOcredObject rValue = null;
            bool IsChange = false;
            // A positive change amount suggests cash, so it blocks the card-based fallbacks below.
            // A null Change leaves IsChange false.
            if (Parent.Change?.Amount > 0)
            {
                IsChange = true;
            }
            CFoundObject foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodCashList, IgnorePaymentMethodCashList, false, 0, null, null, 1);
            if (foundObj != null)
            {
                rValue = new PaymentMethodOcredObject(foundObj.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCash);

                Parent.PaymentMethod = rValue;
                // When cash is found, a card brand found earlier is cleared so the result does not
                // carry both.
                if (Parent?.CardType?.CardName != null)//minus cash for mastercard
                {
                    Parent.CardType = null;
                }
                return rValue != null;
            }
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodCheckList, IgnorePaymentMethodList, false, 0, null, null, 1);

            if (foundObj != null)
            {
                rValue = new PaymentMethodOcredObject(foundObj.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCheck);

                Parent.PaymentMethod = rValue;

                return rValue != null;
            }

            // Debit keywords are searched without any ignore list.
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodDebitList, null, false, 0, null, null, 1);

            if (foundObj != null)
            {
                rValue = new PaymentMethodOcredObject(foundObj.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eDebit);

                Parent.PaymentMethod = rValue;

                return rValue != null;
            }

            // No keyword matched, so the brand found earlier decides: "Interac" means debit and
            // any other brand means card. These objects carry no source text.
            if(Parent.CardType != null && !IsChange)
            {
                if( Parent.CardType?.Value == "Interac")
                {
                    rValue = new PaymentMethodOcredObject { PaymentMethod = PaymentMethodOcredObject.EnumPaymentMethod.eDebit };
                }
                else
                {
                    rValue = new PaymentMethodOcredObject { PaymentMethod = PaymentMethodOcredObject.EnumPaymentMethod.eCard };
                }

                Parent.PaymentMethod = rValue;

                return rValue != null;
            }
			
			if(!IsChange)
			{
				foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPaymentMethodCardList, IgnorePaymentMethodList, false, 0, null, null, 1);

				if (foundObj != null)
				{
					rValue = new PaymentMethodOcredObject(foundObj.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCard);

					Parent.PaymentMethod = rValue;

					return rValue != null;
				}
			}

            // With no evidence at all, the method falls back to cash and lowers reliability by 50.
            rValue = new PaymentMethodOcredObject { PaymentMethod = PaymentMethodOcredObject.EnumPaymentMethod.eCash };
            rValue.AdjustReliability(-50, "Unkown Payment Method");
            Parent.PaymentMethod = rValue;

            return rValue != null;
        }
    }
}
