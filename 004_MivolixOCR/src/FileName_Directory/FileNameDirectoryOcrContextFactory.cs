/*
 * Builds a file-name and directory context only for the TouchRead type and returns null for any
 * other type. The same language list goes to both the engine factory and the context, whose
 * analyzer uses it to choose keyword sets.
 */
using System.Collections.Generic;
using Mivolix.OCR.Engine;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.FileName_Directory
{
    public static class FileNameDirectoryOcrContextFactory
    {
        public static FileNameDirectoryOcrContext Create
            (string baseDir, string engineBaseDir, List<OCRLanguage> languages, 
            FileNameDirectoryOcrType ocrType)
        {
            FileNameDirectoryOcrContext ocrContext = null;

            if (ocrType == FileNameDirectoryOcrType.TouchRead)
            {
                var ocrEngine = OcrEngineFactory.Create(baseDir, engineBaseDir, languages);
                ocrContext = new FileNameDirectoryOcrContext(ocrEngine, languages);
            }
            else
            {
                return null;
            }

            return ocrContext;
        }
    }
}
