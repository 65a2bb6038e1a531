using Mivolix.OCR.Receipt.EN;

namespace Mivolix.OCR.Receipt.ENCA
{
    /// <summary>
    /// Defines the <see cref="ReceiptOcrENCAVendorAnalyzer" />
    /// </summary>
    public class ReceiptOcrENCAVendorAnalyzer : ReceiptOcrENVendorAnalyzer
    {
    }
}
