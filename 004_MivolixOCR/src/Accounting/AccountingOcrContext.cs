/*
 * Runs the engine once on a target, then turns its intermediate result into receipt or invoice
 * data. DoOcr rejects parameters that are not AccountingOcrParameter and asks the engine for
 * intermediate data. When AccountingOcrType is Auto, CheckOcrType picks the type by analysing that
 * data. The chosen type hands the same intermediate object, by ref, to a receipt or invoice
 * context that its factory builds from this context's engine, language and vendor dictionary.
 * OcredEvent is handed on so listeners also hear from the inner context, and the intermediate data
 * is disposed once analysis returns.
 */
using System;
using System.Collections.Generic;
using Mivolix.OCR.Accounting.Receipt;
using Mivolix.OCR.Accounting.Invoice;
using Mivolix.OCR.Engine;
using Mivolix.OCR.Intermediate;
using Mivolix.OCR.Analyzer;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.Accounting
{
    public class AccountingOcrContext : OcrContext<OcredData>
    {
        public AccountingOcrType AccountingOcrType { get; set; }

        public AccountingOcrLanguage AccountingOcrLanguage { get; set; }

        public Dictionary<string,Dictionary<string,List<string>>> VendorInfoDictionary { get; set; }

        public IImageResizer ReceiptImageResizer { get; set; }

        /// <summary>
        /// The base receives no analyzer, because DoOcr is overridden and picks an analyzer for
        /// each document itself.
        /// </summary>
        public AccountingOcrContext(IOcrEngine engine)
                : base(engine, null)
        {

        }

        /// <summary>
        /// Returns null when the engine yields no data. It also returns null when the type stays
        /// unresolved: CheckOcrType gives Auto when its analyzer cannot load the data, and Auto
        /// falls to the last branch.
        /// </summary>
        public override OcredData DoOcr(string target, OcrParameter parameter)
        {
            if (!(parameter is AccountingOcrParameter))
            {
                throw new ArgumentException("unsupported parameter.");
            }
            OcredData ocredData = null;

            var interData = this.Engine.DoOcr(target, parameter);

            if (interData != null)
            {
                var accountingType = this.AccountingOcrType;
                if (accountingType == AccountingOcrType.Auto)
                {
                    accountingType = CheckOcrType(ref interData, parameter);

                WriteLogToFile("CheckOcrType is {0}", accountingType);

                }

                if (accountingType == AccountingOcrType.Receipt)
                {
                    ocredData = DoReceiptAnalyze(ref interData);
                }
                else if (accountingType == AccountingOcrType.Invoice)
                {
                    ocredData = DoInvoiceAnalyze(ref interData);
                }
                else
                {
                    ocredData = null;
                }

                // Disposal comes only after the chosen analysis has returned, because both
                // analyses read interData by ref.
                interData.Dispose();
                interData = null;
            }
            else
            {
                WriteLogToFile("DoOCR interData is null");
            }

            return ocredData;
        }

        /// <summary>
        /// Check accounting OCR type.
        /// </summary>
        /// <param name="interData">Intermediate data.</param>
        /// <param name="parameter">OCR parameter.</param>
        /// <returns>Accounting OCR type.</returns>
        protected AccountingOcrType CheckOcrType(ref IntermediateOcredData interData,
                       OcrParameter parameter)
        {
            // Canadian pages add their own invoice words.
            AccountingTypeOcrAnalyzer analyzer =
                this.AccountingOcrLanguage == AccountingOcrLanguage.CanadianFrench ? new OCRMgr.Particulars.Accounting.Analyzer.ENCA.AccountingFRCATypeOcrAnalyzer()
                : this.AccountingOcrLanguage == AccountingOcrLanguage.CanadianEnglish ? new OCRMgr.Particulars.Accounting.Analyzer.ENCA.AccountingENCATypeOcrAnalyzer()
                : new AccountingTypeOcrAnalyzer();

            // OcredEvent fires, with 0 as its second argument, only after a successful load and
            // before the type analysis runs.
            if (analyzer.LoadIntermediateData(ref interData))
            {
                OcredEvent?.Invoke(interData, 0);
                return analyzer.DoAnalyze(interData);
            }

            return AccountingOcrType.Auto;
        }

        /// <summary>
        /// Do receipt analysis.
        /// </summary>
        /// <param name="interData">Intermediate data.</param>
        /// <returns>OCR result.</returns>
        protected OcredData DoReceiptAnalyze(ref IntermediateOcredData interData)
        {
            // This empty ReceiptOcredData is returned unchanged when the factory gives no context
            // for the language, so callers get an empty object rather than null.
            OcredData ocredData = new ReceiptOcredData();
            //Prepare OCR context to perform reciept analysis
            var ocrContext =
                ReceiptOcrContextFactory.Create(this.Engine, this.AccountingOcrLanguage, VendorInfoDictionary);
            //Perform OCR

            if (ocrContext != null)
            {
                // The resizer is passed only on the receipt path; the invoice path sets just
                // OcredEvent.
                ocrContext.OcredEvent    = OcredEvent;
                ocrContext.ImageResizer  = ReceiptImageResizer; 
                ocredData = ocrContext.DoAnalyze(ref interData);
            }

            return ocredData;
        }

        protected OcredData DoInvoiceAnalyze(ref IntermediateOcredData interData)
        {
            // Mirrors DoReceiptAnalyze: an empty InvoiceOcredData comes back when the factory
            // yields no context.
            OcredData  ocredData = new InvoiceOcredData();
            //Prepare OCR context to perform invoice analysis
            var ocrContext =
                InvoiceOcrContextFactory.Create(this.Engine, this.AccountingOcrLanguage, VendorInfoDictionary );

            if (ocrContext != null)
            {
                ocrContext.OcredEvent = OcredEvent; 
                ocredData = ocrContext.DoAnalyze(ref interData);
            }

            return ocredData;
        }
    }
}
