using System;
using System.IO;
using Mivolix.OCR.Analyzer;
using Mivolix.OCR.Engine;
using Mivolix.OCR.Intermediate;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.Accounting.Receipt
{
    /// <summary>
    /// ReceiptOCRを1コンテキスト内にまとめてくれる
    /// </summary>
    public class ReceiptOcrContext : OcrContext<ReceiptOcredData>
    {
        #region constructor
        /// <summary>
        /// With an ImageResizer, the page is also read scaled, and per field the result that
        /// reports the higher reliability is kept.
        /// </summary>
        public ReceiptOcrContext(IOcrEngine engine, IOcrAnalyzer<ReceiptOcredData> analyzer) : base(engine, analyzer)
        {
        }
        #endregion

        /// <summary>
        /// Makes the scaled copy of the page for the second reading; none when null.
        /// </summary>
        public IImageResizer ImageResizer { get; set; }

        #region public methods
        /// <summary>
        /// Analyses what the engine read; with an ImageResizer the scaled copy of the same image
        /// is read and analysed too, and the two results are merged.
        /// </summary>
        public override ReceiptOcredData DoAnalyze(ref IntermediateOcredData interData)
        {
            ReceiptOcredData result = base.DoAnalyze(ref interData);
            // リサイズ画像もOCR実施(拡張機能)
            if (ImageResizer != null && !string.IsNullOrEmpty(interData?.TargetFilePath))
            {
                // Rectangles from the scaled pass are mapped back by 1/scale, so at 0.5 every
                // coordinate is doubled.
                double scale = ImageResizer.Scale;
                ReceiptOcredData resultScaled = DoScaledOcr(interData.TargetFilePath, interData.OcrParameter);
                // CreateResult fills the fields of result in place; when result is null it cannot
                // hand the scaled data back, so the next line picks it up.
                CreateResult(result, resultScaled, scale);
                result = result ?? resultScaled;
            }
            return result;
        }

        /// <summary>
        /// Returns null when resizing, recognition or analysis throws, so a scaled-pass failure
        /// never stops the full-size result.
        /// </summary>
        private ReceiptOcredData DoScaledOcr(string path, OcrParameter parameter)
        {
            string tempPath = null;
            IntermediateOcredData scaledData = null;
            try
            {
                ImageResizer.ResizeImage(path, out tempPath, parameter);
                scaledData = Engine.DoOcr(tempPath, parameter);
                return base.DoAnalyze(ref scaledData);
            }
            catch
            {
            }
            finally
            {
                scaledData?.Dispose();
                IntermediateOcredData.DeleteFile(tempPath);
            }
            return null;
        }
        /// <summary>
        /// Writes scaled copies of the rectangle of scaledResult into target; target and
        /// scaledResult may be the same object, since all four values are read before any is
        /// written. Example: Left 120 at scale 2.0 becomes 240; 0.5 * 3 = 1.5 rounds to 2 (banker's
        /// rounding gives even values on .5).
        /// </summary>
        private static void ScaleRect(OcredObject target, OcredObject scaledResult, double scale)
        {
            if (scaledResult != null && target != null)
            {
                double left = Math.Round(scaledResult.Left * scale);
                double top = Math.Round(scaledResult.Top * scale);
                double width = Math.Round(scaledResult.Width * scale);
                double height = Math.Round(scaledResult.Height * scale);
                target.Left = (int)left;
                target.Top = (int)top;
                target.Width = (int)width;
                target.Height = (int)height;
            }

        }

        private static void SetSecondImageFlg(OcredObject target)
        {
            if (target != null)
            {
                target.IsSecondImageResult = true;
            }
        }
        /// <summary>
        /// A missing object counts as reliability 0, so a present object with reliability above 0
        /// always beats a missing one, and ties keep the full-size result.
        /// </summary>
        private static double CompaireReliability(OcredObject obj1, OcredObject obj2)
        {
            return (obj1?.Reliability ?? 0) - (obj2?.Reliability ?? 0);
        }
        /// <summary>
        /// Merges into ocredData in place; the caller's reference is not replaced, so a null
        /// ocredData gets its rectangles rescaled but must be taken over by the caller.
        /// </summary>
        public static void CreateResult(ReceiptOcredData ocredData, ReceiptOcredData scaledOcredData, double scale)
        {
            if (ocredData == null)
            {
                if (scaledOcredData != null)
                {
                    // Scaling works on the scaled objects themselves; they are not copied.
                    // Currency and the tax parts are not rescaled on this path.
                    ocredData = scaledOcredData;
                    double invscale = 1.0 / scale;
                    ScaleRect(ocredData.Vendor, scaledOcredData.Vendor, invscale);
                    ScaleRect(ocredData.TelNo, scaledOcredData.TelNo, invscale);
                    ScaleRect(ocredData.URL, scaledOcredData.URL, invscale);
                    ScaleRect(ocredData.CardType, scaledOcredData.CardType, invscale);
                    ScaleRect(ocredData.CardNumber, scaledOcredData.CardNumber, invscale);
                    ScaleRect(ocredData.ReceiptDate, scaledOcredData.ReceiptDate, invscale);
                    ScaleRect(ocredData.Total, scaledOcredData.Total, invscale);
                    ScaleRect(ocredData.Tax, scaledOcredData.Tax, invscale);
                    ScaleRect(ocredData.PaymentMethod, scaledOcredData.PaymentMethod, invscale);
                }
                // Returns early so the per-field comparisons below never run with a null
                // ocredData.
                return;
            }
            if (CompaireReliability(scaledOcredData?.Vendor, ocredData?.Vendor) > 0)
            {
                // Keeps the replaced log so the losing analysis stays visible under the "Unused
                // data" marker.
                string AnalyzeLog = ocredData.Vendor?.AnalyzeLog;
                ocredData.Vendor = scaledOcredData.Vendor;
                ScaleRect(ocredData.Vendor, scaledOcredData.Vendor, 1.0 / scale);
                SetSecondImageFlg(ocredData.Vendor);
                // Either way the winning object's log gets the other pass's log appended, so each
                // compare adds one marker section.
                ocredData.Vendor.AnalyzeLog += $"\n\n--------Unused data--------\n\n" + AnalyzeLog;
            }
            else
            {
                if (ocredData.Vendor != null)
                {
                    ocredData.Vendor.AnalyzeLog += $"\n\n--------Unused data--------\n\n" + scaledOcredData?.Vendor?.AnalyzeLog;
                }
            }

            if (CompaireReliability(scaledOcredData?.TelNo, ocredData?.TelNo) > 0)
            {
                ocredData.TelNo = scaledOcredData.TelNo;
                ScaleRect(ocredData.TelNo, scaledOcredData.TelNo, 1.0 / scale);
                SetSecondImageFlg(ocredData.TelNo);
            }

            if (CompaireReliability(scaledOcredData?.URL, ocredData?.URL) > 0)
            {
                ocredData.URL = scaledOcredData.URL;
                ScaleRect(ocredData.URL, scaledOcredData.URL, 1.0 / scale);
                SetSecondImageFlg(ocredData.URL);
            }

            if (CompaireReliability(scaledOcredData?.CardType, ocredData?.CardType) > 0)
            {
                ocredData.CardType = scaledOcredData.CardType;
                ScaleRect(ocredData.CardType, scaledOcredData.CardType, 1.0 / scale);
                SetSecondImageFlg(ocredData.CardType);
            }

            if (CompaireReliability(scaledOcredData?.CardNumber, ocredData?.CardNumber) > 0)
            {
                ocredData.CardNumber = scaledOcredData.CardNumber;
                ScaleRect(ocredData.CardNumber, scaledOcredData.CardNumber, 1.0 / scale);
                SetSecondImageFlg(ocredData.CardNumber);
            }

            if (CompaireReliability(scaledOcredData?.ReceiptDate, ocredData?.ReceiptDate) > 0)
            {
                string AnalyzeLog = ocredData.ReceiptDate?.AnalyzeLog;
                ocredData.ReceiptDate = scaledOcredData.ReceiptDate;
                ScaleRect(ocredData.ReceiptDate, scaledOcredData.ReceiptDate, 1.0 / scale);
                SetSecondImageFlg(ocredData.ReceiptDate);
                ocredData.ReceiptDate.AnalyzeLog += $"\n\n--------Unused data--------\n\n" + AnalyzeLog;
            }
            else
            {
                if (ocredData.ReceiptDate != null)
                {
                    ocredData.ReceiptDate.AnalyzeLog += $"\n\n--------Unused data--------\n\n" + scaledOcredData?.ReceiptDate?.AnalyzeLog;
                }
            }

            if (CompaireReliability(scaledOcredData?.Total, ocredData?.Total) > 0)
            {
                string AnalyzeLog = ocredData.Total?.AnalyzeLog;
                ocredData.Total = scaledOcredData.Total;
                ScaleRect(ocredData.Total, scaledOcredData.Total, 1.0 / scale);
                SetSecondImageFlg(ocredData.Total);
                ocredData.Total.AnalyzeLog += $"\n\n--------Unused data--------\n\n" + AnalyzeLog;
            }
            else
            {
                if (ocredData.Total != null)
                {
                    ocredData.Total.AnalyzeLog += $"\n\n--------Unused data--------\n\n" + scaledOcredData?.Total?.AnalyzeLog;
                }
            }

            if (CompaireReliability(scaledOcredData?.Tax, ocredData?.Tax) > 0)
            {
                string AnalyzeLog = ocredData.Tax?.AnalyzeLog;
                ocredData.Tax = scaledOcredData.Tax;
                // The tax parts follow the Tax total, even where a part was found only in the
                // full-size pass; Tax_Other is swapped but not rescaled or flagged.
                ocredData.Tax_HST = scaledOcredData.Tax_HST;
                ocredData.Tax_GST = scaledOcredData.Tax_GST;
                ocredData.Tax_PST = scaledOcredData.Tax_PST;
                ocredData.Tax_QST = scaledOcredData.Tax_QST;
                ocredData.Tax_Other = scaledOcredData.Tax_Other;
                ScaleRect(ocredData.Tax, scaledOcredData.Tax, 1.0 / scale);
                ScaleRect(ocredData.Tax_HST, scaledOcredData.Tax_HST, 1.0 / scale);
                ScaleRect(ocredData.Tax_GST, scaledOcredData.Tax_GST, 1.0 / scale);
                ScaleRect(ocredData.Tax_PST, scaledOcredData.Tax_PST, 1.0 / scale);
                ScaleRect(ocredData.Tax_QST, scaledOcredData.Tax_QST, 1.0 / scale);
                SetSecondImageFlg(ocredData.Tax);
                SetSecondImageFlg(ocredData.Tax_HST);
                SetSecondImageFlg(ocredData.Tax_GST);
                SetSecondImageFlg(ocredData.Tax_PST);
                SetSecondImageFlg(ocredData.Tax_QST);
                ocredData.Tax.AnalyzeLog += $"\n\n--------Unused data--------\n\n" + AnalyzeLog;
            }
            else
            {
                if (ocredData.Tax != null)
                {
                    ocredData.Tax.AnalyzeLog += $"\n\n--------Unused data--------\n\n" + scaledOcredData?.Tax?.AnalyzeLog;
                }
            }

            if (CompaireReliability(scaledOcredData?.PaymentMethod, ocredData?.PaymentMethod) > 0)
            {
                ocredData.PaymentMethod = scaledOcredData.PaymentMethod;
                ScaleRect(ocredData.PaymentMethod, scaledOcredData.PaymentMethod, 1.0 / scale);
                SetSecondImageFlg(ocredData.PaymentMethod);
            }

            // Currency has no rectangle step, only the flag.
            if (CompaireReliability(scaledOcredData?.Currency, ocredData?.Currency) > 0)
            {
                ocredData.Currency = scaledOcredData.Currency;
                SetSecondImageFlg(ocredData.Currency);
            }
        }
        #endregion
    }
}
