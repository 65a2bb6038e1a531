/*
 * Canada/US date analyzer that keeps the English date logic but installs its own element
 * analyzers: one each for invoice date, terms and due date, in that order, each given this
 * analyzer as its parent. A null pattern argument is replaced by a new DateAnalyzerENCAPatterns
 * before it reaches the base constructor.
 */
using Mivolix.OCR.Accounting.Invoice;
using Mivolix.OCR.Accounting.Invoice.EN;

namespace Mivolix.OCR.Accounting.Invoice.ENCA
{
    /// <summary>
    /// CANADA/US Date解析アナライザ
    /// Invoice Date、Due Date、Terms解析アナライザを束ねる。
    /// </summary>
    /// <remarks>
    /// マスタ共通化
    /// </remarks>
    public class InvoiceOcrENCADateAnalyzer : InvoiceOcrENDateAnalyzer
    {
        /// <summary>
        /// ChildClassから使用するサブDateアナライザリスト(配列)
        /// </summary>
        protected override AbsInvoiceOcrDateElementAnalyzer[] ElementAnalyzers
        {
            // _elementAnalyzers is inherited, not declared here, so this override reads and writes
            // that inherited field.
            get { return _elementAnalyzers; }
            // InitializeElementAnalyzer swaps in a whole new three-entry array through this setter
            // rather than editing entries.
            set { _elementAnalyzers = value; }
        }

        /// <summary>
        /// コンストラクタ
        /// 各サブDateアナライザの実体を生成し、初期化処理を行う。
        /// </summary>
        /// <param name="pattern">日付解析パターン</param>
        public InvoiceOcrENCADateAnalyzer(DateAnalyzerPatterns pattern)
            : base(pattern ?? new DateAnalyzerENCAPatterns())
        { }

        /// <summary>
        ///  ElementAnalyzerを初期化する (ClassのInstance化から呼出し)
        /// </summary>
        public override void InitializeElementAnalyzer()
        {
            // ElementAnalyzerを初期化する。

            //---- 解析実体の生成 ---- 
            ElementAnalyzers = new AbsInvoiceOcrDateElementAnalyzer[]{
                                        new InvoiceOcrENCADate_InvoiceDateAnalyzer(this),
                                        new InvoiceOcrENCADate_TermsAnalyzer(this),
                                        new InvoiceOcrENCADate_DueDateAnalyzer(this)
        };
        }



    }

}
