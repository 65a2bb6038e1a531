/*
 * Builds an AccountingOcrContext around an engine made for the given language, and sets its
 * language, type and optional vendor dictionary. Any exception from creating the engine or the
 * context is swallowed and comes back as null, so callers must check for null rather than catch.
 */
using System.Collections.Generic;
using Mivolix.OCR.Engine;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.Accounting
{
    public static class AccountingOcrContextFactory
    {
        public static AccountingOcrContext Create
            (string baseDir, string engineBaseDir, AccountingOcrLanguage ocrLanguage, 
            AccountingOcrType ocrType, Dictionary<string,Dictionary<string,List<string>>> vendorInfoDictionary=null )
        {
            AccountingOcrContext ocrContext = null;

            try
            {
                ocrContext = new AccountingOcrContext(AccountingOcrEngineFactory.MakeAccountingOcrEngine(baseDir,engineBaseDir,ocrLanguage))
                {
                    AccountingOcrLanguage = ocrLanguage,
                    AccountingOcrType = ocrType,
                    VendorInfoDictionary = vendorInfoDictionary
                };
            }
            catch
            {
                ocrContext = null;
            }

            return ocrContext;
        }
    }
}
