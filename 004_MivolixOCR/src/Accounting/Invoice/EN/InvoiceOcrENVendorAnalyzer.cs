namespace Mivolix.OCR.Accounting.Invoice.EN
{
    /// <summary>
    /// Words that mark a line as something other than the vendor's name: document titles, field
    /// labels, addresses blocks and month names.
    /// </summary>
    public class VendorENIgnoreList : IVendorIgnoreList
    {
        public virtual string[] IgnoreList
        {
            get
            {
                return new string[]
                {
                    @"\b(tax\s*)?invoice(\b|$)",
                    @"\bstatement(\b|$)",
                    @"\bbill(ed)?\s*to(\b|$)",
                    @"\bship(ped)?\s*to(\b|$)",
                    @"\bsold\s*to(\b|$)",
                    @"\bremit(\s*to)?(\b|$)",
                    @"\b(date|due|terms|page|total|subtotal|amount|balance|tax|description|quantity|qty)(\b|$)",
                    @"\b(customer|account|phone|fax|e-?mail)(\b|$)",
                    @"\bp\.?\s?o\.?\s*box(\b|$)",
                    @"\b(january|february|march|april|may|june|july|august|september|october|november|december)(\b|$)",
                    @"\bthank\s*you(\b|$)",
                };
            }
        }
    }

    /// <summary>
    /// US vendor analyzer: the vendor dictionary first, then the largest text near the top.
    /// </summary>
    public class InvoiceOcrENVendorAnalyzer : InvoiceOcrVendorAnalyzerBase
    {
        public InvoiceOcrENVendorAnalyzer()
            : base(new VendorENIgnoreList())
        {
        }
    }
}
