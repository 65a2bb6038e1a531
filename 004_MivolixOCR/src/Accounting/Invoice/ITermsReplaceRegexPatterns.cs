/*
 * Exposes search and replace string arrays in two pairs, one for candidates and one for full text.
 */
namespace Mivolix.OCR.Accounting.Invoice
{
    public interface ITermsReplaceRegexPatterns
    {
        string[] CandidateSearchPatterns { get; }

        string[] CandidateReplacePatterns { get; }

        string[] FullTextSearchPatterns { get; }

        string[] FullTextReplacePatterns { get; }
    }
}
