/*
 * Adds French change labels ("RENDU", "MONNAIE") to the ENCA change patterns. Each must be
 * followed by the parent's price expression somewhere later on the line.
 */
using Mivolix.OCR.Receipt.EN;
using Mivolix.OCR.Receipt.ENCA;
using System.Linq;

namespace Mivolix.OCR.Receipt.FR
{
    class RecieptOcrFRPayment_ChangeAnalyzer : RecieptOcrENCAPayment_ChangeAnalyzer
    {
        protected override string[] StrChangeList
        {
            get
            {
                return base.StrChangeList.Concat(new string[]  {
                	//以下 fr 用
					"RENDU.*" + Parent.PRICE_EXPRESSION,
					"MONNAIE.*" + Parent.PRICE_EXPRESSION      //10000.fr.pdf_2

            }).ToArray();
            }
        }

        public RecieptOcrFRPayment_ChangeAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }
    }
}
