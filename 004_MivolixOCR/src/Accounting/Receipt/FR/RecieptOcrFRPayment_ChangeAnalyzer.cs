/*
 * Extends the inherited change patterns with French words for change, each followed by the
 * parent's price expression. All other behaviour comes from the ENCA change analyzer.
 */
using System.Linq;

namespace Mivolix.OCR.Accounting.Receipt.FR
{
    /// <summary>
    /// レシート解析用のクラス
    /// "CHANGE "で始まる場所を探す
    /// あくまでCHANGEが先頭でなければならない
    /// </summary>
    internal class RecieptOcrFRPayment_ChangeAnalyzer : ENCA.RecieptOcrENCAPayment_ChangeAnalyzer
    {
        protected override string[] StrChangeList
        {
            get
            {
                // The French entries are appended after the base patterns.
                return base.StrChangeList.Concat(new string[] {
                    "RENDU.*"+Parent.PRICE_EXPRESSION,"MONNAIE.*" + Parent.PRICE_EXPRESSION
                }).ToArray();
            }
        }

        #region Constructors
        public RecieptOcrFRPayment_ChangeAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }
        #endregion
    }
}
