/*
 * Supplies the Australian invoice-number keyword sets and an analyzer that hands them to the
 * shared invoice-number analysis. Every list override puts the AU phrases in front of the
 * inherited EN list, and the AU entries therefore come first in each array. The same pattern class
 * is also used by the AU layout analysis, which reads only the layout-specific keyword list.
 */
using Mivolix.OCR.Accounting.Invoice.EN;
using System.Linq;

namespace Mivolix.OCR.Accounting.Invoice.ENAU
{
    /////////////////////////////////////////////////////////////////////////////////////////////////
    #region InvoiceOcrENAUInvoiceNumberAnalyzer
    public class InvoiceOcrENAUInvoiceNumberPatterns : InvoiceOcrENInvoiceNumberPatterns
    {
            #region Invoice Number

        /// <summary>
        /// AU invoice-number labels, each a regex. Most are wrapped in \b so that they match only
        /// as whole words.
        /// </summary>
        public override string[] SearchInvoiceNumberKeywords => new string[]{
                @"\bdocument number\b",
                @"\bToll Notice Number\b",
                @"\breference number\b",
                @"\bClaim No.\b",
                @"\bTax Invoice / Statement No\.\b",
                @"\btax invoice\b",
                @"\bBilling Number\b"
            }.Concat(base.SearchInvoiceNumberKeywords).ToArray();

        /// <summary>
        /// AU phrases that go into the ignore list before the EN ignore phrases.
        /// </summary>
        public override string[] SearchInvoiceNumberIgnoreKeywords => new string[] {
                @"SUPPLIER'S INVOICE NUMBERS",
                @"Customer Number and Invoice Number on",
                @"ACCOUNT Tax Invoice"
                }.Concat(base.SearchInvoiceNumberIgnoreKeywords).ToArray();
        #endregion Invoice Number  

        /// <summary>
        /// Used by layout analysis. It includes "receipt number:", which the main keyword list
        /// above does not have, and leaves out several of that list's AU labels.
        /// </summary>
        public override string[] SearchInvoiceNumberKeywordForLayoutAnalysis => new string[]{
                @"\bTax Invoice / Statement No\.\b",
                @"\bdocument number\b",
                @"\breference number\b",
                @"receipt number\:"
            }.Concat(base.SearchInvoiceNumberKeywordForLayoutAnalysis).ToArray();
        /// <summary>
        /// One AU phrase placed before the inherited ignore list for all-string searches. The
        /// phrase also appears in the ignore keywords above.
        /// </summary>
        public override string[] IgnoreListforAllstringSearch => new string[]{
                @"SUPPLIER'S INVOICE NUMBERS",                
            }.Concat(base.IgnoreListforAllstringSearch).ToArray();
    }
    public class InvoiceOcrENAUInvoiceNumberAnalyzer : InvoiceOcrInvoiceNumberAnalyzerBase
    {
        /// <summary>
        /// Each analyzer instance gets its own new AU pattern object.
        /// </summary>
        public InvoiceOcrENAUInvoiceNumberAnalyzer() : base(
            new InvoiceOcrENAUInvoiceNumberPatterns()
        ) { }
    }
    #endregion InvoiceOcrENAUInvoiceNumberAnalyzer
    /////////////////////////////////////////////////////////////////////////////////////////////////
}
