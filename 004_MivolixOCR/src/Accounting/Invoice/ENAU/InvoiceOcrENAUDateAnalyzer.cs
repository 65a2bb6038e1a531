/*
 * Defines Australian date recognition in two parts. The first is a pattern set that puts AU
 * keyword phrases and day-first date regexes ahead of the inherited lists. The second is a date
 * analyzer that runs invoice-date, terms and due-date element analyzers over those patterns. Each
 * element analyzer gets the date analyzer as its parent and uses the patterns through it. Most
 * lists are built by concatenation, so every read of a property allocates a new array that holds
 * the AU entries first and then the base entries.
 */
using Mivolix.OCR.Accounting.Invoice.EN;
using System.Collections.Generic;
using System.Linq;

namespace Mivolix.OCR.Accounting.Invoice.ENAU
{
    /////////////////////////////////////////////////////////////////////////////////////////////////
    #region 2019.02.12 DateAnalyzerENAUPatterns
    public class DateAnalyzerENAUPatterns : DateAnalyzerPatterns
    {
        /// <summary>
        /// List of strings showing the date of ordering at the beginning of the Date item
        /// </summary>
        public override string[] InvoiceDateSearchStr => new string[]
         {
            "PO date",
            "Period Ended:",
            "Dated",
            "Period Commencing:",
            "(Invoice|Date) issued",
            "Posting date",
            "Issued:"
         }.Concat(base.InvoiceDateSearchStr).ToArray();
        /// <summary>
        /// Day-first numeric forms. Each ( ?){4} allows zero to four spaces. In the four-digit-year
        /// and month-name forms the separators are optional, but in the two-digit-year form they
        /// are required.
        /// </summary>
        public override string[] DateList => new string[]
         {
            @"\b" + NumberDay + @"( ?){4}[,.'\-/]?" + NumberMonth + @"( ?){4}[,.'\-/]?" + Number4Year,
            @"\b" + NumberDay + @"( ?){4}[,.'\-/]" + NumberMonth + @"( ?){4}[,.'\-/]" + Number2Year,
            @"\b" + NumberDay + @"( ?){4}[,.'\-/]?" + strMonth + @"( ?){4}[,.'\-/]?" + Number4Year,
         }.Concat(base.DateList).ToArray();
        /// <summary>
        /// Due-date phrases placed before the base list. The D(u|ih)e alternative matches both "Due
        /// Date" and "Dihe Date".
        /// </summary>
        public override string[] DueDateSearchStr => new string[]
         {
            "Total Amount Due Payable By:",
            @"D(u|ih)e\sDate",
            "Payment to be made by:",
            "End date",
            @"Please Pay (Invoice )?By",
            "Pay by:"
         }.Concat(base.DueDateSearchStr).ToArray();

        /// <summary>
        /// The two-digit year allows an optional single space between its two digits and accepts
        /// the letter O where a digit is expected. For example "19", "1 9" and "2O" all match, and
        /// \b requires a word boundary after the year.
        /// </summary>
        protected override string Number2Year { get => @"(?<Number2Year>([0-9|O][ ]?[0-9O]))\b"; }
        /// <summary>
        /// This list does not concatenate base.StrDateList2Year, so it fully replaces the inherited
        /// two-digit-year forms. The forms are month-name first, numeric month/day/year, day then
        /// month name, and year-first.
        /// </summary>
        public override string[] StrDateList2Year => new string[]
        {
            @"\b" + strMonth + @"( ?){4}[.,\-]?" + NumberDay + @"( ?){4}[,.'/\- ]( ?){4}" + Number2Year,
            @"\b" + strMonth + @"( ?){4}[.,\-]?" + NumberDay + @"( ?){4}[,.'/17\-]( ?){4}" + Number2Year,
            @"\b" + NumberMonth + @"( ?){4}[/,.\-]( ?){4}" + NumberDay + @"( ?){4}[/,.\-]( ?){4}" + Number2Year,
            @"\b" + NumberDay + @"( ?){4}[,.'-]?" + strMonth + @"( ?){4}[,.'\-]?" + Number2Year,
            @"\b" + Number2Year + @"( ?){4}[/,.\-]( ?){4}" + NumberMonth + @"( ?){4}[/,.\-]( ?){4}" + NumberDay
        };
    }
    #endregion 2019.02.12
    /////////////////////////////////////////////////////////////////////////////////////////////////

