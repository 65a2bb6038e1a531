/*
 * Turns engine output into invoice results in two steps that must run in order.
 * LoadIntermediateData converts the generic intermediate data into InvoiceIntermediateOcredData
 * and loads invoice items through the layout analysis. DoAnalyze then runs every element analyzer
 * over that data and gathers their labelled objects into one InvoiceOcredData.
 * InvoiceOcrAnalyzedData is the label and object pair that each analyzer returns.
 */
using System;
using Mivolix.OCR.Analyzer;
using Mivolix.OCR.Engine;
using Mivolix.OCR.Intermediate;

namespace Mivolix.OCR.Accounting.Invoice
{
    public class InvoiceOcrAnalyzedData
    {
        public string Label { get; private set; } = string.Empty;
        public OcredObject OcredObj { get; private set; }
        public InvoiceOcrAnalyzedData(string label, OcredObject obj)
        {
            Label = label;
            OcredObj = obj;
        }
    }
    public class InvoiceOcrAnalyzer : IOcrAnalyzer<InvoiceOcredData>
    {
        public IInvoiceOcrElementAnalyzer[] ElementAnalyzers { get; private set; }
        public InvoiceLayoutAnalysis InvoiceLayoutAnalysis;

        public InvoiceOcrAnalyzer(InvoiceLayoutAnalysis invoiceLayoutAnalysis, IInvoiceOcrElementAnalyzer[] elementAnalyzers)
        {
            InvoiceLayoutAnalysis = invoiceLayoutAnalysis;
            this.ElementAnalyzers = elementAnalyzers ?? throw new ArgumentNullException("ElementAnalyzer is null.");
        }

        /// <summary>
        /// OCRデータ読み込み
        /// </summary>
        public bool LoadIntermediateData(ref IntermediateOcredData interData)
        {
            if (interData == null) return false;
            // Only the Chrinfo engine is accepted; null data returns false first, and any other
            // engine type throws NotSupportedException.
            if (interData?.EngineType == typeof(Mivolix.OCR.Engine.Chrinfo.OcrEngine))
            {
                // 中間データ作成
                var tempData = new InvoiceIntermediateOcredData(ref interData);
                // passing new instance to caller
                interData = tempData;
                // 請求書項目追加
                var arLoader = new InvoiceAccountingOcrResultCSVLoader();
                // The caller's reference is already replaced here, even when loading fails, so
                // DoAnalyze later receives the invoice-specific type it requires; the loader's
                // result is passed straight back.
                if (arLoader.LoadData(this.InvoiceLayoutAnalysis, tempData) == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                throw new NotSupportedException("unsupported engine type.");
            }
        }
        /// <summary>
        /// 解析
        /// </summary>
        public InvoiceOcredData DoAnalyze(IntermediateOcredData interData)
        {
            // Data that did not go through LoadIntermediateData is not the invoice type and yields
            // null.
            if (interData is InvoiceIntermediateOcredData == false)
            {
                return null;
            }

            var obj = (interData as InvoiceIntermediateOcredData);

            // initialize result data.
            obj.intermediateResultData = new InvoiceOcredData();

            // Analyzers run in array order over the same data; null results are skipped, and every
            // returned pair is added to the fresh result under its label.
            foreach(var elem in ElementAnalyzers)
            {
                var result = elem.AnalyzeMethod(obj);
                if(result != null)
                {
                    foreach(var kv in result)
                    {
                        (interData as InvoiceIntermediateOcredData).intermediateResultData.Add(kv.Label, kv.OcredObj);
                    }
                }
            }

            return (interData as InvoiceIntermediateOcredData).intermediateResultData;
        }
    }
}
