/*
 * Finds the most suitable date in OCR text by running a list of date regular expressions over it,
 * rewriting each match into a form that can be parsed, and parsing that form with culture
 * settings. The language list passed to the constructor decides which month names, regional
 * patterns and cultures are used. AnalyzeMethod drives the flow: it picks earliest or latest mode
 * from keywords in the text, then hands SearchDateList and a callback to OcrHelper.SearchString.
 * The callback runs DateValidate, which normalizes, parses and keeps the best date in a captured
 * variable. The winning match then gets its rectangle and reliability updated and is returned with
 * its parsed date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;
using Mivolix.OCR.Parameter;
using Mivolix.OCR.Accounting;
using Mivolix.OCR.Intermediate;

namespace Mivolix.OCR.FileName_Directory
{
    /// <summary>
    /// All pattern getters, as well as ParseDateTime, read the Languages list on every call, so the
    /// patterns and cultures always reflect the list the instance was built with.
    /// </summary>
    public class FilenameDateAnalyzer
    {
        /// <summary>
        /// Pairs one OCR language with one .NET culture name, which ParseDateTime passes to
        /// TryParseDate.
        /// </summary>
        private struct langTable
        {
            public OCRLanguage lang;
            public string langCode;

            public langTable(OCRLanguage eLang, string langCd)
            {
                lang = eLang;
                langCode = langCd;
            }
        }

        /// <summary>
        /// Order matters: ParseDateTime walks this array from the top and returns the first culture
        /// that parses. French and Portuguese each appear twice, so fr-CA is tried before fr-FR and
        /// pt-PT before pt-BR.
        /// </summary>
        private static langTable[] langCodeTable = new langTable[] {
            new langTable(OCRLanguage.LANG_ARA, "ar-SA"),
            new langTable(OCRLanguage.LANG_RUS, "ru-RU"),
            new langTable(OCRLanguage.LANG_TUR, "tr-TR"),
            new langTable(OCRLanguage.LANG_GRE, "el-GR"),
            new langTable(OCRLanguage.LANG_JPN, "ja-JP"),
            new langTable(OCRLanguage.LANG_KRN, "ko-KR"),
            new langTable(OCRLanguage.LANG_CHS, "zh-CN"),
            new langTable(OCRLanguage.LANG_CHT, "zh-TW"),
            new langTable(OCRLanguage.LANG_FRE, "fr-CA"),
            new langTable(OCRLanguage.LANG_FRE, "fr-FR"),
            new langTable(OCRLanguage.LANG_GER, "de-DE"),
            new langTable(OCRLanguage.LANG_SPA, "es-ES"),
            new langTable(OCRLanguage.LANG_ITA, "it-IT"),
            new langTable(OCRLanguage.LANG_POR, "pt-PT"),
            new langTable(OCRLanguage.LANG_POR, "pt-BR"),
            new langTable(OCRLanguage.LANG_DUT, "nl-NL"),
            new langTable(OCRLanguage.LANG_NOR, "nb-NO"),
            new langTable(OCRLanguage.LANG_SWE, "sv-SE"),
            new langTable(OCRLanguage.LANG_FIN, "fi-FI"),
            new langTable(OCRLanguage.LANG_UKR, "uk-UA"),
            new langTable(OCRLanguage.LANG_POL, "pl-PL"),
            new langTable(OCRLanguage.LANG_CZH, "cs-CZ"),
            new langTable(OCRLanguage.LANG_HUN, "hu-HU"),
            new langTable(OCRLanguage.LANG_ROM, "ro-RO"),
            new langTable(OCRLanguage.LANG_SLK, "sk-SK"),
            new langTable(OCRLanguage.LANG_DAN, "da-DK"),
            new langTable(OCRLanguage.LANG_VIE, "vi-VN"),
            new langTable(OCRLanguage.LANG_MLY, "ms-MY"),
            new langTable(OCRLanguage.LANG_THA, "th-TH"),
            new langTable(OCRLanguage.LANG_HEB, "he-IL")
        };

        /// <summary>
        /// Replaced by the constructor argument. Every pattern getter calls Contains on it, so it
        /// must be set before any pattern is read.
        /// </summary>
        List<OCRLanguage> Languages = new List<OCRLanguage>();

        public FilenameDateAnalyzer(List<OCRLanguage> languages)
        {
            Languages = languages;
        }

        /// <summary>
        /// A negative lookbehind placed in front of most patterns, so a date written directly after
        /// one of these phrases, such as "Until 05/17/2019", is not matched. Subclasses can
        /// override it to change the excluded phrases.
        /// </summary>
        protected virtual string strDateIgnore
        {
            get { return  @"(?<!Before |Until |Since |VERIFIED |begins |ends |Order Placed: |Exp Date: |return )"; }
        }
        /// <summary>
        /// Month 1 to 12 with an optional leading zero: "7", "07" and "12" match, while "13" and
        /// "00" do not.
        /// </summary>
        protected string NumberMonth
        {
            get { return @"([0]?[1-9]|[1][012])"; }
        }
        /// <summary>
        /// Day of month. The first alternative also accepts a digit, a dot and a nonzero digit,
        /// such as "1.5"; the others cover 30–31, 10–29 and 1–9 with an optional zero.
        /// </summary>
        protected string NumberDay
        {
            get { return @"([0-9]\.[1-9]|3[01]|[12][0-9]|[0]?[1-9])"; }
        }
        /// <summary>
        /// Four-digit year from 1900 to 2999, in three capture groups; "2[\d0]" admits any digit
        /// after the 2.
        /// </summary>
        protected string Number4Year
        {
            get { return @"((19|2[\d0])([0-9]{2}))"; }
        }
        /// <summary>
        /// Any two digits, so "00" through "99" are accepted as a short year.
        /// </summary>
        protected string Number2Year
        {
            get { return @"([0-9]{2})"; }
        }

        /// <summary>
        /// Builds one capturing alternation of month names: English names and abbreviations first,
        /// then the names of each configured language. Alternatives are tried left to right, and
        /// backtracking reaches later entries when an earlier one leaves the rest of the pattern
        /// unmatched.
        /// </summary>
        protected string strMonth
        {
            get
            {
                // The opening parenthesis is left open here so that the language blocks below can
                // append "|name" entries; it is closed at the end.
                string ret = @"(January|February|March|April|May|June|July|August|September|October|November|December|Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec";
                if (Languages.Contains(OCRLanguage.LANG_ARA))
                {
                    ret += @"|يناير|فبراير|مارس|أبريل|مايو|يونيو|يوليو|أغسطس|سبتمبر|أكتوبر|نوفمبر|ديسمبر";
                }
                if (Languages.Contains(OCRLanguage.LANG_CZH))
                {
                    ret += @"|Leden|únor|březen|duben|květen|červen|červenec|srpen|září|říjen|listopad|prosinec|Jan|únor|březen|duben|květen|červen|červenec|srpen|září|říjen|listopad|prosinec";
                }
                if (Languages.Contains(OCRLanguage.LANG_DAN))
                {
                    ret += @"|Januar|Februar|Marts|April|Maj|Juni|juli|August|afseptember|oktober|November|December|Jan|Februar|Mar|april|Maj|Juni|juli|August|September|Oktober|November|December";
                }
                if (Languages.Contains(OCRLanguage.LANG_GER))
                {
                    ret += @"|Januar|Februar|März|April|Mai|Juni|Juli|August|September|Oktober|November|Dezember|Jan|Februar|März|April|Mai|Juni|Juli|August|September|Oktober|November|Dezember";
                }
                if (Languages.Contains(OCRLanguage.LANG_GRE))
                {
                    ret += @"|Δεκέμβριος|Φεβρουάριος|Μάρτιος|Απριλίου|Μάιος|Ιούνιος|Ιούλιος|Αύγουστος|Σεπτέμβριος|Οκτώβριος|Νοέμβριος|Δεκέμβριος|Ιαν|Φεβ|Μαρ|Απρ|Μαϊ|Ιούνιος|Ιούλιος|Αύγουστος|Σεπτέμβριος|Οκτώβριος|Νοέμβριος|Δεκέμβριος";
                }
                if (Languages.Contains(OCRLanguage.LANG_SPA))
                {
                    ret += @"|Enero|febrero|marzo|abril|mayo|junio|julio|agosto|septiembre|octubre|noviembre|diciembre|Ene|febrero|Mar|Apr|Mayo|Jun|Jul|Aug|Sep|octubre|noviembre|diciembre";
                }
                if (Languages.Contains(OCRLanguage.LANG_FIN))
                {
                    ret += @"|Tammikuu|Helmikuu|Maaliskuu|huh|toukokuu|kes|hei|elokuussa|syyskuu|lokakuu|Marraskuu|joulukuunlopussa|Jan|helmikuu|maaliskuu|huhtikuu|toukokuu|kesäkuu|heinäkuu|elokuu|syy|lok|mar|joujoulukuu";
                }
                if (Languages.Contains(OCRLanguage.LANG_FRE))
                {
                    ret += @"|Janvier|Février|Mars|Avril|Mai|Juin|Juillet|Août|Septembre|Octobre|Novembre|Décembre|Jan|février|mars|avril|mai|juin|juillet|août|septembre|octobre|novembre|décembre";
                }
                if (Languages.Contains(OCRLanguage.LANG_HEB))
                {
                    ret += @"|ינואר|פברואר|מרץ|אפריל|מאי|יוני|יולי|באוגוסט|ספטמבר|אוקטובר|נובמבר|דצמבר|ינו|פבר|מרץ|אפר|מאי|יונ|יול|אוג|ספט|אוק|נוב|דצמבר";
                }
                if (Languages.Contains(OCRLanguage.LANG_HUN))
                {
                    ret += @"|Január|február|március|April|május|június|július|August|szeptember|október|november|december|Jan|február|Mar|április|május|június|július|augusztus|szeptember|október|november|december";
                }
                if (Languages.Contains(OCRLanguage.LANG_ITA))
                {
                    ret += @"|Gennaio|febbraio|marzo|aprile|maggio|giugno|luglio|agosto|settembre|ottobre|novembre|dicembre|Jan|febbraio|Mar|aprile|maggio|giugno|luglio|agosto|settembre|ottobre|novembre|dicembre";
                }
                if (Languages.Contains(OCRLanguage.LANG_DUT))
                {
                    ret += @"|Januari|februari|maart|april|mei|juni|juli|augustus|september|oktober|november|december|Jan|februari|maart|april|mei|juni|juli|augustus|september|oktober|november|december";
                }
                if (Languages.Contains(OCRLanguage.LANG_NOR))
                {
                    ret += @"|Januar|februar|mars|April|mai|juni|juli|august|september|oktober|november|desember|Jan|februar|Mar|april|mai|juni|juli|august|september|oktober|november|desember";
                }
                if (Languages.Contains(OCRLanguage.LANG_POL))
                {
                    ret += @"|Styczeń|lutym|Marzec|kwietnia|Maj|czerwca|lipca|sierpień|wrzesień|październik|listopad|grudnia|Jan|lutym|mar|kwietnia|Maj|czerwiec|lipca|sierpień|wrzesień|październik|listopad|grudzień";
                }
                if (Languages.Contains(OCRLanguage.LANG_ROM))
                {
                    ret += @"|Ianuarie|februarie|martie|aprilie|Mai|iunie|iulie|august|septembrie|octombrie|noiembrie|decembrie|Jan|februarie|Mar|aprilie|Mai|iunie|iulie|august|septembrie|octombrie|noiembrie|decembrie";
                }
                if (Languages.Contains(OCRLanguage.LANG_RUS))
                {
                    ret += @"|января|февраля|марта|апреля|мая|июня|июля|августа|сентября|октября|ноября|декабря";
                }
                if (Languages.Contains(OCRLanguage.LANG_SLK))
                {
                    ret += @"|Január|február|marec|apríl|máj|jún|júl|august|september|október|november|december|Jan|február|marec|apríl|máj|jún|júl|august|september|október|november|december";
                }
                if (Languages.Contains(OCRLanguage.LANG_SWE))
                {
                    ret += @"|Januari|februari|mars|april|maj|juni|juli|augusti|September|oktober|November|December|Jan|februari|mars|april|maj|juni|juli|augusti|september|oktober|november|december";
                }
                if (Languages.Contains(OCRLanguage.LANG_THA))
                {
                    ret += @"|มกราคม|กุมภาพันธ์|มีนาคม|เมษายน|พฤษภาคม|มิถุนายน|กรกฎาคม|สิงหาคม|กันยายน|ตุลาคม|พฤศจิกายน|ธันวาคม|ม.ค.|กุมภาพันธ์|มีนาคม|เมษายน|พฤษภาคม|มิถุนายน|กรกฎาคม|สิงหาคม|กันยายน|ตุลาคม|พฤศจิกายน|ธันวาคม";
                }
                if (Languages.Contains(OCRLanguage.LANG_TUR))
                {
                    ret += @"|Ocak|Şubat|Mart|Nisan|Mayıs|Haziran|Temmuz|Ağustos|Eylül|Ekim|Kasım|AralıkJan|Şubat|Mart|Nisan|Mayıs|Haziran|Temmuz|Ağustos|Eylül|Ekim|Kasım|Aralık";
                }
                if (Languages.Contains(OCRLanguage.LANG_UKR))
                {
                    ret += @"|Січень|Лютого|Березень|Квітень|Травень|Червень|Липень|Серпень|Вересень|Жовтень|Улистопаді|Грудень|Я|Лютий|Березень|Квітень|Травень|Червень|Липень|Серпень|Вересень|Жовтень|Улистопаді|Грудень";
                }
                if (Languages.Contains(OCRLanguage.LANG_VIE))
                {
                    ret += @"|ThángMột|ThángHai|ngày|Thángtư|Tháng|ThángSáu|ThángBảy|ThángTám|ThángChín|ThángMười|ThángMườiMột|ThángMườiHaiJan|ThángHai|Mar|Thángtư|Tháng|Jun|ThángBảy|ThángTám|ThángChín|ThángMười|ThángMườiMột|ThángMườiHai";
                }
                if (Languages.Contains(OCRLanguage.LANG_MLY))
                {
                    ret += @"|Januari|Februari|March|April|May|Jun|Julai|Ogos|September|Oktober|November|Jan|Feb|Mar|April|May|Jun|Julai|Ogos|September|Oktober|Nov|Disember";
                }
                if (Languages.Contains(OCRLanguage.LANG_POR))
                {
                    ret += @"|Janeiro|fevereiro|Março|abril|maio|junho|julho|agosto|setembro|outubro|novembro|dezembro|Jan|fevereiro|Mar|abril|maio|junho|julho|agosto|setembro|outubro|novembro|dezembro";
                }
                // Closes the group opened in the first assignment, so the result is always one
                // balanced group even when no extra language is configured.
                ret += @")";
                return ret;
            }
        }
        /// <summary>
        /// Extra patterns for scripts and word orders that the base list does not cover. Each is
        /// added only when its language is configured, so the array is empty when none of these
        /// languages is present.
        /// </summary>
        private string[] LocalDateList
        {
            get
            {
                List<string> strDateList = new List<string>();
                if (Languages.Contains(OCRLanguage.LANG_JPN))
                {
                    // NNNN年NN月NN日
                    strDateList.AddRange(new string[] { 
                        strDateIgnore + @"\b" + Number4Year  + @"( ?){4}年( ?){4}" + NumberMonth + @"( ?){4}月( ?){4}" + NumberDay + @"( ?){4}日",
                    }
                    );
                    // A separate CultureInfo instance is used here, so changing its calendar below
                    // does not touch any culture used elsewhere.
                    var jp = new CultureInfo("ja-JP");
                    // Each optional calendar of ja-JP may define its own eras; the loop sets the
                    // calendar first so that GetEraName returns names for that calendar.
                    foreach (var c in jp.OptionalCalendars)
                    {
                        jp.DateTimeFormat.Calendar = c;
                        foreach (int eraNo in c.Eras)
                        {
                            // Era name, then a year of one or two digits, then month and day, each
                            // followed by its kanji marker, with up to four spaces allowed between
                            // parts.
                            strDateList.Add(strDateIgnore + @"\b" + jp.DateTimeFormat.GetEraName(eraNo) + @"( ?){4}(\d( ?){2})?\d( ?){4}年( ?){4}" + NumberMonth + @"( ?){4}月( ?){4}" + NumberDay + @"( ?){4}日");
                            // Same form, with 元 written in place of the year number;
                            // NormalizeReplaceDateTime later turns 元 into "1" so it can be parsed.
                            strDateList.Add(strDateIgnore + @"\b" + jp.DateTimeFormat.GetEraName(eraNo) + @"( ?){4}元( ?){4}年( ?){4}" + NumberMonth + @"( ?){4}月( ?){4}" + NumberDay + @"( ?){4}日");
                        }

                    }
                }
                // French forms. Some separator classes also accept "1", ":" or ";" besides "/" or
                // ",", so text such as "17 1 05" can still match as a date.
                if (Languages.Contains(OCRLanguage.LANG_FRE))
                {
                    strDateList.AddRange(new string[] { 
                        strDateIgnore + @"\b" + Number2Year + @"( ?){4}[/,]( ?){4}" + NumberMonth + @"( ?){4}[1/]( ?){4}" + NumberDay,
                        strDateIgnore + @"\b" + NumberMonth + @"( ?){4},( ?){4}" + NumberDay + @"( ?){4},( ?){4}" + Number2Year ,
                        strDateIgnore + @"\b" + strMonth + @"( ?){4}.( ?){4}" + NumberDay + @"( ?){4}[1':;]( ?){4}" + Number2Year ,
                        strDateIgnore + @"\b" + NumberDay + @"( ?){4}-( ?){4}" + NumberMonth + @"( ?){4}-( ?){4}" + Number4Year ,
                        strDateIgnore + @"\b" + NumberDay + @"( ?){4}-( ?){4}" + NumberMonth + @"( ?){4}-( ?){4}" + Number2Year ,
                        strDateIgnore + @"\b" + NumberDay + @"( ?){4}[/,.]( ?){4}" + NumberMonth + @"( ?){4}[/,.]( ?){4}" + Number4Year,
                    }
                    );
                }
                if (Languages.Contains(OCRLanguage.LANG_KRN))
                {
                    // NNNN년 NN월 NN일
                    strDateList.AddRange(new string[] { 
                        strDateIgnore + @"\b" + Number4Year  + @"( ?){4}년( ?){4}" + NumberMonth + @"( ?){4}월( ?){4}" + NumberDay + @"( ?){4}일",
                    }
                    );
                }
                if (Languages.Contains(OCRLanguage.LANG_CHS) || Languages.Contains(OCRLanguage.LANG_CHT))
                {
                    // NNNN年NN月NN日
                    strDateList.AddRange(new string[] { 
                        strDateIgnore + @"\b" + Number4Year  + @"( ?){4}年( ?){4}" + NumberMonth + @"( ?){4}月( ?){4}" + NumberDay + @"( ?){4}日",
                    }
                    );
                }
                // Day, "de", month name, "de", four-digit year. The month comes from strMonth, so
                // Spanish or Portuguese names are included only when that language is configured.
                if (Languages.Contains(OCRLanguage.LANG_SPA) || Languages.Contains(OCRLanguage.LANG_POR))
                {
                    // NN de XXXXX de NNNN
                   strDateList.AddRange(new string[] { 
                        strDateIgnore + @"\b" + NumberDay + @"( ?){4}de( ?){4}" + strMonth + @"( ?){4}de( ?){4}" + Number4Year + @"( ?){4}",
                    }
                    );
                }

                return strDateList.ToArray();
            }
        }

        protected virtual string[] StrBaseDateList
        {
            get
            {
                // The first three patterns need the word "date", with an optional single
                // whitespace, directly before the digits. The rest use the ignore lookbehind plus
                // a word boundary. Every "( ?){4}" allows zero to four spaces between the parts.
                return new string[] { 
                    @"(?<=date\s?)" + NumberMonth + @"( ?){4}[/]?( ?){4}" + NumberDay + @"( ?){4}[/]( ?){4}" + Number4Year,
                    @"(?<=date\s?)" + Number4Year + @"( ?){4}[/]( ?){4}" + NumberMonth + @"( ?){4}[/]( ?){4}" + NumberDay,
                    @"(?<=date\s?)" + NumberMonth + @"( ?){4}[/]( ?){4}" + NumberDay + @"( ?){4}[/]( ?){4}" + Number2Year ,
                    strDateIgnore + @"\b" + NumberMonth + @"( ?){4}[/]?( ?){4}" + NumberDay + @"( ?){4}[/]( ?){4}" + Number4Year,
                    strDateIgnore + @"\b" + Number4Year + @"( ?){4}[/]( ?){4}" + NumberMonth + @"( ?){4}[/]( ?){4}" + NumberDay,
                    strDateIgnore + @"\b" + NumberMonth + @"( ?){4}[/]( ?){4}" + NumberDay + @"( ?){4}[/]( ?){4}" + Number2Year ,
                    strDateIgnore + @"\b" + Number4Year + @"( ?){4}-( ?){4}" + NumberMonth + @"( ?){4}-( ?){4}" + NumberDay ,
                    strDateIgnore + @"\b" + NumberMonth + @"( ?){4}-( ?){4}" + NumberDay + @"( ?){4}-( ?){4}" + Number4Year ,
                    strDateIgnore + @"\b" + NumberMonth + @"( ?){4}-( ?){4}" + NumberDay + @"( ?){4}-( ?){4}" + Number2Year ,
                    strDateIgnore + @"\b" + NumberDay + @"( ?){4}[/:,.]( ?){4}" + NumberMonth + @"( ?){4}[/:,.]( ?){4}" + Number4Year,
                    strDateIgnore + @"\b" + strMonth + @"( ?){4}" + NumberDay + @"( ?){4},( ?){4}" + Number4Year ,
                    strDateIgnore + @"\b" + strMonth + @"( ?){4}" + NumberDay + @"( ?){4},( ?){4}" + Number2Year ,
                    strDateIgnore + @"\b" + strMonth + @"( ?){4}" + NumberDay + @"( ?){4}[':;]( ?){4}" + Number2Year ,
                    strDateIgnore + @"\b" + strMonth + @"( ?){4}-( ?){4}" + NumberDay + @"( ?){4}-( ?){4}" + Number4Year ,
                    strDateIgnore + @"\b" + strMonth + @"( ?){4}-( ?){4}" + NumberDay + @"( ?){4}-( ?){4}" + Number2Year ,
                    strDateIgnore + @"\b" + strMonth + @"( ?){4}[\.,]( ?){4}" + NumberDay + @"( ?){4}[':;]( ?){4}" + Number2Year,
                    strDateIgnore + @"\b" + strMonth + @"( ?){4}" + NumberDay + @"( ?){4}" + Number4Year ,
                    strDateIgnore + @"\b" + NumberDay + @"[ .,]{0,4}" + strMonth + @"[ .,]{0,4}" + Number4Year ,
                    strDateIgnore + @"\b" + NumberDay + @"( ?){4}-( ?){4}" + strMonth + @"( ?){4}-( ?){4}" + Number4Year ,
                    strDateIgnore + @"\b" + NumberDay + @"( ?){4}-( ?){4}" + strMonth + @"( ?){4}-( ?){4}" + Number2Year ,
                    strDateIgnore + @"\b" + NumberDay + @"( ?){4}" + strMonth + @"( ?){4}" + Number2Year ,
                    strDateIgnore + @"\b" + Number4Year + @"( ?){4}-( ?){4}" + strMonth + @"( ?){4}-( ?){4}" + NumberDay,
                    strDateIgnore + @"\b" + Number4Year + @"( ?){4}" + strMonth + @"( ?){4}" + NumberDay,
                    strDateIgnore + @"\b" + NumberDay + @"( ?){4}( ?){4}" + strMonth + @"( ?){4}[':;]( ?){4}" + Number2Year ,
                    strDateIgnore + @"\b" + NumberMonth + @"( ?){4} ( ?){4}" + NumberDay + @"( ?){4} ( ?){4}" + Number4Year ,
                    strDateIgnore + @"\b" + NumberMonth + @"( ?){4} ( ?){4}" + NumberDay + @"( ?){4} ( ?){4}" + Number2Year ,
                    strDateIgnore + @"\b" + strMonth + @"( ?){4}( ?){4}" + NumberDay + @"( ?){4}[ 1':;]( ?){4}" + Number2Year ,
                    strDateIgnore + @"\b" + strMonth + @"( ?){4}\.( ?){4}" + NumberDay + @"( ?){4}[,:;]( ?){4}" + Number4Year
                    };
            }
        }

        protected string[] StrDateList
        {
            get
            {
                // Base patterns come first and local ones after; the resulting order is the order
                // in which SearchDateList hands them to the search.
                return StrBaseDateList.Concat(LocalDateList).ToArray();
            }
        }

        /// <summary>
        /// Runs a fixed chain of rewrite steps on a matched date string. Each step works on the
        /// output of the ones before it, so their order matters: the punctuation-to-comma steps,
        /// for example, feed the comma-to-slash steps further down.
        /// </summary>
        protected string NormalizeReplaceDateTime(string dateString)
        {
            if (!string.IsNullOrEmpty(dateString))
            {
                bool bDatePeriod = false;
                // Turns the 元 first-year marker from the Japanese era patterns into a digit.
                dateString = dateString.Replace("元", "1");

                // A dotted year-first date such as "2019.05.17" becomes "2019/05/17".
                if (OcrHelper.IsMatchExact(dateString, @"\d{4}\.\d{2}\.\d{2}"))
                    dateString = dateString.Replace(".", "/");
                // Apostrophes, colons and semicolons all become commas, so "Mar 5'19" reads as
                // "Mar 5,19".
                if (dateString.IndexOf("'") != -1)
                    dateString = dateString.Replace("'", ",");
                if (!bDatePeriod && dateString.IndexOf(":") != -1)
                    dateString = dateString.Replace(":", ",");
                if (dateString.IndexOf(";") != -1)
                    dateString = dateString.Replace(";", ",");
                // When a letter or digit is followed by a dot and a digit, every dot is removed:
                // "Mar.5,19" becomes "Mar5,19".
                if (OcrHelper.IsMatchExact(dateString, @"\w\.\d"))
                    dateString = dateString.Replace(".", "");
                // Inserts a comma four characters from the end, so "Mar 052019" becomes "Mar
                // 05,2019".
                if (OcrHelper.IsMatchExact(dateString, @"\w{3}.*\d{6}"))
                    dateString = dateString.Insert(dateString.Length - 4, ",");
                // Adds a slash after the first two digits: "0517/2019" becomes "0517"-split into
                // "05/17/2019".
                if (OcrHelper.IsMatchExact(dateString, @"\d{4}/20\d{2}"))
                    dateString = dateString.Insert(2, "/");
                // Replaces the character at index 7 with "0", so a year read as "2619" in
                // "05/17/2619" becomes "05/17/2019". Substring(8, 2) keeps only two characters
                // after it.
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d{2}\/2[1-9][01][0-9]"))
                    dateString = dateString.Substring(0, 7) + @"0" + dateString.Substring(8, 2);
                // The same year repair for a single-digit month: "05/7/2519" becomes "05/7/2019".
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d\/2[1-9][01][0-9]"))
                    dateString = dateString.Substring(0, 6) + @"0" + dateString.Substring(7, 2);
                // Three letters and five digits: "Mar05123" becomes "Mar05/23", dropping the
                // character at index 5.
                if (OcrHelper.IsMatchExact(dateString, @"[A-z]{3}\d{5}"))
                    dateString = dateString.Substring(0, 5) + @"/" + dateString.Substring(6, 2);
                // Three letters at the start and four digits: "Mar0523" becomes "Mar05/23".
                if (OcrHelper.IsMatchExact(dateString, @"^[A-z]{3}\d{4}"))
                    dateString = dateString.Substring(0, 5) + @"/" + dateString.Substring(5, 2); 
                if (dateString.IndexOf("\t") != -1)
                    dateString = dateString.Replace("\t", "");
                // Commas between two-digit groups become slashes: "05,17/19" and, in the next
                // step, "05,17,19" both become "05/17/19".
                if (OcrHelper.IsMatchExact(dateString, @"\d{2},\d{2}/\d{2}"))
                    dateString = dateString.Replace(",", "/");
                if (OcrHelper.IsMatchExact(dateString, @"\d{2},\d{2},\d{2}"))
                    dateString = dateString.Replace(",", "/");
                // Seven digits, a comma and two digits: "2019105,17" becomes "2019/05/17",
                // dropping the characters at indexes 4 and 7.
                if (OcrHelper.IsMatchExact(dateString, @"\d{7},\d{2}"))
                    dateString = dateString.Substring(0, 4) + @"/" + dateString.Substring(5, 2) + @"/" + dateString.Substring(8, 2);
                // A "1" at index 7 is taken as a slash: "2019/05117" becomes "2019/05/17".
                if (OcrHelper.IsMatchExact(dateString, @"20\d{2}/\d{2}1\d{2}"))
                    dateString = dateString.Substring(0, 7) + @"/" + dateString.Substring(8, 2);
                // "1" at indexes 2 and 5 is read as a slash: "05117119" becomes "05/17/19".
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}1\d{2}1\d{2}"))
                    dateString = dateString.Substring(0, 2) + @"/" + dateString.Substring(3, 2) + @"/" + dateString.Substring(6, 2);
                // Six digits beginning with 20, a slash and two more characters: "201905/17"
                // becomes "2019/05/17".
                if (OcrHelper.IsMatchExact(dateString, @"20\d{4}\/[\w\d]{2}"))
                    dateString = dateString.Substring(0, 4) + @"/" + dateString.Substring(4, 2) + @"/" + dateString.Substring(7, 2);
                // "0517119" becomes "05/17/19"; the "1" at index 4 is dropped.
                if (OcrHelper.IsMatchExact(dateString, @"[01]\d{3}1\d{2}"))
                    dateString = dateString.Substring(0, 2) + @"/" + dateString.Substring(2, 2) + @"/" + dateString.Substring(5, 2);
                // Whitespace becomes "0" first, then the characters at indexes 4 and 7 are
                // replaced by slashes: "2 19105/17" becomes "2019105/17" and then "2019/05/17".
                if (OcrHelper.IsMatchExact(dateString, @"2\s[01][0-9]1[01][1-9]/\d{2}"))
                {
                    dateString = Regex.Replace(dateString, @"\s", "0");
                    dateString = dateString.Substring(0, 4) + @"/" + dateString.Substring(5, 2) + @"/" + dateString.Substring(8, 2);
                }
                // "2019105/17" becomes "2019/05/17" by replacing index 4 with a slash.
                if (OcrHelper.IsMatchExact(dateString, @"20\d{2}1\d{2}/\d{2}"))
                    dateString = dateString.Substring(0, 4) + @"/" + dateString.Substring(5, 5);
                // "05/17119" becomes "05/17/19".
                if (OcrHelper.IsMatchExact(dateString, @"\d{2}\/\d{2}1\d{2}"))
                    dateString = dateString.Substring(0, 2) + @"/" + dateString.Substring(3, 2) + @"/" + dateString.Substring(6, 2);
                // Upper-case month abbreviation, one whitespace, four digits: "MAR 0519" becomes
                // "MAR05/19".
                if (OcrHelper.IsMatchExact(dateString, @"((JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC))\s\d{4}"))
                    dateString = dateString.Substring(0, 3) + dateString.Substring(4, 2) + @"/" + dateString.Substring(6, 2);
            }
            // Null or empty input skips every step and is returned as is.
            return dateString;
        }

        protected virtual string[] SearchDateList
        {
            get
            {
                List<string> ret = new List<string>();
                foreach (string s in StrDateList)
                {
                    // The trailing word boundary stops a match from ending in the middle of a
                    // longer number or word.
                    ret.Add(s + @"\b");
                }
                return ret.ToArray();
            }
        }

        /// <summary>
        /// Counts occurrences by length difference: "05/17/2019" with '/' gives 10 − 8 = 2.
        /// </summary>
        public static int CountChar(string s, char c)
        {
            return s.Length - s.Replace(c.ToString(), "").Length;
        }

        /// <summary>
        /// Normalizes and parses one candidate, then decides whether it beats the best date so far.
        /// mostOldTime holds the best date in both modes despite its name, and is updated through
        /// ref so the caller's captured variable changes too.
        /// </summary>
        protected bool DateValidate(ref CFoundObject data, ref DateTime? mostOldTime, bool bUseMostOldTime)
        {
            // The normalized text is written back into the found object, so the value later
            // returned by AnalyzeMethod is the rewritten form, not the raw OCR text.
            data.OcredObj.Value = NormalizeReplaceDateTime(data.OcredObj.Value);
            DateTime? dateVal = ParseDateTime(data.OcredObj.Value);
            // Only dates strictly after midnight on 2000-01-01 and strictly before the current
            // moment qualify; a null parse is rejected here.
            if (dateVal != null && dateVal > new DateTime(2000, 1, 1) && dateVal < DateTime.Now)
            {
                // Earliest mode: a candidate replaces the best only when it is strictly earlier,
                // so among equal dates the first one found is kept.
                if (bUseMostOldTime && (dateVal < mostOldTime))
                {
                    mostOldTime = dateVal;
                    return true;
                }
                // Latest mode: a candidate replaces the best only when it is strictly later, so
                // equal dates again keep the first one found.
                if (!bUseMostOldTime && (dateVal > mostOldTime))
                {
                    mostOldTime = dateVal;
                    return true;
                }
            }
            return false;
        }

        private bool IsNeedUseOldDate(string ocredString)
        {
            // Earliest-date mode is used when searching the text for the keywords below returns
            // null; when any of them is found, the latest date is wanted instead.
            bool bMatch = (OcrHelper.SearchString(ocredString, NewDateRequireList, null, true, 0, null, null) == null);
            return bMatch;
        }

        /// <summary>
        /// Keywords whose presence switches AnalyzeMethod to picking the latest date.
        /// </summary>
        private string[] NewDateRequireList = {"hotel", "parking", "room", "Marriot", "courtyard", "Hilton", "Departure"};

        /// <summary>
        /// Returns null when no candidate passes DateValidate. Otherwise it returns the best match
        /// with its parsed date, after updating its rectangle and reliability in ocredData.
        /// </summary>
        public DateOcredObject AnalyzeMethod(ChrInfoList ocredData, string ocredString)
        {
            bool bUseMostOldTime = IsNeedUseOldDate(ocredString);
            CFoundObject foundObj = null;
            // Latest mode keeps this seed. Because DateValidate accepts only dates after it, the
            // first valid candidate always replaces it.
            DateTime? mostOldTime = new DateTime(2000, 1, 1);
            mostOldTime = new DateTime(2000, 1, 1);
            // For the earliest-date search the starting value is now, so a date of today or
            // earlier can win, which matches TryParseDate returning dates up to today.
            if (bUseMostOldTime)
                mostOldTime = DateTime.Now;
            // For every pattern match the callback normalizes and validates the candidate and
            // records it in foundObj whenever it improves on mostOldTime. Both locals are
            // captured, so the last improvement seen is what remains after the search.
            OcrHelper.SearchString(ocredString, SearchDateList, null, true, 0,  (ref CFoundObject canInfo) => 
                                                                                    { if (DateValidate(ref canInfo, ref mostOldTime, bUseMostOldTime))
                                                                                           foundObj = canInfo; 
                                                                                      return false; }, null);
            if (foundObj != null)
            {
                OcredObject result = foundObj.OcredObj;
                // The rectangle and character-confidence reliability are updated only for the
                // final winner, not for each candidate.
                ocredData.UpdateOcredObjectRect(result);
                ocredData.UpdateReliabilityByCaractorConfidence(ref result);
                // The value has already been normalized by DateValidate, so this parse reads the
                // same rewritten text that won.
                DateTime? dt = ParseDateTime(result.Value);
                if (dt != null)
                {
                    // Older dates lose reliability by one point per calendar year: a date two
                    // calendar years before the current one calls AdjustReliability with −2, and
                    // one from the current year with 0.
                    var dateDiff = DateTime.Now.Year - dt.Value.Year;
                    result.AdjustReliability(-dateDiff, "Adjust year span");
                }
                // dt can be null here if the second parse fails, in which case no year adjustment
                // is made and the object carries a null date.
                return new DateOcredObject(result, dt);
            }
            return null;
        }

        /// <summary>
        /// Parses with a single culture and turns every failure, including an unknown culture name
        /// or an exception, into null.
        /// </summary>
        private DateTime? TryParseDate(string dateString, string CultureName)
        {
            try
            {
                DateTime rDate;

                // AssumeLocal treats a parsed value without a time zone as local time.
                // Constructing CultureInfo with an unknown name throws an ArgumentException
                // subtype, which the handlers below absorb.
                if (DateTime.TryParse(dateString, new System.Globalization.CultureInfo(CultureName), DateTimeStyles.AssumeLocal, out rDate))
                {
                    // Only dates up to today are returned. A date in the future makes this
                    // culture count as a failure, and the next culture is tried.
                    if (rDate < DateTime.Today.AddDays(1))
                        return rDate;
                }
            }
            catch (ArgumentNullException)
            { }
            catch (FormatException)
            { }
            catch (ArgumentException)
            { }
            catch (Exception)
            { }
            return null;
        }

        /// <summary>
        /// Tries the cultures of every configured language in table order and returns the first
        /// successful parse. A numeric date such as "05/04/2019" therefore takes the day or month
        /// order of the first culture that accepts it.
        /// </summary>
        protected DateTime? ParseDateTime(String date)
        {
            try
            {
                DateTime? ret;
                foreach (langTable l in langCodeTable)
                {
                    if (Languages.Contains(l.lang))
                    {
                        ret = TryParseDate(date, l.langCode);
                        if (ret != null)
                            return ret;
                    }
                }
                // en-US is reached only when no configured culture parsed the value; its result,
                // possibly null, is returned directly.
                ret = TryParseDate(date, "en-US");
                return ret;
            }
            catch (ArgumentNullException)
            {}
            catch (FormatException)
            {}
            catch (ArgumentException)
            {}
            catch (Exception)
            {}
            // Any exception during the loop, for example from reading the language list, ends with
            // null instead of propagating.
            return null;
        }
    }
}
