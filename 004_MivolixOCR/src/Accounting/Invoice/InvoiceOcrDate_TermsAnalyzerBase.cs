/*
 * Reads an integer for the terms item (期限内支払) of an invoice from OCR text and stores it as the
 * parent analyzer's Terms. When a label candidate is known, AnalyzeElementMethod searches next to
 * it, choosing whether to look below or to the right first from how the label relates to the due
 * date. Otherwise SearchAll scans the whole text. Each search finds a match for one of the search
 * patterns, rewrites the matched text with the replace pattern at the same index, and accepts it
 * only if the result parses as an int. Accepted objects carry absolute offsets into the OCR
 * string, so their rectangles can be filled from the character list.
 */
using Mivolix.OCR.Intermediate;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Mivolix.OCR.Accounting.Invoice
{
    /// <summary>
    /// インボイス項目分析基底クラス
    /// </summary>
    public class InvoiceOcrDate_TermsAnalyzerBase : AbsInvoiceOcrDateElementAnalyzer
    {
        /// <summary>
        /// パターンマッチング文言情報
        /// </summary>
        protected ITermsReplaceRegexPatterns replacePatternImpl_
        {
            get;
            private set;
        }

        /// <summary>
        /// 候補の探索キーワード
        /// </summary>
        private string[] CandidateSearchPatterns { get { return replacePatternImpl_.CandidateSearchPatterns; } }

        /// <summary>
        /// 候補の置き換えキーワード
        /// </summary>
        private string[] CandidateReplacePatterns { get { return replacePatternImpl_.CandidateReplacePatterns; } }

        /// <summary>
        /// 全文の探索キーワード
        /// </summary>
        private string[] FullTextSearchPatterns { get { return replacePatternImpl_.FullTextSearchPatterns; } }

        /// <summary>
        /// 全文の置き換えキーワード
        /// </summary>
        private string[] FullTextReplacePatterns { get { return replacePatternImpl_.FullTextReplacePatterns; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="parent">親</param>
        /// <param name="termsPattern">期限内支払セクションの文言情報</param>
        public InvoiceOcrDate_TermsAnalyzerBase(InvoiceOcrDateAnalyzerBase parent, ITermsReplaceRegexPatterns termsPattern)
            : base(parent)
        {
            // The pattern source is fixed at construction and every pattern property reads through
            // it, so a null is rejected here rather than failing on the first search.
            this.replacePatternImpl_ = termsPattern == null ? throw new System.ArgumentNullException("Terms regex pattern is null.") : termsPattern;
        }

        /// <summary>
        /// 項目分析メソッド
        /// </summary>
        /// <returns>分析結果</returns>
        public override bool AnalyzeElementMethod(InvoiceIntermediateOcredData interData)
        {
            // ocredData stays null when the relation has any value other than Horizontal, Vertical
            // or NoRelationship, and the method then returns false.
            IntOcredObject ocredData = null;
            var chrInfoList = interData.ChrInfoList;
            var candidate = interData.candidateTermsOcredObj;
            var srcString = interData.OcredString;
            StringBuilder analyzedLog = null;
            if (interData.candidateTermsOcredObj != null)
            {
                // With a Horizontal relation the value is looked for below the label first, and to
                // its right only if that yields nothing; Vertical and NoRelationship use the
                // opposite order.
                if (interData.termsDuedateVerticalHorizontalRelation == InvoiceIntermediateOcredData.VerticalHorizontalRelation.Horizontal)
                {
                    analyzedLog?.AppendLine("--- Relation Horizontal ---");

                    // 下方向を探索する
                    ocredData = SearchUnder(chrInfoList, srcString, candidate, analyzedLog);
                    if (ocredData == null || string.IsNullOrEmpty(ocredData.Value))
                    {
                        // 右方向を探索する
                        ocredData = SearchRightSide(chrInfoList, srcString, candidate, analyzedLog);
                    }
                }
                else if (interData.termsDuedateVerticalHorizontalRelation == InvoiceIntermediateOcredData.VerticalHorizontalRelation.Vertical ||
                    interData.termsDuedateVerticalHorizontalRelation == InvoiceIntermediateOcredData.VerticalHorizontalRelation.NoRelationship)
                {
                    if (interData.termsDuedateVerticalHorizontalRelation == InvoiceIntermediateOcredData.VerticalHorizontalRelation.Vertical)
                    {
                        analyzedLog?.AppendLine("--- Relation Vertical ---");
                    }
                    else
                    {
                        analyzedLog?.AppendLine("--- Relation NoRelationship ---");
                    }


                    // 右方向を探索する
                    ocredData = SearchRightSide(chrInfoList, srcString, candidate, analyzedLog);
                    if (ocredData == null || string.IsNullOrEmpty(ocredData.Value))
                    {
                        // 下方向を探索する
                        ocredData = SearchUnder(chrInfoList, srcString, candidate, analyzedLog);
                    }
                }
            }
            else
            {
                // With no label candidate, the full-text patterns are run over the whole string,
                // so the match offsets are already absolute.
                ocredData = SearchAll(srcString, analyzedLog);
            }

            if (ocredData != null)
            {
                // The rectangle is recomputed from the absolute Begin/End before the object is
                // handed to the parent.
                interData.ChrInfoList.UpdateOcredObjectRect(ocredData);
                ocredData.AnalyzeLog = analyzedLog?.ToString() ?? string.Empty;
                // Setting Parent.Terms is the only side effect; when the method returns false the
                // parent's value is left untouched.
                this.Parent.Terms = ocredData;
                return true;
            }

            return false;
        }

        /// <summary>
        /// 期限内支払用日付検索(全域)
        /// </summary>
        /// <param name="srcString">検索対象文字列</param>
        /// <param name="analyzedLog">分析ログ</param>
        /// <returns>期限内支払用日付</returns>
        public IntOcredObject SearchAll(string srcString, StringBuilder analyzedLog)
        {
            analyzedLog?.AppendLine($"[{nameof(SearchAll)}]");

            // The full-text search and replace arrays are parallel: the replace entry at a match's
            // KeywordIndex belongs to the search entry at the same index, so both arrays must keep
            // the same length and order.
            string[] searchPatterns = FullTextSearchPatterns;
            string[] replacePatterns = FullTextReplacePatterns;

            CFoundObject can = OcrHelper.SearchString(srcString, searchPatterns, null);
            if (can != null && !string.IsNullOrEmpty(can.OcredObj.Value))
            {
                var word = searchPatterns[can.KeywordIndex];
                var replaceWord = replacePatterns[can.KeywordIndex];
                analyzedLog?.AppendLine($"Match to {word} : {can.OcredObj.Value}");

                // The matched search pattern is run again over the matched text only, and the
                // replacement should leave just digits. For example, a replacement that keeps a
                // captured "30" turns the match into "30", which parses to 30. Anything that is
                // not a whole int, including an empty result, rejects the match.
                string newDateString = Regex.Replace(can.OcredObj.Value, word, replaceWord, RegexOptions.IgnoreCase);
                if (!string.IsNullOrEmpty(newDateString) && int.TryParse(newDateString, out int wday))
                {
                    return new IntOcredObject(can.OcredObj, wday);
                }
            }

            // No match, or a rewrite that does not parse, gives null.
            return null;
        }

        /// <summary>
        /// 期限内支払用日付検索(右方向)
        /// </summary>
        /// <param name="chrInfoList">文字情報</param>
        /// <param name="srcString">検索対象文字列</param>
        /// <param name="label">期限内支払の候補文言</param>
        /// <param name="analyzedLog">分析ログ</param>
        /// <returns>期限内支払用日付</returns>
        public IntOcredObject SearchRightSide(ChrInfoList chrInfoList, string srcString, OcredObject label, StringBuilder analyzedLog)
        {
            analyzedLog?.AppendLine($"[{nameof(SearchRightSide)}]");

            var searchPatterns = CandidateSearchPatterns;
            var replacePatterns = CandidateReplacePatterns;
            CFoundObject can = null;

            // 右方向の文字列を検索
            var startIndex = label.End + 1;
            // The text from just past the label up to the next newline is the rest of the label's
            // line. A result of 0 (the label ends the line) or -1 (no newline after it) skips both
            // this line and the following one, so the method returns null.
            var nextLineIndex = srcString.Substring(startIndex).IndexOf("\n");
            if (nextLineIndex > 0)
            {
                analyzedLog?.AppendLine($"Search right side string");
                var checkString = srcString.Substring(startIndex, nextLineIndex);
                if (!string.IsNullOrEmpty(checkString))
                {
                    // Positions in this match are relative to checkString, not to srcString.
                    can = OcrHelper.SearchString(checkString, searchPatterns, null);

                    if (can != null && !string.IsNullOrEmpty(can.OcredObj.Value))
                    {
                        var word = searchPatterns[can.KeywordIndex];
                        var replaceWord = replacePatterns[can.KeywordIndex];
                        analyzedLog?.AppendLine($"Match to {word} : {can.OcredObj.Value}");

                        string newDateString = Regex.Replace(can.OcredObj.Value, word, replaceWord, RegexOptions.IgnoreCase);
                        if (!string.IsNullOrEmpty(newDateString) && int.TryParse(newDateString, out int wday))
                        {
                            var result = new IntOcredObject(can.OcredObj, wday);
                            // Shift back to absolute offsets: with label.End 9, startIndex is 10,
                            // and a match at 3..5 in checkString becomes 13..15.
                            result.Begin += startIndex;
                            result.End += startIndex;
                            return result;
                        }
                    }
                }

                // Step past the newline to the start of the next line and take that whole line,
                // again only if it is non-empty and is followed by a newline.
                startIndex += nextLineIndex + 1;
                nextLineIndex = srcString.Substring(startIndex).IndexOf("\n");
                if (nextLineIndex > 0)
                {
                    analyzedLog?.AppendLine($"Search under line string");
                    var checkString2 = srcString.Substring(startIndex, nextLineIndex);
                    if (!string.IsNullOrEmpty(checkString2))
                    {
                        // This delegate runs for each candidate on the next line. It makes the
                        // candidate's offsets absolute, fills its rectangle, and accepts it only
                        // when its left edge lies right of the label's right edge, so text under
                        // or left of the label is ignored.
                        ValidationDelegate VerifyPositionRelationship_ = (ref CFoundObject canInfo) =>
                        {
                            canInfo.OcredObj.Begin += startIndex;
                            canInfo.OcredObj.End += startIndex;
                            chrInfoList.UpdateOcredObjectRect(canInfo.OcredObj);
                            var result = label.Right < canInfo.OcredObj.Left;

                            analyzedLog?.AppendLine($"candidate {searchPatterns[canInfo.KeywordIndex]} : {canInfo.OcredObj.Value}  ({result})");
                            return result;
                        };

                        // （右側領域の）次の行の文字列を検索
                        can = OcrHelper.SearchString(checkString2, searchPatterns, null, true, 0, VerifyPositionRelationship_);
                        if (can != null && !string.IsNullOrEmpty(can.OcredObj.Value))
                        {
                            var word = searchPatterns[can.KeywordIndex];
                            var replaceWord = replacePatterns[can.KeywordIndex];
                            analyzedLog?.AppendLine($"Match to {word} : {can.OcredObj.Value}");

                            string newDateString = Regex.Replace(can.OcredObj.Value, word, replaceWord, RegexOptions.IgnoreCase);
                            if (!string.IsNullOrEmpty(newDateString) && int.TryParse(newDateString, out int wday))
                            {
                                // No shift is applied here, because the delegate has already added
                                // startIndex to the candidate's offsets.
                                return new IntOcredObject(can.OcredObj, wday);
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 期限内支払用日付検索(下方向)
        /// </summary>
        /// <param name="chrInfoList">文字情報</param>
        /// <param name="srcString">検索対象文字列</param>
        /// <param name="label">期限内支払の候補文言</param>
        /// <param name="analyzedLog">分析ログ</param>
        /// <returns>期限内支払用日付</returns>
        public IntOcredObject SearchUnder(ChrInfoList chrInfoList, string srcString, OcredObject label, StringBuilder analyzedLog)
        {
            analyzedLog?.AppendLine($"[{nameof(SearchUnder)}]");

            var searchPatterns = CandidateSearchPatterns;
            var replacePatterns = CandidateReplacePatterns;

            // At most three lines below the label are examined, and blank lines count toward the
            // three.
            var MaxSearchCount = 3;
            // 検索開始位置を一行下に変更する
            var startIndex = srcString.IndexOf("\n", label.End + 1);
            int nextLineIndex = 0;

            // startIndex is the newline that ends the label's line; -1, meaning the label is on
            // the last line, returns null at once.
            if (startIndex > 0)
            {
                // 検索中断カウント
                for (int i = 0; i < MaxSearchCount; i++)
                {
                    // 検索開始位置
                    var tmpstartIndex = startIndex + 1;

                    // 次の改行位置
                    nextLineIndex = srcString.IndexOf("\n", tmpstartIndex);
                    // A line is searched only when a newline follows it, so a final line with no
                    // trailing newline is never checked.
                    if (nextLineIndex < 0)
                    {
                        // \nが見つからなければ改行が行われなかったことになるので、強制的に終了させる
                        break;
                    }
                    else if (nextLineIndex != 0)
                    {
                        // 下の文字列を検索
                        var checkString = srcString.Substring(tmpstartIndex, nextLineIndex - tmpstartIndex);
                        // Example: a newline at 20 and the next one at 35 give tmpstartIndex 21
                        // and a 14-character line covering 21..34.
                        if (!string.IsNullOrEmpty(checkString))
                        {
                            // Each candidate is made absolute with this line's start, given a
                            // rectangle, and accepted only if OcrHelper.IsVerticalOverlapingPoint
                            // holds against the label. tmpstartIndex is declared inside the loop,
                            // so each delegate sees its own line start.
                            ValidationDelegate verifyPositionRelationship_ = (ref CFoundObject canInfo) =>
                            {
                                canInfo.OcredObj.Begin += tmpstartIndex;
                                canInfo.OcredObj.End += tmpstartIndex;
                                chrInfoList.UpdateOcredObjectRect(canInfo.OcredObj);
                                var result = OcrHelper.IsVerticalOverlapingPoint(label, canInfo.OcredObj);

                                analyzedLog?.AppendLine($"candidate {searchPatterns[canInfo.KeywordIndex]} : {canInfo.OcredObj.Value}  ({result})");
                                return result;
                            };
                            var can = OcrHelper.SearchString(checkString, searchPatterns, null, true, 0, verifyPositionRelationship_);
                            if (can != null && !string.IsNullOrEmpty(can.OcredObj.Value))
                            {
                                var word = searchPatterns[can.KeywordIndex];
                                var replaceWord = replacePatterns[can.KeywordIndex];
                                analyzedLog?.AppendLine($"Match to {word} : {can.OcredObj.Value}");

                                string newDateString = Regex.Replace(can.OcredObj.Value, word, replaceWord, RegexOptions.IgnoreCase);
                                if (!string.IsNullOrEmpty(newDateString) && int.TryParse(newDateString, out int wday))
                                {
                                    // The delegate has already made the offsets absolute, so the
                                    // object is returned as it is.
                                    return new IntOcredObject(can.OcredObj, wday);
                                }
                            }
                        }
                    }

                    // The next pass starts just after this line's newline.
                    startIndex = nextLineIndex;
                }
            }

            return null;
        }
    }
}
