namespace Mivolix.OCR.Accounting.Receipt.ENAU
{


    /// <summary>
    /// AUの解析クラス
    /// </summary>
    public class ReceiptOcrENAUVendorAnalyzer : EN.ReceiptOcrENVendorAnalyzer
    {

    }

}
