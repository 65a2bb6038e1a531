/*
 * Adds French and OCR-garbled labels to the inherited total analyzer. The labels cover what to
 * reject as a total and what marks the subtotal, the rounded total and the grand total. Each added
 * search entry ends with the parent's price expression.
 */
using System.Linq;

namespace Mivolix.OCR.Accounting.Receipt.FR
{
    /// <summary>
    /// レシート解析用のクラス
    /// 小計情報を探す
    /// </summary>
    internal class RecieptOcrFRPayment_TotalAnalyzer : ENCA.RecieptOcrENCAPayment_TotalAnalyzer
    {
        protected override string[] StrTotalNGList
        {
            get
            {
                // Subtotals, tax totals, discounts and net amounts look like totals but are
                // rejected. Patterns such as "VA[1L]E\:?[1U]R TOTAL:" allow for misread letters.
                return base.StrTotalNGList.Concat(new string[] {
                    "SOUS-TOTAL",
                    "VALEUR .....","avant","VALE.R T.TA.","Rabais",
                    "TOTAL TV[OQ]","TOTAL T?PS","Paiement Total","SOUS\\s?TOTAL",
                    "VA[1L]E\\:?[1U]R TOTAL:","Total net" ,"[TF]otal HT"
                }).ToArray();
            }
        }
        protected override string[] StrSubTotalList
        {
            get
            {
                return base.StrSubTotalList.Concat(new string[] {
                    "SOUS-TOTAL "+Parent.PRICE_EXPRESSION
                }).ToArray();
            }
        }
        protected override string[] strRoundTotalList
        {
            get
            {
                // The L of "TOTAL" is optional before "ARRONDI:".
                return base.strRoundTotalList.Concat(new string[] {
                    @"TOTAL? ARRONDI\: "+Parent.PRICE_EXPRESSION
                }).ToArray();
            }
        }


        protected override string[] SearchTotalList
        {
            get
            {
                // "[tf][o0a][tf][a9]" accepts total-like words with T read as F, O as 0 or a, and
                // L lost or misread. Optional bracketed text and separators may follow. Payment
                // lines such as Interac, Debit and "Montant TTC" also count as totals.
                return base.SearchTotalList.Concat(new string[] {

                    @"\b[tf][o0a][tf][a9].[ ]*(\(.*\))*[ -$%=:.]*" + Parent.PRICE_EXPRESSION,
                                                @"[tf][o0a][tfI][a9][lI1]\s*" + Parent.PRICE_EXPRESSION,
                    "Amount Paid" + Parent.PRICE_EXPRESSION,
                    "TOTL"+ Parent.PRICE_EXPRESSION,@"In[it]er[ad]c\s?"+ Parent.PRICE_EXPRESSION,
                    @"De?bit\s?"+ Parent.PRICE_EXPRESSION,"TOW\\s?"+ Parent.PRICE_EXPRESSION,
                    "Somme Totale"+ Parent.PRICE_EXPRESSION,"ACHA[TI]" + Parent.PRICE_EXPRESSION,
                    @"paye[: ]?"+ Parent.PRICE_EXPRESSION,"TOT\\sAt"+ Parent.PRICE_EXPRESSION,
                    @"Total d0?\s?"+ Parent.PRICE_EXPRESSION,"Montant TTC"+ Parent.PRICE_EXPRESSION,
                }).ToArray();
            }
        }

        #region Constructors
        public RecieptOcrFRPayment_TotalAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }
        #endregion
    }
}
