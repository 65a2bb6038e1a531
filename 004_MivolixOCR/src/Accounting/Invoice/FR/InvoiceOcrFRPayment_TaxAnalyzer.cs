/*
 * French Canadian tax and total element analyzers for InvoiceOcrFRPaymentAnalyzer. The tax
 * analyzer hands a TaxFRKeywordSearchRegexPatterns to its Canada base and reads each keyword list
 * through private properties that forward to SearchPatternImpl_. The total analyzer only replaces
 * searchMaxValueExpression.
 */
using Mivolix.OCR.Accounting.Invoice.ENCA;

namespace Mivolix.OCR.Accounting.Invoice.FR
{
    /// <summary>
    /// CANADA Payment_TAX解析 アナライザー
    /// </summary>
    public class InvoiceOcrFRPayment_TaxAnalyzer : InvoiceOcrENCAPayment_TaxAnalyzer
    {
        //-----------------------------------------------------------
        // 定数
        //-----------------------------------------------------------
        /// <summary>
        /// TOO LONG文字列長 = この文字列長より長い文字列は計算対象としない
        /// </summary>
        private const int TOO_LONG_LENGTH = 35;

        //-----------------------------------------------------------
        // メンバ
        //-----------------------------------------------------------

        /// <summary>
        /// 解析結果TAX金額を格納するバッファ
        /// </summary>
        private AmountOcredObject taxPrice;

        //-----------------------------------------------------------
        // プロパティ
        //-----------------------------------------------------------

        /// <summary>
        /// TAX解析用キーワードリスト
        /// </summary>
        private string[] TaxSearchString
        {
            // These getters read SearchPatternImpl_ on every access and keep no copy; when it
            // holds the FR patterns, the tax list is each French tax word joined to every
            // PRICE_EXPRESSION_FORTAXLIST entry, rebuilt on each read.
            get { return SearchPatternImpl_.TaxSearchString; }
        }
        /// <summary>
        /// HST解析用キーワードリスト
        /// </summary>
        private string[] HSTSearchString
        {
            get { return SearchPatternImpl_.HSTSearchString; }
        }
        /// <summary>
        /// GST解析用キーワードリスト
        /// </summary>
        private string[] GSTSearchString
        {
            // With the FR patterns, the GST search strings pair each GST word with every
            // TaxExpressionString entry and then one extra price pattern.
            get { return SearchPatternImpl_.GSTSearchString; }
        }
        /// <summary>
        /// PST解析用キーワードリスト
        /// </summary>
        private string[] PSTSearchString
        {
            get { return SearchPatternImpl_.PSTSearchString; }
        }

        /// <summary>
        /// QST解析用キーワードリスト
        /// </summary>
        private string[] QSTSearchString
        {
            get { return SearchPatternImpl_.QSTSearchString; }
        }

        /// <summary>
        /// TAX以外解析用キーワードリスト
        /// </summary>
        private string[] OtherSearchString
        {
            get { return SearchPatternImpl_.OtherSearchString; }
        }

        /// <summary>
        /// TAX解析用除外キーワードリスト
        /// </summary>
        private string[] TaxIgnoreSearchString
        {
            get { return SearchPatternImpl_.TaxIgnoreSearchString; }
        }
        /// <summary>
        /// HST解析用除外キーワードリスト
        /// </summary>
        private string[] HSTIgnoreSearchString
        {
            get { return SearchPatternImpl_.HSTIgnoreSearchString; }
        }

        /// <summary>
        /// GST解析用除外キーワードリスト
        /// </summary>
        private string[] GSTIgnoreSearchString
        {
            get { return SearchPatternImpl_.GSTIgnoreSearchString; }
        }

        /// <summary>
        /// PST解析用除外キーワードリスト
        /// </summary>
        private string[] PSTIgnoreSearchString
        {
            get { return SearchPatternImpl_.PSTIgnoreSearchString; }
        }
        /// <summary>
        /// QST解析用除外キーワードリスト
        /// </summary>
        private string[] QSTIgnoreSearchString
        {
            // QST ignore search strings join each QST ignore word with TaxExpressionString only,
            // without the extra price pattern used for GST.
            get { return SearchPatternImpl_.QSTIgnoreSearchString; }
        }

