/*
 * Declares 23 get-only string arrays: four general tax lists, then lists grouped by kind (HST,
 * GST, PST, QST, Other).
 */
namespace Mivolix.OCR.Accounting.Invoice
{
    public interface ITaxKeywordSearchRegexPatterns
    {
        string[] TaxSearchString { get; }
        string[] TaxIgnoreSearchString { get; }
        string[] TaxExpressionString { get; }
        string[] SearchTaxKeywordList { get; }

        /// <summary>
        /// There is one search list per kind here, and the groups below keep the same kind order.
        /// </summary>
        string[] HSTSearchString { get; }
        string[] GSTSearchString { get; }
        string[] PSTSearchString { get; }
        string[] QSTSearchString { get; }
        string[] OtherSearchString { get; }

        string[] HSTIgnoreSearchString { get; }
        string[] GSTIgnoreSearchString { get; }
        string[] PSTIgnoreSearchString { get; }
        string[] QSTIgnoreSearchString { get; }
        string[] OtherIgnoreSearchString { get; }

        /// <summary>
        /// These word lists sit beside the plain search and ignore lists above.
        /// </summary>
        string[] HSTSearchWordString { get; }
        string[] GSTSearchWordString { get; }
        string[] PSTSearchWordString { get; }
        string[] QSTSearchWordString { get; }
        string[] OtherSearchWordString { get; }

        string[] HSTIgnoreSearchWordString { get; }
        string[] GSTIgnoreSearchWordString { get; }
        string[] PSTIgnoreSearchWordString { get; }
        string[] QSTIgnoreSearchWordString { get; }
    }
}
