/*
 * Creates the engine for accounting OCR. Only CanadianFrench passes an explicit language list,
 * holding French; every other language passes null to OcrEngineFactory.Create.
 */
using System.Collections.Generic;
using Mivolix.OCR.Engine;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.Accounting
{
    internal static class AccountingOcrEngineFactory
    {
        internal static IOcrEngine MakeAccountingOcrEngine(string baseDir, string engineBaseDir, AccountingOcrLanguage ocrLanguage )
        {
            List<OCRLanguage>  OcrLanguges = null;

            if( ocrLanguage == AccountingOcrLanguage.CanadianFrench )
            {
                OcrLanguges = new List<OCRLanguage>{OCRLanguage.LANG_FRE};
            }

            return OcrEngineFactory.Create(baseDir, engineBaseDir, OcrLanguges );
        }
    }
}
