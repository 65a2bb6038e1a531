using Mivolix.OCR.Accounting.Invoice.EN;
using System.Linq;

namespace Mivolix.OCR.Accounting.Invoice.ENAU
{
    /// <summary>
    /// Australia uses the English total search; its labels come from the parent.
    /// </summary>
    public class InvoiceOcrENAUPayment_TotalAnalyzer : InvoiceOcrENPayment_TotalAnalyzer
    {
        public InvoiceOcrENAUPayment_TotalAnalyzer(InvoiceOcrENAUPaymentAnalyzer parent) : base(parent) { }
    }

    /// <summary>
    /// Australian GST labels: "GST", "Total GST", "GST 10%" and "Includes GST of". Totals that
    /// include or exclude GST are not the GST amount.
    /// </summary>
    public class TaxENAUKeywordSearchRegexPatterns : TaxENKeywordSearchRegexPatterns
    {
        public override string[] SearchTaxKeywordList
        {
            get
            {
                return new string[]
                {
                    @"\bIncludes\s*GST(\s*of)?",
                    @"\bTotal\s*GST",
                    @"\bGST\s*Amount",
                    @"\bGST\b",
                    @"\bTax\b",
                };
            }
        }

        public override string[] TaxIgnoreSearchString
        {
            get
            {
                return base.TaxIgnoreSearchString.Concat(new string[]
                {
                    @"\bA\.?B\.?N\.?\b",
                    @"\b(Total|Amount|Price)s?\s*\(?(inc|incl\.?|including|ex|excl\.?|excluding)\s*GST",
                    @"\b(inc|incl\.?|including|ex|excl\.?|excluding)\s*GST",
                    @"\bGST\s*(free|exclusive|inclusive|No\.?|Reg\w*)",
                }).ToArray();
            }
        }
    }

    /// <summary>
    /// Australian tax step: the GST is the invoice's tax, kept as GST too, in Australian dollars.
    /// </summary>
    public class InvoiceOcrENAUPayment_TaxAnalyzer : InvoiceOcrPayment_TaxAnalyzerBase
    {
        public InvoiceOcrENAUPayment_TaxAnalyzer(InvoiceOcrENAUPaymentAnalyzer parent)
            : base(parent, new TaxENAUKeywordSearchRegexPatterns())
        {
        }

        public override bool AnalyzeElementMethod(InvoiceIntermediateOcredData interData)
        {
            bool found = base.AnalyzeElementMethod(interData);
            if (Parent.Tax != null)
            {
                Parent.Tax_GST = new AmountOcredObject(Parent.Tax);
                Parent.Currency = new CurrencyOcredObject(CurrencyOcredObject.EnumCurrencyType.AUD);
            }
            return found;
        }
    }
}
