namespace ScanManagerReceipt
{
    /// <summary>
    /// An image to import and the optional file the OCR reads instead of it.
    /// </summary>
    public interface IReceiptFileInfo
    {
        string ImageFile { get; }

        string OcrTargetFile { get; }
    }
}
