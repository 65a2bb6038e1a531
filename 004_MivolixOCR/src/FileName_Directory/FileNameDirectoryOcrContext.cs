using System;
using System.Collections.Generic;
using Mivolix.OCR.Engine;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.FileName_Directory
{
    /// <summary>
    /// This class manages OCR process for file name and directory suggestion.
    /// </summary>
    public class FileNameDirectoryOcrContext : OcrContext<FileNameDirectoryOcredData>
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ocrEngine">OCR engine.</param>
        /// <param name="languages">List of languages to be recognized.</param>
        public FileNameDirectoryOcrContext(IOcrEngine ocrEngine, List<OCRLanguage> languages)
            : base(ocrEngine, new FileNameDirectoryAnalyzer(languages))
        {
        }
        #endregion

        #region IOcrContext implementation

        //
        //Perform file name and directory OCR by given parameter.
        //
        public override FileNameDirectoryOcredData DoOcr(string target, OcrParameter parameter)
        {

            if (parameter is FileNameDirectoryOcrParameter)
            {
                
            }
            else
            {
                throw new ArgumentException("unsupported parameter.");
            }

            return base.DoOcr(target, parameter);
        }

        #endregion
    }
}
