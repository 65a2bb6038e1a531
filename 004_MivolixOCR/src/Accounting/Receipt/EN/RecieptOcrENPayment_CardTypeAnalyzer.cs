/*
 * Decides which card brand the receipt names by searching the OCR text with each brand's pattern
 * list in turn. The first brand that matches becomes the result, but a match for a second brand
 * discards it as ambiguous and stops the loop, so exactly one brand must match. The chosen object
 * has its rectangle registered and is stored as the parent's card type, which is null when no
 * brand or several brands match.
 */
namespace Mivolix.OCR.Accounting.Receipt.EN
{
    public class RecieptOcrENPayment_CardTypeAnalyzer : AbsReceiptOcrPaymentElementAnalyzer
    {
        protected CardSearchInfo[] SearchCardInfoList
        {
            get 
            {
                // A fresh array is built on each read; for example "VISA/MASTERCARD" matches a
                // VISA pattern and also "MASTER.*CA", so it yields no card type.
                return new CardSearchInfo[]
                {
                    new CardSearchInfo("VISA",this.strCardType_VISA)
                   ,new CardSearchInfo("AMERICAN EXPRESS",this.strCardType_AMEX)
                   ,new CardSearchInfo("MASTERCARD",this.strCardType_MASTERCARD)
                };
            }
        }

        /// <summary>
        /// The lookarounds reject "visa" directly after "debit " or directly before " debit", so a
        /// debit-card line does not count as VISA.
        /// </summary>
        protected string[] strCardType_VISA = new string[]
        {
            "(?<!debit )visa(?! debit)"
           ,@"VI\*\*"
           ,"VISA/MASTERCARD"
        };

        protected string[] strCardType_AMEX = new string[]
        {
            "AMEX|AMERICANE"
           ,"AMERICAN EXPRESS"
           ,"AM EXPRESS"
           ,"AMERICAN EXP"
        };

        protected string[] strCardType_MASTERCARD = new string[]
        {
            "MASTER.*CA|MSTRCARD"
        };

        public RecieptOcrENPayment_CardTypeAnalyzer( RecieptOcrENPaymentAnalyzer parent )
            : base( parent )
        {
        }

        public override bool AnalyzeElementMethod()
        {
            CardTypeOcredObject cardTypeObj = null;
            foreach ( CardSearchInfo cardInfo in this.SearchCardInfoList )
            {
                CFoundObject found = OcrHelper.SearchString(this.Parent.OcredString
                                                           ,cardInfo.SearchList
                                                           ,null
                                                           );

                if ( null != found )
                {
                    if ( null == cardTypeObj )
                    {
                        cardTypeObj = new CardTypeOcredObject( found.OcredObj , cardInfo.CardName );
                        // The value is replaced with the canonical brand name instead of the
                        // matched OCR text.
                        cardTypeObj.Value = cardInfo.CardName;
                    }
                    else
                    {
                        cardTypeObj = null;
                        break;
                    }
                }
            }

            if ( null != cardTypeObj )
            {
                OcredObject obj = cardTypeObj;
                this.Parent.OcredData.UpdateOcredObjectRect(obj);
            }

            this.Parent.CardType = cardTypeObj;

            return ( null != cardTypeObj );

        }

        protected class CardSearchInfo
        {
            public string CardName { get; private set; }
            public string[] SearchList   { get; private set; }

            public CardSearchInfo( string cardName , string[] searchList )
            {
                this.CardName = cardName;
                this.SearchList = searchList;
            }
        }
    }
}
