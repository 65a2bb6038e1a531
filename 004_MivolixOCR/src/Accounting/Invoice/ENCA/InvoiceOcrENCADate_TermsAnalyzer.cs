using Mivolix.OCR.Accounting.Common.Category;
using Mivolix.OCR.Accounting.Common.RuntimeEnvironment;
using Mivolix.OCR.Accounting.Common.Value;
using Mivolix.OCR.Accounting.Invoice.EN;
using Mivolix.OCR.Accounting.Invoice.EN.Util;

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
