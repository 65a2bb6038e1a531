using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.Accounting
{
    /// <summary>
    /// OCR parameter of a receipt or invoice page.
    /// </summary>
    public class AccountingOcrParameter : OcrParameter
    {
        /// <summary>
        /// Size and resolution of the page image.
        /// </summary>
        public IImageInfo ImageInfo { get; set; }
    }
}
