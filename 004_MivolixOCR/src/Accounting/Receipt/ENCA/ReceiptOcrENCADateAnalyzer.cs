/*
 * Normalizes OCR-read receipt date text for this locale by adding date patterns and look-alike
 * character classes on top of the English date analyzer. StrDateList builds its extra patterns
 * from strDateIgnore, strMonth, NumberDay, Number4Year and strWeek and appends them to the base
 * list. NormalizeReplaceDateTime removes any time and weekday it finds and turns stray marks into
 * commas. It then runs a fixed chain of rewrites that repair separators misread as digits, and
 * finally passes the text to the base NormalizeDateNumber and to NormalizeMonthString.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mivolix.OCR.Accounting.Receipt.ENCA
{
    public class ReceiptOcrENCADateAnalyzer : EN.ReceiptOcrENDateAnalyzer
    {
        protected override string NormalizeMonthString(string dateString)
        {
            // Both replacements lower-case the whole string first, so the "Mar" inserted here is
            // lower-cased again by the next step, and only an inserted "December" keeps its
            // capitals.
            var ret = base.NormalizeMonthString(dateString);
            ret = ret.ToLowerInvariant().Replace("11ar", "Mar");
            ret = ret.ToLowerInvariant().Replace("decen8er", "December");
            return ret;
        }

        protected override string[] StrDateList
        {
            get
            {
                // The base patterns come first and these are appended after them. Every entry
                // starts with strDateIgnore and a word boundary, and each "( ?){4}" allows up to
                // four spaces around a part. Separator classes such as "[1/,]" accept a "1" where
                // a slash was misread. The last entry matches "DATE/TIME:" followed directly by a
                // two-digit year, month, day and six more digits.
                return base.StrDateList.Concat(new string[] {
                     strDateIgnore+@"\b"
                     +NumberMonth + "( ?){4}"+@"\/( ?){4}"+NumberDay+"( ?){4}"+@"\/( ?){4}"+Number4Year
                    ,strDateIgnore+@"\b"
                     +NumberDay + "( ?){4}"+@"\/( ?){4}"+NumberMonth+"( ?){4}"+@"\/( ?){4}"+Number4Year
                    ,strDateIgnore+@"\b"
                     +NumberMonth + "( ?){4}"+@"[1/,]( ?){4}"+NumberDay+"( ?){4}"+@"[1/,]( ?){4}"+Number2Year
                    ,strDateIgnore+@"\b"
                    +strMonth + "( ?){4}"+NumberDay+"( ?){4}"+@"[\,\/]( ?){4}"+Number4Year
                    ,strDateIgnore+@"\b"
                     +Number4Year + "( ?){4}"+@"[1/.,]?( ?){4}"+NumberMonth+"( ?){4}"+@"[1/.,]( ?){4}"+NumberDay
                    ,strDateIgnore+@"\b"
                    +strMonth + "( ?){4}"+@"[\.]( ?){4}"+NumberDay+"( ?){4}"+@"[,:;]( ?){4}"+Number4Year
                    ,strDateIgnore+@"\b"
                    +NumberDay+"( ?){4}"+@"\/( ?){4}"+NumberMonth+"( ?){4}"+@"\/( ?){4}"+Number2Year
                    ,strDateIgnore+@"\b"
                    +NumberMonth+"( ?){4}"+@"\,( ?){4}"+NumberDay+"( ?){4}"+@",( ?){4}"+Number2Year
                     ,strDateIgnore+@"\b"
                     +strMonth+"( ?){4}"+@"\.( ?){4}"+NumberDay
                     +"( ?){4}"+@"[1':;]( ?){4}"+Number2Year
                    ,strDateIgnore+@"\b"
                    +Number4Year+"( ?){4}"+@"-( ?){4}"+NumberMonth+"( ?){4}"+@"-( ?){4}"+NumberDay+strWeek
                    ,strDateIgnore+@"\b"
                     +NumberDay + "( ?){4} "
                     +"( ?){4}"+NumberMonth + "( ?){4}"+@"\/( ?){4}"+Number2Year
                     ,strDateIgnore+@"\b"
                     +NumberDay + "( ?){4}"+
                    strMonth+"( ?){4}"+@"\,( ?){4}"+Number4Year
                    ,strDateIgnore+@"\b"
                    +Number4Year+"( ?){4}"+@"\-( ?){4}"+NumberMonth+"( ?){4}"+@"\-( ?){4}"+NumberDay
                    ,strDateIgnore+@"\b"
                    + "DATE"
                    +@"\/"
                    +"TIME:"+Number2Year+NumberMonth+NumberDay
                    +@"\d{6}"
                }).ToArray();
            }
        }

        #region Constructors
        public ReceiptOcrENCADateAnalyzer() : base()
        {
        }
        #endregion
        /// <summary>
        /// This negative lookbehind is prefixed to every added pattern, so a date that directly
        /// follows a phrase such as "EXPIRES " is not matched.
        /// </summary>
        protected override string strDateIgnore
        {
            get
            {
                return @"(?<!Before |Until |Since |VERIFIED |begins |ends |Open Time : |EXPIRES |aissance: )";
            }
        }
        /// <summary>
        /// 月の定義
        /// 2月をFebruaryのIがEに誤認識するパターンを追加
        /// </summary>
        protected override string strMonth
        {
            get
            {
                // Abbreviations and full names accept look-alike characters, so "0ct" and "5ep"
                // also match. Alternatives are tried left to right, so "Jan" is tried before
                // "January".
                return @"(Ja[n1]|F[ae][B|8]|(h|M|(li))[Aa][Rrf]|Ap[r|t]|May|J[u0]n|Ju[l1]|A(u|ti)[gG]|[S5]ep|[O0]ct|N[O0]v|[D0]e[c0]|January|Fe[B|8]ruary|March|Apri[l1]|May|June|Ju[l1]y|August|[S5]eptem[B|8]er|[O0]cto[B|8]er|N[O0]vem[B|8]er|Dece[nm][B|8]er)";
            }
        }

        /// <summary>
        /// 週の定義
        /// </summary>
        protected override string strWeek
        {
            get
            {
                // "M[O0]n" also accepts a zero for the O. Short names come before the full names.
                return @"(Sun|M[O0]n|Tue|Wed|Thu|F[rR][iI]|Sat|Sunday|M[O0]nday|Tuesday|Wednesday|Thursday|Friday|Saturday)";
            }
        }

        /// <summary>
        /// 日の定義
        /// </summary>
        protected override string NumberDay
        {
            get
            {
                // Accepts days 1 to 31 and their OCR look-alikes. "3[01Ol]" covers 30 and 31, and
                // "[12lzZ][0-9OBlcE]" covers 10 to 29 with letters read for digits. "[O0]?[1-9BE]"
                // covers 1 to 9 with an optional leading zero, and "[0-9]\.[1-9]" allows a dot
                // inside the day.
                return @"([0-9]\.[1-9]|3[01Ol]|[12lzZ][0-9OBlcE]|[O0]?[1-9BE])";
            }
        }

        /// <summary>
        /// 4桁の年の定義
        /// </summary>
        protected override string Number4Year
        {
            get
            {
                // A year starts with "19" or "l9", or with "2" followed by a digit, whitespace,
                // "O", "C" or "1". Two digit-like characters follow, so "2O2l" and "2 21" are both
                // accepted.
                return @"(([1l]9|2[\s\dOC1])([0-9|O|B|l|C]{2}))";
            }
        }

        #region Methods

        /// <summary>
        /// 日付文字列の正規化(日時の置換)
        /// </summary>
        /// <param name="dateString">日付文字列</param>
        /// <returns>日付文字列</returns>
        override protected string NormalizeReplaceDateTime(string dateString)
        {
            // Null or empty input is returned unchanged. Otherwise each step below works on the
            // output of the one before, so reordering the steps changes the results.
            if (!string.IsNullOrEmpty(dateString))
            {
                var isTimeON = false;
                var timeSixDigitNormalizeRegx = new Regex(PlusTimeSixDigitNormalizeRegx);
                var timeNormalizeRegx = new Regex(PlusTimeNormalizeRegx);
                // "2021.05.14" becomes "2021/05/14" here, before the later dot removal could merge
                // it into "20210514".
                if (OcrHelper.IsMatchExact(dateString, @"\d{4}\.\d{2}\.\d{2}"))
                {
                    dateString = dateString.Replace(".", "/");
                }
                var StrAfterStartIndex = 0;
                // When the first dot is at index 3, as in "Mar.14 2021 12:30", the time searches
                // start at index 4. Replace still removes the matched time text wherever it
                // occurs.
                if (dateString.IndexOf(".") == 3)
                {
                    StrAfterStartIndex = 4;
                }

                // The six-digit time pattern is tried first and the general one only if it fails.
                // isTimeON records that a time was removed, so colons are then kept.
                var timeSixDigitNormalize = timeSixDigitNormalizeRegx.Match(dateString, StrAfterStartIndex);
                if (timeSixDigitNormalize.Success)
                {
                    dateString = dateString.Replace(timeSixDigitNormalize.Value,"");
                    isTimeON = true;
                }
                else
                {
                    var timeNormalize = timeNormalizeRegx.Match(dateString, StrAfterStartIndex);
                    if (timeNormalize.Success)
                    {
                        dateString = dateString.Replace(timeNormalize.Value, "");
                        isTimeON = true;
                    }
                }
                var timeWeek = new Regex(PlusTimeWeekRegx);
                var timeWeekResult = timeWeek.Match(dateString);
                if (timeWeekResult.Success)
                {
                    dateString = dateString.Replace(timeWeekResult.Value, "");
                }


                // Apostrophes, semicolons and, when no time was removed, colons all become commas,
                // so "MAR 14'21" becomes "MAR 14,21".
                if (dateString.IndexOf("'") != -1)
                {
                    dateString = dateString.Replace("'", ",");
                }

                //5:43s
                if (!isTimeON && (dateString.IndexOf(":") != -1))
                {
                    dateString = dateString.Replace(":", ",");
                }

                if (dateString.IndexOf(";") != -1)
                {
                    dateString = dateString.Replace(";", ",");
                }

                // When a dot sits between a word character and a digit, every dot is removed, so
                // "Mar.14" becomes "Mar14".
                if (OcrHelper.IsMatchExact(dateString, @"\w\.\d"))
                {
                    dateString = dateString.Replace(".", "");
                }
                // The colon has already become a comma above. Characters 10 to 15 give "yy/mm/dd",
                // so "DATE/TIME,210514093000" becomes "21/05/14".
                if (OcrHelper.IsMatchExact(dateString, @"DATE\/TIME\,\d{12}"))
                {
                    dateString = dateString.Substring(10,2)
                        +"/"+dateString.Substring(12,2)
                        + "/" + dateString.Substring(14, 2);
                }
                // A comma goes before the last four characters, so "MAR052021" becomes
                // "MAR05,2021".
                if (OcrHelper.IsMatchExact(dateString, @"\w{3}.*\d{6}"))
                {
                    dateString = dateString.Insert(dateString.Length- 4 ,",");
                }
                if (OcrHelper.IsMatchExact(dateString, @"\d{4}/20\d{2}"))
                {
                    dateString = dateString.Insert(2, "/");
                }
                // The second year digit becomes zero, so "05/14/2121" becomes "05/14/2021". The
                // next rule does the same for a one-digit middle part, turning "05/4/2121" into
                // "05/4/2021".
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d{2}\/2[1-9][01][0-9]"))
                {
                    dateString = dateString.Substring(0, 7) + "0" + dateString.Substring(8, 2);
                }
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d\/2[1-9][01][0-9]"))
                {
                    dateString = dateString.Substring(0, 6) + "0" +
                                 dateString.Substring(7, 2);
                }
                // The character at index 5 is dropped as a misread slash, so "MAR14121" becomes
                // "MAR14/21". The next rule inserts a slash without dropping anything, so
                // "MAR1421" also becomes "MAR14/21".
                if (OcrHelper.IsMatchExact(dateString, @"[A-z]{3}\d{5}"))
                {
                    dateString = dateString.Substring(0, 5) + "/" +
                                 dateString.Substring(6, 2);
                }
                if (OcrHelper.IsMatchExact(dateString, @"^[A-z]{3}\d{4}"))
                {
                    dateString = dateString.Substring(0, 5) + "/" +
                                 dateString.Substring(5, 2);
                }
                if (dateString.IndexOf("\t") != -1)
                {
                    dateString = dateString.Replace("\t", "");
                }
                // "05,14/21" and "05,14,21" both become "05/14/21".
                if (OcrHelper.IsMatchExact(dateString, @"\d{2},\d{2}/\d{2}"))
                {
                    dateString = dateString.Replace(",", "/");
                }
                if (OcrHelper.IsMatchExact(dateString, @"\d{2},\d{2},\d{2}"))
                {
                    dateString = dateString.Replace(",", "/");
                }
                // Index 4 holds a misread slash and index 7 a comma, so "2021105,14" becomes
                // "2021/05/14".
                if (OcrHelper.IsMatchExact(dateString, @"\d{7},\d{2}"))
                {
                    dateString = dateString.Substring(0, 4) + "/" +dateString.Substring(5,2)+ "/" + dateString.Substring(8, 2);
                }
                // From here the digit 1 at fixed positions is dropped as a misread slash.
                // "2021/05114" becomes "2021/05/14", and "05114121" becomes "05/14/21".
                if (OcrHelper.IsMatchExact(dateString, @"20\d{2}/\d{2}1\d{2}"))
                {
                    dateString = dateString.Substring(0, 7) +"/" +dateString.Substring(8, 2);
                }
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}1\d{2}1\d{2}"))
                {
                    dateString = dateString.Substring(0, 2) + "/" + dateString.Substring(3, 2) + "/" + dateString.Substring(6, 2);
                }
                // The slash at index 6 is dropped and the digits are split, so "202105/14" becomes
                // "2021/05/14". In the next rule, "0514121" becomes "05/14/21".
                if (OcrHelper.IsMatchExact(dateString, @"20\d{4}\/[\w\d]{2}"))
                {
                    dateString = dateString.Substring(0, 4) + "/" + dateString.Substring(4, 2) + "/" + dateString.Substring(7, 2);
                }
                if (OcrHelper.IsMatchExact(dateString, @"[01]\d{3}1\d{2}"))
                {
                    dateString = dateString.Substring(0, 2) + "/" + dateString.Substring(2, 2) + "/" + dateString.Substring(5, 2);
                }
                // Whitespace is read as a zero before index 4 is dropped, so "2 19105/14" becomes
                // "2019105/14" and then "2019/05/14".
                if (OcrHelper.IsMatchExact(dateString, @"2\s[01][0-9]1[01][1-9]/\d{2}"))
                {
                    dateString = Regex.Replace(dateString, @"\s", "0");
                    dateString = dateString.Substring(0,4) + "/" + dateString.Substring(5, 2) +"/" + dateString.Substring(8, 2);
                }
                // "2021105/14" becomes "2021/05/14", and the following rule turns "05/14121" into
                // "05/14/21".
                if (OcrHelper.IsMatchExact(dateString, @"20\d{2}1\d{2}/\d{2}"))
                {
                    dateString = dateString.Substring(0,4) + "/"+ dateString.Substring(5,5);
                }
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d{2}1\d{2}"))
                {
                    dateString = dateString.Substring(0,2) + "/" + dateString.Substring(3, 2) + "/" + dateString.Substring(6, 2);
                }
                // The space is dropped and a slash inserted, so "MAR 1421" becomes "MAR14/21".
                if (OcrHelper.IsMatchExact(dateString, @"((JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC))\s\d{4}"))
                {
                    dateString = dateString.Substring(0, 3) + dateString.Substring(4, 2) + "/" + dateString.Substring(6, 2);
                }
                dateString = base.NormalizeDateNumber(dateString);
                dateString = NormalizeMonthString(dateString);

            }
            return dateString;
        } 
        #endregion
    }
}
