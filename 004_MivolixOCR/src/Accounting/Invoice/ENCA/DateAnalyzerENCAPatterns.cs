/*
 * Supplies the Canada/US date regex lists by taking the inherited DateAnalyzerPatterns lists and
 * appending extra patterns for four-digit and two-digit years. Every pattern is assembled from the
 * inherited pieces NumberDay, NumberMonth, strMonth, TotalSpaceLength, Number4Year and
 * Number2Year, so changing one of those pieces changes each pattern built from it. All getters
 * build a new array on each read.
 */
using System.Linq;
using Mivolix.OCR.Accounting.Invoice.EN;

namespace Mivolix.OCR.Accounting.Invoice.ENCA
{
    /// <summary>
    /// CANADA/US 日付解析ロジック ## 正規表現 パターンを保持するクラス
    /// </summary>
    /// <remarks>
    /// マスタ共有化
    /// </remarks>
    public class DateAnalyzerENCAPatterns : DateAnalyzerPatterns
    {
        /// <summary>
        /// 日付（YYYY年）を解析する正規表現パターン 「3日、8月、2017年」
        /// 日付A＋月B＋年Cで構成する
        /// </summary>
        public string[] StrDateList4YearCanada
        {
            get
            {
                // Three shapes: NumberDay, separator, NumberMonth, separator, year; the same with
                // the digits 1 and 7 also accepted as separators; and strMonth, an optional dot,
                // comma or dash, NumberDay, a separator that may be an apostrophe, then the year.
                return new string[]
                {   
                    @"\b" + NumberDay + TotalSpaceLength + @"[/,.\-]" + TotalSpaceLength + NumberMonth + TotalSpaceLength + @"[/,.\-]" +  TotalSpaceLength + Number4Year,
                    @"\b" + NumberDay + TotalSpaceLength + @"[/17,.\-]" + TotalSpaceLength + NumberMonth + TotalSpaceLength + @"[/17,.\-]" +  TotalSpaceLength + Number4Year,
                    @"\b" + strMonth + TotalSpaceLength + @"[\.,\-]?" + NumberDay + TotalSpaceLength + @"[,.'/\-]" + TotalSpaceLength + Number4Year,
                };
            }
        }
        public override string[] StrDateList4Year
        {
            get
            {
                // The base patterns stay in front and the Canada patterns follow them, so earlier
                // entries keep their positions.
                return base.StrDateList4Year.Concat(StrDateList4YearCanada).ToArray();
            }

        }
        /// <summary>
        /// 日付（YY年)を解析する正規表現パターン 「3日、8月、21年」
        /// 日付A＋月B＋年Cで構成する
        /// </summary>
        public string[] StrDateList2YearCanada
        {
            get
            {
                // The first two shapes match the four-year list; the third puts NumberDay before
                // strMonth, with both separators optional.
                return new string[]
                {
                    @"\b" + NumberDay + TotalSpaceLength + @"[/,.\-]" + TotalSpaceLength + NumberMonth + TotalSpaceLength + @"[/,.\-]" +  TotalSpaceLength + Number2Year,
                    @"\b" + NumberDay + TotalSpaceLength + @"[/17,.\-]" + TotalSpaceLength + NumberMonth + TotalSpaceLength + @"[/17,.\-]" + TotalSpaceLength + Number2Year,
                    @"\b" + NumberDay + TotalSpaceLength + @"[/,.'-]?" + strMonth + TotalSpaceLength + @"[/,.'\-]?" + Number2Year,
                };
            }
        }
        public override string[] StrDateList2Year
        {
            get
            {
                return base.StrDateList2Year.Concat(StrDateList2YearCanada).ToArray();
            }
        }

    }

}
