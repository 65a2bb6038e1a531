/*
 * Finds the receipt date in OCR text and returns it as one analyzed result with a reliability
 * score. Regex fragments for months, days, years, times and weekdays allow common OCR
 * letter-for-digit swaps, and they are combined into a list of date shapes. OcrHelper.SearchString
 * passes candidates to a callback, whose validator normalizes each one in place, parses it with
 * several cultures and keeps a running bound through a ref variable. Receipts that mention hotel
 * or parking words keep the newest date after the start of 2000 and before now. Other receipts
 * keep the oldest, trying date-plus-time shapes first and then bare dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using Mivolix.OCR.Intermediate;


namespace Mivolix.OCR.Accounting.Receipt.EN
{
    /// <summary>
    /// Every pattern fragment is a virtual property, and the composed lists are rebuilt on each
    /// get, so a subclass that overrides a fragment changes every shape that uses it.
    /// </summary>
    public class ReceiptOcrENDateAnalyzer : IReceiptOcrElementAnalyzer
    {
        #region properties
        /// <summary>
        /// Key under which the found date is reported; AnalyzeMethod puts it on its single result.
        /// </summary>
        public string Label
        {
            get
            {
                return ReceiptOcredData.ReceiptDateKey;
            }
        }

        /// <summary>
        /// Negative lookbehind placed in front of most date shapes, so a date directly after one of
        /// these phrases and its trailing space is not matched, and dates such as "Exp Date: " or
        /// "return " dates do not compete.
        /// </summary>
        protected virtual string strDateIgnore
        {
            get
            {
                return @"(?<!Before |Until |Since |VERIFIED |begins |ends |Order Placed: |Exp Date: |return )"; // need for declining mis order
            }
        }

        /// <summary>
        /// Month names, abbreviated or full, with OCR look-alikes such as 1 for n, 8 for B, 5 for
        /// S, 0 for O or D and h for M; NormalizeMonthString later maps the normalized forms back
        /// to real abbreviations.
        /// </summary>
        protected virtual string strMonth
        {
            get
            {
                return @"(Ja[n1]|F[ae][B|8]|[hM][Aa][Rrf]|Ap[r|t]|May|J[u0]n|Ju[l1]|A(u|ti)[gG]|[S5]ep|[O0]ct|N[O0]v|[D0]e[c0]|January|Fe[B|8]ruary|March|Apri[l1]|May|June|Ju[l1]y|August|[S5]eptem[B|8]er|[O0]cto[B|8]er|N[O0]vem[B|8]er|Decem[B|8]er)";
            }
        }

        /// <summary>
        /// Weekday names, used in this class only through PlusTimeWeekRegx to strip a weekday from
        /// a matched date before parsing.
        /// </summary>
        protected virtual string strWeek
        {
            get
            {
                return @"(Sun|M[O0]n|Tue|Wed|Thu|Fri|Sat|Sunday|M[O0]nday|Tuesday|Wednesday|Thursday|Friday|Saturday)";
            }
        }

        /// <summary>
        /// Months 1 to 12 with an optional leading zero; B, l and f stand in for digits, and l or O
        /// for the 1 or 0 of 10 to 12.
        /// </summary>
        protected virtual string NumberMonth
        {
            get
            {
                return @"([O0]?[1-9|B|l|f]|[1l][O012])";
            }
        }

        protected virtual string NumberDay
        {
            get
            {
                return @"([0-9]\.[1-9]|3[01Ol]|[12lz][0-9OBlcE]|[O0]?[1-9BE])";
            }
        }

        /// <summary>
        /// Four-digit years starting 19 or 2x, with l for 1 and O or C for 0; the last two places
        /// allow O, B, l and C. The validators later drop years outside the start of 2000 to now.
        /// </summary>
        protected virtual string Number4Year
        {
            get
            {
                return @"(([1l]9|2[\d0OC])([0-9|O|B|l|C]{2}))";
            }
        }

        /// <summary>
        /// Two-digit year with no range check here; DateTime parsing decides the century.
        /// </summary>
        protected virtual string Number2Year
        {
            get
            {
                return @"([0-9|O|B|l|C]{2})";
            }
        }

        /// <summary>
        /// A trailing hh:mm or hh.mm time after one to five spaces; appended to each shape for the
        /// first search pass and reused by NormalizeReplaceDateTime to cut the time back out.
        /// </summary>
        protected virtual string plusTime
        {
            get
            {
                return @" {1,5}([01Ol]?[0-9|O|B|l]|2[0-3|O|l])[:.][0-5|O|l][0-9|O|B|l]";
            }
        }
        /// <summary>
        /// hh:mm:ss with no leading spaces, used only while normalizing; it is tried before
        /// plusTime so the seconds are not left behind once hh:mm is cut.
        /// </summary>
        protected virtual string plusTimeSixDigit
        {
            get
            {
                return @"([01Ol]?[0-9|O|B|l]|2[0-3|O|l])[:.][0-5|O|l][0-9|O|B|l][:.][0-9|O|B|l][0-9|O|B|l]";
            }
        }

        /// <summary>
        /// Maps OCR look-alike letters to digits and colons to slashes through
        /// OcrHelper.ReplaceWithExpressionNocase. NormalizeMonthString's table is keyed on these
        /// outputs, e.g. 0e0 for Dec and 00t for Oct, so it must run after this method.
        /// </summary>
        protected virtual string NormalizeDateNumber(string dateString)
        {
            dateString = OcrHelper.ReplaceWithExpressionNocase(@"(o|D|C)", "0", dateString);
            dateString = OcrHelper.ReplaceWithExpressionNocase(@"(i|l)", "1", dateString);
            dateString = OcrHelper.ReplaceWithExpressionNocase(@"z", "2", dateString);
            dateString = OcrHelper.ReplaceWithExpressionNocase(@"s", "5", dateString);
            dateString = OcrHelper.ReplaceWithExpressionNocase(@"b", "8",dateString);
            // Only f or E directly before a slash is taken as 4 or 8.
            dateString = OcrHelper.ReplaceWithExpressionNocase(@"f\/", "4/", dateString);
            dateString = OcrHelper.ReplaceWithExpressionNocase(@"E\/", "8/", dateString);
            // Any colon still present at this point becomes a date separator.
            dateString = OcrHelper.ReplaceWithExpressionNocase(@"\:", "/", dateString);
            

            return dateString;
        }

        /// <summary>
        /// Turns the digit-mangled month names left by NormalizeDateNumber back into parseable
        /// names: full names first, so 5eptem8er is consumed before the shorter 5ep rule sees it,
        /// then abbreviations, then apt and maf. Each step lowercases the whole string before
        /// replacing, so capitals written by earlier steps are lowered again and the result is
        /// lower case, e.g. "5ep 16, 2016" ends as "sep 16, 2016".
        /// </summary>
        protected virtual string NormalizeMonthString(string dateString)
        {
            dateString = dateString.ToLowerInvariant().Replace("janua1y", "Jan");
            dateString = dateString.ToLowerInvariant().Replace("fe8ruary", "Feb");
            dateString = dateString.ToLowerInvariant().Replace("mar0h", "Mar");
            // "har" comes from the [hM] alternative of strMonth reading M as h.
            dateString = dateString.ToLowerInvariant().Replace("har", "Mar");
            dateString = dateString.ToLowerInvariant().Replace("apr11", "Apr");
            dateString = dateString.ToLowerInvariant().Replace("may", "May");
            dateString = dateString.ToLowerInvariant().Replace("june", "Jun");
            dateString = dateString.ToLowerInvariant().Replace("j0n", "Jun");
            dateString = dateString.ToLowerInvariant().Replace("ju1y", "Jul");
            dateString = dateString.ToLowerInvariant().Replace("augu5t", "Aug");
            dateString = dateString.ToLowerInvariant().Replace("5eptem8er", "Sep");
            dateString = dateString.ToLowerInvariant().Replace("00t08er", "Oct");
            dateString = dateString.ToLowerInvariant().Replace("n0vem8er", "Nov");
            dateString = dateString.ToLowerInvariant().Replace("0e0em8er", "Dec");
            
            
            dateString = dateString.ToLowerInvariant().Replace("jan", "Jan");
            dateString = dateString.ToLowerInvariant().Replace("ja1", "Jan");
            dateString = dateString.ToLowerInvariant().Replace("fe8", "Feb");
            dateString = dateString.ToLowerInvariant().Replace("fa8", "Feb");
            dateString = dateString.ToLowerInvariant().Replace("mar", "Mar");
            dateString = dateString.ToLowerInvariant().Replace("apr", "Apr");
            dateString = dateString.ToLowerInvariant().Replace("may", "May");
            dateString = dateString.ToLowerInvariant().Replace("jun", "Jun");
            dateString = dateString.ToLowerInvariant().Replace("ju1", "Jul");
            dateString = dateString.ToLowerInvariant().Replace("aug", "Aug");
            dateString = dateString.ToLowerInvariant().Replace("at1g", "Aug");
            dateString = dateString.ToLowerInvariant().Replace("5ep", "Sep");
            dateString = dateString.ToLowerInvariant().Replace("00t", "Oct");
            dateString = dateString.ToLowerInvariant().Replace("n0v", "Nov");
            dateString = dateString.ToLowerInvariant().Replace("0e0", "Dec");
            // apt and maf come from Ap[r|t] and [hM][Aa][Rrf] in strMonth; they map to lower-case
            // names, which DateTime parsing reads the same as capitalized ones.
            dateString = dateString.ToLowerInvariant().Replace("apt", "apr");
            dateString = dateString.ToLowerInvariant().Replace("maf", "mar");

            return dateString;
        }

        /// <summary>
        /// Shapes are left open at the end so SearchDateList can add a word boundary and
        /// SearchDateListPlusTime a time; ( ?){4} allows up to four spaces around each separator.
        /// The first three match only right after "date" and optional whitespace, and the rest
        /// carry the strDateIgnore lookbehind and a leading word boundary. Numeric shapes are
        /// month-first except the year-first ones and a single day-first one.
        /// </summary>
        protected virtual string[] StrDateList
        {
            get
            {
                string[] strList = new string[]
                {
				       @"(?<=date\s?)" + NumberMonth + @"( ?){4}[/,.]?( ?){4}" + NumberDay + @"( ?){4}[/,.]( ?){4}" + Number4Year,
				       @"(?<=date\s?)" + Number4Year + @"( ?){4}[/,.]( ?){4}" + NumberMonth + @"( ?){4}[/,.]( ?){4}" + NumberDay,
				       @"(?<=date\s?)" + NumberMonth + @"( ?){4}[/,.]( ?){4}" + NumberDay + @"( ?){4}[/:,.]( ?){4}" + Number2Year,
				       
				       strDateIgnore+@"\b" + NumberMonth + @"( ?){4}[/,.]( ?){4}" + NumberDay + @"( ?){4}[/,.]( ?){4}" + Number4Year,
				       strDateIgnore+@"\b" + Number4Year + @"( ?){4}[/,.]( ?){4}" + NumberMonth + @"( ?){4}[/,.]( ?){4}" + NumberDay,
				       strDateIgnore+@"\b" + NumberMonth + @"( ?){4}[/,.]( ?){4}" + NumberDay + @"( ?){4}[/:,.]( ?){4}" + Number2Year,
				       
				       strDateIgnore+@"\b" + Number4Year + @"( ?){4}-( ?){4}" + NumberMonth + @"( ?){4}-( ?){4}" + NumberDay,
				       strDateIgnore+@"\b" + NumberMonth + @"( ?){4}-( ?){4}" + NumberDay + @"( ?){4}-( ?){4}" + Number4Year,
				       strDateIgnore+@"\b" + NumberMonth + @"( ?){4}-( ?){4}" + NumberDay + @"( ?){4}-( ?){4}" + Number2Year,
				       
				       strDateIgnore+@"\b" + NumberDay + @"( ?){4}[/:,.]( ?){4}" + NumberMonth + @"( ?){4}[/:,.]( ?){4}" + Number4Year,
				       
				       strDateIgnore+@"\b" + strMonth + @"( ?){4}" + NumberDay + @"( ?){4},( ?){4}" + Number4Year,
				       strDateIgnore+@"\b" + strMonth + @"( ?){4}" + NumberDay + @"( ?){4},( ?){4}" + Number2Year,
				       strDateIgnore+@"\b" + strMonth + @"( ?){4}" + NumberDay + @"( ?){4}[':;]( ?){4}" + Number2Year,
				       
				       strDateIgnore+@"\b" + strMonth + @"( ?){4}-( ?){4}" + NumberDay + @"( ?){4}-( ?){4}" + Number4Year,
				       strDateIgnore+@"\b" + strMonth + @"( ?){4}-( ?){4}" + NumberDay + @"( ?){4}-( ?){4}" + Number2Year,
				       
				       strDateIgnore+@"\b" + strMonth + @"( ?){4}[\.,]( ?){4}" + NumberDay + @"( ?){4}[':;]( ?){4}" + Number2Year,
				       strDateIgnore+@"\b" + strMonth + @"( ?){4}" + NumberDay + @"( ?){4}" + Number4Year,
				       
				       strDateIgnore+@"\b" + NumberDay + @"( ?){4}" + strMonth + @"( ?){4}" + Number4Year,
				       strDateIgnore+@"\b" + NumberDay + @"( ?){4}-( ?){4}" + strMonth + @"( ?){4}-( ?){4}" + Number4Year,
				       strDateIgnore+@"\b" + NumberDay + @"( ?){4}-( ?){4}" + strMonth + @"( ?){4}-( ?){4}" + Number2Year,
				       strDateIgnore+@"\b" + NumberDay + @"( ?){4}" + strMonth + @"( ?){4}" + Number2Year,
				       
				       strDateIgnore+@"\b" + Number4Year + @"( ?){4}-( ?){4}" + strMonth + @"( ?){4}-( ?){4}" + NumberDay,
				       strDateIgnore+@"\b" + Number4Year + @"( ?){4}" + strMonth + @"( ?){4}" + NumberDay,
				       
				       strDateIgnore+@"\b" + NumberDay + @"( ?){4}( ?){4}" + strMonth + @"( ?){4}[':;]( ?){4}" + Number2Year,
				       
				       strDateIgnore+@"\b" + NumberMonth + @"( ?){4} ( ?){4}" + NumberDay  + @"( ?){4} ( ?){4}" + Number4Year,
				       strDateIgnore+@"\b" + NumberMonth + @"( ?){4} ( ?){4}" + NumberDay  + @"( ?){4} ( ?){4}" + Number2Year,
				       strDateIgnore+@"\b" + strMonth    + @"( ?){4} ( ?){4}" + NumberDay  + @"( ?){4}[ 1':;]( ?){4}" + Number2Year,
				       
				       strDateIgnore+@"\b" + strMonth    + @"( ?){4}\.( ?){4}" + NumberDay + @"( ?){4}[,:;]( ?){4}" + Number4Year
				};
				
				return strList;
            }
        }

        /// <summary>
        /// Each shape is closed with \b, so a match cannot end inside a longer number or word; used
        /// by the date-only pass.
        /// </summary>
        protected virtual string[] SearchDateList
        {
            get
            {
                List<string> lst = new List<string>();
                foreach (string elem in StrDateList)
                {
                    lst.Add(elem +  @"\b");
                }
                
                return lst.ToArray();
            }
        }

        /// <summary>
        /// Each shape is followed by plusTime, so a hit must carry a time after the date; used only
        /// by the first pass in oldest-date mode, whose hit AnalyzeMethod later trims.
        /// </summary>
        protected virtual string[] SearchDateListPlusTime
        {
            get
            {
                List<string> lst = new List<string>();
                
                foreach (string elem in StrDateList)
                {
                    lst.Add(elem + plusTime);
                }
                return lst.ToArray();
            }
        }

        /// <summary>
        /// Non-virtual wrappers; overriding plusTime or plusTimeSixDigit still changes what they
        /// return.
        /// </summary>
        protected string PlusTimeNormalizeRegx
        {
            get
            {
                return plusTime;
            }
        }

        protected string PlusTimeSixDigitNormalizeRegx
        {
            get
            {
                return plusTimeSixDigit;
            }
        }

        /// <summary>
        /// Up to four spaces and then a weekday, so removing the match also removes the gap before
        /// it.
        /// </summary>
        protected string PlusTimeWeekRegx
        {
            get
            {
                return "( ?){4}" + strWeek;
            }
        }
        #endregion

        #region method
        /// <summary>
        /// 指定の文字が何個出てくるか返す
        /// </summary>
        /// <param name="s"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static int CountChar(string s, char c)
        {
            // Counts by removing every c and comparing lengths, e.g. "May 16, 2016" with a space
            // gives 2; s must not be null.
            return s.Length - s.Replace(c.ToString(), "").Length;
        }


        /// <summary>
        /// Validator for the date-plus-time pass. It writes the normalized text back into data,
        /// parses it and accepts it only if it is after the start of 2000, before now, and strictly
        /// older (oldest mode) or strictly newer (newest mode) than mostOldTime, which it then
        /// updates. Because the comparison is strict, a later candidate with the same date never
        /// replaces an earlier pick.
        /// </summary>
        protected bool DateValidatePlusTime(ref CFoundObject data, ref DateTime? mostOldTime, bool bUseMostOldTime)
        {
            data.OcredObj.Value = NormalizeReplaceDateTime(data.OcredObj.Value);
            string ocrValue = data.OcredObj?.Value;
            if (!string.IsNullOrEmpty(ocrValue))
            {
                // Each space left after normalization lowers reliability by one, e.g. "May 16,
                // 2016" loses 2.
                data.OcredObj.AdjustReliability(-CountChar(ocrValue, ' '), "count of space");
            }

            DateTime? date = ParseDateTime(data.OcredObj.Value);

            if (date == null)
            {
                return false;
            }

            // Both bounds are exclusive, so a parse landing exactly at midnight on the first day
            // of 2000 is rejected.
            if (date > new DateTime(2000, 01, 01) && date < DateTime.Now)
            {
                // In oldest mode mostOldTime starts at now, so the first in-range date is accepted
                // and each later one must be older; with candidates in May and then March of one
                // year, both are accepted and March is kept.
                if (bUseMostOldTime)
                {
                    // request date is adopted only when it is older than previous item
                    if (date < mostOldTime)
                    {
                        mostOldTime = date;
                        return true;
                    }
                }
                else
                {
                    // request date is adopted only when it is newer than previous item
                    if (date > mostOldTime)
                    {
                        mostOldTime = date;
                        return true;
                    }
                }
            }

            return false;
        }

        

        /// <summary>
        /// Same acceptance rule as DateValidatePlusTime, without the per-space reliability penalty;
        /// it also overwrites data's value with the normalized text.
        /// </summary>
        protected bool DateValidate(ref CFoundObject data, ref DateTime? mostOldTime, bool bUseMostOldTime)
        {
            data.OcredObj.Value = NormalizeReplaceDateTime(data.OcredObj.Value);
            DateTime? date = ParseDateTime(data.OcredObj.Value);

            if (date == null)
            {
                return false;
            }

            if (date > new DateTime(2000, 01, 01) && date < DateTime.Now)
            {
                if (bUseMostOldTime)
                {
                    // request date is adopted only when it is older than previous item
                    if (date < mostOldTime)
                    {
                        mostOldTime = date;
                        return true;
                    }
                }
                else
                {
                    // request date is adopted only when it is newer than previous item
                    if (date > mostOldTime)
                    {
                        mostOldTime = date;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Words that switch the analyzer to keeping the newest date instead of the oldest.
        /// </summary>
        string[] NewDateRequireList = new string[] { "hotel", "parking", "room", "Marriot", "courtyard", "Hilton", "Departure" };

        /// <summary>
        /// True when OcrHelper.SearchString gives no value for these words, meaning the oldest date
        /// is kept; any hit gives false and newest-date mode.
        /// </summary>
        private bool IsNeedUseOldDate(string ocredString)
        {
            string ruledOutString = OcrHelper.SearchString(ocredString, NewDateRequireList, null, true)?.OcredObj?.Value;
            return ruledOutString == null;
        }

        /// <summary>
        /// レシート解析用の解析メソッド
        /// </summary>
        /// <param name="ocredData"></param>
        /// <param name="ocredString"></param>
        /// <returns></returns>
        public ReceiptOcrAnalyzedData[] AnalyzeMethod(ChrInfoList ocredData, string ocredString)
        {
            // Run-wide choice: true keeps the oldest valid date, false keeps the newest.
            bool bUseMostOldTime = IsNeedUseOldDate(ocredString);

            CFoundObject foundObj = null;

            // Oldest mode starts at now so any in-range date can undercut it; newest mode starts
            // at the first day of 2000, the same exclusive floor the validators use.
            DateTime? mostOldTime = new DateTime? (new DateTime(2000, 01, 01));
            if (bUseMostOldTime)
                mostOldTime = DateTime.Now;

            if (bUseMostOldTime)
            {
                // First pass, oldest mode only, with shapes that must be followed by a time;
                // foundObj is overwritten on every acceptance, so it ends as the oldest date
                // accepted.
                OcrHelper.SearchString(ocredString, SearchDateListPlusTime, null, true, 0,
                    (ref CFoundObject canInfo) =>
                    {
                        if (DateValidatePlusTime(ref canInfo, ref mostOldTime, bUseMostOldTime))
                        {
                            foundObj = canInfo;
                        }
                        return false;
                    });
                if (foundObj != null)
                {
                    // End moves back five characters, the width of an hh:mm time, because this
                    // pass matched past the date into the time.
                    foundObj.OcredObj.End -= 5;
                }
            }

            // Date-only pass, run in newest mode or when the first pass found nothing; the bound
            // is reset to its starting value first.
            if (foundObj == null)
            {
                mostOldTime = new DateTime?(new DateTime(2000, 01, 01));
                if (bUseMostOldTime)
                    mostOldTime = DateTime.Now;

                OcrHelper.SearchString(ocredString, SearchDateList, null, true, 0,
                    (ref CFoundObject canInfo) =>
                    {
                        if (DateValidate(ref canInfo, ref mostOldTime, bUseMostOldTime))
                        {
                            foundObj = canInfo;
                        }
                        return false;
                    });
            }

            // Stays null when neither pass accepted a date, so callers get null rather than an
            // empty array.
            ReceiptOcrAnalyzedData[] result = null;

            if (foundObj != null)
            {
                OcredObject dstObj = foundObj.OcredObj;
                ocredData.UpdateOcredObjectRect(dstObj);

                // change reliability by caractor confidence
                ocredData.UpdateReliabilityByCaractorConfidence(ref dstObj);

                // Exactly two slashes, as in 05/16/2016, adds one point; the value here is already
                // normalized.
                if (dstObj.Value.Count((c) => c == '/') == 2)
                {
                    dstObj.AdjustReliability(1, "Include two slashes.");
                }

                // analyze result
                DateTime? analyzedDateTime = ParseDateTime(dstObj.Value);
                // Reliability drops by the distance from the current year, e.g. a date three years
                // back costs 3; if parsing now fails, the result is still returned with a null
                // date.
                if (analyzedDateTime.HasValue)
                {
                    int year = DateTime.Now.Year - analyzedDateTime.Value.Year;
                    dstObj.AdjustReliability(-year, "Adjust year span");
                }
                result = new[]
                    {
                        new ReceiptOcrAnalyzedData(
                            Label,
                            new DateOcredObject(dstObj, analyzedDateTime)
                            )
                    };
            }

            return result;
        }

        /// <summary>
        /// OCRした日時文字列を、DateTimeに変換可能なBD時文字列に置換する。
        /// </summary>
        /// <param name="dateString"></param>
        /// <returns></returns>
        protected virtual string NormalizeReplaceDateTime(string dateString)
        {
            // Null or empty input comes back unchanged. Otherwise steps run in a fixed order:
            // separators are unified, time and weekday are cut out, stray punctuation becomes
            // commas or is dropped, digit runs get separators, then letters map to digits and
            // months are restored.
            if (!string.IsNullOrEmpty(dateString))
            {
                bool bSetReadedTimeFlag = false;

                Regex regReplaceNRL = new Regex(PlusTimeNormalizeRegx);
                Regex regReplaceNRL_SixDigit = new Regex(PlusTimeSixDigitNormalizeRegx);

                // Whole-string numeric dates with dot or comma separators become slash dates, e.g.
                // 05.16.16 becomes 05/16/16; without this, the later dot removal would give 051616
                // and then 05,1616.
                if (OcrHelper.IsMatchExact(dateString, @"\d{4}[.,/]\d{2}[.,/]\d{2}")
                         || OcrHelper.IsMatchExact(dateString, @"\d{2}[.,/]\d{2}[.,/]\d{2}")
                         || OcrHelper.IsMatchExact(dateString, @"\d{2}[.,/]\d{2}[.,/]\d{4}")
                    || OcrHelper.IsMatchExact(dateString, @"\d{2}\.\d{2}\.\d{2} \d{2}\:\d{2}"))
                {
                    dateString = dateString.Replace(".", "/");
                    dateString = dateString.Replace(",", "/");

                }

                // A colon read in place of the second slash, e.g. 05/16:16 becomes 05/16/16,
                // before the colon rule below could turn it into a comma.
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d{2}\:\d{2}"))
                {
                    dateString = dateString.Replace(":", "/");
                }

                // When the first dot is at index 3, as after a three-letter month like "Jan.", the
                // time searches start at index 4, past the month and its dot.
                int offset = 0;
                // 5検出誤り回避
                if (dateString.IndexOf(".") == 3)
                {
                    offset = 4;
                }

                // The six-digit time is tried first, and if it is cut the hh:mm search is skipped;
                // string.Replace removes every identical occurrence of the matched text, and the
                // flag records that a time was read.
                Match plusTimeSixDigitMatch = regReplaceNRL_SixDigit.Match(dateString, offset);
                if (plusTimeSixDigitMatch.Success)
                {
                    dateString = dateString.Replace(plusTimeSixDigitMatch.Value, "");
                    bSetReadedTimeFlag = true;
                }
                else
                {
                    Match plusTimeMatch = regReplaceNRL.Match(dateString, offset);
                    if (plusTimeMatch.Success)
                    {
                        dateString = dateString.Replace(plusTimeMatch.Value, "");
                        bSetReadedTimeFlag = true;
                    }
                }

                // A weekday and the spaces before it are removed, e.g. "05/16/16 Mon" becomes
                // "05/16/16".
                Regex regReplaceWeek = new Regex(PlusTimeWeekRegx);
                Match plusWeekMatch = regReplaceWeek.Match(dateString);

                if (plusWeekMatch.Success)
                {
                    dateString = dateString.Replace(plusWeekMatch.Value, "");
                }

                // An apostrophe before a short year becomes a comma, e.g. May 16'16 becomes May
                // 16,16.
                if (dateString.IndexOf("'") != -1)
                {
                    dateString = dateString.Replace("'", ",");
                }

                // timeが解析できなかったテキストなので,
                // 16:09→2016/05/16 09って感じで誤検出するから、ここで対策
                if (!bSetReadedTimeFlag && dateString.IndexOf(":") != -1)
                {
                    dateString = dateString.Replace(":", ",");
                }

                // Semicolons become commas, matching the [':;] separators the shapes allow before
                // two-digit years.
                if (dateString.IndexOf(";") != -1)
                {
                    dateString = dateString.Replace(";", ",");
                }

                // All remaining dots are dropped, e.g. "Jan. 16, 2016" becomes "Jan 16, 2016".
                if (dateString.IndexOf(".") != -1)
                {
                    dateString = dateString.Replace(".", "");
                }

                // Six digits at the end get a comma before their last four, e.g. "May 162016"
                // becomes "May 16,2016".
                if (OcrHelper.IsMatchExact(dateString, @".*\d{6}"))
                {
                    dateString = dateString.Insert(dateString.Length - 4, ",");
                }
                // 0516/2016 becomes 05/16/2016.
                if (OcrHelper.IsMatchExact(dateString, @"\d{4}\/\d{4}"))
                {
                    dateString = dateString.Insert(2, "/");
                }
                // A year read as 21xx to 29xx has its second digit forced to 0, e.g. 05/16/2116
                // becomes 05/16/2016 (characters 0 to 6, then 0, then the last two).
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d{2}\/2[1-9][01][0-9]"))
                {
                    dateString = dateString.Substring(0, 7) + "0" + dateString.Substring(8, 2);
                }
                // Same adjustment for a one-digit day, e.g. 05/6/2116 becomes 05/6/2016.
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d\/2[1-9][01][0-9]"))
                {
                    dateString = dateString.Substring(0, 6) + "0" + dateString.Substring(7, 2);
                }
                // Three characters then five digits: the character at index 5 is replaced by a
                // slash, e.g. May16116 becomes May16/16.
                if (OcrHelper.IsMatchExact(dateString, @"\w{3}\d{5}"))
                {
                    dateString = dateString.Substring(0, 5) + "/" + dateString.Substring(6, 2);
                }
                // May1616 becomes May16/16; the length check keeps longer strings out.
                if (OcrHelper.IsMatchExact(dateString, @"\w{3}\d{4}") && dateString.Length == 7)
                {
                    dateString = dateString.Substring(0, 5) + "/" + dateString.Substring(5, 2);
                }
                // "May 1616" becomes "May 16/16".
                if (OcrHelper.IsMatchExact(dateString, @"\w{3}\s\d{4}") && dateString.Length == 8)
                {
                    dateString = dateString.Substring(0, 6) + "/" + dateString.Substring(6, 2);
                }
                // "May 616" becomes "May 6/16".
                if (OcrHelper.IsMatchExact(dateString, @"\w{3}\s\d{3}"))
                {
                    dateString = dateString.Substring(0, 5) + "/" + dateString.Substring(5, 2);
                }
                if (dateString.IndexOf("\t") != -1)
                {
                    dateString = dateString.Replace("\t", "");
                }

                // Letter-to-digit mapping runs only after the digit-pattern checks above have seen
                // the raw characters, and month restoring must follow it.
                dateString = NormalizeDateNumber(dateString);
                dateString = NormalizeMonthString(dateString);
            }

            return dateString;
        }

        // An O is misrecognized fairly often,
        // so fix up the day numbers.
        protected static string ReplaceFailedDetection(string dateString)
        {
            // For each day 01 to 30, the two-digit form is restored from variants with O or C for
            // 0 and l for 1, e.g. O5, C5 and l2 become 05, 05 and 12; for 1 to 9, B5 and 85 also
            // become 05. Replacements apply anywhere in the string, not only to the day.
            for (int dayNo = 1; dayNo < 31; dayNo++)
            {
                string day = dayNo.ToString("D2", System.Globalization.CultureInfo.InvariantCulture);
                string failed = day.Replace("0", "O");
                dateString = dateString.Replace(failed, day);

                string failed2 = day.Replace("1", "l");
                dateString = dateString.Replace(failed2, day);

                string failed3 = day.Replace("0", "C");
                dateString = dateString.Replace(failed3, day);

                if (dayNo < 10)
                {
                    string failed4 = "B" + dayNo.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    dateString = dateString.Replace(failed4, day);

                    string failed5 = "8" + dayNo.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    dateString = dateString.Replace(failed5, day);
                }
            }

            return dateString;
        }

        /// <summary>
        /// StringをDateTimeにConvertする。
        /// StringをDateTimeにConvertする、単体テスト確認用。
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        protected virtual DateTime? ParseDateTime(string date)
        {
            try
            {
                DateTime result;

                // Cultures are tried in a fixed order: month-first en-US, then fr-CA, then
                // day-first fr-FR. A result that is after today is rejected so the next culture
                // can try. For example, "13/05/2016" fails as en-US and is read as 13 May by
                // fr-FR.
                if (DateTime.TryParse(date, new CultureInfo("en-US"), DateTimeStyles.AssumeLocal, out result))
                {
                    // The cut-off is midnight at the end of today, so any time today passes here;
                    // the validators then apply their own before-now check.
                    if (result < DateTime.Today.AddDays(1))
                    {
                        return result;
                    }
                }

                if (DateTime.TryParse(date, new CultureInfo("fr-CA"), DateTimeStyles.AssumeLocal, out result))
                {
                    if (result < DateTime.Today.AddDays(1))
                    {
                        return result;
                    }
                }

                if (DateTime.TryParse(date, new CultureInfo("fr-FR"), DateTimeStyles.AssumeLocal, out result))
                {
                    if (result < DateTime.Today.AddDays(1))
                    {
                        return result;
                    }
                }
            }
            catch (ArgumentNullException)
            {
            }
            catch (FormatException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch
            {
            }

            // Null means no culture gave a date on or before today, or parsing threw.
            return null;
        }
        #endregion
    }
}
