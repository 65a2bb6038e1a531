using System;
using System.Collections.Generic;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Renders each page of a PDF to a temporary TIFF file; the caller moves the files away.
    /// Placeholder until the PDF import issue.
    /// </summary>
    public class PDFLoader : IDisposable
    {
        readonly string pdfPath;

        public PDFLoader(string pdfPath)
        {
            this.pdfPath = pdfPath;
        }

        public IEnumerable<string> ConvertToTiff()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }
}
