using System.Collections.Generic;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.Engine
{
    /// <summary>
    /// Makes the OCR engine that runs the external chrinfo program.
    /// </summary>
    public static class OcrEngineFactory
    {
        /// <summary>
        /// languages may be null; English is always recognised.
        /// </summary>
        public static IOcrEngine Create(string baseDir, string engineBaseDir, List<OCRLanguage> languages)
        {
            return new Chrinfo.OcrEngine(baseDir, engineBaseDir, languages);
        }
    }
}
