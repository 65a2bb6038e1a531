/*
 * Runs receipt OCR through a strategy and, when an image resizer is configured, a second pass on a
 * half-size copy of the image. The two results are then merged field by field. DoOcr calls
 * OcrMethod then AnalyzeMethod on the full image, and DoScaledOcr repeats that pair on a temporary
 * resized file. CreateResult keeps, per field, the candidate with the higher reliability, maps
 * scaled coordinates back to full size and marks taken values as second-image results. The rest of
 * the file declares the typed OcredObject subclasses that hold the receipt fields.
 */
using System;
using System.IO;

namespace Mivolix.OCR.Receipt
{
    /// <summary>
    /// ReceiptOCRを1コンテキスト内にまとめてくれる
    /// </summary>
    public class ReceiptOcrContext : OcrContext<ReceiptOcredData>
    {
        #region constructor
        public ReceiptOcrContext(IOcrStrategy<ReceiptOcredData> strategy) : base(strategy)
        {
            // A null strategy is rejected with ArgumentNullException before any OCR can run.
            Strategy = strategy ?? throw new ArgumentNullException("Strategy is null.");
        }
        #endregion

        #region public methods
        /// <summary>
        /// OCRを実施
        /// </summary>
        /// <param name="imageFilePath">OCR対象のbmを指す</param>
        /// <param name="bReuseCSV">CSVを再利用する場合true(処理時間短縮・デバッグ時に有効)</param>
        /// <returns>ReceiptOCRの結果</returns>
        public override ReceiptOcredData DoOcr(string imageFilePath, bool bReuseCSV = false)
        {
            ReceiptOcredData result = null;
            // AnalyzeMethod takes no arguments, so it reads what the preceding OcrMethod call left
            // in the strategy; a null strategy or a failed OCR leaves result null.
            if (Strategy?.OcrMethod(imageFilePath, bReuseCSV) ?? false)
            {
                result = Strategy.AnalyzeMethod();
            }
            // リサイズ画像もOCR実施(拡張機能)
            // 現状は半分のサイズのみ実施
            if (ReceiptOcrContextFactory.ImageResizer != null)
            {
                // The half-size pass runs only when ReceiptOcrContextFactory.ImageResizer is set,
                // and it runs even after a failed full-size pass, so it can supply the only
                // result. It is called without bReuseCSV, so it uses the default false.
                double scale = 0.5;
                ReceiptOcredData resultScaled = DoScaledOcr(imageFilePath, scale);
                // CreateResult must come before the fallback: when result is null it rescales
                // resultScaled's rectangles in place, and the next line then returns that same
                // object. Example: with scale 0.5, a scaled Left of 150 comes back as 300.
                CreateResult(result, resultScaled, scale);
                result = result ?? resultScaled;
            }
            return result;
        }
        private ReceiptOcredData DoScaledOcr(string path, double scale, bool bReuseCSV = false)
        {
            // GetTempFileName creates an empty, uniquely named file, which the resizer then fills
            // with the resized image.
            var tempPath = Path.GetTempFileName();

            // Any exception from resizing or OCR is swallowed and the method returns null, which
            // CreateResult treats as a missing candidate.
            try
            {
                ReceiptOcrContextFactory.ImageResizer?.ResizeImage(path, tempPath, scale);

                ReceiptOcredData result = null;
                if (Strategy?.OcrMethod(tempPath, bReuseCSV) ?? false)
                {
                    result = Strategy.AnalyzeMethod();
                }
                return result;
            }
            catch
            {
            }
            finally
            {
                // The temporary file is removed on every path, and a failed delete is ignored so
                // cleanup never replaces the method's result.
                if (File.Exists(tempPath))
                {
                    try
                    {
                        File.Delete(tempPath);
                    }
                    catch
                    {

                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Writes scaledResult's rectangle multiplied by scale into target, rounding each value
        /// with Math.Round (ties to even) before converting to int. Nothing happens when either
        /// object is null. Callers pass the same object twice, so it rescales in place; with scale
        /// 2.0 a Width of 37 becomes 74.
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

        /// <summary>
        /// Marks the value as taken from the resized image; null is ignored.
        /// </summary>
        private static void SetSecondImageFlg(OcredObject target)
        {
            if (target != null)
            {
                target.IsSecondImageResult = true;
            }
        }
        /// <summary>
        /// Positive when obj1 is more reliable than obj2, with a missing object counting as
        /// reliability 0. Example: scaled 80 against a missing original gives 80, so the scaled
        /// value wins.
        /// </summary>
        private static double CompaireReliability(OcredObject obj1, OcredObject obj2)
        {
            return (obj1?.Reliability ?? 0) - (obj2?.Reliability ?? 0);
        }
        /// <summary>
        /// Merges scaledOcredData into ocredData, whose coordinates are on the full-size image.
        /// Scale is the factor the second image was resized by, so taken rectangles are multiplied
        /// by 1/scale. Ties keep the original, since only a strictly positive difference switches a
        /// field.
        /// </summary>
        public static void CreateResult(ReceiptOcredData ocredData, ReceiptOcredData scaledOcredData, double scale)
        {
            // With no full-size result, the scaled result is adopted as is and its rectangles are
            // converted in place. The parameter reassignment does not reach the caller, which must
            // take scaledOcredData itself, as DoOcr does.
            if (ocredData == null)
            {
                if (scaledOcredData != null)
                {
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
                return;
            }
            // For Vendor, ReceiptDate, Total and Tax, the losing candidate's AnalyzeLog is
            // appended under an Unused data separator, so the kept value's log shows both
            // attempts.
            if (CompaireReliability(scaledOcredData?.Vendor, ocredData?.Vendor) > 0)
            {
                // Save the original log before the field is replaced, or it would be lost.
                string AnalyzeLog = ocredData.Vendor?.AnalyzeLog;
                ocredData.Vendor = scaledOcredData.Vendor;
                ScaleRect(ocredData.Vendor, scaledOcredData.Vendor, 1.0 / scale);
                SetSecondImageFlg(ocredData.Vendor);
                ocredData.Vendor.AnalyzeLog += $"\n\n--------Unused data--------\n\n" + AnalyzeLog;
            }
            else
            {
                if (ocredData.Vendor != null)
                {
                    ocredData.Vendor.AnalyzeLog += $"\n\n--------Unused data--------\n\n" + scaledOcredData?.Vendor?.AnalyzeLog;
                }
            }

            // TelNo, URL, CardType, CardNumber and PaymentMethod are swapped without carrying the
            // other candidate's log.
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

            // When the scaled Tax wins, its HST, GST, PST, QST and other-tax parts are taken along
            // with it, so the total and its parts come from one image.
            if (CompaireReliability(scaledOcredData?.Tax, ocredData?.Tax) > 0)
            {
                string AnalyzeLog = ocredData.Tax?.AnalyzeLog;
                ocredData.Tax = scaledOcredData.Tax;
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

            // Currency's rectangle is not converted here; only the value moves across and gets the
            // second-image flag.
            if (CompaireReliability(scaledOcredData?.Currency, ocredData?.Currency) > 0)
            {
                ocredData.Currency = scaledOcredData.Currency;
                SetSecondImageFlg(ocredData.Currency);
            }
        }
        #endregion
    }

    /// <summary>
    /// レシートの店名の構造体
    /// </summary>
    public class VenderOcredObject : OcredObject
    {
        public VenderOcredObject() : base() { }
        public VenderOcredObject(VenderOcredObject obj) : base(obj) { }
        public VenderOcredObject(OcredObject obj) : base(obj)
        {
        }
    }
    /// <summary>
    /// 金額の構造体
    /// </summary>
    public class AmountOcredObject : OcredObject
    {
        /// <summary>
        /// Parsed amount; the OcredObject base keeps the recognised Value and rectangle.
        /// </summary>
        public decimal Amount { get; set; }
        public AmountOcredObject() : base() { }
        public AmountOcredObject(AmountOcredObject obj) : base(obj) { Amount = obj.Amount; }
        public AmountOcredObject(OcredObject obj, decimal amount) : base(obj) { Amount = amount; }
    }

    /// <summary>
    /// 通貨の構造体
    /// </summary>
    public class CurrencyOcredObject : OcredObject
    {
        /// <summary>
        /// eUnknown is the first member, so a new CurrencyOcredObject's CurrencyType defaults to
        /// eUnknown.
        /// </summary>
        public enum EnumCurrencyType
        {
            eUnknown,
            eUSD,
            eCAD,
        }
        public EnumCurrencyType CurrencyType { get; set; }

        public CurrencyOcredObject() : base() { }

        public CurrencyOcredObject(CurrencyOcredObject obj) { CurrencyType = obj.CurrencyType; }

        /// <summary>
        /// Only CurrencyType is set; the base part comes from OcredObject's parameterless
        /// constructor.
        /// </summary>
        public CurrencyOcredObject(EnumCurrencyType currencyType) { CurrencyType = currencyType; }
    }

    /// <summary>
    /// カード種別の構造体
    /// </summary>
    public class CardTypeOcredObject : OcredObject
    {
        public string CardName { get; set; }

        public CardTypeOcredObject() : base() { }

        public CardTypeOcredObject(CardTypeOcredObject obj) : base(obj) { }

        public CardTypeOcredObject(OcredObject obj, string cardName) : base(obj) { CardName = cardName; }
    }
    /// <summary>
    /// カード番号の構造体
    /// </summary>
    public class CardNumberOcredObject : OcredObject
    {
        public CardNumberOcredObject() : base() { }
        public CardNumberOcredObject(CardNumberOcredObject obj) : base(obj)
        {
        }

        public CardNumberOcredObject(OcredObject obj) : base(obj)
        {
        }
    }
    /// <summary>
    /// 支払方法の構造体
    /// </summary>
    public class PaymentMethodOcredObject : OcredObject
    {
        /// <summary>
        /// eUnknown comes first, so PaymentMethod defaults to it until set.
        /// </summary>
        public enum EnumPaymentMethod
        {
            eUnknown,
            eCash,
            eCard,
            eDebit,
            eCheck
        }
        public EnumPaymentMethod PaymentMethod { get; set; }
        public PaymentMethodOcredObject() : base() { }
        public PaymentMethodOcredObject(PaymentMethodOcredObject obj) : base(obj)
        {
            PaymentMethod = obj.PaymentMethod;
        }
        public PaymentMethodOcredObject(OcredObject obj, EnumPaymentMethod paymentMethod) : base(obj)
        {
            PaymentMethod = paymentMethod;
        }
    }
    /// <summary>
    /// 日付の構造体
    /// </summary>
    public class DateOcredObject : OcredObject
    {
        /// <summary>
        /// Nullable, so a date entry can exist without a date value.
        /// </summary>
        public DateTime? DateTime { get; set; }
        public DateOcredObject() : base() { }
        public DateOcredObject(DateOcredObject obj) : base(obj) { DateTime = obj.DateTime; }
        public DateOcredObject(OcredObject obj, DateTime? date) : base(obj) { DateTime = date; }
    }

    /// <summary>
    /// 電話番号の構造体
    /// </summary>
    public class TelNoOcredObject : OcredObject
    {
        public TelNoOcredObject() : base() { }
        public TelNoOcredObject(TelNoOcredObject obj) : base(obj)
        {
        }

        /// <summary>
        /// Wraps the match from ReceiptOcrTelNoAnalyzer, whose Value is already normalised to
        /// digits.
        /// </summary>
        public TelNoOcredObject(OcredObject obj) : base(obj)
        {
        }
    }

    /// <summary>
    /// URLの構造体
    /// </summary>
    public class URLOcredObject : OcredObject
    {
        public URLOcredObject() : base() { }
        public URLOcredObject(URLOcredObject obj) : base(obj)
        {
        }

        /// <summary>
        /// Wraps the match from ReceiptOcrURLAnalyzer with its text unchanged.
        /// </summary>
        public URLOcredObject(OcredObject obj) : base(obj)
        {
        }
    }
}
