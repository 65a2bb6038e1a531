/*
 * Builds a receipt OCR context for one receipt type by wiring a ChrinfoOcrStrategy to a
 * ReceiptOcrAnalyzer with a type-specific set of element analyzers. Each type runs its own vendor,
 * date and payment analyzers, followed by the shared telephone-number and URL analyzers. The
 * vendor analyzer receives VendorInfoDictionary as given. Unknown types return null.
 */
using System.Collections.Generic;
using Mivolix.OCR.Receipt.EN;
using Mivolix.OCR.Receipt.FR;
using Mivolix.OCR.Receipt.ENCA;

namespace Mivolix.OCR.Receipt
{
    public static class ReceiptOcrContextFactory
    {
        /// <summary>
        /// basePath and engineBasePath go straight to the strategy; a null VendorInfoDictionary is
        /// passed on unchanged.
        /// </summary>
        public static OcrContext<ReceiptOcredData> Create(
            string basePath,
            string engineBasePath,
            ReceiptOcrType ocrType,
            Dictionary<string, Dictionary<string, List<string>>> VendorInfoDictionary = null)
        {
            OcrContext<ReceiptOcredData> ocrContext = null;

            switch (ocrType)
            {
                case ReceiptOcrType.EnglishReceipt:
                    ocrContext =
                        new ReceiptOcrContext(
                            new ChrinfoOcrStrategy<ReceiptOcredData>(
                                basePath,
                                engineBasePath,
                                new ReceiptOcrAnalyzer(
                                     new IReceiptOcrElementAnalyzer[]
                                     {
                                         new ReceiptOcrENVendorAnalyzer{ VendorInfoDictionary = VendorInfoDictionary},
                                         new ReceiptOcrENDateAnalyzer(),
                                         new RecieptOcrENPaymentAnalyzer(),
                                         new ReceiptOcrTelNoAnalyzer(),
                                         new ReceiptOcrURLAnalyzer()
                                     })));
                    break;
                case ReceiptOcrType.CanadianEnglishReceipt:
                    ocrContext =
                        new ReceiptOcrContext(
                            new ChrinfoOcrStrategy<ReceiptOcredData>(
                                basePath,
                                engineBasePath,
                                new ReceiptOcrAnalyzer(
                                     new IReceiptOcrElementAnalyzer[]
                                     {
                                         new ReceiptOcrENCAVendorAnalyzer{ VendorInfoDictionary = VendorInfoDictionary},
                                         new ReceiptOcrENCADateAnalyzer(),
                                         new RecieptOcrENCAPaymentAnalyzer(),
                                         new ReceiptOcrTelNoAnalyzer(),
                                         new ReceiptOcrURLAnalyzer()
                                     })));
                    break;
                case ReceiptOcrType.CanadianFrenchReceipt:
                    // The French receipt pairs the vendor analyzer from the ENCA namespace with
                    // the FR date and payment analyzers.
                    ocrContext =
                        new ReceiptOcrContext(
                            new ChrinfoOcrStrategy<ReceiptOcredData>(
                                basePath,
                                engineBasePath,
                                new ReceiptOcrAnalyzer(
                                     new IReceiptOcrElementAnalyzer[]
                                     {
                                        new ENCA.ReceiptOcrFRVendorAnalyzer{ VendorInfoDictionary = VendorInfoDictionary},
                                        new ReceiptOcrFRDateAnalyzer(), 
                                        new RecieptOcrFRPaymentAnalyzer(),
                                        new ReceiptOcrTelNoAnalyzer(),
                                        new ReceiptOcrURLAnalyzer()
                                     })));
                    break;
                default:
                    return null;
            }

            // French is added after the context is built, so the runner command carries /LANGUAGES
            // LANG_ENG,LANG_FRE; the other types keep English only.
            if (ocrContext != null && ocrContext.Strategy != null)
            {
                // Only types whose numeric value exceeds 1 reach the language check, and of these
                // only CanadianFrenchReceipt changes Languages.
                if ((int)ocrType > 1)
                {
                    if(ocrType == ReceiptOcrType.CanadianFrenchReceipt)
                    {
                        (ocrContext.Strategy as ChrinfoOcrStrategy<ReceiptOcredData>).Languages.Add(ChrinfoOcrStrategy<ReceiptOcredData>.OCRLanguage.eLANG_FRE);
                    }
                }
            }

            return ocrContext;
        }

        public static IImageResizer ImageResizer { get; set; }
    }
}
