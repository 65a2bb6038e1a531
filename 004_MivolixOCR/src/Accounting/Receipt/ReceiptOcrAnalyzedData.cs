/*
 * Pairs a text label with the OcredObject it names; ReceiptOcrAnalyzer reads both to add each
 * analyzer result to ReceiptOcredData, and neither can be changed after construction.
 */
namespace Mivolix.OCR.Accounting.Receipt
{
    public class ReceiptOcrAnalyzedData
    {
        public ReceiptOcrAnalyzedData(string label, OcredObject obj)
        {
            this.Label = label;
            this.OcredObj = obj;
        }

        public OcredObject OcredObj
        {
            get;
            private set;
        }

        public string Label
        {
            get;
            private set;
        } = string.Empty;
    }
}
