/*
 * Total and tax extraction for French Canadian invoices, built on the Canada/US payment analyzer.
 * It puts French total keywords in front of the inherited ones, appends French labels and tax-line
 * labels to the total ignore list, and supplies its own price regexes for totals. The constructor
 * installs two element analyzers, the FR total analyzer then the FR tax analyzer, each with this
 * object as parent.
 */
using Mivolix.OCR.Accounting.Invoice.ENCA;
using Mivolix.OCR.Accounting.Invoice.EN;
using System.Linq;

namespace Mivolix.OCR.Accounting.Invoice.FR
{
    /// <summary>
    /// CANADA Payment解析 アナライザー
    /// TOTAL解析 及びTAX解析を行う
    /// </summary>
    public class InvoiceOcrFRPaymentAnalyzer : InvoiceOcrENCAPaymentAnalyzer
    {
        /// <summary>
        /// PriceInt is an optional minus, a digit, up to three whitespace characters, then digits,
        /// dots or commas ending on a digit; it needs at least two digits, and a space-separated
        /// thousands group fits, so in '$1 234.56' it captures '1 234'.
        /// </summary>
        public const string PRICE_INT_FR = "(?<PriceInt>-?\\b\\d\\s{0,3}[.,\\d]*\\d)";
        /// <summary>
        /// [$S] takes a dollar sign or a capital S; PriceDec takes two digits that may be split by
        /// one space, and \b(?!%) rejects amounts followed by %, as in '12.50%'.
        /// </summary>
        public const string PRICE_EXPRESSION_FOR_TOTAL0_FR = @"[\:\b \t]*[$S]" + PRICE_INT_FR + @"[.][ ]?(?<PriceDec>(\d)[ ]?(\d))" + @"\b(?!%)" + @"\-?";
        public const string PRICE_EXPRESSION_FOR_TOTAL1_FR = @"[\:\b \t]?\b.*[$S]\s?" + PRICE_INT_FR + @"[.][ ]?(?<PriceDec>(\d)[ ]?(\d))" + @"\b(?!%)" + @"\-?";
        /// <summary>
        /// TOTAL2 and TOTAL4 also accept a comma or space as the decimal mark, so after
        /// backtracking '1 234,56' gives PriceInt '1 234' and PriceDec '56'.
        /// </summary>
        public const string PRICE_EXPRESSION_FOR_TOTAL2_FR = @"[\:\b \t]?\b.*[$S]\s?" + PRICE_INT_FR + @"[., ][ ]?(?<PriceDec>(\d)[ ]?(\d))" + @"\b(?!%)" + @"\-?";
        public const string PRICE_EXPRESSION_FOR_TOTAL3_FR = @"[^\d\n]*\b" + PRICE_INT_FR + @"[.][ ]?(?<PriceDec>(\d)[ ]?(\d))" + @"\b(?!%)" + @"\-?";
        public const string PRICE_EXPRESSION_FOR_TOTAL4_FR = @"[^\d\n]*\b" + PRICE_INT_FR + @"[., ][ ]?(?<PriceDec>(\d)[ ]?(\d))" + @"\b(?!%)" + @"\-?";
        /// <summary>
        /// TOTAL5 has no decimal part and also rejects a following slash, so the 12 in '12/05' is
        /// not taken.
        /// </summary>
        public const string PRICE_EXPRESSION_FOR_TOTAL5_FR = @"[\:\b \t]*" + PRICE_INT_FR + @"\b(?![%/])" + @"\-?";

        public override string[] PRICE_EXPRESSION_FORTOTALLIST
        {
            get
            {
                // The list runs from the strictest form, a currency sign right before the number,
                // to the loosest, a bare integer.
                return new string[] {
                    PRICE_EXPRESSION_FOR_TOTAL0_FR,
                    PRICE_EXPRESSION_FOR_TOTAL1_FR,
                    PRICE_EXPRESSION_FOR_TOTAL2_FR,
                    PRICE_EXPRESSION_FOR_TOTAL3_FR,
                    PRICE_EXPRESSION_FOR_TOTAL4_FR,
                    PRICE_EXPRESSION_FOR_TOTAL5_FR,
                };
            }
        }

        public override string[] searchTotalKeywordList
        {
            get
            {
                // French keywords go before the inherited ones, while the ignore list below
                // appends its French entries after the inherited ones.
                return searchTotaleywordList_FR.Concat(base.searchTotalKeywordList).ToArray();

            }
        }

        private string[] searchTotaleywordList_FR = new string[] {
            "montant\\s?d[ûu]",
            @"total\s?de\s?la\s?facture",
            @"charge\s?(charm|.{4,30})bre", };

        public override string[] ignoreTotalList
        {
            get
            {
                return base.ignoreTotalList.Concat(new string[] {
                    @"sous[-\s]?total",
                    @"s-total",
                    "taxes",
                    "total payable le mois pr[eé]c[eé]dent",
                    "total\\:\\s?\\d{1,2}\\s?(hres|min)",
                    "total\\s?des\\s?honoraires\\s?\\:?",
                    "hst",
                    "tps",
                    "gst",
                    "qst",
                    "courant\\s?\\/\\s?current",
                    "orig.\\s?amount\\s?cad",
                }).ToArray();
            }
        }

        /// <summary>
        /// ChildClassから使用するサブTOTALアナライザリスト(配列)
        /// </summary>
        protected override InvoiceOcrPaymentAnalyzerBase.AbsInvoiceOcrPaymentElementAnalyzer[] ElementAnalyzers
        {
            get { return _elementAnalyzers; }
            set { _elementAnalyzers = value; }
        }


        /// <summary>
        /// コンストラクタ
        /// 各サブTOTALアナライザの実体を生成
        /// </summary>
        public InvoiceOcrFRPaymentAnalyzer()
        {
            // ElementAnalyzerを初期化する。

            InitializeElementAnalyzer();
        }

        public override void InitializeElementAnalyzer()
        {
            // Both element analyzers get this instance as parent, and each call replaces the
            // previous array.
            ElementAnalyzers = new InvoiceOcrFRPaymentAnalyzer.AbsInvoiceOcrPaymentElementAnalyzer[]{
                                                            new InvoiceOcrFRPayment_TotalAnalyzer(this),
                                                            new InvoiceOcrFRPayment_TaxAnalyzer(this)
                                                        };
        }

    }

}
