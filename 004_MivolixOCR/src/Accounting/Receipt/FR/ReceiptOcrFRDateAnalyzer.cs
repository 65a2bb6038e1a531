/*
 * Extends the Canadian English date analyzer for French receipts. It widens the month pattern with
 * French names and digit-for-letter OCR variants, appends extra date patterns after the inherited
 * ones, and overrides both normalizers. NormalizeReplaceDateTime strips any time and weekday,
 * rewrites separators and repairs misread digits through a fixed chain of substring edits. It then
 * calls NormalizeDateNumber and finally the overridden NormalizeMonthString. Each rule in that
 * chain sees the output of the rules above it, so reordering them changes results.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Mivolix.OCR.Engine;
using Mivolix.OCR.Accounting.Receipt.ENCA;

namespace Mivolix.OCR.Accounting.Receipt.FR
{
    public class ReceiptOcrFRDateAnalyzer : Receipt.ENCA.ReceiptOcrENCADateAnalyzer
    {
        /// <summary>
        /// Alternation of English abbreviations, English full names and French month names, where
        /// several letters also accept a digit OCR produces in their place, such as 0 for O, 5 for
        /// S, 1 for l and 8 for B; février, août and décembre match with or without their accent.
        /// </summary>
        protected override string strMonth => "(Ja[n1]|F[ae][B|8]|(h|M|(li))[Aa][Rrf]|Ap[r|t]|May|J[u0]n|Ju[l1]|A(u|ti)[gG]|[S5]ep|[O0]ct|N[O0]v|Dec|January|Fe[B|8]ruary|March|Apri[l1]|May|June|Ju[l1]y|August|[S5]eptem[B|8]er|[O0]cto[B|8]er|N[O0]vem[B|8]er|Decem[B|8]er|janvier|f[ée]vrie[pr]|mars|avril|mai|juin|juillet|ao[uû]t|septembre|octobre|novembre|d[ée]cembre)";


        /// <summary>
        /// Adds one pattern after the inherited list: a six-digit time, whitespace, then
        /// month/day/four-digit year, with up to four spaces allowed on either side of each slash.
        /// </summary>
        protected override string[] SearchDateListPlusTime => base.SearchDateListPlusTime.Concat(
        new string[] {
            strDateIgnore + plusTimeSixDigit + "\\s" + NumberMonth + "( ?){4}\\/( ?){4}" + NumberDay + "( ?){4}\\/( ?){4}" + Number4Year,
        }).ToArray();

        /// <summary>
        /// The base rules run first; then the whole string is lowercased before each replacement,
        /// so an abbreviation inserted by one step is lowercased by the next, e.g. janv1er becomes
        /// Jan and then jan, and only text produced by the final replacement keeps its capital.
        /// </summary>
        protected override string NormalizeMonthString(string dateString)
        {
            dateString = base.NormalizeMonthString(dateString);

            dateString = dateString.ToLowerInvariant().Replace("janv1er", "Jan");
            dateString = dateString.ToLowerInvariant().Replace("févr1er", "Feb");
            dateString = dateString.ToLowerInvariant().Replace("fevr1er", "Feb");
            dateString = dateString.ToLowerInvariant().Replace("mar5", "Mar");
            dateString = dateString.ToLowerInvariant().Replace("avr11", "Apr");
            dateString = dateString.ToLowerInvariant().Replace("ma1", "May");
            dateString = dateString.ToLowerInvariant().Replace("ju1n", "Jun");
            dateString = dateString.ToLowerInvariant().Replace("ju111et", "Jul");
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
        /// Appends five patterns after the inherited ones; the first accepts 1 as well as / before
        /// the day, covering a slash read as the digit one, and the last accepts slash, comma or
        /// dot separators.
        /// </summary>
        protected override string[] StrDateList => base.StrDateList.Concat(
        new string[] {
            // 2019/01/11
            strDateIgnore + @"\b" + Number2Year + "( ?){4}[/,]( ?){4}" + NumberMonth + "( ?){4}[1/]( ?){4}" + NumberDay,
            // 2019-01-11（日）
            strDateIgnore + @"\b" + Number4Year + "( ?){4}-( ?){4}" + NumberMonth + "( ?){4}-( ?){4}" + NumberDay + strWeek,
            // 11-06-2019
            strDateIgnore + @"\b" + NumberDay + "( ?){4}-( ?){4}" + NumberMonth + "( ?){4}-( ?){4}" + Number4Year,
            // 05-03-19
            strDateIgnore + @"\b" + NumberDay + "( ?){4}-( ?){4}" + NumberMonth + "( ?){4}-( ?){4}" + Number2Year,
            // 29/09/2018
            strDateIgnore + @"\b" + NumberDay + "( ?){4}[/,.]( ?){4}" + NumberMonth + "( ?){4}[/,.]( ?){4}" + Number4Year,
        }).ToArray();

        protected override string NormalizeReplaceDateTime(string dateString)
        {
            // Null or empty input is returned unchanged; otherwise time and weekday text are cut
            // out first, so the digit-splitting rules below see only the date.
            if (!String.IsNullOrEmpty(dateString))
            {
                bool findPlusTime = false;
                Regex regxPt = new Regex(PlusTimeNormalizeRegx);
                Regex regxPtSix = new Regex(PlusTimeSixDigitNormalizeRegx);
    
                if (OcrHelper.IsMatchExact(dateString, @"\d{4}\.\d{2}\.\d{2}"))
                {
                    dateString = dateString.Replace(".", "/");
                }

                int fixStartPos = 0;
                // A first dot at index 3, as in an abbreviation like MAR.15, makes the time search
                // start at index 4, skipping the abbreviation and its dot.
                if (dateString.IndexOf(".") == 3)
                {
                    fixStartPos = 4;
                }

                // The six-digit time pattern is tried before the shorter one; Replace removes
                // every copy of the matched text, and findPlusTime stops the colon rule below from
                // touching what remains.
                Match mPts = regxPtSix.Match(dateString, fixStartPos);
                if (mPts.Success)
                {
                    dateString = dateString.Replace(mPts.Value, "");

                    findPlusTime = true;
                }
                else
                {
                    Match mPt = regxPt.Match(dateString, fixStartPos);
                    if (mPt.Success)
                    {
                        dateString = dateString.Replace(mPt.Value, "");

                        findPlusTime = true;
                    }
                }

                Regex regxWeek = new Regex(PlusTimeWeekRegx);
                Match mWeek = regxWeek.Match(dateString);
                if (mWeek.Success)
                {
                    dateString = dateString.Replace(mWeek.Value, "");
                }

                // Replace String
                if (dateString.IndexOf("'") != -1)
                {
                    dateString = dateString.Replace("'", ",");
                }

                // Cannot replace "JPNYYYY/MM/DD hh:mm:ss"
                if (findPlusTime == false && dateString.IndexOf(":") != -1)
                {
                    dateString = dateString.Replace(":", ",");
                }

                if (dateString.IndexOf(";") != -1)
                {
                    dateString = dateString.Replace(";", ",");
                }

                // 1.01
                if (OcrHelper.IsMatchExact(dateString, @"\w\.\d"))
                {
                    dateString = dateString.Replace(".", "");
                }

                // MAY250719021 -> MAY25,072019,02 1 
                if (OcrHelper.IsMatchExact(dateString, @"\w{3}.*\d{6}"))
                {
                    dateString = dateString.Insert(dateString.Length - 4, ",");
                }


                if (OcrHelper.IsMatchExact(dateString, @"\d{4}/20\d{2}"))
                {
                    //Example(2021/2023): 8 digits -> 9 digits
                    dateString = dateString.Insert(2, "/");
                }

                // Only characters 0–6 and 8–9 are kept, with a 0 between them, so the third year
                // digit becomes 0 and anything after index 9 is dropped.
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d{2}\/2[1-9][01][0-9]"))
                {
                    //12/31/2121 -> 12/31/2021
                    dateString = dateString.Substring(0, 7) + "0" + dateString.Substring(8, 2);  
                }

                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d\/2[1-9][01][0-9]"))
                {
                    //12/3/2121 -> 12/3/2021
                    dateString = dateString.Substring(0, 6) + "0" + dateString.Substring(7, 2);
                }

                // cnvt "AUG021 01-AUG-21"
                if (OcrHelper.IsMatchExact(dateString, @"[A-z]{3}\d{5}"))
                {
                    dateString = dateString.Substring(0, 5) + "/" + dateString.Substring(6, 2);
                }

                // cnvt "NOV021119"
                if (OcrHelper.IsMatchExact(dateString, @"^[A-z]{3}\d{4}"))
                {
                    dateString = dateString.Substring(0, 5) + "/" + dateString.Substring(5, 2);
                }


                if (dateString.IndexOf("\t") != -1)
                {
                    dateString = dateString.Replace("\t", "");
                }

                // cnvt "21,07/20"
                if (OcrHelper.IsMatchExact(dateString, @"\d{2},\d{2}/\d{2}"))
                {
                    dateString = dateString.Replace(",", "/");
                }

                // cnvt "21,07,20"
                if (OcrHelper.IsMatchExact(dateString, @"\d{2},\d{2},\d{2}"))
                {
                    dateString = dateString.Replace(",", "/");
                }

                // cnvt "2021002,03" -> "2021/02/03"
                if (OcrHelper.IsMatchExact(dateString, @"\d{7},\d{2}"))
                {
                    dateString = dateString.Substring(0, 4) + "/" + dateString.Substring(5, 2) + "/" + dateString.Substring(8, 2);
                }

                //ex)2022115/27 -> 2022/11/27
                if (OcrHelper.IsMatchExact(dateString, @"20\d{2}/\d{2}1\d{2}"))
                {
                    dateString = dateString.Substring(0, 7) + "/" + dateString.Substring(8, 2);
                }

                //ex)12115/12/12　-> 12/11/12
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}1\d{2}1\d{2}"))
                {
                    dateString = dateString.Substring(0, 2) + "/" + dateString.Substring(3 , 2) + "/" +  dateString.Substring(6, 2);
                }

                //ex)2023031/11 -> 2023/03/11
                if (OcrHelper.IsMatchExact(dateString, @"20\d{4}\/[\w\d]{2}"))
                {
                    dateString = dateString.Substring(0, 4) + "/" + dateString.Substring(4 , 2) + "/" + dateString.Substring(7, 2);
                }

                //ex)2222/12/12  -> 22/12/12
                if (OcrHelper.IsMatchExact(dateString, @"[01]\d{3}1\d{2}"))
                {
                    dateString = dateString.Substring(0, 2) + "/" + dateString.Substring(2 , 2) + "/" +  dateString.Substring(5, 2);
                }

                //ex)2 0211似0419/19 -> 2021/04/19
                if (OcrHelper.IsMatchExact(dateString, @"2\s[01][0-9]1[01][1-9]/\d{2}"))
                {
                    // Every whitespace character becomes 0, then characters 0–3, 5–6 and 8–9 are
                    // joined with slashes, dropping those at indexes 4 and 7.
                    dateString = System.Text.RegularExpressions.Regex.Replace(dateString, @"\s", "0");
                    dateString = dateString.Substring(0, 4) + "/" + dateString.Substring(5, 2) + "/" + dateString.Substring(8, 2);
                }

                //ex)2023106/16 ->2023/06/16
                if (OcrHelper.IsMatchExact(dateString, @"20\d{2}1\d{2}/\d{2}"))
                {
                    dateString = dateString.Substring(0, 4) + "/" + dateString.Substring(5 , 5);
                }
                
                //ex) 23/10/1031 -> 23/10/31
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d{2}1\d{2}"))
                {
                    dateString = dateString.Substring (0, 2) + "/" + dateString.Substring (3, 2) + "/" + dateString.Substring(6, 2);
                }
                
                //ex)JUN 2022 -> JUN20/22
                if (OcrHelper.IsMatchExact(dateString, @"((JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC))\s\d{4}"))
                {
                    dateString = dateString.Substring(0,3) + dateString.Substring(4,2) + "/" +  dateString.Substring(6, 2);
                }

                // JAN 0O/11->JAN 00/11
                 dateString = NormalizeDateNumber(dateString);

                // MAY -> 05
                dateString = NormalizeMonthString(dateString);
            }
            return dateString;
        }
    }
}
