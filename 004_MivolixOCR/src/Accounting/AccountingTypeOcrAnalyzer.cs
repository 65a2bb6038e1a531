using System.Linq;
using Mivolix.OCR.Analyzer;
using Mivolix.OCR.Intermediate;

namespace Mivolix.OCR.Accounting
{
    /// <summary>
    /// Tells an invoice from a receipt by its keywords: a page with an invoice-only label, or
    /// with two different invoice words, is an invoice; any other page is a receipt.
    /// </summary>
    public class AccountingTypeOcrAnalyzer : IOcrAnalyzer<AccountingOcrType>
    {
        /// <summary>
        /// Words that invoices carry: their number and date labels, terms, due date, billing
        /// addresses. Receipts may carry one of them.
        /// </summary>
        public virtual string[] InvoiceWord
        {
            get => new string[]
            {
                "\\binvoice\\s?(no|number|num|#)",
                "\\binvoice\\s?date\\b",
                "\\bdue\\s?date\\b",
                "\\bterms\\b",
                "\\bbill\\s?to\\b",
                "\\bship\\s?to\\b",
                "\\bremit\\s?to\\b",
                "\\bnet\\s?\\d{1,2}\\s?days\\b",
                "\\bbalance\\s?due\\b",
                "\\bamount\\s?due\\b",
                "\\bpurchase\\s?order\\b",
                "\\bp\\.?o\\.?\\s?(no|number|#)",
            };
        }

        /// <summary>
        /// Labels that only invoices carry.
        /// </summary>
        public virtual string[] InvoiceOnly
        {
            get => new string[]
            {
                "\\binvoice\\s?(no|number|num|#)",
                "\\binvoice\\s?date\\b",
            };
        }

        public bool LoadIntermediateData(ref IntermediateOcredData interData)
        {
            if (interData?.EngineType == typeof(Mivolix.OCR.Engine.Chrinfo.OcrEngine))
            {
                return new AccountingOcrResultCSVLoader().LoadData(interData);
            }
            return false;
        }

        public AccountingOcrType DoAnalyze(IntermediateOcredData interData)
        {
            string text = interData?.OcredString ?? string.Empty;
            if (OcrHelper.IsTargetExpressionMatch(text, InvoiceOnly))
            {
                return AccountingOcrType.Invoice;
            }
            int found = InvoiceWord.Count(word => OcrHelper.IsTargetExpressionMatch(text, new[] { word }));
            return found >= 2 ? AccountingOcrType.Invoice : AccountingOcrType.Receipt;
        }
    }
}
