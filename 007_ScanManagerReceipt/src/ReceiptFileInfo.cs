/*
 * Pairs an image file and an OCR target file as IReceiptFileInfo.
 */
namespace ScanManagerReceipt
{
  class ReceiptFileInfo : IReceiptFileInfo
  {
    public string ImageFile { get; set; }
    public string OcrTargetFile { get; set; }
  }
}
