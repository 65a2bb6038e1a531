/*
 * Extends the ENCA date analyzer so French receipts can be read: the month pattern also accepts
 * French month names and OCR digit-for-letter misreads, and extra date layouts are appended to the
 * inherited pattern lists. NormalizeReplaceDateTime takes a matched date string and makes it
 * parseable in stages. First it strips any time or weekday text and turns stray separators into
 * commas. Then it repairs digit runs where OCR misread a slash as "1" or dropped one. Last it
 * calls NormalizeDateNumber and NormalizeMonthString, so French month words reach the caller as
 * English abbreviations.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Mivolix.OCR.Receipt.ENCA;

namespace Mivolix.OCR.Receipt.FR
{
     public class ReceiptOcrFRDateAnalyzer : ReceiptOcrENCADateAnalyzer
    {

        /// <summary>
        /// Alternation of English abbreviations and full names, with OCR confusions allowed (1 for
        /// l, 0 for O, 8 for B, 5 for S), followed by French month names in accented and unaccented
        /// spellings.
        /// </summary>
        protected override string strMonth
        {
            get
            {
                return "(Ja[n1]|F[ae][B|8]|(h|M|(li))[Aa][Rrf]|Ap[r|t]|May|J[u0]n|Ju[l1]|A(u|ti)[gG]|[S5]ep|[O0]ct|N[O0]v|Dec|January|Fe[B|8]ruary|March|Apri[l1]|May|June|Ju[l1]y|August|[S5]eptem[B|8]er|[O0]cto[B|8]er|N[O0]vem[B|8]er|Decem[B|8]er|janvier|f[ée]vrie[pr]|mars|avril|mai|juin|juillet|ao[uû]t|septembre|octobre|novembre|d[ée]cembre)";
            }
        }

        /// <summary>
        /// Appends one layout to the base list: a six-digit time, whitespace, then
        /// month/day/four-digit year. Each "( ?){4}" lets zero to four spaces sit around a slash.
        /// </summary>
        protected override string[] SearchDateListPlusTime
        {
            get
            {
                return base.SearchDateListPlusTime.Concat(new string[]{
                        strDateIgnore + plusTimeSixDigit + "\\s" + NumberMonth + "( ?){4}\\/( ?){4}" + NumberDay + "( ?){4}\\/( ?){4}" + Number4Year,
                }).ToArray();
            }
        }

        /// <summary>
        /// Runs the base normalization first, then maps French month words that OCR read with
        /// digits in place of letters (1 for i or l, 5 for s, 0 for o or d, 8 for b) to English
        /// abbreviations.
        /// </summary>
        protected override string NormalizeMonthString(string dateString)
        {
            dateString = base.NormalizeMonthString(dateString);
            // Each step lowercases the whole string before replacing, so "JANV1ER" still matches.
            // An abbreviation inserted by an earlier step is lowercased again by the next one: "12
            // JANV1ER" becomes "12 Jan", then "12 jan". Only the "Dec" from the last step keeps
            // its capital.
            dateString = dateString.ToLowerInvariant().Replace("janv1er", "Jan");
            dateString = dateString.ToLowerInvariant().Replace("févr1er", "Feb");
            dateString = dateString.ToLowerInvariant().Replace("fevr1er", "Feb");
            dateString = dateString.ToLowerInvariant().Replace("mar5", "Mar");
            dateString = dateString.ToLowerInvariant().Replace("avr11", "Apr");
            dateString = dateString.ToLowerInvariant().Replace("ma1", "May");
            dateString = dateString.ToLowerInvariant().Replace("ju1n", "Jun");
            dateString = dateString.ToLowerInvariant().Replace("ju111et", "Jul");
            // Both spellings of the French month are covered, with and without the circumflex.
            dateString = dateString.ToLowerInvariant().Replace("aout", "Aug");
            dateString = dateString.ToLowerInvariant().Replace("août", "Aug");
            dateString = dateString.ToLowerInvariant().Replace("5eptembre", "Sep");
            dateString = dateString.ToLowerInvariant().Replace("oct08re", "Oct");
            dateString = dateString.ToLowerInvariant().Replace("00t08re", "Oct");
            dateString = dateString.ToLowerInvariant().Replace("n0vem8re", "Nov");
            dateString = dateString.ToLowerInvariant().Replace("0e0em8re", "Dec");
            dateString = dateString.ToLowerInvariant().Replace("0é0em8re", "Dec");
            return dateString;
        }

        /// <summary>
        /// Adds five layouts. Two-digit year first, where the second separator may be "1" (a
        /// misread slash). Four-digit year-month-day with hyphens followed by the weekday pattern.
        /// Day-month-year with hyphens, for four- and two-digit years. Day/month/four-digit year
        /// separated by slash, comma or dot.
        /// </summary>
        protected override string[] StrDateList
        {
            get
            {
                return base.StrDateList.Concat(new string[]{
                        strDateIgnore + "\\b" + Number2Year + "( ?){4}[/,]( ?){4}" + NumberMonth + "( ?){4}[1/]( ?){4}" + NumberDay,
						strDateIgnore + "\\b" + Number4Year + "( ?){4}-( ?){4}" + NumberMonth + "( ?){4}-( ?){4}" + NumberDay + strWeek,
						strDateIgnore + "\\b" + NumberDay + "( ?){4}-( ?){4}" + NumberMonth + "( ?){4}-( ?){4}" + Number4Year,
						strDateIgnore + "\\b" + NumberDay + "( ?){4}-( ?){4}" + NumberMonth + "( ?){4}-( ?){4}" + Number2Year,
                        strDateIgnore + "\\b" + NumberDay + "( ?){4}[/,.]( ?){4}" + NumberMonth + "( ?){4}[/,.]( ?){4}" + Number4Year,
                }).ToArray();
            }
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Otherwise each check below runs in turn on
        /// the already modified string, so a later repair sees the output of earlier ones.
        /// </summary>
        protected override string NormalizeReplaceDateTime(string dateString)
        {
            if (!string.IsNullOrEmpty(dateString))
            {
                // Records whether a time was cut out; if so, later colons are left as they are.
                bool bTimeDelete = false;

                Regex plusPlusTimeex = new Regex(PlusTimeNormalizeRegx);
                Regex plusPlusTimeSixDigitex = new Regex(PlusTimeSixDigitNormalizeRegx);
                // A dotted year-first date becomes slash-separated, e.g. "2021.03.15" to
                // "2021/03/15".
                if (OcrHelper.IsMatchExact(dateString, @"\d{4}\.\d{2}\.\d{2}"))
                {
                    dateString = dateString.Replace(".", "/");
                }

                int nSearchStartIndex = 0;

               
                // When the first dot sits at index 3, as after a three-letter abbreviation like
                // "DEC.", the time searches start at index 4 and skip that prefix.
                if (dateString.IndexOf(".") == 3)
                {
                    nSearchStartIndex = 4;
                }
                 // The six-digit time form is tried first; the shorter form is searched only if it
                 // fails. Replace removes every occurrence of the matched text, even one before
                 // the search start.
                 Match plusPlusTimeSixDigitMatch = plusPlusTimeSixDigitex.Match(dateString, nSearchStartIndex);

                if (plusPlusTimeSixDigitMatch.Success)
                {
                    dateString = dateString.Replace(plusPlusTimeSixDigitMatch.Value, "");
                    bTimeDelete = true;
                }
                else
                {
                    Match plusPlusTimeMatch = plusPlusTimeex.Match(dateString, nSearchStartIndex);

                    if (plusPlusTimeMatch.Success)
                    {
                        dateString = dateString.Replace(plusPlusTimeMatch.Value, "");
                        bTimeDelete = true;
                    }
                }

                // A weekday match is removed wherever it appears, whether or not a time was found.
                Regex plusPlusTimeWeekex = new Regex(PlusTimeWeekRegx);
                Match plusPlusTimeWeekMatch = plusPlusTimeWeekex.Match(dateString);
                if (plusPlusTimeWeekMatch.Success)
                {
                    dateString = dateString.Replace(plusPlusTimeWeekMatch.Value, "");
                }

                // An apostrophe before a short year becomes a comma, e.g. "Mar 15'21" to "Mar
                // 15,21".
                if (dateString.IndexOf("'") != -1)
                {
                    dateString = dateString.Replace("'", ",");
                }
                if (!bTimeDelete && dateString.IndexOf(":") != -1)
                {
                    dateString = dateString.Replace(":", ",");//時刻が削除されていなければ変換
                }
                if (dateString.IndexOf(";") != -1)
                {
                    dateString = dateString.Replace(";", ",");
                }
                // When this pattern matches, every dot in the string is removed, not just the
                // matched one.
                if (OcrHelper.IsMatchExact(dateString, @"\w\.\d"))
                {
                    dateString = dateString.Replace(".", "");
                }
                // Splits a four-digit year off a run of six digits by inserting a comma four
                // places from the end, e.g. "Mar 152021" to "Mar 15,2021".
                if (OcrHelper.IsMatchExact(dateString, @"\w{3}.*\d{6}"))
                {
                    dateString = dateString.Insert(dateString.Length - 4, ",");
                }
                // A missing first slash is restored at index 2, e.g. "0315/2021" to "03/15/2021".
                if (OcrHelper.IsMatchExact(dateString, @"\d{4}/20\d{2}"))
                {
                    dateString = dateString.Insert(2, "/");
                }
                // Forces the second year digit to 0, e.g. "03/15/2121" to "03/15/2021": characters
                // 0–6, then "0", then characters 8–9.
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d{2}\/2[1-9][01][0-9]"))
                {
                    dateString = dateString.Substring(0, 7) + "0" + dateString.Substring(8, 2);
                }
                // Same repair with a one-digit month, e.g. "03/5/2121" to "03/5/2021".
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d\/2[1-9][01][0-9]"))
                {
                    dateString = dateString.Substring(0, 6) + "0" + dateString.Substring(7, 2);
                }
                // The character at index 5 is dropped as a misread separator and replaced by "/",
                // e.g. "Mar15121" to "Mar15/21".
                if (OcrHelper.IsMatchExact(dateString, @"[A-z]{3}\d{5}"))
                {
                    dateString = dateString.Substring(0, 5) + "/" + dateString.Substring(6, 2);
                }
                // Anchored variant with nothing to drop: "Mar1521" becomes "Mar15/21".
                if (OcrHelper.IsMatchExact(dateString, @"^[A-z]{3}\d{4}"))
                {
                    dateString = dateString.Substring(0, 5) + "/" + dateString.Substring(5, 2);
                }
                if (dateString.IndexOf("\t") != -1)
                {
                    dateString = dateString.Replace("\t", "");
                }
                // With two digits on each side, every comma becomes a slash, e.g. "03,15/21" to
                // "03/15/21".
                if (OcrHelper.IsMatchExact(dateString, @"\d{2},\d{2}/\d{2}"))
                {
                    dateString = dateString.Replace(",", "/");
                }
                if (OcrHelper.IsMatchExact(dateString, @"\d{2},\d{2},\d{2}"))
                {
                    dateString = dateString.Replace(",", "/");
                }
                // The digit at index 4 is treated as a misread slash, e.g. "2021103,15" to
                // "2021/03/15".
                if (OcrHelper.IsMatchExact(dateString, @"\d{7},\d{2}"))
                {
                    dateString = dateString.Substring(0, 4) + "/" + dateString.Substring(5, 2) + "/" + dateString.Substring(8, 2);
                }
                // The "1" at index 7 becomes a slash, e.g. "2021/03115" to "2021/03/15".
                if (OcrHelper.IsMatchExact(dateString, @"20\d{2}/\d{2}1\d{2}"))
                {
                    dateString = dateString.Substring(0, 7) + "/" + dateString.Substring(8, 2);
                }
                // Both "1" characters at indexes 2 and 5 become slashes, e.g. "03115121" to
                // "03/15/21".
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}1\d{2}1\d{2}"))
                {
                    dateString = dateString.Substring(0, 2) + "/" + dateString.Substring(3, 2) + "/" + dateString.Substring(6, 2);
                }
                // Rebuilds the string from its digit groups and skips the slash at index 6, e.g.
                // "202103/15" to "2021/03/15".
                if (OcrHelper.IsMatchExact(dateString, @"20\d{4}\/[\w\d]{2}"))
                {
                    dateString = dateString.Substring(0, 4) + "/" + dateString.Substring(4, 2) + "/" + dateString.Substring(7, 2);
                }
                // Inserts a slash at index 2 and replaces the "1" at index 4, e.g. "0315121" to
                // "03/15/21".
                if (OcrHelper.IsMatchExact(dateString, @"[01]\d{3}1\d{2}"))
                {
                    dateString = dateString.Substring(0, 2) + "/" + dateString.Substring(2, 2) + "/" + dateString.Substring(5, 2);
                }
                // Whitespace standing for the year's 0 becomes "0", then the characters at indexes
                // 4 and 7 are dropped. For example "2 19103/15" becomes "2019103/15", then
                // "2019/03/15".
                if (OcrHelper.IsMatchExact(dateString, @"2\s[01][0-9]1[01][1-9]/\d{2}"))
                {
                    dateString = Regex.Replace(dateString, @"\s", "0");
                    dateString = dateString.Substring(0, 4) + "/" + dateString.Substring(5, 2) + "/" + dateString.Substring(8, 2);
                }
                // The "1" at index 4 is replaced by a slash, e.g. "2021103/15" to "2021/03/15".
                if (OcrHelper.IsMatchExact(dateString, @"20\d{2}1\d{2}/\d{2}"))
                {
                    dateString = dateString.Substring(0, 4) + "/" + dateString.Substring(5, 5);
                }
                // The "1" at index 5 becomes a slash, e.g. "03/15121" to "03/15/21".
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d{2}1\d{2}"))
                {
                    dateString = dateString.Substring(0, 2) + "/" + dateString.Substring(3, 2) + "/" + dateString.Substring(6, 2);
                }
                // The space after an upper-case abbreviation is dropped and a slash goes before
                // the last two digits, e.g. "MAR 1521" to "MAR15/21".
                if (OcrHelper.IsMatchExact(dateString, @"((JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC))\s\d{4}"))
                {
                    dateString = dateString.Substring(0, 3) + dateString.Substring(4, 2) + "/" + dateString.Substring(6, 2);
                }

                // Digit and month-word normalization run only after all positional repairs,
                // because those repairs depend on exact character positions.
                dateString = NormalizeDateNumber(dateString);
                dateString = NormalizeMonthString(dateString);
            }

            return dateString;
        }
    }
}
