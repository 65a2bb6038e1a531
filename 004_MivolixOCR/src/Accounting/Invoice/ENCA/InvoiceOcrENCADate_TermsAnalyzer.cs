using Mivolix.OCR.Accounting.Invoice.EN;

namespace Mivolix.OCR.Accounting.Invoice.ENCA
{
    /// <summary>
    /// CANADA/US Terms解析アナライザ
    /// </summary>
    /// <remarks>
    /// マスタ共通化
    /// </remarks>
    public class InvoiceOcrENCADate_TermsAnalyzer : InvoiceOcrDate_TermsAnalyzerBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InvoiceOcrENCADate_TermsAnalyzer(InvoiceOcrENCADateAnalyzer parent)
            : base(parent, new TermsENReplaceRegexPatterns())
        { }
    }

}
