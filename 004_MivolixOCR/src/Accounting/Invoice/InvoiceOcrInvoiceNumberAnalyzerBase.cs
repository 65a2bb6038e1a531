/*
 * Finds an invoice-number value in OCR text and returns it as a single InvoiceOcrAnalyzedData
 * under InvoiceOcredData.InvoiceNoKey. AnalyzeMethod tries a chain of searches and stops at the
 * first non-empty value. With a label candidate it looks beside or below that label, then near the
 * label's text, then uses whole-text patterns. Without one it tries whole-text patterns, paired
 * upper and lower keywords, keyword hits with a value nearby, and finally the upper-right header
 * band. Values are cleaned by ReplaceKeywords, and any value whose character range overlaps the
 * invoice date already found is dropped.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mivolix.OCR.Intermediate;
namespace Mivolix.OCR.Accounting.Invoice
{
    /// <summary>
    /// インボイス項目分析オブジェクトクラス
    /// </summary>
    public class InvoiceOcrInvoiceNumberAnalyzerBase : IInvoiceOcrElementAnalyzer
    {
        /// <summary>
        /// 適格請求書登録番号のパターンマッチング文言情報
        /// </summary>
        protected IInvoiceNoKeywordList InvoiceNoImpl_ { get; private set; }

        /// <summary>
        /// 適格請求書登録番号のパターンマッチング文言情報
        /// </summary>
        private string[] InvoiceNoExpressionList { get { return InvoiceNoImpl_.InvoiceNoExpressionList; } }

        /// <summary>
        /// 適格請求書登録番号のパターンマッチング文言情報
        /// </summary>
        private string[] IgnoreListforWordList { get { return InvoiceNoImpl_.IgnoreListforWordList; } }

        /// <summary>
        /// 適格請求書登録番号のパターンマッチング文言情報
        /// </summary>
        private string[] IgnoreListforSearchRightDown { get { return InvoiceNoImpl_.IgnoreListforSearchRightDown; } }

        /// <summary>
        /// 適格請求書登録番号のパターンマッチング文言情報
        /// </summary>
        private Dictionary<string, string> NewLineKeyword { get { return InvoiceNoImpl_.NewLineKeyword; } }

        /// <summary>
        /// 適格請求書登録番号のパターンマッチング文言情報
        /// </summary>
        private string[] UpperRightInvoiceNoList { get { return InvoiceNoImpl_.UpperRightInvoiceNoList; } }

        /// <summary>
        /// 適格請求書登録番号のパターンマッチング文言情報
        /// </summary>
        private string[] IgnoreListforSearchUpperRight { get { return InvoiceNoImpl_.IgnoreListforSearchUpperRight; } }

        /// <summary>
        /// 適格請求書登録番号のパターンマッチング文言情報
        /// </summary>
        private string[] SearchInvoiceNoList { get { return InvoiceNoImpl_.SearchInvoiceNoList; } }

        /// <summary>
        /// 適格請求書登録番号のパターンマッチング文言情報
        /// </summary>
        private string[] SearchInvoiceNumberKeywords { get { return InvoiceNoImpl_.SearchInvoiceNumberKeywords; } }

        /// <summary>
        /// 適格請求書登録番号のパターンマッチング文言情報
        /// </summary>
        private string[] SearchInvoiceNumberIgnoreKeywords { get { return InvoiceNoImpl_.SearchInvoiceNumberIgnoreKeywords; } }

        /// <summary>
        /// 適格請求書登録番号のパターンマッチング文言情報
        /// </summary>
        private string[] ExtraSymbol { get { return InvoiceNoImpl_.ExtraSymbol; } }

        /// <summary>
        /// 適格請求書登録番号のパターンマッチング文言情報
        /// </summary>
        public string[] SearchInvoiceNumberKeywordForLayoutAnalysis { get { return InvoiceNoImpl_.SearchInvoiceNumberKeywordForLayoutAnalysis; } }

        /// <summary>
        /// 適格請求書登録番号のパターンマッチング文言情報
        /// </summary>
        private string[] SearchNumberList { get { return InvoiceNoImpl_.SearchNumberList; } }

        /// <summary>
        /// 適格請求書登録番号のパターンマッチング文言情報
        /// </summary>
        private string[] SearchNumberKeyword { get { return InvoiceNoImpl_.SearchNumberKeywords; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="InvoiceNoPattern">適格請求書登録番号の文言情報</param>
        public InvoiceOcrInvoiceNumberAnalyzerBase(IInvoiceNoKeywordList InvoiceNoPattern)
        {
            // Every pattern property reads through this object, so a null list is rejected here.
            this.InvoiceNoImpl_ = InvoiceNoPattern == null ? throw new System.ArgumentNullException("Tax regex pattern is null.") : InvoiceNoPattern;
        }

        /// <summary>
        /// 項目名
        /// </summary>
        public string Label { get { return InvoiceOcredData.InvoiceNoKey; } }

        /// <summary>
        /// 年月日情報かどうか
        /// </summary>
        /// <param name="obj">年月日情報</param>
        /// <returns>true:年月日 false:年月日でない</returns>
        private bool IsInvoiceDate(OcredObject obj, InvoiceIntermediateOcredData interData)
        {
            // Uses the invoice date already stored in intermediateResultData, so that must be set
            // before this runs.
            DateOcredObject dateObj = interData.intermediateResultData.InvoiceDate;

            // This is an inclusive character-range overlap test: a date at 10..19 and a value at
            // 15..30 overlap, so the value counts as the date, while a value at 20..30 would not.
            if (dateObj != null && obj != null &&
           (dateObj.Begin <= obj.End && dateObj.End >= obj.Begin))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 項目分析メソッド
        /// </summary>
        /// <returns>分析結果</returns>
        /// <param name="interData">インターフェース</param>
        public virtual InvoiceOcrAnalyzedData[] AnalyzeMethod(InvoiceIntermediateOcredData interData)
        {
            // Each later step runs only while result is null or has an empty Value.
            OcredObject result = null;

            CFoundObject can = null;
            if (interData.candidateInvoiceNumberOcredObj != null)
            {
                // With a Horizontal relation, the search looks up to 7 lines below the label first
                // and then at its right side; Vertical and NoRelationship reverse that order.
                if (interData.numberDateVerticalHorizontalRelation == InvoiceIntermediateOcredData.VerticalHorizontalRelation.Horizontal)
                {
                    //下方向(7行以内)から取得する
                    result = OcrHelper.SearchUnderKeyword(interData.ocredObjectList, interData.candidateInvoiceNumberOcredObj, InvoiceNoExpressionList, IgnoreListforWordList, 7, interData.OcredString);
                    if (string.IsNullOrEmpty(result.Value))
                    {
                        //右側領域(7行以内)から適格請求書番号を探索
                        result = OcrHelper.SearchRightSideKeyword(interData.ocredObjectList, interData.candidateInvoiceNumberOcredObj, InvoiceNoExpressionList, IgnoreListforWordList, 7, interData.OcredString);
                    }
                }
                else if (interData.numberDateVerticalHorizontalRelation == InvoiceIntermediateOcredData.VerticalHorizontalRelation.Vertical ||
                    interData.numberDateVerticalHorizontalRelation == InvoiceIntermediateOcredData.VerticalHorizontalRelation.NoRelationship)
                {
                    result = OcrHelper.SearchRightSideKeyword(interData.ocredObjectList, interData.candidateInvoiceNumberOcredObj, InvoiceNoExpressionList, IgnoreListforWordList, 7, interData.OcredString);
                    if (string.IsNullOrEmpty(result.Value))
                    {
                        //下方向(7行以内)から取得する
                        result = OcrHelper.SearchUnderKeyword(interData.ocredObjectList, interData.candidateInvoiceNumberOcredObj, InvoiceNoExpressionList, IgnoreListforWordList, 7, interData.OcredString);
                    }
                }

                //キーワードが見つかっていたら
                if (result == null || string.IsNullOrEmpty(result.Value))
                {
                    // The label's own text is used as a regex to find it again, and candidates
                    // just below and to the right of it are taken from the OCR objects.
                    result = SearchBySpecifiedArea(interData.OcredString, interData.candidateInvoiceNumberOcredObj.Value, InvoiceNoExpressionList, IgnoreListforSearchRightDown, interData.ChrInfoList, interData);
                }
                //キーワードが見つからず値だけである場合
                if (result == null || string.IsNullOrEmpty(result.Value))
                {
                    // 全域
                    can = OcrHelper.SearchString(interData.OcredString, SearchInvoiceNoList, IgnoreListforWordList);
                    if (can != null)
                    {
                        // The matched pattern may carry an InvNo group; ReplaceKeywords then keeps
                        // only that group's text.
                        result = ReplaceKeywords(can.OcredObj, SearchInvoiceNoList[can.KeywordIndex]);
                    }
                }
                if (result != null)
                {
                    // Leading colons left over from the label are removed before the extra-symbol
                    // pass below.
                    result.Value = result?.Value?.TrimStart(':');
                }
                // This always runs, so values from every path in this branch get the ExtraSymbol
                // removal; a null result stays null.
                result = ReplaceKeywords(result, null);
            }
            else
            {
                //キーワード（全域探索）
                can = OcrHelper.SearchString(interData.OcredString, SearchInvoiceNoList, IgnoreListforWordList);
                // Without a candidate, the whole-text patterns are tried first, and a hit's InvNo
                // group is extracted by ReplaceKeywords.
                if (can != null)
                {
                    result = ReplaceKeywords(can.OcredObj, SearchInvoiceNoList[can.KeywordIndex]);
                }
                if (result == null)
                {
                    //※漢字（適格）の２行下の右側領域で適格請求書番号を探索
                    foreach (var item in NewLineKeyword)
                    {
                        // Each pair holds an upper and a lower regex. KeywordCheck returns their
                        // combined box only when both match and sit close together, and the value
                        // is then searched up to 4 lines to the right or 2 lines below. The first
                        // non-empty value ends the loop.
                        var UpperKeyword = KeywordCheck(interData.OcredString, item.Key, item.Value, interData.ChrInfoList);
                        if (UpperKeyword != null)
                        {
                            //右方向から値を検索
                            result = OcrHelper.SearchRightSideKeyword(interData.ocredObjectList, UpperKeyword, InvoiceNoExpressionList, IgnoreListforWordList, 4, interData.OcredString);
                            if (string.IsNullOrEmpty(result.Value))
                            {
                                //下方向から値を検索
                                result = OcrHelper.SearchUnderKeyword(interData.ocredObjectList, UpperKeyword, InvoiceNoExpressionList, IgnoreListforWordList, 2, interData.OcredString);
                            }
                            if (!string.IsNullOrEmpty(result?.Value))
                            {
                                break;
                            }
                        }
                    }
                }
                //キーワードが見つからず値だけである場合（全域で値の探索を実施、NGな場合は、情報領域限定で再探索する）
                if (result == null || string.IsNullOrEmpty(result.Value))
                {
                    // Tries keyword hits anywhere in the text, each followed by a value search
                    // beside or below it.
                    result = SearchBySpecifiedAreaContain(interData.OcredString, SearchInvoiceNumberKeywords, SearchInvoiceNumberIgnoreKeywords, interData.ChrInfoList, interData);
                }
                //キーワードが見つからず値だけである場合（全域探索失敗の場合）
                if (result == null || string.IsNullOrEmpty(result.Value))
                {
                    // As a last resort, takes the topmost matching word in the right sixth of the
                    // page, within the header band.
                    result = Extraction(interData.OcredString, interData.ChrInfoList, UpperRightInvoiceNoList, IgnoreListforSearchUpperRight, interData);
                }
            }
            InvoiceOcrAnalyzedData[] results = null;
            // A result lying on the invoice date is discarded; when there is no result the method
            // returns null, not an empty array.
            if (result != null && !IsInvoiceDate(result, interData))
            {
                interData.ChrInfoList.UpdateOcredObjectRect(result);
                results = new InvoiceOcrAnalyzedData[1] { new InvoiceOcrAnalyzedData(this.Label, result) };
            }
            return results;
        }

        /// <summary>
        /// 特定文字羅置き換え
        /// </summary>
        /// <param name="srcObj">検索対象</param>
        /// <param name="keyword">置換キーワード</param>
        /// <returns>置換結果</returns>
        public virtual OcredObject ReplaceKeywords(OcredObject srcObj, string keyword)
        {
            // Changes srcObj.Value in place and returns the same object.
            if (srcObj == null) return null;
            // With a named InvNo group, each match is replaced by that group's text. For keyword
            // "AB(?<InvNo>\d+)", the value "AB12" becomes "12", while any text outside a match is
            // kept.
            if (keyword?.Contains(@"?<InvNo>") == true)
            {
                string replaceString = Regex.Replace(srcObj.Value, keyword, @"${InvNo}", RegexOptions.IgnoreCase);
                srcObj.Value = replaceString;
            }
            // Every ExtraSymbol pattern is then deleted from the value, in list order and ignoring
            // case.
            foreach (string trgExpressivonItem in ExtraSymbol)
            {
                string replaceString = Regex.Replace(srcObj.Value, trgExpressivonItem, "", RegexOptions.IgnoreCase);
                srcObj.Value = replaceString;
            }
            return srcObj;
        }

        /// <summary>
        /// 座標内にあるか判定
        /// </summary>
        /// <returns>対象値.</returns>
        internal static bool IsInvoiceNumberPosition(OcredObject UpperRowObj, OcredObject LowerRowObj)
        {
            // The lower object must end above the upper one's top plus three of its heights and
            // must overlap it horizontally. With Top 100 and Height 20, Bottom must be under 160.
            // Edges that only touch do not count as overlap.
            if ((UpperRowObj.Top + (UpperRowObj.Height * 3)) > LowerRowObj.Bottom &&
              (UpperRowObj.Left < LowerRowObj.Right) &&
              LowerRowObj.Left < UpperRowObj.Right)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// キーワード検出
        /// </summary>
        /// <param name="ocredString">対象文字列</param>
        /// <param name="UpperTargetExpression">上段のキーワード</param>
        /// <param name="LowerTargetExpression">下段のキーワード</param>
        /// <param name="chrInfoList">対象文字列の行情報</param>
        /// <returns></returns>
        internal static OcredObject KeywordCheck(string ocredString, string UpperTargetExpression, string LowerTargetExpression, ChrInfoList chrInfoList)
        {
            OcredObject result = new OcredObject();
            OcredObject keywordObj = new OcredObject();
            OcredObject keywordObj2 = new OcredObject();

            // Only the first match of each expression in the whole string is used, and End is
            // inclusive (Index + Length - 1).
            Match match = Regex.Match(ocredString, UpperTargetExpression, RegexOptions.IgnoreCase);
            if (match.Success)
            {
                keywordObj.Begin = match.Index;
                keywordObj.End = match.Index + match.Length - 1;
                keywordObj.Value = match.Value;
                chrInfoList.UpdateOcredObjectRect(keywordObj);
                Match match2 = Regex.Match(ocredString, LowerTargetExpression, RegexOptions.IgnoreCase);
                if (match2.Success)
                {
                    keywordObj2.Begin = match2.Index;
                    keywordObj2.End = match2.Index + match2.Length - 1;
                    keywordObj2.Value = match2.Value;
                    chrInfoList.UpdateOcredObjectRect(keywordObj2);
                    if (IsInvoiceNumberPosition(keywordObj, keywordObj2) == true)
                    {
                        // The box runs from the upper keyword's top to the lower one's bottom and
                        // starts at the smaller Left. The width is that of whichever keyword
                        // reaches further right, so upper 10..60 and lower 0..70 give Left 0 and
                        // Width 70.
                        result.Top = keywordObj.Top;
                        if (keywordObj.Left <= keywordObj2.Left)
                        {
                            result.Left = keywordObj.Left;
                        }
                        else
                        {
                            result.Left = keywordObj2.Left;
                        }
                        result.Height = keywordObj2.Bottom - keywordObj.Top;
                        if (keywordObj.Right >= keywordObj2.Right)
                        {
                            result.Width = keywordObj.Width;
                        }
                        else
                        {
                            result.Width = keywordObj2.Width;
                        }

                        // Returns null when the upper regex, the lower regex or the position test
                        // fails, or when both matched texts are empty.
                        result.Value = keywordObj.Value + keywordObj2.Value;
                        if (string.IsNullOrEmpty(result.Value))
                        {
                            result = null;
                        }
                        return result;
                    }
                }
            }
            return null;
        }

        private OcredObject SearchBySpecifiedAreaContain(string ocredstring, string[] searchKeywordlist, string[] searchIgnoreKeywordList, ChrInfoList chrinfos, InvoiceIntermediateOcredData interData)
        {
            OcredObject result = null;
            // The callback runs for each keyword hit. Returning true stops at the first hit that
            // has a value found within 7 lines to its right or below it, while false moves on to
            // the next hit. Offsets come from the whole string, so no shift is needed before the
            // rectangle update.
            OcrHelper.SearchString(ocredstring, searchKeywordlist, searchIgnoreKeywordList, true, 0, (ref CFoundObject canInfo) =>
            {
                //座標の更新
                var keywordObj = canInfo.OcredObj;
                interData.ChrInfoList.UpdateOcredObjectRect(keywordObj);

                //値の検索（右方向）
                result = OcrHelper.SearchRightSideKeyword(interData.ocredObjectList, keywordObj, InvoiceNoExpressionList, IgnoreListforWordList, 7, interData.OcredString);
                if (string.IsNullOrEmpty(result?.Value))
                {
                    //値の検索（下方向）
                    result = OcrHelper.SearchUnderKeyword(interData.ocredObjectList, keywordObj, InvoiceNoExpressionList, IgnoreListforWordList, 7, interData.OcredString);
                }
                //値の検索がNGな場合、後続の処理を実施する。
                return !string.IsNullOrEmpty(result?.Value);
            });
            // result holds the last attempt, or null when there was no hit; the cleaning step and
            // the date check both pass null through.
            result = ReplaceKeywords(result, null);
            if (IsInvoiceDate(result, interData))
            {
                return null;
            }
            return result;
        }

        #region 上限下限で限定したキーワードから抽出
        /// <summary>
        /// 抽出
        /// </summary>
        /// <param name="chrInfoList">情報領域</param>
        /// <param name="targetExpression">ターゲットの式</param>
        /// <param name="ignoreList">無視するリスト</param>
        /// <param name="interData">インターフェース</param>
        /// <returns></returns>
        internal OcredObject Extraction(string ocredString, ChrInfoList chrInfoList, string[] targetExpression, string[] ignoreList, InvoiceIntermediateOcredData interData)
        {
            OcredObject resultObj = new OcredObject();
            //限定/絞込み開始位置用の列
            int chrInfoWidthDiv = 6;
            // Uses integer division: a width of 1200 gives 1000, and a width of 1000 gives 166 * 5
            // = 830, so only words starting in roughly the right sixth qualify.
            int UpperRight_Left = (chrInfoList.Width / chrInfoWidthDiv) * (chrInfoWidthDiv - 1);

            //適格請求書がくるであろうx位置に存在するワード一覧を抽出する
            //余計なワードがあったら、ignoreListを使って候補リストから削除する
            var matchedocredObject = interData.ocredObjectList.FindAll(n =>
            {
                return UpperRight_Left <= n.Left &&
                    OcrHelper.IsTargetExpressionMatch(n, targetExpression) &&
                    !OcrHelper.IsTargetExpressionMatch(n, ignoreList);
            });

            //複数の候補からYの値が最小のものを適格請求書として取得
            if (matchedocredObject.Count != 0)
            {
                // Sorting by ascending Top puts the highest word on the page at index 0.
                matchedocredObject.Sort(delegate (OcredObject a, OcredObject b)
                {
                    return a.Top - b.Top;
                });
                resultObj = matchedocredObject[0];
            }

            //取得した値がHeader領域に収まる場合は適格請求書と判断
            //ただし、適格請求書の年月日と完全に一致する場合は、ここでNULLを返す
            if (resultObj.Top < chrInfoList.Bottom / 7)
            {
                // Only words in the top seventh of the page are kept, so a Bottom of 1400 gives a
                // limit of Top < 200. A match lying on the invoice date still yields null.
                if (IsInvoiceDate(resultObj, interData))
                {
                    return null;
                }
                return resultObj;
            }
            return null;
        }

        /// <summary>
        /// リストから候補をソートして返す
        /// </summary>
        /// <param name="ocredString">対象文字列</param>
        /// <param name="DiagonallyTargetExpression">斜め上のキーワード</param>
        /// <param name="LowerTargetExpression">下のキーワード</param>
        /// <param name="ignoreList">無視するリスト</param>
        /// <param name="chrInfoList">情報領域</param>
        /// <param name="interData">インターフェース</param>
        /// <returns></returns>
        internal OcredObject SearchBySpecifiedArea(string ocredString, string DiagonallyTargetExpression, string[] LowerTargetExpression, string[] ignoreList, ChrInfoList chrInfoList, InvoiceIntermediateOcredData interData)
        {
            // Returns null when the label text does not match as a regex; when it matches but
            // nothing lies below it, a fresh OcredObject is returned rather than null.
            OcredObject DiagonallyKeyword = new OcredObject();

            //斜め下のキーワード
            Match DiagonallyKeywordM = Regex.Match(ocredString, DiagonallyTargetExpression, RegexOptions.IgnoreCase);
            if (DiagonallyKeywordM.Success)
            {
                DiagonallyKeyword.Begin = DiagonallyKeywordM.Index;
                DiagonallyKeyword.End = DiagonallyKeywordM.Index + DiagonallyKeywordM.Length - 1;
                DiagonallyKeyword.Value = DiagonallyKeywordM.Value;
                chrInfoList.UpdateOcredObjectRect(DiagonallyKeyword);

                //下のキーワード検出
                OcredObject LowertKeyword = new OcredObject();

                // Candidates must start at or right of the label's left edge and have a Top
                // strictly between the label's Top and Top plus 3.5 heights, so Top 100 and Height
                // 20 give a range between 100 and 170, exclusive. After sorting, the topmost
                // candidate wins.
                var numberMatch = interData.ocredObjectList.FindAll(n =>
                {
                    return DiagonallyKeyword.Left <= n.Left &&
                DiagonallyKeyword.Top < n.Top && n.Top < DiagonallyKeyword.Top + (DiagonallyKeyword.Height * 3.5) &&
                OcrHelper.IsTargetExpressionMatch(n, LowerTargetExpression) &&
                !OcrHelper.IsTargetExpressionMatch(n, ignoreList);
                });
                if (numberMatch.Count != 0)
                {
                    numberMatch.Sort(delegate (OcredObject a, OcredObject b)
                    {
                        return a.Top - b.Top;
                    });
                    LowertKeyword = numberMatch[0];
                }

                //下のキーワードを返す
                return LowertKeyword;
            }
            return null;
        }
        #endregion
    }
}
