/*
 * Declares eight get-only string arrays in search and ignore pairs, for invoice date, invoice
 * number, terms and due date.
 */
namespace Mivolix.OCR.Accounting.Invoice
{
    public interface IInvoiceLayoutAnalysisRegexPattern
    {            
        string[] InvoiceDateSearchString { get; }
        string[] InvoiceDateIgnoreSearchString { get; }
        string[] SearchInvoiceNumberKeyword { get; }
        string[] SearchInvoiceNumberIgnoreKeywords { get; }
        string[] TermsSearchString { get; }
        string[] TermsIgnoreSearchString { get; }
        string[] DueDateSearchString { get; }
        string[] DueDateIgnoreSearchString { get; }
    }
}
