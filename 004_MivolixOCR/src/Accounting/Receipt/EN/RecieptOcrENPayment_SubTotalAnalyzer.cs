/*
 * Finds the subtotal by searching the OCR text for subtotal labels followed by a price, with no
 * ignore words and no candidate filter. It then parses the hit's price, registers it for its
 * rectangle and stores it as the parent's subtotal, which is null when nothing matches.
 */
namespace Mivolix.OCR.Accounting.Receipt.EN
{

    public class RecieptOcrENPayment_SubTotalAnalyzer : AbsReceiptOcrPaymentElementAnalyzer
    {
        #region Search string list

        protected virtual string[] SearchSubTotalList
        {
            get
            {
                // [BH3] accepts H or 3 in place of B and TOTA. takes any last letter, so "SUHTOTAL
                // 9.99" matches; NET TOTAL also counts, and the last pattern accepts any SUB-like
                // word before a price.
                return new string[]
                {
                     @"SU[BH3]-TOTA..*"+ Parent.PRICE_EXPRESSION
                   , @"SU[BH3]TOTA..*"+ Parent.PRICE_EXPRESSION
                   , @"SU[BH3] TOTA..*"+ Parent.PRICE_EXPRESSION
                    //Net order subtotal
                    , @"NET TOTA..*"+ Parent.PRICE_EXPRESSION
                    , @"SU[BH3].*" + Parent.PRICE_EXPRESSION

                };
            }
        }

        #endregion

        public RecieptOcrENPayment_SubTotalAnalyzer( RecieptOcrENPaymentAnalyzer parent )
            : base( parent )
        {
        }

        public override bool AnalyzeElementMethod()
        {
            CFoundObject found = OcrHelper.SearchString(this.Parent.OcredString
                                                       ,this.SearchSubTotalList
                                                       ,null
                                                       ,true
                                                       ,0
                                                       , null
                                                       );

            AmountOcredObject amountObj = null;
            if ( null != found )
            {
                amountObj = Parent.SearchPrice(found.OcredObj);
                OcredObject obj = amountObj;
                this.Parent.OcredData.UpdateOcredObjectRect(obj);
            }

            this.Parent.SubTotal = amountObj;


            return ( null != amountObj );


        }

    }
}
