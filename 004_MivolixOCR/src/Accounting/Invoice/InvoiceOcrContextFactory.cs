using System;
using System.Collections.Generic;
using Mivolix.OCR.Engine;

namespace Mivolix.OCR.Accounting.Invoice
{
    /// <summary>
    /// Builds an invoice context from an OCR engine plus the layout analysis and element analyzers
    /// chosen for the language.
    /// </summary>
    public static class InvoiceOcrContextFactory
    {
        /// <summary>
        /// Any exception while building the analyzers is swallowed and the caller gets null.
        /// </summary>
        public static InvoiceOcrContext Create(IOcrEngine ocrEngine, AccountingOcrLanguage ocrLanguage, Dictionary<string, Dictionary<string, List<string>>> vendorInfoDictionary = null)
        {
            InvoiceOcrContext result = null;
            try
            {
                var analyzer = MakeInvoiceOcrAnalyzer(ocrLanguage, vendorInfoDictionary);
                if (analyzer != null)
                {
                    result = new InvoiceOcrContext(ocrEngine, analyzer);
                }
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// The date analyzer runs before the invoice-number analyzer, which reads the invoice date
        /// to reject a date taken as the number; the payment analyzer comes last. Returns null for
        /// a language with no case here.
        /// </summary>
        public static InvoiceOcrAnalyzer MakeInvoiceOcrAnalyzer(AccountingOcrLanguage ocrLanguage, Dictionary<string, Dictionary<string, List<string>>> vendorInfoDictionary = null)
        {
            switch (ocrLanguage)
            {
                case AccountingOcrLanguage.English:
                    return new InvoiceOcrAnalyzer(new InvoiceENLayoutAnalysis(), new IInvoiceOcrElementAnalyzer[] {
                        new EN.InvoiceOcrENVendorAnalyzer() { VendorInfoDictionary = vendorInfoDictionary },
                        new EN.InvoiceOcrENDateAnalyzer(null),
                        new EN.InvoiceOcrENInvoiceNumberAnalyzer(),
                        new EN.InvoiceOcrENPaymentAnalyzer()
                    });
                case AccountingOcrLanguage.CanadianEnglish:
                    return new InvoiceOcrAnalyzer(new ENCA.InvoiceENCALayoutAnalysis(), new IInvoiceOcrElementAnalyzer[] {
                        new ENCA.InvoiceOcrENCAVendorAnalyzer() { VendorInfoDictionary = vendorInfoDictionary },
                        new ENCA.InvoiceOcrENCADateAnalyzer(null),
                        new ENCA.InvoiceOcrENCAInvoiceNumberAnalyzer(),
                        new ENCA.InvoiceOcrENCAPaymentAnalyzer()
                    });
                case AccountingOcrLanguage.EnglishAustralia:
                    return new InvoiceOcrAnalyzer(new ENAU.InvoiceENAULayoutAnalysis(), new IInvoiceOcrElementAnalyzer[] {
                        new EN.InvoiceOcrENVendorAnalyzer() { VendorInfoDictionary = vendorInfoDictionary },
                        new ENAU.InvoiceOcrENAUDateAnalyzer(null),
                        new ENAU.InvoiceOcrENAUInvoiceNumberAnalyzer(),
                        new ENAU.InvoiceOcrENAUPaymentAnalyzer()
                    });
                case AccountingOcrLanguage.CanadianFrench:
                    // Canadian French shares the Canadian layout, date and invoice-number
                    // analyzers, whose keyword lists are bilingual, and has its own vendor and
                    // payment analyzers.
                    return new InvoiceOcrAnalyzer(new ENCA.InvoiceENCALayoutAnalysis(), new IInvoiceOcrElementAnalyzer[] {
                        new FR.InvoiceOcrFRVendorAnalyzer() { VendorInfoDictionary = vendorInfoDictionary },
                        new ENCA.InvoiceOcrENCADateAnalyzer(null),
                        new ENCA.InvoiceOcrENCAInvoiceNumberAnalyzer(),
                        new FR.InvoiceOcrFRPaymentAnalyzer()
                    });
                default:
                    return null;
            }
        }
    }
}
