/*
 * Adds French and bilingual patterns to two regex lists inherited from the base accounting
 * analyzer. InvoiceWord gets invoice-number labels plus billing-date, credit-terms, due-date and
 * payable phrases. InvoiceOnly gets only the number labels, and every one of them also appears in
 * InvoiceWord. Both getters append to the inherited array and return a new array on each read.
 */
using Mivolix.OCR;
using System.Linq;

namespace OCRMgr.Particulars.Accounting.Analyzer.ENCA
{
    public class AccountingFRCATypeOcrAnalyzer : Mivolix.OCR.Accounting.AccountingTypeOcrAnalyzer
    {
        public override string[] InvoiceWord
        {
            get
            {
                // The unescaped "." in "num.ro" matches any single character there, so "numéro"
                // matches as well as "numero". The bare "\bfacture\b" matches any standalone
                // "facture", so it also matches many text spans that the longer labels match.
                return base.InvoiceWord.Concat(new string[] {
                    "\\bnum.ro\\s?de\\s?facture\\s?/\\s?invoice\\s?number\\b",
                    "\\bnumero\\s?de\\s?facture\\b",
                    "\\b_?no\\s?de\\s?facture",
                    "\\bn\\s*facture\\b",
                    "\\bno\\s*facture",
                    "#\\s*facture\\b",
                    "\\bn:\\b",
                    "\\bfacture\\s?numero\\b",
                    "\\bN\\s?de\\s?facture\\b",
                    "\\bfacture\\s?#\\s?:",
                    "\\bfacture\\s?:",
                    "\\binvoice\\s*#\\.",
                    "\\bfacture\\b",
                    "\\bno\\s?de\\s?facture\\s?/\\s?vente\\b",
                    "\\bfacture\\s?/\\s?invoice\\s?no:\\b",
                    "\\bdate\\s?de\\s?facturation:?",
                    "\\bprepare\\s?le\\b",
                    "\\bjours\\s?/\\s?days\\b",
                    "\\bterms\\s?de\\s?credit",
                    "\\bpayable:\\b",
                    "\\bjours\\b",
                    "\\bdate\\s?dexigibilite\\b",
                    "\\bdate\\s?decheance\\b",
                    "\\bperiod\\s?de\\s?facturation\\b",
                    "\\bprime\\s?payable\\b",
                }).ToArray();
            }
        }
        public override string[] InvoiceOnly
        {
            get
            {
                // Leaves out the bare "facture", "n:" and the date and terms phrases that
                // InvoiceWord adds, so this list keeps only labels that name an invoice number.
                return base.InvoiceOnly.Concat(new string[] {
                    "\\bnum.ro\\s?de\\s?facture\\s?/\\s?invoice\\s?number\\b",
                    "\\bnumero\\s?de\\s?facture\\b",
                    "\\b_?no\\s?de\\s?facture",
                    "\\bn\\s*facture\\b",
                    "\\bno\\s*facture",
                    "#\\s*facture\\b",
                    "\\bfacture\\s?numero\\b",
                    "\\bN\\s?de\\s?facture\\b",
                    "\\bfacture\\s?#\\s?:",
                    "\\bfacture\\s?:",
                    "\\binvoice\\s*#\\.",
                }).ToArray();
            }
        }
    }
}
