/*
 * Extends the base English date analyzer with extra regex building blocks and patterns for
 * receipts where OCR often swaps letters and digits, then rewrites a matched date string into a
 * separator-delimited form. The pieces strMonth, strWeek, NumberDay and Number4Year are spliced
 * into StrDateList, and every added entry is prefixed with strDateIgnore. NormalizeReplaceDateTime
 * strips a time and weekday, maps stray separators to commas or slashes, and repairs a series of
 * fixed-width layouts. It finishes with the base number normalization and then
 * NormalizeMonthString. The repairs run in a fixed sequence, so one rewrite can feed the next
 * check.
 */
using Mivolix.OCR.Receipt.EN;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mivolix.OCR.Receipt.ENCA
{
    public class ReceiptOcrENCADateAnalyzer : ReceiptOcrENDateAnalyzer
    {
        /// <summary>
        /// Negative lookbehind placed before every added pattern, so a date directly preceded by
        /// one of these words is not matched.
        /// </summary>
        protected override string strDateIgnore
        {
            get
            {
                return "(?<!Before |Until |Since |VERIFIED |begins |ends |Open Time : |EXPIRES |aissance: )";
            }
        }

        /// <summary>
        /// Abbreviated or full month names that also accept common OCR confusions, such as 1 for l,
        /// 0 for O, 8 for B and 5 for S.
        /// </summary>
        protected override string strMonth
        {
            get
            {
                return "(Ja[n1]|F[ae][B|8]|(h|M|(li))[Aa][Rrf]|Ap[r|t]|May|J[u0]n|Ju[l1]|A(u|ti)[gG]|[S5]ep|[O0]ct|N[O0]v|[D0]e[c0]|January|Fe[B|8]ruary|March|Apri[l1]|May|June|Ju[l1]y|August|[S5]eptem[B|8]er|[O0]cto[B|8]er|N[O0]vem[B|8]er|Dece[nm][B|8]er)";  
            }
        }

        /// <summary>
        /// Weekday names, used by the yyyy-MM-ddWeek pattern, where the weekday follows the day
        /// with no gap.
        /// </summary>
        protected override string strWeek
        {
            get
            {
                return "(Sun|M[O0]n|Tue|Wed|Thu|F[rR][iI]|Sat|Sunday|M[O0]nday|Tuesday|Wednesday|Thursday|Friday|Saturday)";
            }
        }

        /// <summary>
        /// Day of month with misread characters allowed: l, z or Z as the tens digit and O, B, l, c
        /// or E as the units, so "3l" matches like 31 and "2O" like 20. A single digit with an
        /// optional leading zero, or digit-dot-digit, is also accepted.
        /// </summary>
        protected override string NumberDay
        {
            get
            {
                return "([0-9]\\.[1-9]|3[01Ol]|[12lzZ][0-9OBlcE]|[O0]?[1-9BE])"; // add letter l/z/Z for day 1st digit
            }
        }

        protected override string Number4Year
        {
            get
            {
                // Year starting 19 (or l9), or 2 followed by a digit, whitespace, O, C or 1, with
                // O, B, l and C accepted in the last two places; "2O14" and "2 14" both match.
                return "(([1l]9|2[\\s\\dOC1])([0-9|O|B|l|C]{2}))";
            }
        }

        protected override string NormalizeMonthString(string dateString)
        {
            // Base month normalization runs first. The string is then lower-cased before each of
            // the two misread-spelling replacements.
            dateString = base.NormalizeMonthString(dateString);

            // hack mistake "11ar -> Mar"
            dateString = dateString.ToLowerInvariant().Replace("11ar", "Mar");
            dateString = dateString.ToLowerInvariant().Replace("decen8er", "December");

            return dateString;
        }

        protected override string[] StrDateList
        {
            get
            {
                // Base patterns come first and these are appended after them. In each entry (
                // ?){4} allows up to four spaces around a separator, and classes such as [1/,]
                // accept a 1 read in place of a slash.
                return base.StrDateList.Concat(new string[] { 
                    // Main Date Pattern

                    //    MM     ////
                    strDateIgnore + @"\b" + NumberMonth + @"( ?){4}\/( ?){4}" + NumberDay + @"( ?){4}\/( ?){4}" + Number4Year,

                    //     DD    ////
                    strDateIgnore + @"\b" + NumberDay + @"( ?){4}\/( ?){4}" + NumberMonth + @"( ?){4}\/( ?){4}" + Number4Year,

                    strDateIgnore + @"\b" + NumberMonth + @"( ?){4}[1/,]( ?){4}" + NumberDay + @"( ?){4}[1/,]( ?){4}" + Number2Year,

                    // $gMonthDay  MMM dd , yyyy
                    strDateIgnore + @"\b" + strMonth + @"( ?){4}" + NumberDay + @"( ?){4}[\,\/]( ?){4}" + Number4Year,

                    // $g4YMD  yyyy / MM / dd
                    strDateIgnore + @"\b" + Number4Year + @"( ?){4}[1/.,]?( ?){4}" + NumberMonth + @"( ?){4}[1/.,]( ?){4}" + NumberDay,

                    // MMM dd.yyyy  (pattern@2)
                    strDateIgnore + @"\b" + strMonth + @"( ?){4}[\.]( ?){4}" + NumberDay + @"( ?){4}[,:;]( ?){4}" + Number4Year,  //  use [,:;] dot for : and ,

                    strDateIgnore + @"\b" + NumberDay + @"( ?){4}\/( ?){4}" + NumberMonth + @"( ?){4}\/( ?){4}" + Number2Year,

                    // dd/MM/yy support in CA (pattern@3)
                    strDateIgnore + @"\b" + NumberMonth + @"( ?){4}\,( ?){4}" + NumberDay + @"( ?){4},( ?){4}" + Number2Year,

                    // MMM dd.yy  (pattern@4)
                    strDateIgnore + @"\b" + strMonth + @"( ?){4}\.( ?){4}" + NumberDay + @"( ?){4}[1':;]( ?){4}" + Number2Year,  // use [1':;] symbol for ,

                     // yyyy-MM-ddWeek (pattern@5)
                    strDateIgnore + @"\b" + Number4Year + @"( ?){4}-( ?){4}" + NumberMonth + @"( ?){4}-( ?){4}" + NumberDay + strWeek,

                    // MM/dd/yy (pattern@6)
                    strDateIgnore + @"\b" + NumberDay + @"( ?){4} ( ?){4}" + NumberMonth + @"( ?){4}\/( ?){4}" + Number2Year,

                    // dd MMM, yyyy (pattern@7)
                    strDateIgnore + @"\b" + NumberDay + @"( ?){4}" + strMonth + @"( ?){4}\,( ?){4}" + Number4Year,

                    // yyyy-MM-dd (pattern@8)
                    strDateIgnore + @"\b" + Number4Year + @"( ?){4}\-( ?){4}" + NumberMonth + @"( ?){4}\-( ?){4}" + NumberDay,

                    strDateIgnore + @"\bDATE\/TIME:" + Number2Year + NumberMonth + NumberDay + @"\d{6}"
                }).ToArray(); ;
            }
        }


        //
        //  Replaceing target string to normalize date
        //
        protected override string NormalizeReplaceDateTime(string dateString)
        {
            // Null or empty input is returned unchanged, with no rewriting.
            if (!string.IsNullOrEmpty(dateString))
            {
                bool IsFoundSixDate = false;
                Regex regxPlusTime = new Regex(PlusTimeNormalizeRegx);
                Regex regxPlusTimeSixDigit = new Regex(PlusTimeSixDigitNormalizeRegx);

                // A dotted "2014.04.12" becomes "2014/04/12" before the dot-based checks below can
                // see it.
                if (OcrHelper.IsMatchExact(dateString, "\\d{4}\\.\\d{2}\\.\\d{2}"))
                {
                    dateString = dateString.Replace(".", "/");
                }


                // exeptional case "008.07.06"
                int correct_startindex = 0;
                // When the first dot is at index 3, as in "008.07.06", the time searches start
                // just past it, so text before that dot is never removed as a time.
                int dotIndex = dateString.IndexOf(".");
                if (3 == dotIndex)
                {
                    correct_startindex = dotIndex + 1;
                }

                // The six-digit time form is tried first and the plain form only if it fails, so
                // only one of them is removed. Either removal sets IsFoundSixDate.
                Match regxstrSixDigit = regxPlusTimeSixDigit.Match(dateString, correct_startindex);
                if (regxstrSixDigit.Success)
                {
                    dateString = dateString.Replace(regxstrSixDigit.Value, "");
                    IsFoundSixDate = true;
                }
                else
                {
                    Match regxstr = regxPlusTime.Match(dateString, correct_startindex);
                    if (regxstr.Success)
                    {
                        dateString = dateString.Replace(regxstr.Value, "");
                        IsFoundSixDate = true;
                    }
                }


                // Weekday text matched by PlusTimeWeekRegx is removed, for example a weekday
                // suffix after the day.
                Regex regxPlusTimeWeek = new Regex(PlusTimeWeekRegx);
                Match regxtrWeek = regxPlusTimeWeek.Match(dateString);
                if (regxtrWeek.Success)
                {
                    dateString = dateString.Replace(regxtrWeek.Value, "");
                }

                // Apostrophes and semicolons become commas, the same characters the MMM dd.yy
                // pattern accepts as a separator.
                if (dateString.IndexOf("'") != -1)
                {
                    dateString = dateString.Replace("'", ",");
                }

                // Colons become commas only when no time was stripped; after a time was removed,
                // any remaining colons are left as they are.
                if (!IsFoundSixDate)
                {
                    if (dateString.IndexOf(":") != -1)
                    {
                        dateString = dateString.Replace(":", ",");
                    }
                }

                if (dateString.IndexOf(";") != -1)
                {
                    dateString = dateString.Replace(";", ",");
                }

                // correct score mistake
                if (OcrHelper.IsMatchExact(dateString, "\\w\\.\\d"))
                {
                    dateString = dateString.Replace(".", "");
                }


                // "DATE/TIME," is ten characters, so the next six digits are read as yy, MM and
                // dd: "DATE/TIME,150412093000" becomes "15/04/12". The comma here comes from the
                // colon step above.
                if (OcrHelper.IsMatchExact(dateString, @"DATE\/TIME\,\d{12}"))
                {
                    dateString = dateString.Substring(10, 2) + "/" + dateString.Substring(12, 2) + "/" + dateString.Substring(14, 2);
                }

                // A comma is inserted four characters from the end, which splits the last four
                // digits off: "Jan 121014" becomes "Jan 12,1014".
                if (OcrHelper.IsMatchExact(dateString, @"\w{3}.*\d{6}"))  // "Jan 121014"
                {
                    dateString = dateString.Insert(dateString.Length - 4, ",");   // inser ','
                }

                // "0412/2014" becomes "04/12/2014".
                if (OcrHelper.IsMatchExact(dateString, @"\d{4}/20\d{2}"))  // "0412/2014"
                {
                    dateString = dateString.Insert(2, "/");   // inser '/'
                }

                // The year's second digit is forced to 0, and nothing after index 9 is kept:
                // "12/31/2512" becomes "12/31/2012".
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d{2}\/2[1-9][01][0-9]"))   // "12/31/2012"
                {
                    dateString = dateString.Substring(0, 7) + "0" + dateString.Substring(8, 2);
                }

                // Same repair for a one-digit middle part: "12/9/2512" becomes "12/9/2012".
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d\/2[1-9][01][0-9]"))   // "12/9/2012"
                {
                    dateString = dateString.Substring(0, 6) + "0" + dateString.Substring(7, 2);
                }

                // The character at index 5 is dropped and a slash inserted: "Jul27114" becomes
                // "Jul27/14".
                if (OcrHelper.IsMatchExact(dateString, @"[A-z]{3}\d{5}"))   // "Jul2714" to "Jul/27/14"
                {
                    dateString = dateString.Substring(0, 5) + "/" + dateString.Substring(6, 2);
                }

                // "Jul2714" becomes "Jul27/14"; the month and day stay joined.
                if (OcrHelper.IsMatchExact(dateString, @"^[A-z]{3}\d{4}"))   // "Jul2714" to "Jul/27/14"
                {
                    dateString = dateString.Substring(0, 5) + "/" + dateString.Substring(5, 2);
                }

                // Tabs are removed.
                if (dateString.IndexOf("\t") != -1)
                {
                    dateString = dateString.Replace("\t", "");
                }

                // "04,04/14" becomes "04/04/14"; the next check turns "04,04,14" into the same
                // form.
                if (OcrHelper.IsMatchExact(dateString, @"\d{2},\d{2}/\d{2}"))   // "04,04/14"
                {
                    dateString = dateString.Replace(",", "/");
                }

                if (OcrHelper.IsMatchExact(dateString, @"\d{2},\d{2},\d{2}"))   // "04,04,14"
                {
                    dateString = dateString.Replace(",", "/");
                }

                // "2015104,23" becomes "2015/04/23". The digit at index 4 and the comma are
                // dropped as misread separators.
                if (OcrHelper.IsMatchExact(dateString, @"\d{7},\d{2}"))   // "2015/040,23"
                {
                    dateString = dateString.Substring(0, 4) + "/" + dateString.Substring(5, 2) + "/" + dateString.Substring(8, 2);
                }
                // "2013/01102" becomes "2013/01/02".
                if (OcrHelper.IsMatchExact(dateString, @"20\d{2}/\d{2}1\d{2}"))   // 01/012013
                {
                    dateString = dateString.Substring(0, 7) + "/" + dateString.Substring(8, 2);
                }

                // "04105114" becomes "04/05/14".
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}1\d{2}1\d{2}"))   // 010201
                {
                    dateString = dateString.Substring(0, 2) + "/" + dateString.Substring(3, 2) + "/" + dateString.Substring(6, 2);
                }

                // "201702/14" becomes "2017/02/14".
                if (OcrHelper.IsMatchExact(dateString, @"20\d{4}\/[\w\d]{2}"))   // 20170201/14
                {
                    dateString = dateString.Substring(0, 4) + "/" + dateString.Substring(4, 2) + "/" + dateString.Substring(7, 2);
                }

                // "0404116" becomes "04/04/16", dropping the digit at index 4.
                if (OcrHelper.IsMatchExact(dateString, @"[01]\d{3}1\d{2}"))   // 04041604
                {
                    dateString = dateString.Substring(0, 2) + "/" + dateString.Substring(2, 2) + "/" + dateString.Substring(5, 2);
                }

                // Whitespace becomes 0 first: "2 14102/06" becomes "2014102/06" and then
                // "2014/02/06".
                if (OcrHelper.IsMatchExact(dateString, @"2\s[01][0-9]1[01][1-9]\/\d{2}"))   // 2 013 1 0/06
                {
                    dateString = System.Text.RegularExpressions.Regex.Replace(dateString, @"\s", "0");
                    dateString = dateString.Substring(0, 4) + "/" + dateString.Substring(5, 2) + "/" + dateString.Substring(8, 2);
                }

                // "2017101/10" becomes "2017/01/10".
                if (OcrHelper.IsMatchExact(dateString, @"20\d{2}1\d{2}\/\d{2}"))   // 0017101/10
                {
                    dateString = dateString.Substring(0, 4) + "/" + dateString.Substring(5, 5);
                }

                // "03/08116" becomes "03/08/16".
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d{2}1\d{2}"))   // 03/081/16
                {
                    dateString = dateString.Substring(0, 2) + "/" + dateString.Substring(3, 2) + "/" + dateString.Substring(6, 2);
                }

                // is matched JAN \d{4}  to JAN 0\d/\d{2} 
                if (OcrHelper.IsMatchExact(dateString, @"((JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC))\s\d{4}"))
                {
                    // "JAN 1214" becomes "JAN12/14": the space is dropped and the four digits are
                    // split into two pairs.
                    dateString = dateString.Substring(0, 3) + dateString.Substring(4, 2) + "/" + dateString.Substring(6, 2);
                }

                // Digit normalization from the base class runs before NormalizeMonthString, which
                // also lower-cases the result.
                dateString = base.NormalizeDateNumber(dateString);
                dateString = NormalizeMonthString(dateString);
            }

            return dateString;
        }

    }
}