        /// <summary>
        /// TAX以外解析用除外キーワードリスト
        /// </summary>
        private string[] OtherIgnoreSearchString
        {
            get { return SearchPatternImpl_.OtherIgnoreSearchString; }
        }

        /// <summary>
        /// HST解析用キーワードリスト
        /// </summary>
        private string[] HSTSearchWordString
        {
            get { return SearchPatternImpl_.HSTSearchWordString; }
        }

        /// <summary>
        /// GST解析用キーワードリスト
        /// </summary>
        private string[] GSTSearchWordString
        {
            // The WordString properties give bare labels with no price part, while the
            // SearchString properties above give label-plus-price regexes.
            get { return SearchPatternImpl_.GSTSearchWordString; }
        }

        /// <summary>
        /// PST解析用キーワードリスト
        /// </summary>
        private string[] PSTSearchWordString
        {
            get { return SearchPatternImpl_.PSTSearchWordString; }
        }

        /// <summary>
        /// QST解析用キーワードリスト
        /// </summary>
        private string[] QSTSearchWordString
        {
            get { return SearchPatternImpl_.QSTSearchWordString; }
        }

        /// <summary>
        /// TAX以外解析用キーワードリスト
        /// </summary>
        private string[] OtherSearchWordString
        {
            get { return SearchPatternImpl_.OtherSearchWordString; }
        }

        /// <summary>
        /// HST解析用除外キーワードリスト
        /// </summary>
        private string[] HSTIgnoreSearchWordString
        {
            get { return SearchPatternImpl_.HSTIgnoreSearchWordString; }
        }

        /// <summary>
        /// GST解析用除外キーワードリスト
        /// </summary>
        private string[] GSTIgnoreSearchWordString
        {
            // With the FR patterns, the GST ignore words begin with the full QST search regexes
            // and the other-tax regexes.
            get { return SearchPatternImpl_.GSTIgnoreSearchWordString; }
        }

        /// <summary>
        /// PST解析用除外キーワードリスト
        /// </summary>
        private string[] PSTIgnoreSearchWordString
        {
            // The PST ignore words contain the whole GST ignore list, and through it the QST
            // regexes as well.
            get { return SearchPatternImpl_.PSTIgnoreSearchWordString; }
        }

        /// <summary>
        /// QST解析用除外キーワードリスト
        /// </summary>
        private string[] QSTIgnoreSearchWordString
        {
            // The QST ignore words begin with every GST search word, so a label matching a GST
            // pattern is also on the QST ignore list.
            get { return SearchPatternImpl_.QSTIgnoreSearchWordString; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InvoiceOcrFRPayment_TaxAnalyzer(InvoiceOcrFRPaymentAnalyzer parent) 
            : base(parent, new TaxFRKeywordSearchRegexPatterns())
        {
        }

    }

    /// <summary>
    /// Canada Payment_TOTAL解析の解析対象を定義するクラス
    /// </summary>
    public class InvoiceOcrFRPayment_TotalAnalyzer : InvoiceOcrENCAPayment_TotalAnalyzer
    {
        public override string[] searchMaxValueExpression
        {
            get
            {
                // Five amount shapes: '$1,234.56'; '$12,345', a comma thousands group with no
                // cents; '1,234.56'; '12.34'; and '1 234.56' with one or two spaces as the
                // thousands mark. The closing (?!%)\b makes a match end at a non-digit other than
                // %, so neither '12.345' nor '12.34%' matches.
                return new string[] {
                    @"\$[\d\,]+\.\d{2}(?!%)\b",
                    @"\$\s?[\d\,]+\,\d{3}(?!%)\b",
                    @"\d{1,3}\,\d{3}\.\d{2}(?!%)\b",
                    @"\d{1,3}\.\d{2}(?!%)\b",
                    @"\d\s{1,2}\d{3}\.\d{2}(?!%)\b",
                };
            }
        }


        /// <summary>
        /// Passes the FR payment analyzer to the Canada total analyzer base; there is no other
        /// setup.
        /// </summary>
        public InvoiceOcrFRPayment_TotalAnalyzer(InvoiceOcrFRPaymentAnalyzer parent)
            : base(parent)
        { }
    }

}
