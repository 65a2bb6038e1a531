/*
 * Picks the vendor name out of one OCR'd invoice by trying three searches in turn. The first
 * matches names from a vendor dictionary against the whole OCR string. The second matches a
 * multi-word dictionary name whose words lie apart on the page. When neither finds anything, the
 * third takes a large-font word near the top of the page. The dictionary is filtered through an
 * ignore list when assigned, and that list also rejects font-size candidates. The search helpers
 * swallow their exceptions and report no match, and AnalyzeMethod returns one labelled vendor
 * object, empty when nothing was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mivolix.OCR.Analyzer;
using Mivolix.OCR.Intermediate;

namespace Mivolix.OCR.Accounting.Invoice
{
    public class InvoiceOcrVendorAnalyzerBase : IInvoiceOcrElementAnalyzer
    {
        /// <summary>
        /// Backing store for VendorInfoDictionary; it stays null until the property is set, and
        /// while null both dictionary searches are skipped.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<string>>> vendorInfoDictionary_ = null;
        public string Label
        {
            get
            {
                return InvoiceOcredData.VendorKey;
            }
        }

        /// <summary>
        /// Keys are the vendor names searched for; the searches here use only the keys, and the
        /// nested values are stored as given.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> VendorInfoDictionary
        {
            get
            {
                return vendorInfoDictionary_;
            }
            set
            {
                // A non-empty dictionary is copied into a new one that leaves out every key any
                // IgnoreList pattern matches case-insensitively, so a key such as "ABC Ltd" is
                // dropped when a pattern matches "abc"; the caller's dictionary is not modified.
                if(value != null && value.Count > 0)
                {
                    Dictionary<string, Dictionary<string, List<string>>> filterd = new Dictionary<string, Dictionary<string, List<string>>>();
                    foreach (KeyValuePair<string, Dictionary<string, List<string>>> kv in value)
                    {
                        var key = kv.Key;
                        bool ignored = false;
                        foreach (var pattern in IgnoreList)
                        {
                            if (System.Text.RegularExpressions.Regex.IsMatch(key, pattern, RegexOptions.IgnoreCase))
                            {
                                ignored = true;
                                break;
                            }
                        }
                        if(ignored == false)
                        {
                            filterd[key] = kv.Value;
                        }
                    }
                    this.vendorInfoDictionary_ = filterd;
                }
                else // == null || Count==0
                {
                    // Null or empty input is stored without filtering; null turns the dictionary
                    // searches off, while an empty dictionary gives empty candidate arrays.
                    this.vendorInfoDictionary_ = value;
                }
            }
        }

        /// <summary>
        /// Vendor names longest first, rebuilt on each access, so a longer name is offered before a
        /// shorter one it may contain; KeywordIndex values from the dictionary searches index into
        /// this array.
        /// </summary>
        private string[] CandicateVendorsRow
        {
            get
            {
                return VendorInfoDictionary?.Keys?.OrderByDescending(s => s.Length)?.ToArray() ?? new string[0];
            }
        }
        /// <summary>
        /// Same names in the same order as CandicateVendorsRow, each escaped and wrapped by
        /// OcrHelper.AddBoundaries for regex search. Both sort the same keys with the stable
        /// OrderByDescending, so an index found against this array names the same vendor in
        /// CandicateVendorsRow.
        /// </summary>
        private string[] CandicateVendorsBoundaries
        {
            get
            {
                return VendorInfoDictionary?.Keys?.OrderByDescending(s => s.Length)?.Select(s => OcrHelper.AddBoundaries(OcrHelper.ExcapeExpressionString(s)))?.ToArray() ?? new string[0];
            }
        }
        protected IVendorIgnoreList vendorIgnoreListImpl_ { get; private set; }
        private string[] IgnoreList
        {
            get
            {
                return vendorIgnoreListImpl_.IgnoreList;
            }
        }

        /// <summary>
        /// The ignore list is required because the dictionary setter and the font-size search both
        /// read it; null throws ArgumentNullException.
        /// </summary>
        public InvoiceOcrVendorAnalyzerBase(IVendorIgnoreList ignoreList)
        {
            this.vendorIgnoreListImpl_ = ignoreList ?? throw new ArgumentNullException("Vendor regex pattern is null.");
        }
        /// <summary>
        /// ベンダー候補のバリデーション
        /// </summary>
        protected bool VendorValidate(string text)
        {
            // Accepts text containing a run of at least three ASCII letters: "ABC Co" passes,
            // while "AB-12" and null or empty text fail.
            return !String.IsNullOrEmpty(text) && Regex.IsMatch(text, "[a-zA-Z]{3,}"); 
        }
        protected bool VendorValidateForWord(string text)
        {
            // Looser test for single words: two ASCII letters in a row or an ampersand are enough,
            // so "Co" and "&" pass while "A1" fails.
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, "([a-zA-Z]{2,}|&)"); 
        }
        /// <summary>
        /// Overloads that apply the same tests to the text of a found object.
        /// </summary>
        protected bool VendorValidate(ref CFoundObject data)
        {
            return VendorValidate(data.OcredObj.Value);
        }
        protected bool VendorValidateForWord(ref CFoundObject data)
        {
            return VendorValidateForWord(data.OcredObj.Value);
        }
        /// <summary>
        /// Single-match dictionary search over the whole OCR string. Each hit is scored by
        /// OcrHelper.CreateLikelihoodList, and the highest likelihood wins. On a hit, the found
        /// object's Value is overwritten with the dictionary spelling, so OCR misreads in the page
        /// text do not reach the result. Returns null when there is no dictionary, no hit, or an
        /// exception.
        /// </summary>
        private CFoundObject SearchFromVendorInfoDictionary(InvoiceIntermediateOcredData interData)
        {
            VendorLikelihood result = null;
            if (VendorInfoDictionary != null)
            {
                //////////////////////////////////////////////
                // verndor名のSearch処理
                try
                {
                    // First pass: regex search with the escaped, boundary-wrapped names, with
                    // every hit validated by VendorValidate.
                    result = OcrHelper.CreateLikelihoodList(interData.OcredString, OcrHelper.SearchString2(interData.OcredString, CandicateVendorsBoundaries, null, true, 0, VendorValidate))?.OrderByDescending(vendor => vendor.Likelihood)?.FirstOrDefault();
                    if (result != null)
                    {
                        string oldName = CandicateVendorsRow[result.FoundObject.KeywordIndex];
                        string newName = oldName;
                        result.FoundObject.OcredObj.Value = newName;
                    }
                }
                catch
                {
                    result = null;
                }
                // Second pass runs only when the first found nothing or threw; it gives the plain
                // names to OcrHelper.SearchStringWithBitAP and picks the best likelihood in the
                // same way.
                if (result == null)
                {
                    try
                    {
                        result = OcrHelper.CreateLikelihoodList(interData.OcredString, OcrHelper.SearchStringWithBitAP(interData.OcredString, CandicateVendorsRow, null, true, 0, VendorValidate, null, 4, false))?.OrderByDescending(vendor => vendor.Likelihood)?.FirstOrDefault();
                        if (result != null)
                        {
                            string oldName = CandicateVendorsRow[result.FoundObject.KeywordIndex];
                            string newName = oldName;
                            result.FoundObject.OcredObj.Value = newName;
                        }
                    }
                    catch
                    {
                        result = null;
                    }
                }
            }

            return result?.FoundObject ?? null ;
        }
        /// <summary>
        /// Finds a dictionary name of several space-separated words whose words were OCR'd as
        /// separate pieces, for example split across two lines. Names are tried longest first. The
        /// first name whose every word is found, and whose hits can be chained by position, is
        /// returned as a CMultiFoundObject with KeywordIndex set to that name's index in
        /// CandicateVendorsRow. Returns null when nothing chains, when there is no dictionary, or
        /// on any exception.
        /// </summary>
        private CMultiFoundObject SearchFromVendorInfoDictionaryMultiLine(InvoiceIntermediateOcredData interData)
        {
            try
            {
                List<IEnumerable<CFoundObject>> searchedList = null;
                CMultiFoundObject result = null;
                if (VendorInfoDictionary != null)
                {
                    for (int i = 0; i < CandicateVendorsRow.Length; i++)
                    {
                        // Single-word names are skipped; only names of two or more pieces are
                        // chained here.
                        var vendorPices = CandicateVendorsRow[i].Split(' ');
                        if (vendorPices.Length > 1)
                        { 
                            searchedList = new List<IEnumerable<CFoundObject>>();
                            foreach (var p in vendorPices)
                            {
                                // Each piece is searched on its own as an escaped regex with the
                                // word-level validator; a null result ends the attempt for this
                                // name and leaves searchedList shorter than vendorPices.
                                var r = OcrHelper.SearchString2(interData.OcredString, new string[] { OcrHelper.ExcapeExpressionString(p) }, null, true, 0, VendorValidateForWord);
                                if (r == null)
                                    break;
                                searchedList.Add(r);
                            }
                            // Reached only when every piece produced a hit list; searchedList[k]
                            // holds the hits for piece k in name order.
                            if (searchedList.Count == vendorPices.Length)
                            {
                                result = new CMultiFoundObject();
                                result.KeywordIndex = i;
                                // Each hit of the first piece is tried as a start: it seeds the
                                // box, searchPiece tries to chain the remaining pieces, and on
                                // failure the start is removed before the next one is tried.
                                foreach (var o in searchedList[0])
                                {
                                    result.OcredObjs.Add(o.OcredObj);
                                    result.UpdateOcredObjectRect(interData.ChrInfoList);
                                    if (searchPiece(o, 1))
                                        return result;
                                    else
                                        result.OcredObjs.Remove(o.OcredObj);
                                }
                            }
                        }
                    }
                }
                return null;

                //////////////////////////////////////////////
                // パーツ比較関数
                bool closeEnoughForMultiLine(CFoundObject precede, CFoundObject candicate)
                {
                    // Decides whether candicate may follow precede in a chained name. The first
                    // test needs candicate to start later in the OCR string than precede ends, a
                    // gap of at most 2 characters or precede's Right plus its Width reaching
                    // candicate's Left, and a pass of OcrHelper.IsHorizontalOverlapingCenterPoint.
                    // For example, a piece with Right 140 and Width 40 accepts a later piece whose
                    // Left is 180 or less.
                    var maxDistance = candicate.OcredObj.Begin - precede.OcredObj.End;
                    if (0 < maxDistance)
                    {
                        if(maxDistance <= 2 || (precede.OcredObj.Right+ precede.OcredObj.Width) >= candicate.OcredObj.Left)
                        {
                            if (OcrHelper.IsHorizontalOverlapingCenterPoint(precede.OcredObj, candicate.OcredObj))
                            {
                                return true;
                            }
                        }
                    }
                    // Second test, used when the first fails: candicate must lie below the box of
                    // the pieces chained so far, with its Top strictly between the box Bottom and
                    // Bottom plus twice the box height, and must pass
                    // OcrHelper.IsVerticalOverlapingCenterPoint against the box. With box Bottom
                    // 120 and Height 20, a Top from 121 to 159 qualifies.
                    OcredObject targetArea = new OcredObject() { Left = result.Left, Top = result.Top, Width = result.Width, Height = result.Height };
                    if (targetArea.Bottom < candicate.OcredObj.Top && (targetArea.Bottom + (targetArea.Height * 2)) > candicate.OcredObj.Top && OcrHelper.IsVerticalOverlapingCenterPoint(targetArea, candicate.OcredObj))
                        return true;
                    return false;
                }

                //////////////////////////////////////////////
                // パーツ検索関数
                bool searchPiece(CFoundObject precede, int depth)
                {
                    // Depth-first backtracking: depth is the index of the next piece to place, and
                    // reaching searchedList.Count means every piece is placed. A hit that passes
                    // closeEnoughForMultiLine is added and the box recomputed before recursing; if
                    // the deeper pieces cannot be placed it is removed again, so result.OcredObjs
                    // holds the successful chain when true comes back.
                    if (depth >= searchedList.Count)
                        return true;
                    foreach (var o in searchedList[depth])
                    {
                        // The candidate's rect is refreshed from the character list before the
                        // position tests read it.
                        interData.ChrInfoList.UpdateOcredObjectRect(o.OcredObj);
                        if (closeEnoughForMultiLine(precede, o))
                        {
                            result.OcredObjs.Add(o.OcredObj);
                            result.UpdateOcredObjectRect(interData.ChrInfoList);
                            if (searchPiece(o, depth + 1))
                                return true;
                            else
                                result.OcredObjs.Remove(o.OcredObj);
                        }
                    }
                    return false;
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Accumulates the OCR objects of a multi-piece vendor match and their bounding box;
        /// KeywordIndex stays -1 until a dictionary name is matched.
        /// </summary>
        private class CMultiFoundObject
        {
            public int Left
            {
                get;
                set;
            }
            public int Top
            {
                get;
                set;
            }
            public int Width
            {
                get;
                set;
            }
            public int Height
            {
                get;
                set;
            }
            public int Right
            {
                get { return Left + Width; }
            }
            public int Bottom
            {
                get { return Top + Height; }
            }
            /// <summary>
            /// Refreshes each object's rect from chrInfoList and rebuilds the box as their union,
            /// seeded by the first object. For example, a first object at Left 10, Top 20, Width
            /// 30, Height 5 (box Right 40, Bottom 25) and a second with Left 50, Top 18, Right 70,
            /// Bottom 28 give Left 10, Top 18, Width 60, Height 10. An empty list leaves all four
            /// values at 0.
            /// </summary>
            public void UpdateOcredObjectRect(Mivolix.OCR.Intermediate.ChrInfoList chrInfoList)
            {
                this.Left = 0;
                this.Top = 0;
                this.Width = 0;
                this.Height = 0;

                foreach (var kv in this.OcredObjs.Select((Value, Index) => new { Index, Value }))
                {
                    chrInfoList.UpdateOcredObjectRect(kv.Value);
                    if (kv.Index == 0)
                    {
                        this.Left = kv.Value.Left;
                        this.Top = kv.Value.Top;
                        this.Width = kv.Value.Width;
                        this.Height = kv.Value.Height;
                    }
                    else
                    {
                        int left = this.Left;
                        int top = this.Top;
                        int rigth = this.Right;
                        int bottom = this.Bottom;
                        if (this.Left > kv.Value.Left)
                            left = kv.Value.Left;
                        if (this.Top > kv.Value.Top)
                            top = kv.Value.Top;
                        if (this.Right < kv.Value.Right)
                            rigth = kv.Value.Right;
                        if (this.Bottom < kv.Value.Bottom)
                            bottom = kv.Value.Bottom;
                        this.Left = left;
                        this.Top = top;
                        this.Width = rigth - left;
                        this.Height = bottom - top;
                    }
                }
            }
            public List<OcredObject> OcredObjs { get; set; } = new List<OcredObject>();
            public int KeywordIndex { get; set; } = -1;

        }
        /// <summary>
        /// Minimal IOcrCapture, so the font-size search can return an extracted phrase as a
        /// CFoundObject; Index is the phrase's start in the OCR string.
        /// </summary>
        private class OcrCapture : IOcrCapture
        {
            public int Index { get; private set; }
            public int Length { get; private set; }
            public string Value { get; private set; }

            public OcrCapture(string str, int begin, int end)
            {
                this.Value = str;
                this.Index = begin;
                // end is inclusive: begin 5 and end 9 give Length 5.
                this.Length = end - begin + 1;
            }
        }
        /// <summary>
        /// Fallback that looks for the vendor among the tallest words near the top of the page.
        /// Words from interData.ocredObjectList are grouped by height, and the groups are visited
        /// tallest first, taking one word per text line. The first word in the top third that
        /// validates is widened into a short phrase. That phrase is returned when it absorbed few
        /// enough spaces, has three letters in a row and matches no IgnoreList entry. At most three
        /// words that pass the position and letter checks are examined across all groups;
        /// otherwise, or on any exception, the result is null.
        /// </summary>
        private CFoundObject SearchFromFontSize(InvoiceIntermediateOcredData interData, StringBuilder analyzedLog = null)
        {
            try
            {
                // Height is the grouping key, so only words of exactly equal height share a group.
                Dictionary<int, List<OcredObject>> heightToWordsList = new Dictionary<int, List<OcredObject>>();
                foreach(var w in interData.ocredObjectList)
                {
                    List<OcredObject> words;
                    if (heightToWordsList.TryGetValue(w.Height, out words))
                        words.Add(w);
                    else
                        heightToWordsList[w.Height] = new List<OcredObject>() { w };
                }
                if (analyzedLog != null)
                {
                    foreach(var kv in heightToWordsList?.OrderByDescending(v => v.Key))
                    {
                        analyzedLog.AppendLine($"[{kv.Key}] : {kv.Value.Count}");
                    }
                }
                // Each element is one height group, tallest first.
                var wordsListByFont = heightToWordsList?.OrderByDescending(v => v.Key)?.Select(v => v.Value)?.ToArray();
                if (wordsListByFont == null)
                    return null;

                // Upper third of the page area: with ChrInfoList.Top 0 and Height 3000, only words
                // whose Bottom is at most 1000 are considered.
                var bottomLimit = interData.ChrInfoList.Top + interData.ChrInfoList.Height / 3;     // ベンダは充分に上にある事を期待
                int analysisBigFontLineCount = 0;
                foreach(var wordsByFont in wordsListByFont)
                {
                    // Checked here and again per word, so once three words have been examined no
                    // further group is visited.
                    if (analysisBigFontLineCount >= 3)      // 3行目までで文字フォント補正のベンダ補正はあきらめる
                        break;
                    //////////////////////////////////////////////////
                    // ソート
                    if (wordsByFont.Count > 0)
                    {
                        if (analyzedLog != null)
                            analyzedLog.AppendLine($"--[Height:{wordsByFont[0].Height}]-------------");
                        {
                            // Set by the comparator when it compares two words that are not on one
                            // line; if Sort never compares such a pair, only the first sorted word
                            // is examined below.
                            bool existOtherLine = false;
                            // Wordリストを縦横ソート。横方向に繋がってたら横方向に、つながりが消えたら縦方向にソートした配列を生成する
                            wordsByFont.Sort((OcredObject a, OcredObject b)  => {
                                // Words that pass OcrHelper.IsHorizontalOverlapingCenterPoint
                                // count as one line and are ordered by Left descending; other
                                // pairs are ordered by Top ascending.
                                if (OcrHelper.IsHorizontalOverlapingCenterPoint(a, b))
                                {
                                    return b.Left - a.Left;
                                }
                                else
                                {
                                    existOtherLine = true;      // 他の行が存在する
                                    return a.Top - b.Top;
                                }
                            });

                            List<OcredObject> oderdWordList = new List<OcredObject>();
                            oderdWordList.Add(wordsByFont.First());

                            // Walks the sorted words and keeps a word whenever it is not on the
                            // same line as the last kept word, giving one representative word per
                            // line.
                            if (existOtherLine)     // 他に行が存在する場合、行区切り毎に連結できる領域を調査する
                            {
                                OcredObject targetArea = oderdWordList.First();
                                foreach (var word in wordsByFont)
                                {
                                    if(!OcrHelper.IsHorizontalOverlapingCenterPoint(targetArea, word))
                                    {
                                        targetArea = word;
                                        oderdWordList.Add(word);
                                    }
                                }
                            }

                            foreach (OcredObject word in oderdWordList)
                            {
                                if (analysisBigFontLineCount >= 3)      // 3行目までで文字フォント補正のベンダ補正はあきらめる
                                    break;
                                // Only words inside the top third that pass VendorValidateForWord
                                // use up one of the three attempts.
                                if (word.Bottom <= bottomLimit && VendorValidateForWord(word.Value))
                                {
                                    ++analysisBigFontLineCount;
                                    if (analyzedLog != null)
                                        analyzedLog.AppendLine($"{word.Value}");
                                    int index = word.Begin;
                                    int last = word.End;

                                    // The word is widened left and right across runs of at most
                                    // two spaces on the same line, and a count above 5 absorbed
                                    // spaces rejects it; index and last then span the phrase,
                                    // inclusive, in OcredString.
                                    if (ExtractSentence(interData.ChrInfoList, ref index, ref last, ExtractSentenceSearchType.Both, 2) <= 5)
                                    {
                                        // 文字フォント補正で5単語も拡張して拾ってきたらおかしい
                                        var extractedWord = interData.OcredString.Substring(index, last - index + 1);       // 比較のために文字列を予め入手する
                                        if (VendorValidate(extractedWord))
                                        {
                                            // A phrase matching any IgnoreList entry is passed
                                            // over, and the search continues with the next word.
                                            if (OcrHelper.SearchString(extractedWord, IgnoreList) == null)
                                            {
                                                return new CFoundObject(new OcrCapture(extractedWord, index, last));
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// WordList形式の前後の単語を';'文字列のリストとして取得する
        ///  推定ベンダ領域を調査範囲に拡張するために使う
        /// </summary>
        private enum ExtractSentenceSearchType
        {
            /// <summary>
            /// Bit flags: Both is 3, so the mask tests in ExtractSentence run both scans.
            /// </summary>
            Left = 0x01,
            Right = 0x02,
            Both = Left + Right
        }

        /// <summary>
        /// Grows the inclusive range begin..end over neighbouring characters of chrInfoList on the
        /// same line. It stops at a newline, a tab, the ends of the list, or a run of more than
        /// convineSpeceLength+1 spaces. begin and end move only onto non-space characters, so the
        /// range never ends on a space. Returns the number of spaces stepped over, with any run
        /// that stopped a scan taken back out.
        /// </summary>
        private int ExtractSentence(Mivolix.OCR.Intermediate.ChrInfoList chrInfoList, ref int begin, ref int end, ExtractSentenceSearchType searchType = ExtractSentenceSearchType.Both, int convineSpeceLength = 2)
        {
            int existBlank = 0;
            int blankLenght = 0;

            if (( searchType & ExtractSentenceSearchType.Left) == ExtractSentenceSearchType.Left)
            {
                // 前方向のスペースを後ろに追加したら';'文字になる
                for (int index = begin - 1; index >= 0; --index)
                {
                    var chrInfo = chrInfoList[index];
                    // 連結可能なのは行が変わらない事、文字間にスペ−スが' 'しかないこと
                    if (chrInfo.code == "\n" || chrInfo.code == "\t")
                        break;
                    if (chrInfo.code == " ")
                    {
                        existBlank++;
                        blankLenght++;
                        // With convineSpeceLength 2 the limit is 3: "Acme   Trading" with three
                        // spaces still joins, while four spaces stop the scan and those four are
                        // subtracted from existBlank.
                        if(blankLenght > (convineSpeceLength+1))    // 潰して欲しい最小限の間隔 右側の行を直る為に+1してある
                        {
                            existBlank -= blankLenght;
                            break;
                        }
                        continue;
                    }
                    blankLenght = 0;
                    begin = index;
                }
            }
            // blankLenght restarts for the right scan, but existBlank carries over, so the return
            // value covers both sides.
            if( (searchType & ExtractSentenceSearchType.Right) == ExtractSentenceSearchType.Right)
            {
                blankLenght = 0;
                for (int index = end+1; index < chrInfoList.Count; ++index)
                {
                    var chrInfo = chrInfoList[index];
                    if (chrInfo.code == "\n" || chrInfo.code == "\t")
                        break;
                    if (chrInfo.code == " ")
                    {
                        existBlank++;
                        blankLenght++;
                        if (blankLenght > (convineSpeceLength+1))    // 潰して欲しい最小限の間隔 右側の行を直る為に+1してある
                        {
                            existBlank -= blankLenght;
                            break;
                        }
                        continue;
                    }
                    blankLenght = 0;
                    end = index;
                }
            }

            // The font-size search compares this count against 5.
            return existBlank;
        }
        /// <summary>
        /// Runs the searches in order, each only if the earlier ones found nothing, then returns
        /// one InvoiceOcrAnalyzedData under the vendor label wrapping a VenderOcredObject. A
        /// multi-line match is reported as a new object holding the dictionary name and the union
        /// box. A single match reuses the found object with its rect refreshed and Value trimmed.
        /// </summary>
        public virtual InvoiceOcrAnalyzedData[] AnalyzeMethod(InvoiceIntermediateOcredData interData)
        {
            // While analyzedLog is null every ?.AppendLine is skipped and AnalyzeLog ends up as an
            // empty string.
            StringBuilder analyzedLog = null;   // データ調査ログ : デバック時に初期化

            //////////////////////////////////////////
            // AP補正
            CMultiFoundObject multiLineFoundVendor = null;
            analyzedLog?.AppendLine("--- Search From VendorInfo Dictionary ---");
            CFoundObject foundVendor = SearchFromVendorInfoDictionary(interData);
            if (foundVendor == null)
            {
                analyzedLog?.AppendLine("--- Search From VendorInfo Dictionary Multi Line ---");
                multiLineFoundVendor = SearchFromVendorInfoDictionaryMultiLine(interData);
                if (multiLineFoundVendor == null)
                {
                    analyzedLog?.AppendLine("--- Search From Font Size ---");
                    foundVendor = SearchFromFontSize(interData, analyzedLog);
                }
            }

            /////////////////////////
            // Result
            OcredObject result = null;
            if (multiLineFoundVendor != null)
            {
                multiLineFoundVendor.UpdateOcredObjectRect(interData.ChrInfoList);
                // KeywordIndex was set from the loop over CandicateVendorsRow, so it indexes this
                // same array.
                var vendorName = CandicateVendorsRow[multiLineFoundVendor.KeywordIndex];

                // The result holds the raw spelling of the dictionary name.

                OcredObject tmp = new OcredObject()
                {
                    Value = vendorName,
                    Left = multiLineFoundVendor.Left,
                    Top = multiLineFoundVendor.Top,
                    Width = multiLineFoundVendor.Width,
                    Height = multiLineFoundVendor.Height
                };
                tmp.AnalyzeLog = analyzedLog?.ToString() ?? string.Empty;
                result = tmp;
            }
            else
            {
                if(foundVendor?.OcredObj != null)
                {
                    result = foundVendor.OcredObj;
                    interData.ChrInfoList.UpdateOcredObjectRect(result);
                    result.Value = result.Value?.Trim();
                }
                else
                {
                    // Nothing found: an empty OcredObject still goes out, so the caller always
                    // gets one vendor entry.
                    result = new OcredObject();
                }

                result.AnalyzeLog = analyzedLog?.ToString() ?? string.Empty;
            }
            return new InvoiceOcrAnalyzedData[] { new InvoiceOcrAnalyzedData(this.Label, new VenderOcredObject(result))};
        }
    }
}
