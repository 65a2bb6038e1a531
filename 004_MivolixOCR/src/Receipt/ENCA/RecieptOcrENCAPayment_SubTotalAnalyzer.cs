/*
 * Appends two subtotal labels after the base list: SBTL, and SOUS TOTAL with one optional
 * character between the words. Each is followed by the parent's price pattern.
 */
using Mivolix.OCR.Receipt.EN;
using System.Linq;

namespace Mivolix.OCR.Receipt.ENCA
{
    public class RecieptOcrENCAPayment_SubTotalAnalyzer : RecieptOcrENPayment_SubTotalAnalyzer
    {
        protected override string[] SearchSubTotalList
        {
            get
            {
                return base.SearchSubTotalList.Concat(new string[] {
                                @"SBTL.*" + Parent.PRICE_EXPRESSION,     // "SUBTOTAL" truncated in middle
                                @"SOUS.?TOTAL.*" + Parent.PRICE_EXPRESSION,
                }).ToArray();
            }
        }

        public RecieptOcrENCAPayment_SubTotalAnalyzer(RecieptOcrENCAPaymentAnalyzer parent) : base(parent)
        {
        }
    }
}
