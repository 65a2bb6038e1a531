/*
 * Resizes an image file, returning the new path through an out parameter and exposing Scale.
 */
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.Accounting.Receipt
{
    public interface IImageResizer
    {
        double Scale { get; }

        void ResizeImage(string srcPath, out string destPath, OcrParameter parameter);
    }
}
