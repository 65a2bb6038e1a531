/*
 * Combines the results of several element analyzers into one ReceiptOcredData. The analyzers run
 * in array order on the same character list and string, and every labelled object they return is
 * added. The result stays null when every analyzer returns null.
 */
using System;

namespace Mivolix.OCR.Receipt
{
    public class ReceiptOcrAnalyzer: IChrinfoOcrAnalyzer<ReceiptOcredData>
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

        public ReceiptOcredData AnalyzeMethod(ChrInfoList ocredData, string ocredString)
        {
            ReceiptOcredData receiptOcredData = null;

            foreach(var analyzer in ElementAnalyzers)
            {
                var analyzeds = analyzer.AnalyzeMethod(ocredData, ocredString);
                if(analyzeds != null)
                {
                    // Created once, on the first non-null list, so even an empty list yields an
                    // empty ReceiptOcredData.
                    if(receiptOcredData == null)
                    {
                        receiptOcredData = new ReceiptOcredData();
                    }
                    foreach(var analyzed in analyzeds)
                    {
                        receiptOcredData.Add(analyzed.Label, analyzed.OcredObj);
                    }
                }
            }

            return receiptOcredData;
        }
    }
}
