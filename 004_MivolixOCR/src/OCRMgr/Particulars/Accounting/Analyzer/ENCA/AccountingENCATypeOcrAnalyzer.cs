/*
 * Adds extra English invoice-number label patterns to the regex list inherited from the base
 * accounting analyzer, including slash-joined bilingual labels and the variant spellings "invoke"
 * and "invoic".
 */
using Mivolix.OCR;
using System.Linq;

namespace OCRMgr.Particulars.Accounting.Analyzer.ENCA
{
    public class AccountingENCATypeOcrAnalyzer : Mivolix.OCR.Accounting.AccountingTypeOcrAnalyzer
    {
        public override string[] InvoiceWord
        {
            get
            {
                // Concat keeps the base patterns first and builds a new array on every read, so
                // changes to a returned array never reach later reads.
                return base.InvoiceWord.Concat(new string[] {
                    "\\binvoice\\s?no\\.:\\b",
                    "\\bour\\s?invoice\\s?no\\b",
                    "\\binvoice/order\\s?#/?",
                    "\\bfacture/invoice\\s?#?",
                    "\\binvoice/facture",
                    "\\binvoke\\s?#",
                    "\\binvoic\\s?no\\b",
                }).ToArray();
            }
        }
    }
}
