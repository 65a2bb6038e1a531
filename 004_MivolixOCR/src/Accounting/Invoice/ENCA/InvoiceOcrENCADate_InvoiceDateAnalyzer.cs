using Mivolix.OCR.Accounting.Invoice.EN;

namespace Mivolix.OCR.Accounting.Invoice.ENCA
{
    /// <summary>
    /// CANADA/US InvoiceDate解析アナライザ
    /// </summary>
    /// <remarks>
    /// マスタ共通化
    /// </remarks>
    public class InvoiceOcrENCADate_InvoiceDateAnalyzer : InvoiceOcrENDate_InvoiceDateAnalyzer
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InvoiceOcrENCADate_InvoiceDateAnalyzer(InvoiceOcrENCADateAnalyzer parent)
            : base(parent)
        { }
    }
}
