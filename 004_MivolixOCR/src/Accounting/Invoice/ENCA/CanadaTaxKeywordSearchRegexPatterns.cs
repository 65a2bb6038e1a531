/*
 * Provides the inherited invoice tax search with Canadian regex lists. For each kind there are
 * three lists: the bare label patterns, a search list that combines those labels with the
 * inherited TaxExpressionString through JoinExpressions, and an ignore list that reuses the
 * registration-number label patterns as they are. Every getter builds a new array on each read, so
 * a caller that changes an array it was given changes nothing here. Overriding a ...WordString
 * property in a subclass also changes the matching ...SearchString or ...IgnoreSearchString,
 * because those read the word lists through the virtual properties.
 */
using Mivolix.OCR.Accounting.Invoice.EN;

namespace Mivolix.OCR.Accounting.Invoice.ENCA
{
    /// <summary>
    /// Canadian tax labels by kind, in English and French: GST/TPS (federal), HST/TVH
    /// (harmonized), PST/TVP/RST (provincial), QST/TVQ (Quebec) and other levies. Each kind's
    /// search patterns are its labels joined with the tax amount expressions; its ignore patterns
    /// are the label forms of registration numbers, which are never amounts.
    /// </summary>
    public class CanadaTaxKeywordSearchRegexPatterns : TaxENKeywordSearchRegexPatterns
    {
        /// <summary>
        /// Generic labels, used only when no specific kind gives an amount.
        /// </summary>
        public override string[] SearchTaxKeywordList
        {
            get
            {
                // The \b after Tax keeps the last pattern from matching inside "Taxes" or
                // "Taxable", so a plain "Taxes" line is taken by the third pattern. "Total des
                // taxes" is covered by the second pattern, which needs no closing \b.
                return new string[]
                {
                    @"\bSales\s*Tax",
                    @"\bTotal\s*(Tax(es)?|des\s*taxes)",
                    @"\bTaxes\b",
                    @"\bTax\b",
                };
            }
        }

        public override string[] HSTSearchWordString
        {
            get
            {
                // The dotted forms end in an optional dot with no closing \b, since a dot is not a
                // word character, so "H.S.T." and "H.S.T" both match. The bare forms need \b on
                // both sides, so "HST" inside a longer word such as "HSTS" is not taken.
                return new string[]
                {
                    @"\bHST\b",
                    @"\bH\.S\.T\.?",
                    @"\bTVH\b",
                    @"\bT\.V\.H\.?",
                };
            }
        }

        public override string[] GSTSearchWordString
        {
            get
            {
                return new string[]
                {
                    @"\bGST\b",
                    @"\bG\.S\.T\.?",
                    @"\bTPS\b",
                    @"\bT\.P\.S\.?",
                };
            }
        }

        public override string[] PSTSearchWordString
        {
            get
            {
                // TVP and RST sit in the PST list, so they count as the same kind as PST rather
                // than as a kind of their own.
                return new string[]
                {
                    @"\bPST\b",
                    @"\bP\.S\.T\.?",
                    @"\bTVP\b",
                    @"\bRST\b",
                };
            }
        }

        public override string[] QSTSearchWordString
        {
            get
            {
                return new string[]
                {
                    @"\bQST\b",
                    @"\bQ\.S\.T\.?",
                    @"\bTVQ\b",
                    @"\bT\.V\.Q\.?",
                };
            }
        }

        public override string[] OtherSearchWordString
        {
            get
            {
                // Matches "Ecofee", "Eco-fee", "Eco fees", "Environmental levy" and "Environment
                // fee". [\s\-]? allows at most one space or hyphen, so "Eco - fee" is not matched.
                return new string[]
                {
                    @"\bEco[\s\-]?fees?\b",
                    @"\bEnvironment(al)?\s*(fee|levy)\b",
                };
            }
        }

        public override string[] HSTIgnoreSearchWordString
        {
            // Matches registration labels such as "HST #", "TVH n°", "HST Reg. No." and the
            // combined "GST/HST Registration". Reg\w* covers Reg, Regn and Registration alike.
            get { return new string[] { @"\b(GST\s*/\s*)?(HST|TVH)\s*(#|No\.?|n°|Number|Reg\w*)" }; }
        }

        public override string[] GSTIgnoreSearchWordString
        {
            // A combined label such as "GST/HST #" or "TPS/TVH No." matches here as well as in the
            // HST list, so it is an ignore pattern for both kinds.
            get { return new string[] { @"\b(GST|TPS)(\s*/\s*(HST|TVH))?\s*(#|No\.?|n°|Number|Reg\w*)" }; }
        }

        public override string[] PSTIgnoreSearchWordString
        {
            get { return new string[] { @"\b(PST|TVP|RST)\s*(#|No\.?|n°|Number|Reg\w*)" }; }
        }

        public override string[] QSTIgnoreSearchWordString
        {
            get { return new string[] { @"\b(QST|TVQ)\s*(#|No\.?|n°|Number|Reg\w*)" }; }
        }

        /// <summary>
        /// Each kind's labels are combined with the inherited amount expression TaxExpressionString
        /// through JoinExpressions; the generic SearchTaxKeywordList is not combined here.
        /// </summary>
        public override string[] HSTSearchString { get { return InvoiceOcrPaymentAnalyzerBase.JoinExpressions(HSTSearchWordString, TaxExpressionString); } }
        public override string[] GSTSearchString { get { return InvoiceOcrPaymentAnalyzerBase.JoinExpressions(GSTSearchWordString, TaxExpressionString); } }
        public override string[] PSTSearchString { get { return InvoiceOcrPaymentAnalyzerBase.JoinExpressions(PSTSearchWordString, TaxExpressionString); } }
        public override string[] QSTSearchString { get { return InvoiceOcrPaymentAnalyzerBase.JoinExpressions(QSTSearchWordString, TaxExpressionString); } }
        public override string[] OtherSearchString { get { return InvoiceOcrPaymentAnalyzerBase.JoinExpressions(OtherSearchWordString, TaxExpressionString); } }

        /// <summary>
        /// Ignore strings are the label patterns alone, with no amount expression joined, so a
        /// registration label matches whatever number or text follows it.
        /// </summary>
        public override string[] HSTIgnoreSearchString { get { return HSTIgnoreSearchWordString; } }
        public override string[] GSTIgnoreSearchString { get { return GSTIgnoreSearchWordString; } }
        public override string[] PSTIgnoreSearchString { get { return PSTIgnoreSearchWordString; } }
        public override string[] QSTIgnoreSearchString { get { return QSTIgnoreSearchWordString; } }
    }
}
