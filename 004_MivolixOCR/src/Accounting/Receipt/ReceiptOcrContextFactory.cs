/*
 * Builds receipt OCR contexts by pairing an OCR engine with a language-specific
 * ReceiptOcrAnalyzer. Both Create overloads swallow any exception and return null. The first
 * builds the engine from the two directories; the second takes one that is ready-made.
 * MakeReceiptOcrAnalyzer picks vendor, date and payment analyzers by language and adds the shared
 * telephone-number and URL analyzers in every supported case.
 */
using Mivolix.OCR.Engine;
using System;
using System.Collections.Generic;

namespace Mivolix.OCR.Accounting.Receipt
{
    public static class ReceiptOcrContextFactory
    {
        /// <summary>
        /// An exception from engine, analyzer or context construction yields null rather than
        /// propagating, so callers must check the result.
        /// </summary>
        public static ReceiptOcrContext Create(string baseDir, string engineBaseDir, AccountingOcrLanguage ocrLanguage, Dictionary<string, Dictionary<string, List<string>>> vendorInfoDictionary = null)
        {
            ReceiptOcrContext result = null;
            try
            {
                result = new ReceiptOcrContext(AccountingOcrEngineFactory.MakeAccountingOcrEngine(baseDir, engineBaseDir, ocrLanguage), MakeReceiptOcrAnalyzer(ocrLanguage, vendorInfoDictionary));
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }

        public static ReceiptOcrContext Create(IOcrEngine ocrEngine, AccountingOcrLanguage ocrLanguage, Dictionary<string, Dictionary<string, List<string>>> vendorInfoDictionary = null)
        {
            ReceiptOcrContext result = null;
            try
            {
                // The supplied engine is used as is; for a language outside the switch, the
                // analyzer passed here is null.
                result = new ReceiptOcrContext(ocrEngine, MakeReceiptOcrAnalyzer(ocrLanguage, vendorInfoDictionary));
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// vendorInfoDictionary reaches only the vendor analyzer; unlisted languages return null.
        /// </summary>
        public static ReceiptOcrAnalyzer MakeReceiptOcrAnalyzer(AccountingOcrLanguage ocrLanguage, Dictionary<string, Dictionary<string, List<string>>> vendorInfoDictionary = null)
        {
            switch (ocrLanguage)
            {
                case AccountingOcrLanguage.English:
                    return new ReceiptOcrAnalyzer(new IReceiptOcrElementAnalyzer[] {
                        new Receipt.EN.ReceiptOcrENVendorAnalyzer() { VendorInfoDictionary = vendorInfoDictionary },
                        new Receipt.EN.ReceiptOcrENDateAnalyzer(),
                        new Receipt.EN.RecieptOcrENPaymentAnalyzer()
                    , new ReceiptOcrTelNoAnalyzer()
                    , new ReceiptOcrURLAnalyzer()
                    });
                case AccountingOcrLanguage.CanadianEnglish:
                    return new ReceiptOcrAnalyzer(new IReceiptOcrElementAnalyzer[] {
                        new Receipt.ENCA.ReceiptOcrENCAVendorAnalyzer() { VendorInfoDictionary = vendorInfoDictionary },
                        new Receipt.ENCA.ReceiptOcrENCADateAnalyzer(),
                        new Receipt.ENCA.RecieptOcrENCAPaymentAnalyzer()
                    , new ReceiptOcrTelNoAnalyzer()
                    , new ReceiptOcrURLAnalyzer()
                    });
                case AccountingOcrLanguage.EnglishAustralia:
                    return new ReceiptOcrAnalyzer(new IReceiptOcrElementAnalyzer[] {
                        new Receipt.ENAU.ReceiptOcrENAUVendorAnalyzer() { VendorInfoDictionary = vendorInfoDictionary },
                        new Receipt.ENAU.ReceiptOcrENAUDateAnalyzer(),
                        new Receipt.ENAU.ReceiptOcrENAUPaymentAnalyzer()
                    , new ReceiptOcrTelNoAnalyzer()
                    , new ReceiptOcrURLAnalyzer()
                    });
                // Canadian French takes its vendor analyzer from the ENCA namespace and its date
                // and payment analyzers from FR.
                case AccountingOcrLanguage.CanadianFrench:
                    return new ReceiptOcrAnalyzer(new IReceiptOcrElementAnalyzer[] {
                        new Receipt.ENCA.ReceiptOcrFRVendorAnalyzer() { VendorInfoDictionary = vendorInfoDictionary },
                        new Receipt.FR.ReceiptOcrFRDateAnalyzer(),
                        new Receipt.FR.RecieptOcrFRPaymentAnalyzer()
                    , new ReceiptOcrTelNoAnalyzer()
                    , new ReceiptOcrURLAnalyzer()
                    });
                default:
                    return null;
            }
        }
    }
}
