/*
 * Declares twelve get-only string arrays and one string-to-string dictionary, so an implementation
 * can supply every word list in one object.
 */
using System.Collections.Generic;

namespace Mivolix.OCR.Accounting.Invoice
{
    public interface IInvoiceNoKeywordList
    {
        string[] InvoiceNoExpressionList { get; }

        string[] IgnoreListforWordList { get; }

        string[] IgnoreListforSearchRightDown { get; }
             
        /// <summary>
        /// This is the only member that is not an array: each key maps to one paired string.
        /// </summary>
        Dictionary<string, string> NewLineKeyword { get; }
        
        string[] UpperRightInvoiceNoList { get; }
               
        string[] IgnoreListforSearchUpperRight { get; }
        
        string[] SearchInvoiceNoList { get; }

        string[] SearchInvoiceNumberKeywords { get; }
                
        string[] SearchInvoiceNumberIgnoreKeywords { get; }

        string[] ExtraSymbol { get; }

        string[] SearchInvoiceNumberKeywordForLayoutAnalysis { get; }

        string[] SearchNumberList { get; }
              
        string[] SearchNumberKeywords { get; }
    }
}
