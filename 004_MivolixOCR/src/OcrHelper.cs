/*
 * Helpers that find keyword text in OCR output, either as regex or approximate matches inside the
 * recognized text or as neighbouring word boxes on the page. The string search methods turn ignore
 * patterns into ranges first. They then walk the target patterns in list order from
 * StartTargetIndex and wrap each match in a CFoundObject candidate, dropping any that overlaps an
 * ignore range or fails the optional validation delegate. The approximate path lowercases the text
 * and runs WuManberSearchHelper through AppendBitapSearchResult and SearchInBitap;
 * CreateLikelihoodList later scores the found objects by length, distance, position and list
 * order. The geometric methods filter OcredObject boxes with edge and center-overlap tests against
 * a keyword box and return the nearest one, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mivolix.OCR
{
    /// <summary>#2612-44
    /// For Document Mining Framework.
    /// It has methods,
    ///  word's point calculation,
    ///  converting word to the object holding it's point and string in it. 
    /// </summary>

    static class OcrHelper
    {
        #region LinsUp

        /// <summary>
        /// Integer division rounds odd widths down: Left 10, Width 5 gives 12. This is the
        /// horizontal center used by IsVerticalOverlapingCenterPoint.
        /// </summary>
        public static int XCenter(this OcredObject ocredObject)
        {
            return ocredObject.Left + ocredObject.Width / 2;
        }
        /// <summary>
        /// Same integer rounding: Top 100, Height 21 gives 110. IsHorizontalOverlapingCenterPoint
        /// compares this center against the other box's Top to Bottom span.
        /// </summary>
        public static int YCenter(this OcredObject ocredObject)
        {
            return ocredObject.Top + ocredObject.Height / 2;
        }

        /// <summary>
        /// The first argument is the pattern and the third is the text searched, which is not the
        /// argument order of Regex.Replace. Every match of targetKeyword is replaced, ignoring
        /// case.
        /// </summary>
        public static string ReplaceWithExpressionNocase(string targetKeyword, string replaceString, string source)
        {
            return Regex.Replace(source, targetKeyword, replaceString, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Null comes back as null instead of reaching Regex.Escape. The result lets a literal
        /// string serve as a pattern in the search methods below.
        /// </summary>
        public static string ExcapeExpressionString(string src)
        {
            return (src is null) ? null : Regex.Escape(src);
        }

        /// <summary>
        /// Reverses the regex escaping and also lets null through unchanged.
        /// </summary>
        public static string UnExcapeExpressionString(string src)
        {
            return (src is null) ? null : Regex.Unescape(src);
        }

        /// <summary>
        /// Only backslashes are doubled. SearchStringWithBitAP hands this form to the approximate
        /// search, so the length checks in AppendBitapSearchResult see the escaped length.
        /// </summary>
        public static string ExcapeBitapString(string src)
        {
            return (src is null) ? null : src.Replace(@"\", @"\\");
        }

        /// <summary>
        /// Undoes ExcapeBitapString by collapsing each doubled backslash back to one.
        /// </summary>
        public static string UnescapeBitapString(string src)
        {
            return (src is null) ? null : src.Replace(@"\\", @"\");
        }
        /// <summary>
        /// SearchString2 uses this to wrap a pattern in word boundaries when acceptHalfwayWord is
        /// false; null and empty input come back unchanged. Example: "Total" becomes \bTotal(\b|$),
        /// which no longer matches inside "Subtotal" or "Totals".
        /// </summary>
        public static string AddBoundaries(string src)
        {
            var value = src;
            if (src?.Length > 0)
            {
                // If either of the last two characters is a non-word character, the trailing group
                // is made optional. A \b cannot follow a final non-word character that is followed
                // by a space. Example: "Inc." yields \bInc.(\b|$)? so it still matches before a
                // space. A single-character pattern always gets the strict form.
                if (src?.Length > 1 && Regex.IsMatch(src.Substring(value.Length - 2), @"\W"))
                    value = $@"\b{src}(\b|$)?";
                else
                    value = $@"\b{src}(\b|$)";
            }
            return value;
        }
        /// <summary>
        /// Returns true only when the first regex match covers the whole string. The comparison is
        /// case-sensitive and later matches are ignored. Example: "12-34" with \d+ first matches
        /// "12", so the result is false. Null or empty input returns false before the regex runs.
        /// </summary>
        public static bool IsMatchExact(string strSorce, string Expression)
        {
            if (string.IsNullOrEmpty(strSorce)) return false;
            var match = Regex.Match(strSorce, Expression);
            return match?.Value == strSorce;
        }

        /// <summary>
        /// Ref OcrHelper.IsTargetExpressionMatch(string, string[] targetExpressioins)
        /// </summary>
        public static bool IsTargetExpressionMatch(this OcredObject srcObject, string[] targetExpressioins)
        {
            // An object with null or empty Value never matches, even against a pattern that could
            // match empty text.
            return string.IsNullOrEmpty(srcObject.Value) ? 
                false
                :
                IsTargetExpressionMatch(srcObject.Value, targetExpressioins);
        }

        /// <summary>
        /// If source string matches any of targetExpressioins
        /// Return TRUE.
        /// </summary>
        public static bool IsTargetExpressionMatch(string strSorce, string[] targetExpressioins)
        {
            // Any non-negative index from MatchExpressionIndex means at least one pattern matched.
            return !(MatchExpressionIndex(strSorce, targetExpressioins) == -1);
        }

        /// <summary>
        /// Returns the position of the first pattern that matches anywhere in strSorce, ignoring
        /// case, so earlier patterns take priority. A null array or no match gives -1.
        /// </summary>
        public static int MatchExpressionIndex(string strSorce, string[] targetExpressioins)
        {
            int n = 0;
            if (targetExpressioins != null)
            {
                foreach (string targetExpressioin in targetExpressioins)
                {
                    if (Regex.IsMatch(strSorce, targetExpressioin, RegexOptions.IgnoreCase))
                    {
                        return n;
                    }
                    n++;
                }
            }
            return -1;
        }

        /// <summary>
        /// "Horizontal" means side by side: the vertical spans and Y centers are compared, which
        /// tells whether two boxes sit on the same text line. Either argument null gives false.
        /// Example: Top 100/Bottom 120 against Top 105/Bottom 130 is true, because center 110 lies
        /// in 105..130.
        /// </summary>
        public static bool IsHorizontalOverlapingCenterPoint(OcredObject obj1, OcredObject obj2)
        {
            return (obj1 != null && obj2 != null) && IsOverlapingCenterPoint(
                        obj1.Top, YCenter(obj1), obj1.Bottom
                        , obj2.Top, YCenter(obj2), obj2.Bottom);
        }
        /// <summary>
        /// "Vertical" means stacked: Left..Right spans and X centers are compared, which tells
        /// whether two boxes share a column. Either argument null gives false.
        /// </summary>
        public static bool IsVerticalOverlapingCenterPoint(OcredObject obj1, OcredObject obj2)
        {
            return (obj1 != null && obj2 != null) && IsOverlapingCenterPoint(
                obj1.Left, XCenter(obj1), obj1.Right
                , obj2.Left, XCenter(obj2), obj2.Right);
        }
        /// <summary>
        /// centerPoint1 IS INCLUDED IN from startPoint2 to endPoint2
        /// OR
        /// centerPoint2 IS INCLUDED IN from startPoint1 to endPoint1.
        /// </summary>
        public static bool IsOverlapingCenterPoint(int startPoint1, int centerPoint1, int endPoint1
            , int startPoint2, int centerPoint2, int endPoint2)
        {
            // Both ranges are closed, so a center lying exactly on the other range's edge counts.
            // It is enough for one of the two centers to fall inside the other range.
            if (
                (startPoint2 <= centerPoint1 && centerPoint1 <= endPoint2)
                ||
                (startPoint1 <= centerPoint2 && centerPoint2 <= endPoint1))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Plain span overlap on the vertical axis with no center test, so boxes sharing even one
        /// pixel row count as the same line.
        /// </summary>
        public static bool IsHorizontalOverlapingPoint(OcredObject obj1, OcredObject obj2)
        {
            return (obj1 != null && obj2 != null) && IsOverlapingPoint(
                        obj1.Top, obj1.Bottom
                        , obj2.Top, obj2.Bottom);
        }
        /// <summary>
        /// The same overlap test on Left..Right, true for boxes sharing any part of a column.
        /// </summary>
        public static bool IsVerticalOverlapingPoint(OcredObject obj1, OcredObject obj2)
        {
            return (obj1 != null && obj2 != null) && IsOverlapingPoint(
                obj1.Left, obj1.Right
                , obj2.Left, obj2.Right);
        }
        /// <summary>
        /// Range from startPoint1 to endPoint1 overlaps
        /// range from startPoint2 to endPoint2.
        /// </summary>
        public static bool IsOverlapingPoint(int startPoint1, int endPoint1,
            int startPoint2, int endPoint2)
        {
            // Closed intervals: 0..10 and 10..20 overlap because they share 10; 0..10 and 11..20
            // do not.
            if ((startPoint2 <= endPoint1 && startPoint1 <= endPoint2))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scores how early and how exact a fuzzy hit is: 1 minus (Index + LevenstineDistance) over
        /// the OCR text length. It is capped at 1 but not floored, so late or poor hits go
        /// negative. Example: Index 5, distance 1, length 20 gives 1 - 6/20 = 0.7.
        /// </summary>
        private static double GetPositionLikelihood(string ocredString, BiTapCapture capture)
        {
            double max = Math.Min(1, 1 - ((double)(capture.Index + capture.LevenstineDistance) / ocredString.Length));
            return max;
        }

        /// <summary>
        /// SearchStringWithBitAP sets NumberFromBackofList to list length minus target index, so
        /// earlier names score higher. In a 4-entry list, entry 0 gives 4/4 = 1 and entry 3 gives
        /// 1/4 = 0.25. The double cast avoids integer division.
        /// </summary>
        private static double GetIndexLikelihood(BiTapCapture capture)
        {
            double indexlikelihood = (double)(capture.NumberFromBackofList) / capture.VendorNameListLength;
            return indexlikelihood;
        }

        private static double GetDistanceLikelihood(BiTapCapture capture)
        {
            // This penalty shrinks exponentially with capture length, so errors in long names cost
            // almost nothing. Example: distance 2 on a length-6 capture gives 2/64, about 0.031.
            return capture.LevenstineDistance / Math.Pow(2, capture.Length);
        }
        private static double GetLengthLikelihood(BiTapCapture capture)
        {
            // Adds 0.1 per character and saturates at 10 characters: length 6 gives 0.6, length 12
            // gives 1.
            return Math.Min(1, capture.Length / 10.0);
        }

        /// <summary>
        /// Builds one VendorLikelihood per found object, in input order and unsorted. A fuzzy
        /// capture scores length minus distance plus position plus list order. Any other capture
        /// scores only length plus position, both taken from its OcredObj.
        /// </summary>
        public static IEnumerable<VendorLikelihood> CreateLikelihoodList(string ocredString, IEnumerable<CFoundObject> foundObjList)
        {
            List<VendorLikelihood> likeliHoodList = new List<VendorLikelihood>();
            foreach (var vendorObject in foundObjList)
            {
                // A CaptureResult that is a BiTapCapture carries the distance and list-order data
                // the four helper scores need.
                if (vendorObject.CaptureResult is BiTapCapture)
                {
                    var bitapcapture = vendorObject.CaptureResult as BiTapCapture;
                    double lengthlikelihood = GetLengthLikelihood(bitapcapture);
                    double distancelikelihood = GetDistanceLikelihood(bitapcapture);
                    double positionlikelihood = GetPositionLikelihood(ocredString, bitapcapture);
                    double indexlikelihood = GetIndexLikelihood(bitapcapture);
                    likeliHoodList.Add(new VendorLikelihood
                    {
                        Likelihood = lengthlikelihood - distancelikelihood + positionlikelihood + indexlikelihood,
                        Name = bitapcapture.Value,
                        FoundObject = vendorObject
                    });
                }
                else
                {
                    // The same 0.1-per-character score as GetLengthLikelihood, taken from the
                    // recognized text instead of the capture.
                    double lengthlikelihood = Math.Min(1, vendorObject.OcredObj.Value.Length / 10.0);
                    // Falls linearly from 1 at the start of the text toward 0 at its end. Example:
                    // Begin 10 in 50 characters gives 0.8, so an 8-character value totals 0.8 +
                    // 0.8 = 1.6.
                    double positionlikelihood = 1 - ((double)vendorObject.OcredObj.Begin / (double)ocredString.Length);
                    likeliHoodList.Add(new VendorLikelihood
                    {
                        Likelihood = lengthlikelihood + positionlikelihood,
                        Name = vendorObject.OcredObj.Value,
                        FoundObject = vendorObject
                    });
                }
            }
            return likeliHoodList;
        }

        /// <summary>
        /// Adds fuzzy hits for one search text to captures. Texts shorter than 6 characters, or 64
        /// and longer, are skipped and captures is left untouched. Only searchText is lowered here,
        /// so the caller must pass text that is already lowercased.
        /// </summary>
        private static void AppendBitapSearchResult(string smallCapitalText, string searchText, List<IOcrCapture> captures, int levenstineDistance, int numberfrombackoflist, int vendornamelistlength)
        {
            List<List<int>> bitapresult = null;
            if (searchText.Length >= 6 && searchText.Length < 64)
            {
                bitapresult = SearchInBitap(smallCapitalText, searchText.ToLowerInvariant(), levenstineDistance);
            }
            if (bitapresult?.Count > 0)
            {
                // Result lists are scanned in order and only the first non-empty one is used. Its
                // position is passed to BiTapCapture as resultindex, and the break keeps later
                // lists from adding hits.
                for (int resultindex = 0; resultindex < bitapresult.Count; resultindex++)
                {
                    List<int> matcheslist = bitapresult[resultindex];
                    if (matcheslist.Count > 0)
                    {
                        foreach (var index in matcheslist)
                        {
                            // Each reported index is moved back by the text length plus one and
                            // clamped at 0 to give the capture start. Index 20 with an 8-character
                            // text gives 11; index 5 gives 0.
                            captures.Add(new BiTapCapture(Math.Max(0, index - searchText.Length - 1), searchText.Length, searchText, resultindex,numberfrombackoflist,vendornamelistlength));
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the value passed to WuManberSearchHelper.Search from text length and requested
        /// distance; levenstineDistance itself is never passed on. Example: length 12 and distance
        /// 5 give 4; length 20 and distance 3 give 3. A text of 8 characters or fewer gives 2, and
        /// so does a requested distance of 1.
        /// </summary>
        private static List<List<int>> SearchInBitap(string smallCapitalString, string targetText, int levenstineDistance)
        {
            List<List<int>> bitapresult = null;
            if (targetText.Length > 16 && levenstineDistance > 3)
            {
                bitapresult = WuManberSearchHelper.Search(smallCapitalString, targetText, 5);
            }
            else if (targetText.Length > 10 && levenstineDistance > 3)
            {
                bitapresult = WuManberSearchHelper.Search(smallCapitalString, targetText, 4);
            }
            else if (targetText.Length > 8 && levenstineDistance > 2)
            {
                bitapresult = WuManberSearchHelper.Search(smallCapitalString, targetText, 3);
            }
            else
            {
                bitapresult = WuManberSearchHelper.Search(smallCapitalString, targetText, 2);
            }

            return bitapresult;
        }

        /// <summary>
        /// Get first founddata in sourceString.<br/>
        /// Search is doing in targetList[0] is first,target[1], targetList[2], and so on.<br/>
        /// If targetObj is in ignoreList's item, they never match.<br/>
        /// </summary>
        /// <param name="sourceString"></param>
        /// <param name="targetList">your search string is in this</param>
        /// <param name="ignoreList">do not match string is in this</param>
        /// <param name="bUseFirstTarget">if true, use first target.Else,use last target</param>
        /// <param name="StartTargetIndex">search string is in targetList[StartTargetIndex]</param>
        public static CFoundObject SearchString(string sourceString, string[] targetList, string[] ignoreList = null, bool bUseFirstTarget = true, int StartTargetIndex = 0, ValidationDelegate validationMethod = null, string hintString = null)
        {
            // Ignore ranges are built once per call from every match of every ignore pattern. A
            // match that overlaps a range already kept is dropped, so the stored ranges do not
            // overlap each other.
            List<CFoundObject> ignoreInfoList = new List<CFoundObject>();
            // A null source is treated as empty text so the regex calls below always receive a
            // string.
            sourceString = sourceString ?? string.Empty;
            if (ignoreList != null)
            {
                foreach (var item in ignoreList)
                {
                    var matches = Regex.Matches(sourceString ?? string.Empty, item, RegexOptions.IgnoreCase);
                    foreach (Match match in matches)
                    {
                        CFoundObject ignore = new CFoundObject(new MatchCapture(match));
                        if (ignoreInfoList.FirstOrDefault(a=>a.IsOverlappingWithRange(ignore)) == null)
                        {
                            ignoreInfoList.Add(ignore);
                        }
                    }
                }
            }

            string smallCapitalString = sourceString.ToLowerInvariant();
            // Pairs each pattern with its list position. That position becomes the CFoundObject's
            // target index and is compared with StartTargetIndex.
            var searchList = targetList.Select((Value, exIndex) => new { exIndex, Value });
            foreach (var targetObj in searchList)
            {
                // Patterns before StartTargetIndex are skipped entirely, not merely tried later.
                if(targetObj.exIndex < StartTargetIndex)
                {
                    continue;
                }
                List<IOcrCapture> captures = new List<IOcrCapture>();
                // Every case-insensitive match of the pattern becomes a capture, in text order.
                var matches = Regex.Matches(sourceString, targetObj.Value, RegexOptions.IgnoreCase);
                if (matches.Count != 0)
                {
                    foreach (Group match in matches)
                    {
                        captures.Add(new MatchCapture(match));
                    }
                }

                int startTargetListPosition;
                int listIndexInc;
                if (captures.Count > 0)
                {
                    startTargetListPosition = 0;
                    listIndexInc = 1;
                    // With bUseFirstTarget false the captures are walked from last to first, so
                    // the last occurrence in the text is tried first.
                    if (bUseFirstTarget == false)
                    {
                        startTargetListPosition = captures.Count - 1;
                        listIndexInc = -1;
                        if (hintString != null)
                        {
                            // OrderBy is stable and keys captures containing hintString as 1 and
                            // the rest as -1, moving hint captures to the end in text order.
                            // Because the walk is backward, those captures are tried first. The
                            // hint has no effect when bUseFirstTarget is true.
                            captures = captures.OrderBy((s) => s.Value.IndexOf(hintString, StringComparison.OrdinalIgnoreCase) >= 0 ? 1 : -1).ToList();
                        }
                    }
                    // One condition serves both directions: the loop ends as soon as i passes
                    // either end of the list.
                    for (int i = startTargetListPosition; i >= 0 && i < captures.Count; i += listIndexInc)
                    {
                        var match = captures[i];
                        CFoundObject candidate = new CFoundObject(captures[i], targetObj.exIndex);

                        bool bIgnoredCandidate = false;
                        foreach (CFoundObject ignoreInfoObject in ignoreInfoList)
                        {
                            // A candidate touching any ignore range is rejected outright.
                            if (ignoreInfoObject.IsOverlappingWithRange(candidate))
                            {
                                bIgnoredCandidate = true;
                                break;
                            }
                        }
                        if (bIgnoredCandidate)
                        {
                            continue;
                        }
                        else if (!(validationMethod == null || validationMethod(ref candidate)))
                        {
                            continue;
                        }
                        // Only the first accepted candidate is returned. A later pattern is tried
                        // only when every capture of the current pattern was rejected.
                        return candidate;
                    }
                }
            }
            // Null means no pattern from StartTargetIndex on produced an accepted candidate.
            return null;
        }
        /// <summary>
        /// Get first founddata in sourceString.<br/>
        /// Search is doing in targetList[0] is first,target[1], targetList[2], and so on.<br/>
        /// If searchItem is in ignoreList's item, they never match.<br/>
        /// If levenstineDistance is not 0, search for the approximate string with the input string by bit parallel method<br/>
        /// </summary>
        /// <param name="sourceString"></param>
        /// <param name="targetList">your search string is in this</param>
        /// <param name="ignoreList">do not match string is in this</param>
        /// <param name="bUseFirstTarget">if true, use first target.Else,use last target</param>
        /// <param name="StartTargetIndex">search string is in targetList[StartTargetIndex]</param>
        public static IEnumerable<CFoundObject> SearchStringWithBitAP(string sourceString, string[] targetList, string[] ignoreList, bool bUseFirstTarget, int StartTargetIndex, ValidationDelegate validationMethod,string hintString,int levenstineDistance, bool acceptHalfwayWord)
        {
            // This is an iterator, so none of the body runs until the result is enumerated. Unlike
            // SearchString, overlapping ignore matches are all kept here.
            List<CFoundObject> ignoreInfoList = new List<CFoundObject>();
            sourceString = sourceString ?? string.Empty;
            if (ignoreList != null)
            {
                foreach (var item in ignoreList)
                {
                    var matches = Regex.Matches(sourceString ?? string.Empty, item, RegexOptions.IgnoreCase);
                    foreach (Match match in matches)
                    {
                        CFoundObject ignore = new CFoundObject(new MatchCapture(match));
                        ignoreInfoList.Add(ignore);
                    }
                }
            }

            // Lowercased once here because AppendBitapSearchResult lowers only the search text.
            string smallCapitalString = sourceString.ToLowerInvariant();
            var searchList = targetList.Select((Value, exIndex) => new { exIndex, Value });
            foreach (var targetObj in searchList)
            {
                if (targetObj.exIndex < StartTargetIndex)
                {
                    continue;
                }
                List<IOcrCapture> captures = new List<IOcrCapture>();
               // With levenstineDistance 0 no capture is ever made, so nothing is yielded. The
               // regex step below only moves fuzzy hits and never adds captures.
               if (levenstineDistance != 0)
               {
                    // The target goes through ExcapeBitapString first. Its list-order value is
                    // list length minus position, so the first pattern gets the full list length.
                    AppendBitapSearchResult(smallCapitalString, ExcapeBitapString(targetObj.Value), captures, levenstineDistance, targetList.Length - targetObj.exIndex, targetList.Length);
               }
               if (captures.Count > 0)
               {
                    // Regex matches of the raw pattern are used to correct the start positions of
                    // the fuzzy hits.
                    var matches = Regex.Matches(sourceString, targetObj.Value, RegexOptions.IgnoreCase);
                    if (matches.Count != 0)
                    {
                        foreach (Group match in matches)
                        {
                            // A match is paired with a capture by exact, case-sensitive text
                            // equality. Find returns only the first such capture, so only that one
                            // can be adjusted.
                            if (captures.Any(s => string.Compare(s.Value, match.Value, false) == 0))
                            {
                                var capture = captures.Find(s => string.Compare(s.Value, match.Value, false) == 0) as BiTapCapture;
                                // The index moves only when both lengths agree and the regex match
                                // starts inside the fuzzy span after its start, so captures are
                                // only shifted forward. Example: a capture at 11 of length 8 and a
                                // match at 14 of length 8 move the capture to 14.
                                if(capture != null && capture.Length == match.Length && capture.Index < match.Index && match.Index < (capture.Index+capture.Length))
                                {
                                    // Replace BiTap position with MatchCapture position
                                    capture.Index = match.Index;
                                }
                            }
                        }
                    }
                }

                int startTargetListPosition;
                int listIndexInc;
                if (captures.Count > 0)
                {
                    startTargetListPosition = 0;
                    listIndexInc = 1;
                    // Direction and hint ordering work as in SearchString.
                    if (bUseFirstTarget == false)
                    {
                        startTargetListPosition = captures.Count - 1;
                        listIndexInc = -1;
                        if (hintString != null)
                        {
                            captures = captures.OrderBy((s) => s.Value.IndexOf(hintString, StringComparison.OrdinalIgnoreCase) >= 0 ? 1 : -1).ToList();
                        }
                    }
                    for (int i = startTargetListPosition; i >= 0 && i < captures.Count; i += listIndexInc)
                    {
                        var match = captures[i];
                        CFoundObject candidate = new CFoundObject(captures[i], targetObj.exIndex);

                        bool bIgnoredCandidate = false;
                        foreach (CFoundObject ignoreInfoObject in ignoreInfoList)
                        {
                            if (ignoreInfoObject.IsOverlappingWithRange(candidate))
                            {
                                bIgnoredCandidate = true;
                                break;
                            }
                        }
                        if (bIgnoredCandidate)
                        {
                            continue;
                        }
                        else if (!(validationMethod == null || validationMethod(ref candidate)))
                        {
                            continue;
                        }
                        // Unlike SearchString, every accepted candidate of every pattern is
                        // yielded. Callers may get several hits per pattern, and hits from later
                        // patterns as well.
                        yield return candidate;
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Searching All index of targetList's strings
        /// If searchItem is in ignoreList's item, they never match.
        /// </summary>
        /// <param name="sourceString">search string data here</param>
        /// <param name="targetList">searching string list.</param>
        /// <param name="ignoreList">ignoring string list that is not end as serch target.</param>
        /// <returns></returns>
        public static IEnumerable<CFoundObject> SearchString2(string sourceString, string[] targetList, string[] ignoreList,
            bool bUseFirstTarget, int StartTargetIndex, ValidationDelegate validationMethod = null,string hintString = null, bool acceptHalfwayWord = true)
        {
            // Also an iterator; its ignore ranges are kept without removing overlaps.
            List<CFoundObject> ignoreInfoList = new List<CFoundObject>();
            sourceString = sourceString ?? string.Empty;
            if (ignoreList != null)
            {
                foreach (var item in ignoreList)
                {
                    var matches = Regex.Matches(sourceString ?? string.Empty, item, RegexOptions.IgnoreCase);
                    foreach (Match match in matches)
                    {
                        CFoundObject ignore = new CFoundObject(new MatchCapture(match));
                        ignoreInfoList.Add(ignore);
                    }
                }
            }

            string sourceLower = sourceString.ToLowerInvariant();
            var searchList = targetList.Select((Value, exIndex) => new { exIndex, Value });
            foreach (var targetObj in searchList)
            {
                if (targetObj.exIndex < StartTargetIndex)
                {
                    continue;
                }
                List<IOcrCapture> captures = new List<IOcrCapture>();
                string patternString = targetObj.Value;
                // When acceptHalfwayWord is false, AddBoundaries stops the pattern from matching
                // inside a longer word.
                if (!acceptHalfwayWord)
                {
                    patternString = AddBoundaries(targetObj.Value);
                }
                var matches = Regex.Matches(sourceString, patternString, RegexOptions.IgnoreCase);
                if (matches.Count != 0)
                {
                    foreach (Group match in matches)
                    {
                        captures.Add(new MatchCapture(match));
                    }
                }
                // A pattern with no matches is passed over and the next pattern is tried.
                if (captures.Count == 0)
                {
                    continue;
                }

                int startTargetListPosition;
                int listIndexInc;
                startTargetListPosition = 0;
                listIndexInc = 1;
                // Direction and hint ordering follow the same rules as in SearchString.
                if (bUseFirstTarget == false)
                {
                    startTargetListPosition = captures.Count - 1;
                    listIndexInc = -1;
                    if (hintString != null)
                    {
                        captures = captures.OrderBy((s) => s.Value.IndexOf(hintString, StringComparison.OrdinalIgnoreCase) >= 0 ? 1 : -1).ToList();
                    }
                }
                for (int i = startTargetListPosition; i >= 0 && i < captures.Count; i += listIndexInc)
                {
                    var match = captures[i];
                    CFoundObject candidate = new CFoundObject(captures[i], targetObj.exIndex);
                    bool bIgnoredCandidate = false;
                    foreach (CFoundObject ignoreInfoObject in ignoreInfoList)
                    {
                        if (ignoreInfoObject.IsOverlappingWithRange(candidate))
                        {
                            bIgnoredCandidate = true;
                            break;
                        }
                    }
                    if (bIgnoredCandidate)
                    {
                        continue;
                    }
                    else if (!(validationMethod == null || validationMethod(ref candidate)))
                    {
                        continue;
                    }
                    // Every accepted candidate is yielded, as in SearchStringWithBitAP, but
                    // matching here is by regex only.
                    yield return candidate;
                }

            }
            yield break;
        }

        /// <summary>
        /// Searching All index of targetList's strings
        /// If searchItem is in ignoreList's item, they never match.
        /// </summary>
        /// <param name="sourceString">search string data here</param>
        /// <param name="targetList">searching string list.</param>
        /// <param name="ignoreList">ignoring string list that is not end as serch target.</param>
        /// <returns></returns>
        public static List<CFoundObject> SearchStrings(string sourceString, string[] targetList, string[] ignoreList, ValidationDelegate validationMethod = null)
        {
            // Collects the accepted matches of every pattern eagerly, with no start index,
            // direction or hint; the results never overlap each other.
            List<CFoundObject> foundObjectList = new List<CFoundObject>();
            List<CFoundObject> ignoreInfoList = new List<CFoundObject>();
            if (ignoreList != null)
            {
                foreach (var item in ignoreList)
                {
                    var matches = Regex.Matches(sourceString, item, RegexOptions.IgnoreCase);
                    foreach (Match match in matches)
                    {
                        CFoundObject ignoreObject = new CFoundObject(new MatchCapture(match));
                        ignoreInfoList.Add(ignoreObject);
                    }
                }
            }
            var searchList = targetList.Select((Value, exIndex) => new { exIndex, Value });
            foreach (var targetObj in searchList)
            {
                // Patterns run in list order, so when two patterns match overlapping text the
                // earlier pattern claims it.
                var matches = Regex.Matches(sourceString, targetObj.Value, RegexOptions.IgnoreCase);
                if (matches.Count != 0)
                {
                    for (int i = 0; i < matches.Count; i++)
                    {
                        CFoundObject candidate = new CFoundObject(new MatchCapture(matches[i]), targetObj.exIndex);

                        bool bIgnoredCandidate = false;
                        foreach (CFoundObject ignoreInfoObject in ignoreInfoList)
                        {
                            if (ignoreInfoObject.IsOverlappingWithRange(candidate))
                            {
                                bIgnoredCandidate = true;
                                break;
                            }
                        }
                        // A candidate overlapping any stored result is skipped. A candidate the
                        // delegate rejects is never stored, so it does not block later overlapping
                        // candidates.
                        if (foundObjectList.FirstOrDefault(a => a.IsOverlappingWithRange(candidate)) != null)
                        {
                            bIgnoredCandidate = true;
                        }
                        if (bIgnoredCandidate)
                        {
                            continue;
                        }
                        // The delegate may rewrite the candidate through ref before it is stored.
                        if (validationMethod == null || validationMethod(ref candidate))
                        {
                            foundObjectList.Add(candidate);
                        }
                        continue;
                    }
                }
            }
            return foundObjectList;
        }
        #endregion

        /// <summary>
        /// If canInfo is in other Ignore's area.
        /// return true.
        /// </summary>

        private static bool IsInIgnoreString(List<CFoundObject> ignoreInfoList, OcredObject canInfo)
        {
            // Returns true at the first ignore range that overlaps the word, tested by
            // CFoundObject.IsOverlappingWithRange.
            foreach (CFoundObject ignoreInfo in ignoreInfoList)
            {
                if (ignoreInfo.IsOverlappingWithRange(canInfo))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// keywordObj's Right side data
        /// </summary>
        /// <param name="wordObjList"></param>
        /// <param name="keywordObj"></param>
        /// <param name="targetExpression"></param>
        /// <param name="searchRange"></param>
        /// <returns></returns>
        public static OcredObject SearchRightSideKeyword(this List<OcredObject> wordObjList, OcredObject keywordObj, string[] targetExpression, string[] ignoreList, int searchRange, string sourceString)
        {
            // When no word qualifies, callers get this new empty OcredObject rather than null.
            OcredObject keyObj = new OcredObject();
            List<CFoundObject> ignoreInfoList = new List<CFoundObject>();

            if (ignoreList != null)
            {
                foreach (var item in ignoreList)
                {
                    // Ignore ranges are found in sourceString; that text is read only when
                    // ignoreList is not null.
                    var matches = Regex.Matches(sourceString, item, RegexOptions.IgnoreCase);
                    foreach (Match match in matches)
                    {
                        CFoundObject ignore = new CFoundObject(new MatchCapture(match));
                        ignoreInfoList.Add(ignore);
                    }
                }
            }

            // A word qualifies when it starts at or right of the keyword's right edge, shares its
            // line by center overlap, and matches a target pattern. It must also avoid ignore
            // ranges and begin less than 40 characters after the keyword ends in the text. Its
            // Left may be no farther than keyword Left plus Width times searchRange. Example: Left
            // 100, Width 50, searchRange 3 allows Left up to 250.
            List<OcredObject> list = wordObjList.FindAll(n => keywordObj.Right <= n.Left && IsHorizontalOverlapingCenterPoint(n, keywordObj)
                && IsTargetExpressionMatch(n, targetExpression) && !(IsInIgnoreString(ignoreInfoList, n)) && n.Begin - keywordObj.End < 40
                && !(keywordObj.Left + keywordObj.Width * searchRange < n.Left));
            if (list.Count != 0)
            {
                // Sorting by Left selects the qualifying word closest to the keyword.
                list.Sort((a, b) => { return a.Left - b.Left; });
                keyObj = list[0];
            }

            return keyObj;
        }

        /// <summary>
        /// keywordObj's Under side data
        /// </summary>
        /// <param name="wordObjList"></param>
        /// <param name="keywordObj"></param>
        /// <param name="targetExpression"></param>
        /// <param name="searchRange"></param>
        /// <param name="ignoreList"></param>
        /// <returns></returns>
        public static OcredObject SearchUnderKeyword(this List<OcredObject> wordObjList, OcredObject keywordObj, string[] targetExpression,
            string[] ignoreList, int searchRange, string sourceString)
        {
            OcredObject keyObj = new OcredObject();
            List<CFoundObject> ignoreInfoList = new List<CFoundObject>();

            if (ignoreList != null)
            {
                foreach (var item in ignoreList)
                {
                    var matches = Regex.Matches(sourceString, item, RegexOptions.IgnoreCase);
                    foreach (Match match in matches)
                    {
                        CFoundObject ignore = new CFoundObject(new MatchCapture(match));
                        ignoreInfoList.Add(ignore);
                    }
                }
            }

            // A word qualifies when its Top is at or below the keyword's Bottom and it shares the
            // keyword's column by center overlap. It must also match a pattern, avoid ignore
            // ranges, and have a Top no lower than keyword Top plus Height times searchRange.
            // There is no text-distance limit. Example: Top 200, Height 20, searchRange 4 allows
            // Top up to 280.
            List<OcredObject> list = wordObjList.FindAll(n => keywordObj.Bottom <= n.Top && IsVerticalOverlapingCenterPoint(n, keywordObj)
                                && IsTargetExpressionMatch(n, targetExpression) && !(IsInIgnoreString(ignoreInfoList, n))
                                && !(keywordObj.Top + keywordObj.Height * searchRange < n.Top));
            if (list.Count != 0)
            {
                // The smallest Top is the word nearest below the keyword.
                list.Sort((a, b) => { return a.Top - b.Top; });
                keyObj = list[0];
            }

            return keyObj;
        }

        /// <summary>
        /// KeywordObj's upper side data 
        /// </summary>
        /// <param name="wordObjList"></param>
        /// <param name="keywordObj"></param>
        /// <param name="targetExpression"></param>
        /// <param name="ignoreList"></param>
        /// <returns></returns>
        public static OcredObject SearchUpperKeyword(this List<OcredObject> wordObjList, OcredObject keywordObj, string[] targetExpression,
            string[] ignoreList, string sourceString)
        {
            OcredObject keyObj = new OcredObject();
            List<CFoundObject> ignoreInfoList = new List<CFoundObject>();

            if (ignoreList != null)
            {
                foreach (var item in ignoreList)
                {
                    var matches = Regex.Matches(sourceString, item, RegexOptions.IgnoreCase);
                    foreach (Match match in matches)
                    {
                        CFoundObject ignore = new CFoundObject(new MatchCapture(match));
                        ignoreInfoList.Add(ignore);
                    }
                }
            }


            // A word qualifies when its Bottom is strictly above the keyword's Top, it shares the
            // keyword's column, matches a pattern and avoids ignore ranges. Its Top must be above
            // keyword Top minus three keyword heights, a fixed reach with no searchRange. Example:
            // Top 300, Height 20 admits Tops greater than 240.
            List<OcredObject> list = wordObjList.FindAll(n => keywordObj.Top > n.Bottom && IsVerticalOverlapingCenterPoint(n, keywordObj)
                                && IsTargetExpressionMatch(n, targetExpression) && !(IsInIgnoreString(ignoreInfoList, n))
                                && (keywordObj.Top - keywordObj.Height * 3 < n.Top));

            if (list.Count != 0)
            {
                // After an ascending sort by Top, the last entry is the word nearest above the
                // keyword.
                list.Sort((a, b) => { return a.Top - b.Top; });
                keyObj = list[list.Count() - 1];
            }
            return keyObj;
        }

    }
}
