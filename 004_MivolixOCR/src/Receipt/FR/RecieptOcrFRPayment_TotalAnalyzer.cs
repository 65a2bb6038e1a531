/*
 * Extends total detection for French receipts. It adds labels that must not be read as the grand
 * total, such as subtotals, net or pre-tax totals and tax totals. It also adds a French subtotal
 * form, a rounded-total form, and many OCR-tolerant total labels each followed by the parent's
 * price expression.
 */
using System.Linq;
using Mivolix.OCR.Receipt.EN;
using Mivolix.OCR.Receipt.ENCA;

namespace Mivolix.OCR.Receipt.FR
{
    class RecieptOcrFRPayment_TotalAnalyzer : RecieptOcrENCAPayment_TotalAnalyzer
    {
        /// <summary>
        /// Every label here names a partial or pre-tax amount, so a line containing one is never
        /// taken as the final total.
        /// </summary>
        protected override string[] StrTotalNGList {
            get => base.StrTotalNGList.
                    Concat(new string[]{
                        "SOUS-TOTAL",
					    "VALEUR .....",	//	fr_sambc_tw_bo_src_2067.txt
					    "avant",
                        "VALE.R T.TA.",
                        "Rabais",
                        "TOTAL TV[OQ]",
                        "TOTAL T?PS",
                        "Paiement Total",
                        @"SOUS\s?TOTAL",
                        "VA[1L]E\\:?[1U]R TOTAL:",
                        "Total net",
                        "[TF]otal HT"// "fr_kp_0618_1_5_bo_src_219653.pdf",からBO解像度で "Total net","Total HD" の表記で読みとれたのでBigOCRの時はNG 
                    }).ToArray();
        }

        /// <summary>
        /// Subtotals need the literal "SOUS-TOTAL " with a trailing space before the price.
        /// </summary>
        protected override string[] StrSubTotalList {
            get => base.StrSubTotalList.Concat(new string[] { "SOUS-TOTAL " + Parent.PRICE_EXPRESSION }).ToArray();
            }

        /// <summary>
        /// "TOTAL? ARRONDI: " allows "TOTA" or "TOTAL" before the rounded amount.
        /// </summary>
        protected override string[] strRoundTotalList {
            get => base.strRoundTotalList.Concat(new string[]{
				//以下 fr 用
					"TOTAL? ARRONDI\\: " + Parent.PRICE_EXPRESSION,	//jpg.
                    }).ToArray();
        }
        /// <summary>
        /// The first two patterns allow OCR letter swaps (t/f, o/0/a, a/9, l/I/1). The first also
        /// allows a parenthetical and separator symbols between label and price. Payment labels
        /// such as Interac and Debit with an amount are also read as totals.
        /// </summary>
        protected override string[] SearchTotalList {
            get {

                return base.SearchTotalList
                    .Concat(new string[]{
						//以下 fr 用
							@"\b[tf][o0a][tf][a9].[ ]*(\(.*\))*[ -$%=:.]*" + Parent.PRICE_EXPRESSION,	
							@"[tf][o0a][tfI][a9][lI1]\s*" + Parent.PRICE_EXPRESSION,
							 "Amount Paid" + Parent.PRICE_EXPRESSION,
							 "TOTL" + Parent.PRICE_EXPRESSION,
							 @"In[it]er[ad]c\s?" + Parent.PRICE_EXPRESSION,
								 "De?bit\\s?" + Parent.PRICE_EXPRESSION,//fr_sambc_tw_bo_src_2068.txt
								 "TOW\\s?" + Parent.PRICE_EXPRESSION,
							 "Somme Totale" + Parent.PRICE_EXPRESSION,
							 "ACHA[TI]" + Parent.PRICE_EXPRESSION,
							 "paye[: ]?" + Parent.PRICE_EXPRESSION,
							 "TOT\\sAt" + Parent.PRICE_EXPRESSION,
							 @"Total d0?\s?" + Parent.PRICE_EXPRESSION,	//10354.fr.pdf_4
							 "Montant TTC" + Parent.PRICE_EXPRESSION	//10383.fr.zip
						}).ToArray();
            }
        }

        public RecieptOcrFRPayment_TotalAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }
    }
}
