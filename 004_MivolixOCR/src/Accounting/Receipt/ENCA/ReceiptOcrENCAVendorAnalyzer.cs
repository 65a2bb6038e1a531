/*
 * Reuses the English vendor analyzer for this locale, with nothing overridden.
 */
namespace Mivolix.OCR.Accounting.Receipt.ENCA
{
    public class ReceiptOcrENCAVendorAnalyzer : EN.ReceiptOcrENVendorAnalyzer
    {
        #region Constructors
        public ReceiptOcrENCAVendorAnalyzer() : base()
        {
        }
        #endregion
    }
}
