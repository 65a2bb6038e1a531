using System.Collections.Generic;
using System.Linq;

namespace Mivolix.OCR.Accounting.Invoice.EN
{
    /// <summary>
    /// US invoice-number keywords and value patterns. Every member is virtual so a region can
    /// replace or extend a single list.
    /// </summary>
    public class InvoiceOcrENInvoiceNumberPatterns : IInvoiceNoKeywordList
    {
        /// <summary>
        /// Joined after a keyword: optional "#", ":" or "." and spaces, then the number, captured
        /// as InvNo. The number is 3 to 20 letters, digits, '-' or '/' and holds at least one
        /// digit, so a following word such as "Date" is never taken.
        /// </summary>
        public const string INVOICENUMBER_EXPRESSION = @"[\s\.:#]*(?<InvNo>(?=[A-Z\-/]*\d)[A-Z0-9][A-Z0-9\-/]{2,19})\b(?![.,]\d)";

        /// <summary>
        /// A single word that looks like an invoice number: optional "#", up to four letters and
        /// a dash, then three or more digits, e.g. "10452", "#10452" or "INV-10452".
        /// </summary>
        public virtual string[] InvoiceNoExpressionList
        {
            get
            {
                return new string[]
                {
                    @"^[#:]?[A-Z]{0,4}[\-]?\d{3,}[A-Z0-9\-/]*$",
                    @"^[#:]?\d+[\-/][A-Z0-9]+$",
                };
            }
        }

        /// <summary>
        /// Text that is never an invoice number: rates, dates, money and the labels near it.
        /// </summary>
        public virtual string[] IgnoreListforWordList
        {
            get
            {
                return new string[]
                {
                    @"\b\d+\%",
                    @"\b\d{1,2}/\d{1,2}/\d{2,4}\b",
                    @"\b\d{4}-\d{1,2}-\d{1,2}\b",
                    @"\$\s?[\d,]+(\.\d{2})?",
                    @"\b(date|due|terms|page|total|amount|balance|phone|tel|fax)\b",
                    @"\n",
                };
            }
        }

        public virtual string[] IgnoreListforSearchRightDown
        {
            get
            {
                return IgnoreListforWordList;
            }
        }

        /// <summary>
        /// Labels broken over two lines: "Invoice" above "Number" or "No.".
        /// </summary>
        public virtual Dictionary<string, string> NewLineKeyword
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { @"\binvoice\b", @"\b(number|no\.?|#)(\b|$)" },
                };
            }
        }

        /// <summary>
        /// Without a label, a number standing alone in the upper right of the page.
        /// </summary>
        public virtual string[] UpperRightInvoiceNoList
        {
            get
            {
                return new string[]
                {
                    @"^#?[A-Z]{0,4}-?\d{4,12}$",
                };
            }
        }

        public virtual string[] IgnoreListforSearchUpperRight
        {
            get
            {
                return new string[]
                {
                    @"^\d{5}(-\d{4})?$",
                    @"^(19|20)\d{2}$",
                    @"\d{3}-\d{4}$",
                };
            }
        }

        public virtual string[] SearchInvoiceNoList
        {
            get
            {
                return SearchInvoiceNumberKeywords.Select(keyword => keyword + INVOICENUMBER_EXPRESSION).ToArray();
            }
        }

        /// <summary>
        /// Labels followed by the invoice number, most specific first; "Invoice" alone comes
        /// last, for a title such as "INVOICE 10452".
        /// </summary>
        public virtual string[] SearchInvoiceNumberKeywords
        {
            get
            {
                return new string[]
                {
                    @"\binvoice\s*(number|num\.?|no\.?|#)",
                    @"\binv\.?\s*(number|no\.?|#)",
                    @"\bbill\s*(number|no\.?|#)",
                    @"\bno\.?\s*de\s*facture",
                    @"\bfacture\s*(no\.?|n°|#)",
                    @"\binvoice\s*:",
                    @"\binvoice\b",
                };
            }
        }

        /// <summary>
        /// Phrases that contain an invoice keyword but label something else.
        /// </summary>
        public virtual string[] SearchInvoiceNumberIgnoreKeywords
        {
            get
            {
                return new string[]
                {
                    @"\binvoice\s*(date|total|amount|to|address|terms)\b",
                    @"\bdate\s*de\s*(la\s*)?facture",
                    @"\b(customer|account|order|p\.?o\.?|purchase\s*order)\s*(number|no\.?|#)",
                };
            }
        }

        /// <summary>
        /// Removed from every result: leading "#", ":" or "." and trailing punctuation.
        /// </summary>
        public virtual string[] ExtraSymbol
        {
            get
            {
                return new string[]
                {
                    @"^[#:\.\s]+",
                    @"[\.,:;]+$",
                };
            }
        }

        /// <summary>
        /// Labels the layout analysis looks for. The topmost match wins there, so a bare
        /// "Invoice", usually the page title, is not among them.
        /// </summary>
        public virtual string[] SearchInvoiceNumberKeywordForLayoutAnalysis
        {
            get
            {
                return new string[]
                {
                    @"\binvoice\s*(number|num\.?|no\.?|#)",
                    @"\binv\.?\s*(number|no\.?|#)",
                    @"\bbill\s*(number|no\.?|#)",
                    @"\bno\.?\s*de\s*facture",
                    @"\bfacture\s*(no\.?|n°|#)",
                };
            }
        }

        public virtual string[] SearchNumberList
        {
            get
            {
                return SearchNumberKeywords.Select(keyword => keyword + INVOICENUMBER_EXPRESSION).ToArray();
            }
        }

        public virtual string[] SearchNumberKeywords
        {
            get
            {
                return new string[]
                {
                    @"\bnumber\b",
                    @"\bno\.",
                    @"#",
                };
            }
        }

        /// <summary>
        /// Phrases skipped when the whole text is searched for a number.
        /// </summary>
        public virtual string[] IgnoreListforAllstringSearch
        {
            get
            {
                return SearchInvoiceNumberIgnoreKeywords;
            }
        }
    }

    /// <summary>
    /// US invoice-number analyzer; the base class does the search.
    /// </summary>
    public class InvoiceOcrENInvoiceNumberAnalyzer : InvoiceOcrInvoiceNumberAnalyzerBase
    {
        public InvoiceOcrENInvoiceNumberAnalyzer()
            : base(new InvoiceOcrENInvoiceNumberPatterns())
        {
        }
    }
}
