/*
 * Extends the inherited subtotal patterns with two forms, SBTL and SOUS TOTAL (any one character
 * or none between the words), each followed by the parent's price expression; the array is rebuilt
 * on every read.
 */
using Mivolix.OCR.Accounting.Receipt.EN;
using System.Linq;

namespace Mivolix.OCR.Accounting.Receipt.ENCA
{
    public class RecieptOcrENCAPayment_SubTotalAnalyzer : RecieptOcrENPayment_SubTotalAnalyzer
    {
        protected override string[] SearchSubTotalList
        {
            get => base.SearchSubTotalList.Concat(new string[]
                {
                    @"SBTL.*" + Parent.PRICE_EXPRESSION,
                    @"SOUS.?TOTAL.*" + Parent.PRICE_EXPRESSION
                }).ToArray();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">Parent Analyzer</param>
        public RecieptOcrENCAPayment_SubTotalAnalyzer(RecieptOcrENCAPaymentAnalyzer parent) : base(parent)
        {

        }
    }
}
