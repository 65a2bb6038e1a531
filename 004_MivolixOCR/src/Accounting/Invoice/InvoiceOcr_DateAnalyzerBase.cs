/*
 * Extracts the invoice date, terms and due date from OCR text. AnalyzeMethod first collects every
 * span matching the date regexes, normalizes each one in place, and keeps those that parse to a
 * day less than five years before now. It stores them with rectangles in the intermediate data. It
 * then runs the element analyzers in array order; the due-date and invoice-date analyzers search
 * near the keywords found by layout analysis and write their picks to the parent's properties.
 * Finally, the parent derives a missing or uncertain invoice date or due date from the other one
 * plus the terms, and returns the three values under their keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mivolix.OCR.Accounting.Invoice
{
    /// <summary>
    /// InvoiceのDate解析Elementの基底クラス
    /// </summary>
    public abstract class AbsInvoiceOcrDateElementAnalyzer
    {
        /// <summary>
        /// 親オブジェクト
        /// </summary>
        protected InvoiceOcrDateAnalyzerBase Parent { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">親</param>
        public AbsInvoiceOcrDateElementAnalyzer(InvoiceOcrDateAnalyzerBase parent)
        {
            // A null parent is rejected because every element analyzer reads the date lists and
            // writes its result through Parent.
            Parent = parent ?? throw new System.ArgumentNullException("InvoiceOcrENPaymentAnalyzer is null.");
        }

        /// <summary>
        /// 結果を求める
        /// </summary>
        public abstract bool AnalyzeElementMethod(InvoiceIntermediateOcredData interData);
    }

    /// <summary>
    /// Invoice Date,DueDate analyzer class
    /// </summary>
    public class InvoiceOcrDateAnalyzerBase : IInvoiceOcrElementAnalyzer
    {
        /// <summary>
        /// 分析機構配列
        /// </summary>
        protected AbsInvoiceOcrDateElementAnalyzer[] _elementAnalyzers;

        /// <summary>
        /// Date解析中間オブジェクト
        /// </summary>
        public virtual DateOcredObject InvoiceDate {get;set;}
        /// <summary>
        /// Date解析中間オブジェクト
        /// </summary>
        public virtual IntOcredObject Terms { get; set; }
        /// <summary>
        /// Date解析中間オブジェクト
        /// </summary>
        public virtual DateOcredObject DueDate { get; set; }

        /// <summary>
        /// 分析機構配列を取得又は設定
        /// </summary>
        protected virtual AbsInvoiceOcrDateElementAnalyzer[] ElementAnalyzers
        {
            // AnalyzeMethod walks this array in order, so a later analyzer can overwrite a value
            // that an earlier one set on the parent.
            get { return _elementAnalyzers; }
            set { _elementAnalyzers = value; }
        }

        /// <summary>
        /// 正規表現のImpl
        /// </summary>
        protected IDateString DateImpl_ { get; private set; }

        /// <summary>
        /// InvoiceDate検索文字列
        /// </summary>
        public string[] InvoiceDateSearchStr
        {
            // The search lists are read from the date pattern on every access and are not stored
            // here.
            get { return DateImpl_.InvoiceDateSearchStr ; }
        }

        /// <summary>
        /// InvoiceDate検索中止文字列
        /// </summary>
        public string[] InvoiceDateIgnoreSearchStr
        {
            get { return DateImpl_.InvoiceDateIgnoreSearchStr; }
        }

        /// <summary>
        /// DueDate検索文字列
        /// </summary>
        public string[] DueDateSearchStr
        {
            get { return DateImpl_.DueDateSearchStr; }
        }

        /// <summary>
        /// DueDate検索中止文字列
        /// </summary>
        public string[] DueDateIgnoreSearchStr
        {
            get { return DateImpl_.DueDateIgnoreSearchStr; }
        }

        /// <summary>
        /// 日付リスト
        /// </summary>
        public string[] DateList
        {
            get
            {
                // DateList entries also serve as normalization templates: NormalizeDateString
                // receives the entry whose index produced the match, so that entry's named groups
                // decide the output format.
                return DateImpl_.DateList;
            }

        }
        /// <summary>
        /// NG日付リスト
        /// </summary>
        public string[] NGDateList
        {
            get
            {
                // NGDateList is only passed on to the keyword-relative searches in the element
                // analyzers.
                return DateImpl_.NGDateList;
            }

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="DatePattern">DatePattern</param>
        public InvoiceOcrDateAnalyzerBase(IDateString DatePattern)
        {
            // The pattern is assigned before InitializeElementAnalyzer runs, so an override can
            // already use the date lists.
            DateImpl_ = DatePattern ?? throw new System.ArgumentNullException("Date regex pattern is null.");
            // This is a virtual call from the constructor, so an override runs before the derived
            // class's constructor body and can rely only on field initializers and on state set by
            // this base constructor.
            InitializeElementAnalyzer();
        }

        /// <summary>
        /// メソッドを初期化する
        /// </summary>
        public virtual void InitializeElementAnalyzer()
        {

        }

        /// <summary>
        /// Date解析メソッド
        /// </summary>
        /// <param name="interData">入力した中間サンプルのファイル</param>
        /// <returns>成果が</returns>
        public virtual InvoiceOcrAnalyzedData[] AnalyzeMethod(InvoiceIntermediateOcredData interData)
        {
            //送る先、FAXなどのフレーズで発行日と認識しないように、1行目に送る先、FAXが含まれる場合は、処理を中止する。
            int firstLineend = interData.OcredString.IndexOf("\n");
            // Stays empty when the text has no newline or starts with one, and the first-line
            // filter below then rejects nothing.
            String firstLineString = string.Empty;
            if (firstLineend > 0)
            {
                firstLineString = interData.OcredString.Substring(0, firstLineend);
            }
            

            // step 1. Get all matching date patterns.
            List<CFoundObject> dateEntries = OcrHelper.SearchStrings(interData.OcredString,DateList, null, delegate (ref CFoundObject canInfo)
            {
                /*獲得した日付は、INVOICE 1つの日である。Paymentで5年以内の日付以外、処理を中止する。*/

                // 送る先、FAXなどのフレーズで発行日と認識しないように、１行目に送る先、Faxが入ってる場合は、処理を中止する。

                if (canInfo.OcredObj.End < firstLineend)
                {
                    // A date lying before the first newline is dropped when that line contains
                    // "Print" or "mail"; the match is case-sensitive, so "MAIL" does not trigger
                    // it.
                    if(Regex.IsMatch(firstLineString, "(.*Print.*|.*mail.*)"))
                    {
                        return false;
                    }
                }

                // The match text is replaced in place by its normalized form, using the DateList
                // entry that produced it, so all later parsing and comparisons in this class see
                // the normalized string.
                canInfo.OcredObj.Value = NormalizeDateString(canInfo.OcredObj.Value, DateList[canInfo.KeywordIndex]);

                // Future days are allowed here, so a future date parses, gives a negative span and
                // passes the age test.
                DateTime? tmpOcredDateTime = ParseDateTime(canInfo.OcredObj.Value, true);
                
                if (tmpOcredDateTime.HasValue)
                {
                    TimeSpan? dif = DateTime.Now - tmpOcredDateTime;
                    // 1825 days is five years that ignore leap days.
                    TimeSpan fiveYearSpan = new TimeSpan(1825, 0, 0, 0); // 5年(1825日)を求める
                    if (dif != null)
                    {
                        // Only dates less than 1825 days before now are kept; a date 1825 days old
                        // or older is rejected.
                        return dif < fiveYearSpan;
                    }
                }
                // Matches that do not parse are rejected.
                return false;
            });

            // The candidate list is rebuilt on every call and replaces any list from a previous
            // run.
            interData.ocredDateObjectList = new List<OcredObject>();
            foreach (var item in dateEntries)
            {
                var newOcredObj = item.OcredObj;
                // Rectangles are filled here so the element analyzers can compare date positions
                // with keyword positions.
                interData.ChrInfoList.UpdateOcredObjectRect(newOcredObj);

                // Push it to the proper list.
                interData.ocredDateObjectList.Add(newOcredObj);
            }
            // step 2. Let each element analyzer pick its best candidate.
            foreach (AbsInvoiceOcrDateElementAnalyzer element in ElementAnalyzers)
            {
                // Null entries are skipped, and the return value is ignored; results arrive only
                // through InvoiceDate and DueDate on this object.
                element?.AnalyzeElementMethod(interData);
            }

            // A null InvoiceDate also enters this branch, because its lifted Reliability is not
            // equal to 100.
            if (InvoiceDate?.Reliability != 100)
            {
                if (DueDate?.DateTime != null)
                {
                    // Terms of 0 are excluded, since due minus 0 days would simply copy the due
                    // date into the invoice date.
                    if (!string.IsNullOrEmpty(Terms?.Value) && Terms.Int != 0)
                    {
                        // Invoice Date = Due Date - Terms
                        var invoicedate = DueDate.DateTime.Value.AddDays(Terms.Int * -1);

                        // Candidates are parsed without future days, so a computed invoice date
                        // after today is never matched. Example: with Terms 30, the candidate
                        // lying 30 days before the due date is chosen. If no candidate equals the
                        // computed day, InvoiceDate is left unchanged.
                        OcredObject obj = interData.ocredDateObjectList?.FirstOrDefault(r =>
                        {
                            var data = ParseDateTime(r.Value, false);
                            if (!data.HasValue)
                                return false;
                            return data == invoicedate;
                        });

                        if (obj != null)
                        {
                            InvoiceDate = new DateOcredObject(obj, invoicedate);
                        }
                    }
                }
            }

            // Runs when the due date is missing, unparsed or not fully reliable; the invoice date
            // used here may be the one derived just above.
            if (DueDate?.Reliability != 100 || DueDate?.DateTime == null)
            {
                if (InvoiceDate?.DateTime != null)
                {
                    // Unlike the branch above, Terms of 0 is allowed here and gives a due date
                    // equal to the invoice date.
                    if (!string.IsNullOrEmpty(Terms?.Value))
                    {

                        // Due Date = Invoice Date + Terms
                        var dueDate = InvoiceDate.DateTime.Value.AddDays(Terms.Int);

                        // The nested condition reduces to requiring a parsed value equal to the
                        // computed day, with future days allowed. The Begin check skips the
                        // invoice date's own text, so with Terms 0 a different span carrying the
                        // same day is needed.
                        OcredObject obj = interData.ocredDateObjectList?.FirstOrDefault(d =>{
                            var data = ParseDateTime(d.Value, true);
                            return (data.HasValue ?
                            data.HasValue ? data == dueDate : true :
                            false) && d.Begin != InvoiceDate.Begin ;
                        });

                        if (obj != null)
                        {
                            DueDate = new DateOcredObject(obj, dueDate);
                        }
                    }
                }
            }

            // 結果検分
            return new InvoiceOcrAnalyzedData[] {
                new InvoiceOcrAnalyzedData(InvoiceOcredData.InvoiceDateKey, InvoiceDate)
               ,new InvoiceOcrAnalyzedData(InvoiceOcredData.TermsKey, Terms)
               ,new InvoiceOcrAnalyzedData(InvoiceOcredData.DueDateKey, DueDate)};
        }

        /// <summary>
        /// 文字配列を日付型に変換する
        /// </summary>
        /// <param name="date">日付の文字列</param>
        /// <param name="bCanUseFutureDay">未来の日時の場合はOKかどうか</param>
        /// <returns>日付型にした結果</returns>
        public virtual DateTime? ParseDateTime(string date, bool bCanUseFutureDay)
        {

            //英語だと”1月―Jan-06”を”2006/1/6“に変換
            CultureInfo enUS = new CultureInfo("en-US");
            CultureInfo frFR = new CultureInfo("fr-FR");
            CultureInfo frCA = new CultureInfo("fr-CA");

            try
            {
                DateTime convertedResult;

                // en-US is tried first and reads slash dates month first, so a numeric value that
                // parses there as an acceptable day never reaches the French cultures.
                if (DateTime.TryParse(date, enUS, DateTimeStyles.AssumeLocal, out convertedResult))
                {
                    // When future days are not allowed, a parse that lands after today does not
                    // return but falls through to the next culture, which may read the same text
                    // differently.
                    if (bCanUseFutureDay)
                        return convertedResult;
                    else if (convertedResult <= DateTime.Today)
                        return convertedResult;
                }
                
                // Reached when en-US fails or gives a disallowed future day.
                if (DateTime.TryParse(date, frCA, DateTimeStyles.AssumeLocal, out convertedResult)) // v3.1.0.7 : convert date after current date 
                {
                    if (bCanUseFutureDay)
                        return convertedResult;
                    else if (convertedResult <= DateTime.Today)
                        return convertedResult;
                }
                
                if (DateTime.TryParse(date, frFR, DateTimeStyles.AssumeLocal, out convertedResult)) // v3.1.0.7 : convert date after current date 
                {
                    if (bCanUseFutureDay)
                        return convertedResult;
                    else if (convertedResult <= DateTime.Today)
                        return convertedResult;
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
            // Null when no culture yields an acceptable day; swallowed exceptions also end here.
            return null;
        }

        /// <summary>
        /// 日表記をフォーマットします
        /// "/"形式に標準化する
        /// 1Dec08 → 01/12/2008
        /// </summary>
        public virtual string NormalizeDateString(string value, string expression)
        {
            // If any regex step throws, the catch below leaves this unchanged input as the result.
            String normalizedValue = value;
            try
            {
                // The template's group names choose the layout: a named month gives "Month Day,
                // Year" and numeric groups give "Month/Day/Year".
                if (expression.Contains("strMonth"))
                {
                    // Regex.Replace substitutes only the matched part, so text around the match
                    // would stay in each extracted piece.
                    string strMonth = Regex.Replace(value, expression, "${strMonth}", RegexOptions.IgnoreCase); //strMonth
                    string numberDay = Regex.Replace(value, expression, "${NumberDay}", RegexOptions.IgnoreCase); //day
                    if (expression.Contains("Number4Year"))
                    {
                        string Number4Year = Regex.Replace(value, expression, "${Number4Year}", RegexOptions.IgnoreCase); //4year
                        // Spaces are removed and a letter O is read as zero in day and year, so
                        // day "2O" becomes "20". With strMonth "Dec", NumberDay "1" and
                        // Number2Year "08", the result is "Dec 1, 08".
                        normalizedValue = string.Format("{0} {1}, {2}", strMonth, numberDay.Replace(" ", "").Replace("O","0"), Number4Year.Replace(" ", "").Replace("O", "0"));
                    }
                    else
                    {
                        string Number2Year = Regex.Replace(value, expression, "${Number2Year}", RegexOptions.IgnoreCase); //2year
                        normalizedValue = string.Format("{0} {1}, {2}", strMonth, numberDay.Replace(" ", "").Replace("O", "0"), Number2Year.Replace(" ", "").Replace("O", "0"));
                    }
                }
                else
                {
                    // In this numeric branch the month is cleaned too, whereas a named month above
                    // is kept as captured.
                    string numberMonth = Regex.Replace(value, expression, "${NumberMonth}", RegexOptions.IgnoreCase); //month
                    string numberDay = Regex.Replace(value, expression, "${NumberDay}", RegexOptions.IgnoreCase); //day
                    if (expression.Contains("Number4Year"))
                    {
                        string Number4Year = Regex.Replace(value, expression, "${Number4Year}", RegexOptions.IgnoreCase); //4year
                        // Example: month "O1", day "12", year "2008" gives "01/12/2008", which
                        // ParseDateTime then reads month first.
                        normalizedValue = string.Format("{0}/{1}/{2}", numberMonth.Replace(" ", "").Replace("O", "0"), numberDay.Replace(" ", "").Replace("O", "0"), Number4Year.Replace(" ", "").Replace("O", "0"));
                    }
                    else
                    {
                        string Number2Year = Regex.Replace(value, expression, "${Number2Year}", RegexOptions.IgnoreCase); //2year
                        normalizedValue = string.Format("{0}/{1}/{2}", numberMonth.Replace(" ", "").Replace("O", "0"), numberDay.Replace(" ", "").Replace("O", "0"), Number2Year.Replace(" ", "").Replace("O", "0"));
                    }
                }
            }
            catch { }
            return normalizedValue;
        }
    }

    /// <summary>
    /// InvoiceDueDate解析クラス
    /// </summary>
    public class InvoiceOcrDate_DueDateAnalyzerBase : AbsInvoiceOcrDateElementAnalyzer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">親ObjectInvoice analyzer</param>
        public InvoiceOcrDate_DueDateAnalyzerBase(InvoiceOcrDateAnalyzerBase parent)
            : base(parent)
        {
        }

        /// <summary>
        /// 結果を求める
        /// </summary>
        public override bool AnalyzeElementMethod(InvoiceIntermediateOcredData interData)
        {

            // Stays null when layout analysis found no due-date keyword; DueDate is then left
            // untouched.
            OcredObject obj = null;

            // Invoice Dateのキーワードが見つからない場合はなにもしない。
            if (interData.candidateDueDateOcredObj != null)
            {
                // A Horizontal link to the terms keyword means the two share a row, so the value
                // is looked for below the keyword first and then to its right; default or
                // NoRelationship tries the right side first. A Vertical relation matches neither
                // branch, and obj stays null.
                if (interData.termsDuedateVerticalHorizontalRelation == InvoiceIntermediateOcredData.VerticalHorizontalRelation.Horizontal)
                {
                    // ----------- 下方検索 ----------------
                    obj = OcrHelper.SearchUnderKeyword(interData.ocredDateObjectList, interData.candidateDueDateOcredObj,
                        Parent.DateList, Parent.NGDateList, 7, interData.OcredString);


                    // ----------- 右側検索 ----------------
                    if (string.IsNullOrEmpty(obj.Value))
                    {
                        obj = OcrHelper.SearchRightSideKeyword(interData.ocredDateObjectList, interData.candidateDueDateOcredObj,
                            Parent.DateList, Parent.NGDateList, 7, interData.OcredString);
                    }
                }
                else if (interData.termsDuedateVerticalHorizontalRelation == default(InvoiceIntermediateOcredData.VerticalHorizontalRelation) ||
                    interData.termsDuedateVerticalHorizontalRelation == InvoiceIntermediateOcredData.VerticalHorizontalRelation.NoRelationship)
                {

                    // ----------- 右側検索 ----------------
                    obj = OcrHelper.SearchRightSideKeyword(interData.ocredDateObjectList, interData.candidateDueDateOcredObj,
                        Parent.DateList, Parent.NGDateList, 7, interData.OcredString);

                    // ----------- 下方検索 ----------------
                    if (string.IsNullOrEmpty(obj.Value))
                    {
                        obj = OcrHelper.SearchUnderKeyword(interData.ocredDateObjectList, interData.candidateDueDateOcredObj,
                            Parent.DateList, Parent.NGDateList, 7, interData.OcredString);
                        
                    }
                }
            }

            // 取得下場合には、そのStringを日付にパースする
            if (obj != null)
            {
                // Future days are allowed for a due date. If parsing fails, the object is still
                // stored with a null DateTime, and the parent's fallback can then replace it.
                var dueDate = Parent.ParseDateTime(obj.Value, true);
                Parent.DueDate = new DateOcredObject(obj, dueDate);
            }

            // True whenever a search produced an object, even one with an empty Value.
            return obj != null;
        }

    }

    /// <summary>
    /// InvoiceDate解析クラス
    /// </summary>
    public class InvoiceOcrDate_InvoiceDateAnalyzerBase : AbsInvoiceOcrDateElementAnalyzer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">親ObjectInvoice analyzer</param>
        public InvoiceOcrDate_InvoiceDateAnalyzerBase(InvoiceOcrDateAnalyzerBase parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Picks the value near the invoice-date keyword, falls back to a position rule and then an
        /// age rule over all candidates, and stores it on the parent only when it parses to a day
        /// no later than today.
        /// </summary>
        public override bool AnalyzeElementMethod(InvoiceIntermediateOcredData interData)
        {
            OcredObject obj = null;

            if (interData.candidateInvoiceDateOcredObj != null)
            {
                // The keyword-relative searches run only when there is at least one date
                // candidate.
                if ((interData.ocredDateObjectList?.Count ?? 0) > 0)
                {
                    // Same search order as the due-date analyzer, but keyed on the relation
                    // between the invoice-number and invoice-date keywords.
                    if (interData.numberDateVerticalHorizontalRelation == InvoiceIntermediateOcredData.VerticalHorizontalRelation.Horizontal)
                    {
                        // ----------- 下方検索 ----------------
                        obj = OcrHelper.SearchUnderKeyword(interData.ocredDateObjectList, interData.candidateInvoiceDateOcredObj,
                            Parent.DateList, Parent.NGDateList, 7, interData.OcredString);


                        // ----------- 右側検索 ----------------
                        if (string.IsNullOrEmpty(obj.Value))
                        {
                            obj = OcrHelper.SearchRightSideKeyword(interData.ocredDateObjectList, interData.candidateInvoiceDateOcredObj,
                                Parent.DateList, Parent.NGDateList, 7, interData.OcredString);
                        }
                    }
                    else if (interData.numberDateVerticalHorizontalRelation == default(InvoiceIntermediateOcredData.VerticalHorizontalRelation) ||
                        interData.numberDateVerticalHorizontalRelation == InvoiceIntermediateOcredData.VerticalHorizontalRelation.NoRelationship)
                    {
                        // ----------- 右側検索 ----------------
                        obj = OcrHelper.SearchRightSideKeyword(interData.ocredDateObjectList, interData.candidateInvoiceDateOcredObj,
                            Parent.DateList, Parent.NGDateList, 7, interData.OcredString);

                        // ----------- 下方検索 ----------------
                        if (string.IsNullOrEmpty(obj.Value))
                        {
                            obj = OcrHelper.SearchUnderKeyword(interData.ocredDateObjectList, interData.candidateInvoiceDateOcredObj,
                                Parent.DateList, Parent.NGDateList, 7, interData.OcredString);
                        } 
                    }
                }
            }

            // Also reached when no keyword was found or the searches returned an empty value.
            if (string.IsNullOrEmpty(obj?.Value))
            {
                if ((interData.ocredDateObjectList?.Count ?? 0) > 0)
                {
                    //候補の日付データを最も上にあり、かつ左側にある日付を候補として提示する。

                    obj = interData.ocredDateObjectList
                        .OrderBy(o => o.Begin).FirstOrDefault(a => a.Top < interData.ChrInfoList.Top + interData.ChrInfoList.Height * 2 / 5);

                    // The pick is the earliest candidate in text order whose Top lies within two
                    // fifths of the character list's height below its Top; with Top 0 and Height
                    // 1000 the limit is 400, using integer division.
                    if (obj != null)
                    {
                        // Lowered reliability marks this as a positional guess.
                        obj.AdjustReliability(-10, "Use right upside value");
                    }
                    else
                    {
                        // 古い日付を取得する	
                        DateTime? tmpOldestInvoiceDate = null;

                        // Otherwise the oldest candidate that parses to today or earlier is taken;
                        // equal days are skipped, so the first of several equally old dates wins.
                        foreach (OcredObject tmpResult in interData.ocredDateObjectList)
                        {
                            // 日付の範囲内が正常なものがあるかを確認する
                            DateTime? tmpValue = Parent.ParseDateTime(tmpResult.Value, false);
                            if (tmpValue != null)
                            {
                                if (tmpOldestInvoiceDate != null && tmpOldestInvoiceDate <= tmpValue)
                                    continue;

                                obj = tmpResult;
                                tmpOldestInvoiceDate = tmpValue;
                            }
                        }
                        if (obj != null)
                        {
                            // This fallback gets a larger penalty than the positional guess.
                            obj.AdjustReliability(-20, "use most old date");
                        }
                    }
                }

            }

            if (obj != null)
            {
                // Future days are rejected, so a chosen value after today leaves InvoiceDate
                // unchanged.
                var invoiceDate = Parent.ParseDateTime(obj.Value, false);
                if (invoiceDate != null)
                    Parent.InvoiceDate = new DateOcredObject(obj, invoiceDate);
            }

            // Reflects the parent's state, so it is also true when InvoiceDate was already set
            // before this call.
            return Parent.InvoiceDate != null;
        }
    }
}
