/*
 * Extends the inherited tax analyzer with French-receipt tax patterns and phrases to ignore.
 */
using System.Linq;

namespace Mivolix.OCR.Accounting.Receipt.FR
{
    /// <summary>
    /// レシート解析用のクラス
    /// 納付情報を探す
    /// </summary>
    public class RecieptOcrFRPayment_TaxAnalyzer : ENCA.RecieptOcrENCAPayment_TaxAnalyzer
    {
        protected override string[] SearchTaxList
        {
            get
            {
                // The added patterns cover a percent rate followed by an amount, "TAX" or "IAX"
                // followed by a digit, and the word TAX anywhere before an amount. All use the
                // parent's tax price expression.
                return base.SearchTaxList.Concat(new string[] {
                    @"(\d{1,2})\s*%.*" + Parent.PRICE_EXPRESSION_FORTAX, @"[TI]AX[\d].*" + Parent.PRICE_EXPRESSION_FORTAX,@"\b[TI]AX.*\b" + Parent.PRICE_EXPRESSION_FORTAX
                }).ToArray();
            }
        }
        protected override string[] IgnoreTexList
        {
            get
            {
                // Phrases such as "AFTER TAX" and "taxable" name tax without stating a tax amount.
                return base.IgnoreTexList.Concat(new string[] {
@"\bAFTER TAX",@"\bw/ Tax",@"\btaxable",
@"\bPURCHASE",@"\bT.V.O. Taxe",@"\bT.P.S. Taxe",
                }).ToArray();
            }
        }
        #region Constructors
        public RecieptOcrFRPayment_TaxAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }
        #endregion
    }
}
