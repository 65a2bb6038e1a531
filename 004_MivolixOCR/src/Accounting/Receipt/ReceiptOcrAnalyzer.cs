using System;
using Mivolix.OCR.Analyzer;
using Mivolix.OCR.Intermediate;

namespace Mivolix.OCR.Accounting.Receipt
{
    /// <summary>
    /// Runs each element analyzer in order over the same data and merges their labelled results.
    /// </summary>
    public class ReceiptOcrAnalyzer : IOcrAnalyzer<ReceiptOcredData>
    {
        public IReceiptOcrElementAnalyzer[] ElementAnalyzers
        {
            get;
            private set;
        }

        public ReceiptOcrAnalyzer(IReceiptOcrElementAnalyzer[] elementAnalyzers)
        {
            ElementAnalyzers = elementAnalyzers ??
                throw new ArgumentNullException("ElementAnalyzer is null.");
        }

        /// <summary>
        /// Only the chrinfo engine's result is read, with the receipt character filter; characters
        /// already loaded (by the receipt/invoice check) are reused.
        /// </summary>
        public bool LoadIntermediateData(ref IntermediateOcredData interData)
        {
            if (interData?.EngineType == typeof(Mivolix.OCR.Engine.Chrinfo.OcrEngine))
            {
                return new AccountingOcrResultCSVLoader().LoadData(interData);
            }
            return false;
        }

        public ReceiptOcredData DoAnalyze(IntermediateOcredData interData)
        {
            return AnalyzeMethod(interData.ChrInfoList, interData.OcredString);
        }

        public ReceiptOcredData AnalyzeMethod(ChrInfoList ocredData, string ocredString)
        {
            // Stays null when every analyzer returns null, so callers get null rather than an
            // empty result.
            ReceiptOcredData receiptOcredData = null;

            foreach (var analyzer in ElementAnalyzers)
            {
                var analyzeds = analyzer.AnalyzeMethod(ocredData, ocredString);
                if (analyzeds != null)
                {
                    if (receiptOcredData == null)
                    {
                        receiptOcredData = new ReceiptOcredData();
                    }
                    foreach (var analyzed in analyzeds)
                    {
                        receiptOcredData.Add(analyzed.Label, analyzed.OcredObj);
                    }
                }
            }

            return receiptOcredData;
        }
    }
}
