namespace Mivolix.OCR.Accounting.Invoice.EN
{
    /// <summary>
    /// Payment-terms labels used by the layout analysis.
    /// </summary>
    public class TermsENKeywordSearchRegexPatterns : ITermsKeywordSearchRegexPatterns
    {
        public virtual string[] TermsSearchString
        {
            get
            {
                return new string[]
                {
                    @"\bPayment\s*Terms",
                    @"\bTerms\s*of\s*Payment",
                    @"\bTerms\b",
                    @"\bConditions\s*de\s*paiement",
                    @"\bModalit[ée]s\s*de\s*paiement",
                    @"\bTermes\b",
                };
            }
        }

        /// <summary>
        /// Legal notices that contain the word "Terms" but hold no payment term.
        /// </summary>
        public virtual string[] TermsIgnoreSearchString
        {
            get
            {
                return new string[]
                {
                    @"\bTerms\s*(and|&)\s*Conditions",
                    @"\bTerms\s*of\s*(Service|Use|Sale)",
                    @"\b(see|our)\s*terms",
                };
            }
        }
    }

    /// <summary>
    /// Terms values and how each becomes a number of days. Each search pattern pairs with the
    /// replacement at the same index, which must leave only digits: "Net 30" gives "30", "Due on
    /// receipt" gives "0". The candidate lists read the text beside a "Terms" label; the full-text
    /// lists, used when there is no label, only take forms that are terms on their own.
    /// </summary>
    public class TermsENReplaceRegexPatterns : ITermsReplaceRegexPatterns
    {
        public virtual string[] CandidateSearchPatterns
        {
            get
            {
                return new string[]
                {
                    @"\b\d{1,2}(\.\d+)?[ \t]?[%/][ \t]*\d{1,2}[ \t]*(days?)?[ \t]*,?[ \t]*Net[ \t]*(?<Days>\d{1,3})(?![.,]\d)\b",
                    @"\bNet[ \t]*-?[ \t]*(?<Days>\d{1,3})(?![.,]\d)([ \t]*days?)?\b",
                    @"\b(?<Days>\d{1,3})(?![.,]\d)[ \t]*days?\b",
                    @"\b(?<Days>\d{1,3})(?![.,]\d)[ \t]*jours?\b",
                    @"\bnet[ \t]*(?<Days>\d{1,3})(?![.,]\d)[ \t]*jours?\b",
                    @"\b(Due[ \t]*(on|upon)[ \t]*receipt|Upon[ \t]*receipt|C\.?O\.?D\.?|Payable[ \t]*sur[ \t]*r[ée]ception|[àa][ \t]*r[ée]ception)\b",
                };
            }
        }

        public virtual string[] CandidateReplacePatterns
        {
            get
            {
                return new string[]
                {
                    "${Days}",
                    "${Days}",
                    "${Days}",
                    "${Days}",
                    "${Days}",
                    "0",
                };
            }
        }

        public virtual string[] FullTextSearchPatterns
        {
            get
            {
                return new string[]
                {
                    @"\b\d{1,2}(\.\d+)?[ \t]?[%/][ \t]*\d{1,2}[ \t]*(days?)?[ \t]*,?[ \t]*Net[ \t]*(?<Days>\d{1,3})(?![.,]\d)\b",
                    @"\bNet[ \t]*-?[ \t]*(?<Days>\d{1,3})(?![.,]\d)([ \t]*days?)?\b",
                    @"\b(due|payable)[ \t]*(with)?in[ \t]*(?<Days>\d{1,3})(?![.,]\d)[ \t]*days?\b",
                    @"\bnet[ \t]*(?<Days>\d{1,3})(?![.,]\d)[ \t]*jours?\b",
                    @"\b(Due|Payable)[ \t]*(on|upon)[ \t]*receipt\b",
                };
            }
        }

        public virtual string[] FullTextReplacePatterns
        {
            get
            {
                return new string[]
                {
                    "${Days}",
                    "${Days}",
                    "${Days}",
                    "${Days}",
                    "0",
                };
            }
        }
    }
}