    /////////////////////////////////////////////////////////////////////////////////////////////////
    #region InvoiceOcrENAUDateAnalyzer
    public class InvoiceOcrENAUDateAnalyzer : InvoiceOcrENDateAnalyzer
    {
        /// <summary>
        /// The property reads and writes the inherited _elementAnalyzers field directly, so
        /// InitializeElementAnalyzer's assignment is stored there.
        /// </summary>
        protected override AbsInvoiceOcrDateElementAnalyzer[] ElementAnalyzers { get => _elementAnalyzers; set => _elementAnalyzers = value; }
        /// <summary>
        /// A null pattern argument is replaced by a new AU pattern set. Any non-null pattern, even
        /// one that is not AU, is used as given.
        /// </summary>
        public InvoiceOcrENAUDateAnalyzer(DateAnalyzerPatterns pattern) : base(pattern ?? new DateAnalyzerENAUPatterns()) { }

        #region Public Method

        /// <summary>
        /// Rebuilds the analyzer list on every call and replaces any earlier list.
        /// </summary>
        public override void InitializeElementAnalyzer()
        {
            // Analyzers are listed in this order: invoice date, then terms, then due date.
            ElementAnalyzers = new AbsInvoiceOcrDateElementAnalyzer[]
            {
                new InvoiceOcrENAUDate_InvoiceDateAnalyzer(this),
                new InvoiceOcrENAUDate_TermsAnalyzer(this),
                new InvoiceOcrENAUDate_DueDateAnalyzer(this),
            };
        }
        #endregion Public Method
    }
    #endregion // InvoiceOcrENAUCInvoiceDateAnalyzer
    /////////////////////////////////////////////////////////////////////////////////////////////////

    /////////////////////////////////////////////////////////////////////////////////////////////////
    #region InvoiceOcrENAUDate_DueDateAnalyzer

    public class InvoiceOcrENAUDate_DueDateAnalyzer : InvoiceOcrENDate_DueDateAnalyzer
    {
        /// <summary>
        /// Adds no behaviour to the EN due-date analyzer. It only narrows the parent type to the AU
        /// date analyzer.
        /// </summary>
        public InvoiceOcrENAUDate_DueDateAnalyzer(InvoiceOcrENAUDateAnalyzer parent) : base(parent) { }
    }

    #endregion InvoiceOcrENAUDate_DueDateAnalyzer
    /////////////////////////////////////////////////////////////////////////////////////////////////

    /////////////////////////////////////////////////////////////////////////////////////////////////
    #region InvoiceOcrENAUDate_InvoiceDateAnalyzer
    public class InvoiceOcrENAUDate_InvoiceDateAnalyzer : InvoiceOcrENDate_InvoiceDateAnalyzer
    {
        /// <summary>
        /// Adds no behaviour to the EN invoice-date analyzer. It only narrows the parent type to
        /// the AU date analyzer.
        /// </summary>
        public InvoiceOcrENAUDate_InvoiceDateAnalyzer(InvoiceOcrENAUDateAnalyzer parent) : base(parent) { }
    }
    #endregion InvoiceOcrENAUDate_InvoiceDateAnalyzer
    /////////////////////////////////////////////////////////////////////////////////////////////////

    /////////////////////////////////////////////////////////////////////////////////////////////////
    #region InvoiceOcrENAUDate_TermsAnalyzer
    public class InvoiceOcrENAUDate_TermsAnalyzer : InvoiceOcrDate_TermsAnalyzerBase
    {
        /// <summary>
        /// Built on the generic terms analyzer base, not an EN terms analyzer, and it receives the
        /// EN terms replace patterns.
        /// </summary>
        public InvoiceOcrENAUDate_TermsAnalyzer(InvoiceOcrENAUDateAnalyzer parent) : base(parent, new TermsENReplaceRegexPatterns()) { }
    }
    #endregion InvoiceOcrENAUDate_TermsAnalyzer
    /////////////////////////////////////////////////////////////////////////////////////////////////
}
