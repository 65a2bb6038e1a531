namespace Mivolix.OCR.Accounting.Receipt.EN
{
    /// <summary>
    /// Finds the sales tax line and its amount, and stores it in Parent.Tax. The Canadian
    /// keyword lists (HST, GST/TPS, PST, QST/TVQ and combined lines) live here too, for the
    /// Canadian analyzers built on this one.
    /// </summary>
    public class RecieptOcrENPayment_TaxAnalyzer : AbsReceiptOcrPaymentElementAnalyzer
    {
        /// <summary>
        /// Tax lines, most specific first; each must end in a price.
        /// </summary>
        protected virtual string[] SearchTaxList
        {
            get => new string[]
            {
                @"\bSALES\s?TAX\b[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\b(STATE|COUNTY|CITY|LOCAL)\s?TAX\b[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\bTAX(ES)?\b[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\b[TI]AX\d[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\bTX\d?\b[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
            };
        }

        /// <summary>
        /// Lines that name tax but do not carry the tax amount.
        /// </summary>
        protected virtual string[] IgnoreTexList
        {
            get => new string[]
            {
                @"\bTAXABLE",
                @"\bNON[\s\-]?TAX",
                @"\bTAX\s?EXEMPT",
                @"\b(BEFORE|PRE|AFTER)[\s\-]?TAX",
                @"\bTAX\s?(ID|REG|#|NO\b)",
                @"\bTOTAL\s?(INCL?\.?|WITH|W/)\s?TAX",
            };
        }

        /// <summary>
        /// TPS lines that are not the TPS amount; the Canadian analyzers add to it.
        /// </summary>
        protected virtual string[] IgnoreTPSTaxList => RegistrationNumberList;

        /// <summary>
        /// Tax registration numbers, which look like a tax line followed by digits.
        /// </summary>
        private string[] RegistrationNumberList
        {
            get => new string[]
            {
                @"\b([GHPQ]ST|TPS|TVQ|TVH)\s?(REG|#|NO\b|NUMBER|N[O0]\.)",
                @"\d{9}\s?R[TP]\s?\d{0,4}",
            };
        }

        protected string[] SearchHSTTaxList
        {
            get => new string[]
            {
                @"\b[HN]ST\b((?![GP]ST|QST|TVQ)[^\n])*?" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\bTVH\b[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
            };
        }

        protected string[] SearchGSTTPSTaxList
        {
            get => new string[]
            {
                @"\b[G6]ST\b((?![HP]ST|QST|TVQ)[^\n])*?" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\b[TI]PS\b((?!TV[QO0]|PST)[^\n])*?" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\bT\.P\.S\.[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
            };
        }

        protected string[] SearchPSTTaxList
        {
            get => new string[]
            {
                @"\b[PR]ST\b((?![GH]ST|QST|TVQ)[^\n])*?" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\bTVP\b[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
            };
        }

        protected string[] SearchQSTTVQTaxList
        {
            get => new string[]
            {
                @"\bQST\b[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\bTV[QO0]\b[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\bT\.V\.[QO]\.[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
            };
        }

        /// <summary>
        /// One line carrying two taxes together, such as "GST/PST".
        /// </summary>
        protected string[] SearchOtherTaxList
        {
            get => new string[]
            {
                @"\b([G6]ST|TPS)\s?[/+&]\s?([PRQ]ST|TV[QP]|HST|TVH)\b[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\b([PRQ]ST|TV[QP])\s?[/+&]\s?([G6]ST|TPS)\b[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
            };
        }

        protected string[] IgnoreHSTTexList => RegistrationNumberList;

        /// <summary>
        /// A combined line is not taken for GST alone.
        /// </summary>
        protected string[] IgnoreGSTTexList
        {
            get
            {
                var list = new System.Collections.Generic.List<string>(IgnoreTPSTaxList);
                list.Add(@"\b([G6]ST|TPS)\s?[/+&]\s?([PRQ]ST|TV[QP]|HST|TVH)\b");
                return list.ToArray();
            }
        }

        protected string[] IgnorePSTTexList
        {
            get
            {
                var list = new System.Collections.Generic.List<string>(RegistrationNumberList);
                list.Add(@"\b([PRQ]ST|TV[QP])\s?[/+&]\s?([G6]ST|TPS)\b");
                return list.ToArray();
            }
        }

        public RecieptOcrENPayment_TaxAnalyzer(RecieptOcrENPaymentAnalyzer parent) : base(parent)
        {
        }

        /// <summary>
        /// Takes the first tax line whose text holds a price; later patterns cost 3 reliability
        /// each.
        /// </summary>
        public override bool AnalyzeElementMethod()
        {
            AmountOcredObject tax = null;
            var foundObj = OcrHelper.SearchString(Parent.OcredString, SearchTaxList, IgnoreTexList,
                validationMethod: (ref CFoundObject canInfo) => Parent.IsFoundValue(canInfo.OcredObj));
            if (foundObj != null)
            {
                foundObj.OcredObj.AdjustReliability(-foundObj.KeywordIndex * 3, "Search Expression Index");
                tax = Parent.SearchPrice(foundObj.OcredObj);
            }
            if (tax != null)
            {
                OcredObject obj = tax;
                Parent.OcredData?.UpdateOcredObjectRect(obj);
                Parent.OcredData?.UpdateReliabilityByCaractorConfidence(ref obj);
            }
            Parent.Tax = tax;
            return tax != null;
        }
    }
}
