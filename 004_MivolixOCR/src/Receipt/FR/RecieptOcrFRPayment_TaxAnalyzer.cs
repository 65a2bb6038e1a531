/*
 * Extends tax detection with French receipt layouts and excludes phrases that mention tax without
 * stating a tax amount.
 */
using Mivolix.OCR.Receipt.ENCA;
using System.Linq;

namespace Mivolix.OCR.Receipt.FR
{
    /// <summary>
    /// 付加金の解析を行います。
    /// </summary>
    public class RecieptOcrFRPayment_TaxAnalyzer : RecieptOcrENCAPayment_TaxAnalyzer
    {
        /// <summary>
        /// Adds three forms: a one- or two-digit percentage followed by an amount; TAX or its
        /// misread IAX followed by a digit; and the word TAX anywhere before an amount.
        /// </summary>
        protected override string[] SearchTaxList
        {
            get
            {
                return base.SearchTaxList.Concat(new string[]  {
                    @"(\d{1,2})\s*%.*" + Parent.PRICE_EXPRESSION_FORTAX,
					@"[TI]AX[\d].*" + Parent.PRICE_EXPRESSION_FORTAX,
					@"\b[TI]AX.*\b" + Parent.PRICE_EXPRESSION_FORTAX
                }).ToArray();
            }
        }
        /// <summary>
        /// Lines containing these phrases are not taken as tax amounts.
        /// </summary>
        protected override string[] IgnoreTexList
        {
            get
            {
                return base.IgnoreTexList.Concat(new string[] {
                    @"\bAFTER TAX",
					@"\bw/ Tax",
					@"\btaxable",
                    @"\bPURCHASE",
                    @"\bT.V.O. Taxe",
                    @"\bT.P.S. Taxe"
                }).ToArray();
            }
        }

        public RecieptOcrFRPayment_TaxAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }
    }
}
