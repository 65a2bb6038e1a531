using Mivolix.OCR.Accounting.Invoice.EN;

namespace Mivolix.OCR.Accounting.Invoice.ENCA
{
    /// <summary>
    /// CANADA/US DueDate解析アナライザ（抽象Class）を継承したClass
    /// </summary>
    /// <remarks>
    /// マスタ共通化
    /// </remarks>
    public class InvoiceOcrENCADate_DueDateAnalyzer : InvoiceOcrENDate_DueDateAnalyzer
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InvoiceOcrENCADate_DueDateAnalyzer(InvoiceOcrENCADateAnalyzer parent)
            : base(parent)
        { }
    }

}
