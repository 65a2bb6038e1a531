/*
 * Finds a phone number and a web address in a receipt's recognised text. Each analyzer runs its
 * pattern list through OcrHelper.SearchString and passes the match to
 * ocredData.UpdateOcredObjectRect. It then wraps the match under its own ReceiptOcredData key,
 * returning a one-element array, or null when nothing matched.
 */
using System;
using Mivolix.OCR.Intermediate;

namespace Mivolix.OCR.Accounting.Receipt
{
    /// <summary>
    /// 電話番号を分析する
    /// </summary>
    public class ReceiptOcrTelNoAnalyzer : IReceiptOcrElementAnalyzer
    {
        #region constants
        /// <summary>
        /// One pattern: three digits or colons, a run of dashes or spaces, three digits, another
        /// such run, then four digits, all between word boundaries.
        /// </summary>
        private static string[] strTelNoList = {
            @"\b[\d:]{3}[- ]+\d{3}[- ]+\d{4}\b"
        };
        #endregion

        #region property
        // 解析対象要素
        public string Label => ReceiptOcredData.TelNoKey;
        public static string[] SearchTelNoList => strTelNoList;

        #endregion

        #region public methods
        // :を1に置換
        // - を削除
        // " "を削除
        public static string NormalizeTelNo(string s)
        {
            // Null or empty input gives an empty string rather than null.
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            // Example: "6:4-555 0123" becomes "6145550123": each colon turns into 1, then dashes
            // and spaces are removed.
            s = s.Replace(":", "1");
            s = s.Replace("-", "");
            s = s.Replace(" ", "");
            return s;
        }
        // 解析
        public ReceiptOcrAnalyzedData[] AnalyzeMethod(ChrInfoList ocredData, string ocredString)
        {
            var foundObjects = OcrHelper.SearchString(ocredString, SearchTelNoList);
            ReceiptOcrAnalyzedData[] returnValue = null;
            if (foundObjects != null)
            {
                OcredObject obj = foundObjects.OcredObj;
                // The rectangle update runs while Value still holds the matched text;
                // normalisation follows.
                ocredData.UpdateOcredObjectRect(obj);
                obj.Value = NormalizeTelNo(obj.Value);
                returnValue = new ReceiptOcrAnalyzedData[]
                {
                new ReceiptOcrAnalyzedData(Label, new TelNoOcredObject(obj))
                };
            }
            return returnValue;
        }
        #endregion
    }

    /// <summary>
    /// URLを分析する
    /// </summary>
    class ReceiptOcrURLAnalyzer : IReceiptOcrElementAnalyzer
    {
        #region constants
        /// <summary>
        /// Letters, hyphens or @ followed by dots, then com, con or ca at a word boundary; all but
        /// the first pattern also accept commas in place of the dots.
        /// </summary>
        private static string[] strTelNoList = {
            @"[a-zA-Z\-@]+[.]+co[mn]\b",
            @"[a-zA-Z\-@]+[.,]+co[mn]\b",
            @"[a-zA-Z\-@]+[.,]+co[mn]\b",
            @"[a-zA-Z\-@]+[.,]+ca\b"
        };
        #endregion

        #region property
        public string Label => ReceiptOcredData.URLKey;
        public static string[] SearchURLList => strTelNoList;
        #endregion

        public ReceiptOcrAnalyzedData[] AnalyzeMethod(ChrInfoList ocredData, string ocredString)
        {
            var foundObjects = OcrHelper.SearchString(ocredString, SearchURLList);
            ReceiptOcrAnalyzedData[] returnValue = null;
            if (foundObjects != null)
            {
                OcredObject obj = foundObjects.OcredObj;
                // Unlike the phone number, the matched URL text is stored as found, without
                // normalisation.
                ocredData.UpdateOcredObjectRect(obj);
                returnValue = new ReceiptOcrAnalyzedData[]
                {
                    new ReceiptOcrAnalyzedData(Label, new URLOcredObject(obj))
                };
            }
            return returnValue;
        }
    }
}
