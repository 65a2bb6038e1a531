/*
 * Reads a UTF-16, tab-separated OCR result file, skips its first line, turns each later line into
 * a chrinfo and stores the outcome in IntermediateOcredData.ChrInfoList. LoadData keeps single
 * characters: it sorts them, then inserts "\n" and "\t" entries where the positions show a line
 * break or a wide gap. LoadDataInWordUnit instead groups characters into words through
 * LoadCSVFile, IsDelimiter and ConvertChrinfoToOtherFormat and sorts the words. CreateChrInfoList
 * then flattens them again with newlines and enough spaces to roughly keep horizontal offsets.
 * Both loaders return false for a missing file or any exception while reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

using Mivolix.OCR.Intermediate;
using System.IO;

namespace Mivolix.OCR.Engine.Chrinfo
{
    /// <summary>
    /// CSVファイルからの認識結果読込み
    /// </summary>
    public class OcrResultCSVLoader
    {
        /// <summary>
        /// 引数チェック
        /// </summary>
        protected bool Validate(IntermediateOcredData ocrInterData)
        {
            // Only a non-empty path to an existing file passes; otherwise both loaders return
            // false before touching ChrInfoList.
            if (!String.IsNullOrEmpty(ocrInterData.ResultFilePath))
            {
                if (File.Exists(ocrInterData.ResultFilePath))
                {
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// CHRINFの読込み
        /// </summary>
        /// <param name="ocrInterData"></param>
        /// <param name="bNeedFilter">読み込んだ文字列情報に対してフィルタを適用させるかどうか</param>
        /// <returns></returns>
        public bool LoadData(IntermediateOcredData ocrInterData, bool bNeedFilter)
        {
            if (!Validate(ocrInterData))
            {
                return (false);
            }

            ChrInfoList chrinfos = null;
            try
            {
                // Encoding.Unicode reads the file as UTF-16 little-endian, and an open or read
                // failure lands in the catch below.
                using (StreamReader sr = new StreamReader(new System.IO.FileStream(ocrInterData.ResultFilePath, FileMode.Open), Encoding.Unicode))
                {
                    String str;
                    if (sr != null)
                    {
                        bool first = true;

                        chrinfos = new ChrInfoList();
                        while ((str = sr.ReadLine()) != null)
                        {
                            // The first line is never parsed.
                            if (first)
                            {
                                first = false;
                                continue;
                            }
                            string[] valList = str.Split(new char[] { '\t' });
                            var chinf = new chrinfo(ref valList);
                            // Entries whose code is null are dropped before the filter is applied.
                            if (chinf.code != null)
                            {
                                // With filtering on, an entry is kept when its code holds at least
                                // one word character, listed punctuation mark or whitespace
                                // anywhere, so "é" stays while a lone "€" is dropped.
                                if (!bNeedFilter || Regex.IsMatch(chinf.code, @"[\w,.\/\-:%\$@*'&\#\s]"))
                                {
                                    chrinfos.Add(chinf);
                                }
                            }
                        }
                    }
                }

                // Sorting comes first because the pass below compares each entry only with the one
                // before it in list order.
                chrinfos.Sort();

                {
                    // A previous baseline of 0 means there is no previous entry, so the first
                    // entry gets no separator, and neither does any entry after one whose baseline
                    // is 0.
                    int lastBaseLine = 0;
                    int lastRight = 0;
                    int chWidth = 0;

                    for (int i = 0; i < chrinfos.Count; i++)
                    {
                        if (0 != lastBaseLine)
                        {
                            // A top greater than the previous baseline starts a new line.
                            if (lastBaseLine < chrinfos[i].top)
                            {
                                chrinfo ch = new chrinfo("\n");

                                // Insert shifts the current character to i + 1, and stepping i
                                // past the separator makes the bookkeeping below record that
                                // character, not the inserted entry.
                                chrinfos.Insert(i, ch);
                                i++;
                            }
                            else if (chrinfos[i].width > 0)        // XN Series対応
                            {
                                // A tab marks a gap wider than six times the two widths. With
                                // previous right 100 and widths 12 and 10 the limit is 232, so a
                                // left of 240 gets a tab and 230 does not. Zero-width entries
                                // never get one.
                                if ((lastRight + ((chrinfos[i].width + chWidth) * 6)) < chrinfos[i].left)
                                {
                                    chrinfo ch = new chrinfo("\t");

                                    chrinfos.Insert(i, ch);
                                    i++;
                                }
                            }
                        }

                        lastBaseLine = chrinfos[i].baseLine;
                        lastRight = chrinfos[i].left + chrinfos[i].width;
                        chWidth = chrinfos[i].width;
                    }

                    chrinfos.UpdateRect();
                }
            }
            catch(System.Exception)
            {
                // Any exception discards all entries, and the null is stored as well, so a failed
                // load clears earlier ChrInfoList content.
                chrinfos = null;
            }
            ocrInterData.ChrInfoList = chrinfos;
            return (chrinfos != null);
        }

        /// <summary>
        /// CHRINFを単語単位で読み込む
        /// </summary>
        /// <param name="interData"></param>
        /// <param name="bNeedFilter"></param>
        /// <returns></returns>
        public bool LoadDataInWordUnit(IntermediateOcredData interData, bool bNeedFilter)
        {
            // Unlike LoadData, a failure here leaves the existing ChrInfoList untouched.
            if (Validate(interData))
            {
                List<ChrInfoList> wordChrinfosList = LoadCSVFile(interData.ResultFilePath, bNeedFilter);
                ChrInfoList chrinfos = CreateChrInfoList(wordChrinfosList);

                if (chrinfos != null)
                {
                    interData.ChrInfoList = chrinfos;
                    return true;
                }
            }
            return (false);
        }

        /// <summary>
        /// Chrinfoから読み取った結果をリストに変換する。
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="bNeedFilter"></param>
        /// <returns></returns>
        private List<ChrInfoList> LoadCSVFile(string filename, bool bNeedFilter)
        {
            // Only the filter flag travels in this struct, which is passed by ref to
            // ConvertChrinfoToOtherFormat.
            OcrResultCsvTranslateResult tret;
            tret.bNeedFilter = bNeedFilter;

            List<ChrInfoList> wordChrinfosList = null;
            try
            {
                using (StreamReader sr = new StreamReader(new System.IO.FileStream(filename, FileMode.Open), Encoding.Unicode))
                {
                    bool isWordEnd;
                    String str;

                    if (sr != null)
                    {
                        List<ChrInfoList> tWordChrinfosList = new List<ChrInfoList>();
                        ChrInfoList word = new ChrInfoList();

                        // The first line is discarded, and an empty file yields an empty, non-null
                        // word list.
                        if (sr.ReadLine() != null)
                        {
                            chrinfo ch = null;
                            // ch holds the previous character for IsDelimiter and is cleared after
                            // each delimiter, so the character after a delimiter is never compared
                            // with it.
                            while ((str = sr.ReadLine()) != null)
                            {
                                string[] valList = str.Split(new char[] { '\t' });
                                chrinfo prevCh = ch;
                                ch = new chrinfo(ref valList);

                                // On a delimiter the open word is closed, and the delimiter
                                // itself, if not dropped, is stored as a one-character word such
                                // as a lone space.
                                if (IsDelimiter(prevCh, ch))
                                {
                                    AddWordToWordChrinfosList(tWordChrinfosList, word);
                                    word = new ChrInfoList();

                                    // ConvertChrinfoToOtherFormat returns true for entries to
                                    // drop.
                                    isWordEnd = ConvertChrinfoToOtherFormat(ch, ref tret);
                                    if (!isWordEnd)
                                    {
                                        word.Add(ch);
                                        AddWordToWordChrinfosList(tWordChrinfosList, word);
                                        word = new ChrInfoList();
                                    }
                                    ch = null;
                                }
                                else
                                {
                                    isWordEnd = ConvertChrinfoToOtherFormat(ch, ref tret);
                                    if (!isWordEnd)
                                    {
                                        word.Add(ch);
                                    }
                                }
                            } // while end
                            // The last open word is flushed after the loop, and
                            // AddWordToWordChrinfosList skips empty words.
                            AddWordToWordChrinfosList(tWordChrinfosList, word);
                        }

                        // Word order comes from ChrInfoList's own comparison.
                        tWordChrinfosList.Sort();
                        wordChrinfosList = tWordChrinfosList;
                    }
                }
            }
            catch(System.Exception)
            {
                // A null here makes CreateChrInfoList return null, and the word-unit load then
                // fails.
                wordChrinfosList = null;
            }
            return (wordChrinfosList);
        }

        /// <summary>
        /// ChrinfoListから単語が区切られているかどうか判定する。
        /// 前後の文字の兼ね合いから判断するため、2文字プレチェックを行う。
        /// </summary>
        /// <param name="lastChinf"></param>
        /// <param name="chinf"></param>
        /// <returns></returns>
        internal static bool IsDelimiter(chrinfo lastChinf, chrinfo chinf)
        {
            // A null code or an err of 255 always ends a word.
            if ((chinf.code == null) || (chinf.err == 255))
            {
                return true;
            }

            // Any whitespace in the code ends a word.
            if (Regex.IsMatch(chinf.code, @"[\s\t]"))
            {
                return true;
            }

            // A character whose left edge lies left of the previous one's also ends a word, as
            // when reading wraps to a new line.
            if ((lastChinf != null) && (lastChinf.left > chinf.left))
            {
                return true;
            }
            return false;
        }

        [StructLayout(LayoutKind.Auto)]
        private struct OcrResultCsvTranslateResult
        {
            public bool bNeedFilter;
        }

        /// <summary>
        /// 条件によって文字列を変換する。
        /// </summary>
        /// <param name="chinf"></param>
        /// <param name="tret"></param>
        /// <returns></returns>
        private static bool ConvertChrinfoToOtherFormat(chrinfo chinf, ref OcrResultCsvTranslateResult tret)
        {
            // Returns false to keep the entry: its code must be non-null and its width non-zero,
            // and with filtering on it must pass the same character test as LoadData.
            if ((chinf.code != null) && (chinf.width != 0))
            {
                if (tret.bNeedFilter)
                {
                    if (Regex.IsMatch(chinf.code, @"[\w,.\/\-:%\$@*'&#\s]"))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 単語をword chrinfoのリストに追加し、単語の座標の更新を行う。
        /// </summary>
        /// <param name="list"></param>
        /// <param name="word"></param>
        internal static void AddWordToWordChrinfosList(List<ChrInfoList> list, ChrInfoList word)
        {
            // Empty words are never added, and each added word has UpdateRect called once at that
            // point.
            if (word.Count > 0)
            {
                word.UpdateRect();
                list.Add(word);
            }
        }

        /// <summary>
        /// Chrinfoファイルから文字列を相対座標を保ったまま改行及びスペースを入れて、単語リストを作成する。
        /// </summary>
        /// <param name="wordChrinfosList"></param>
        /// <returns></returns>
        private ChrInfoList CreateChrInfoList(List<ChrInfoList> wordChrinfosList)
        {
            if (wordChrinfosList == null)
            {
                return null;
            }

            ChrInfoList chrinfos = null;
            try
            {
                chrinfos = new ChrInfoList();

                ChrInfoList lastChrinfolist = null;

                // bottom is the right edge of the previous word on the current line; it is reset
                // to 0 at each line break, so the first word's offset is measured from 0.
                int bottom = 0;
                foreach (ChrInfoList word in wordChrinfosList)
                {
                    if (word.Count <= 0)
                    {
                        // 改行コードのchrinfo
                        lastChrinfolist = word;
                        continue;
                    }

                    // 改行検出
                    if ((lastChrinfolist != null) && (!ChrInfoList.IsSameLine(lastChrinfolist, word)))
                    {
                        chrinfos.Add(new chrinfo("\n"));
                        bottom = 0;     // 改行したので、ゼロに戻しておく
                    }

                    chrinfo firstChrinfo = word[0];
                    int charWidth = firstChrinfo.width;
                    // スペース検索
                    if ((charWidth > 0) && ((bottom + charWidth) < firstChrinfo.left))
                    {
                        int spaceMaxCount = (firstChrinfo.left - bottom + charWidth - 1) / charWidth;

                        for (int i = 0; i < spaceMaxCount; i++)
                        {
                            chrinfos.Add(new chrinfo(" "));
                        }
                    }
                    else
                    {
                        bool isLastSpace = false;

                        // A space word wider than the widest character of the previous word is
                        // widened: width 35 against 10 gives 35 / 10 = 3, so two extra spaces are
                        // added plus the space itself.
                        if (firstChrinfo.code == " ")
                        {
                            isLastSpace = true;

                            if ((lastChrinfolist != null) && (lastChrinfolist.Count > 0))
                            {
                                charWidth = lastChrinfolist[lastChrinfolist.Count - 1].width;
                                if (lastChrinfolist.Count > 1)
                                {
                                    foreach (chrinfo lastCh in lastChrinfolist)
                                    {
                                        charWidth = Math.Max(charWidth, lastCh.width);
                                    }
                                }

                                if (((charWidth > 0) && (firstChrinfo.width > charWidth)))
                                {
                                    int maxLoop = firstChrinfo.width / charWidth;

                                    for (int i = 0; i < (maxLoop - 1); i++)
                                    {
                                        chrinfos.Add(new chrinfo(" "));
                                    }
                                }
                            }
                        }
                        else if ((lastChrinfolist != null)
                            && (lastChrinfolist.Count > 0)
                            && (lastChrinfolist[lastChrinfolist.Count - 1].code == " "))
                        {
                            isLastSpace = true;
                        }

                        // Otherwise adjacent words get exactly one space between them.
                        if (!isLastSpace)
                        {
                            chrinfos.Add(new chrinfo(" "));
                        }
                    }

                    // 右端を取得
                    bottom = word.Right;

                    // 文字を足しこむ
                    foreach (chrinfo chinf in word)
                    {
                        chrinfos.Add(chinf);
                    }

                    // wordは開放せずに、最後に使用したchrinfo数を記録しておく
                    lastChrinfolist = word;
                }

                chrinfos.UpdateRect();
            }
            catch
            {
                chrinfos = null;
            }

            return chrinfos;
        }
    }
}
