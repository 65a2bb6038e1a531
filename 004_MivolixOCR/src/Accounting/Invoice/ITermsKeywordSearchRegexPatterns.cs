/*
 * Exposes two get-only string arrays: terms entries to search for and entries to ignore.
 */
namespace Mivolix.OCR.Accounting.Invoice
{
    public interface ITermsKeywordSearchRegexPatterns
    {
        string[] TermsSearchString { get; }
        string[] TermsIgnoreSearchString { get; }
    }
}
