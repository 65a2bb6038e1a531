using System.Linq;

namespace Mivolix.OCR.Accounting.Receipt.ENCA
{
    /// <summary>
    /// Canadian total: a cash total rounded to the nickel counts as the total, and lines that
    /// total one tax (GST, HST, PST, QST, TPS, TVQ) do not.
    /// </summary>
    internal class RecieptOcrENCAPayment_TotalAnalyzer : EN.RecieptOcrENPayment_TotalAnalyzer
    {
        /// <summary>
        /// Rounded cash totals.
        /// </summary>
        protected virtual string[] strRoundTotalList
        {
            get => new string[]
            {
                @"\bROUND(ED|ING)?\s?TOTAL[^\n]*?" + Parent.PRICE_EXPRESSION,
                @"\bTOTAL\s?ROUNDED[^\n]*?" + Parent.PRICE_EXPRESSION,
            };
        }

        protected override string[] SearchTotalList
        {
            get => base.SearchTotalList.Concat(strRoundTotalList).ToArray();
        }

        protected override string[] StrTotalNGList
        {
            get => base.StrTotalNGList.Concat(new string[]
            {
                @"TOTAL\s?([G6HPQ]ST|TPS|TV[QH])",
                @"\bROUNDING\b(?!\s?TOTAL)",
            }).ToArray();
        }

        public RecieptOcrENCAPayment_TotalAnalyzer(RecieptOcrENCAPaymentAnalyzer parent) : base(parent)
        {
        }
    }
}
