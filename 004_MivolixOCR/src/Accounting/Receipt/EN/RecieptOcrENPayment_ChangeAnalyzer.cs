/*
 * Finds the change amount on the receipt. The change labels are searched with an ignore-word list
 * and a filter that accepts only candidates whose parsed amount is below 100 in absolute value.
 * The hit's price is parsed, made non-negative, registered for its rectangle and stored as the
 * parent's change, or null when nothing is found. The payment-method analyzer reads this value to
 * decide whether to try generic card words.
 */
namespace Mivolix.OCR.Accounting.Receipt.EN
{
    using System;

    using Mivolix.OCR.Accounting;
    using Mivolix.OCR.Accounting.Receipt;    

    internal class RecieptOcrENPayment_ChangeAnalyzer : AbsReceiptOcrPaymentElementAnalyzer
    {
        protected virtual string[] StrChangeList
        {
            get
            {
                // Besides CHANGE and CNG, the third pattern allows a missing leading C or trailing
                // E and q in place of g, as in "hanqe 3.00".
                return new string[]
                {
                     @"\bCHANGE.*"+ Parent.PRICE_EXPRESSION
                   , @"CNG.*"+ Parent.PRICE_EXPRESSION
                   , @"\bc?han[qg]e?.*"+ Parent.PRICE_EXPRESSION
                   , @"\bCG\s*"+ Parent.PRICE_EXPRESSION
                };
            }
        }

        protected String[] SearchChangeList
        {
            get { return StrChangeList; }
        }

        /// <summary>
        /// Lines containing these words, such as "cash back 20.00" or "Tendered 50.00", are not
        /// taken as change.
        /// </summary>
        private String[] strTotalNGList = new String[]
        {
             "ITEM"
            ,"NUMBER"
            ,"%"
            ,"cash back"
            ,"saving"
            ,"save"
            ,"Tendered"
            ,"Discount"

        };
        protected String[] IgnoreChnageList
        {
            get {return this.strTotalNGList;}
        }

        public RecieptOcrENPayment_ChangeAnalyzer( RecieptOcrENPaymentAnalyzer parent )
            : base( parent )
        {
        }

 
        public override bool AnalyzeElementMethod()
        {
            CFoundObject found = OcrHelper.SearchString(Parent.OcredString
                                                        , this.SearchChangeList
                                                        , this.IgnoreChnageList
                                                        , true
                                                        , 0
                                                        , IsValidChangeCandidate
                                                      );

            AmountOcredObject amountObj = null;
            if ( null != found )
            {
                amountObj = Parent.SearchPrice(found.OcredObj);
                if ( null != amountObj )
                {
                    amountObj.Amount = Math.Abs(amountObj.Amount);
                    OcredObject obj = amountObj;
                    this.Parent.OcredData.UpdateOcredObjectRect(obj);
                }
            }

            Parent.Change = amountObj;


            return ( null != amountObj );
        }

        private bool IsValidChangeCandidate(ref CFoundObject canInfo)
        {
            // An unparseable price counts as zero and passes; for example 4.25 or -4.25 is
            // accepted, while 250.00 is rejected.
            if (Math.Abs(Parent.SearchPrice(canInfo.OcredObj)?.Amount ?? (decimal)0) < 100)
            {        
                return true;
            }
            return false;
        }
    }
}
