using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;
using PDFtoImage;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Renders each page of a PDF to a temporary TIFF file at 300 dpi; the caller moves the files
    /// away. Pages are rendered one at a time as the caller asks for them. Dispose deletes the
    /// TIFF files the caller left behind. A file that is no PDF throws on the first page.
    /// </summary>
    public class PDFLoader : IDisposable
    {
        const int kDpi = 300;

        readonly string pdfPath;
        readonly List<string> tiffFiles = new List<string>();

        public PDFLoader(string pdfPath)
        {
            this.pdfPath = pdfPath;
        }

        public IEnumerable<string> ConvertToTiff()
        {
            byte[] pdf = File.ReadAllBytes(pdfPath);
            int pageCount = Conversion.GetPageCount(pdf);
            for (int page = 0; page < pageCount; page++)
            {
                yield return RenderPage(pdf, page);
            }
        }

        string RenderPage(byte[] pdf, int page)
        {
            // The page size is in points (1/72 inch); giving it to the bitmap keeps the 300 dpi
            // of the render in the TIFF, which the OCR reads.
            var pageSize = Conversion.GetPageSize(pdf, page);
            using (var png = new MemoryStream())
            {
                Conversion.SavePng(png, pdf, page, null, new RenderOptions(Dpi: kDpi));
                png.Position = 0;
                using (NSImage image = NSImage.FromStream(png))
                {
                    var bitmap = (NSBitmapImageRep)image.Representations()[0];
                    bitmap.Size = new CGSize(pageSize.Width, pageSize.Height);
                    using (NSData tiff = bitmap.RepresentationUsingTypeProperties(NSBitmapImageFileType.Tiff, null))
                    {
                        string tiffFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".tiff");
                        tiffFiles.Add(tiffFile);
                        tiff.Save(tiffFile, true);
                        return tiffFile;
                    }
                }
            }
        }

        public void Dispose()
        {
            foreach (string tiffFile in tiffFiles)
            {
                if (File.Exists(tiffFile))
                {
                    File.Delete(tiffFile);
                }
            }
            tiffFiles.Clear();
        }
    }
}
