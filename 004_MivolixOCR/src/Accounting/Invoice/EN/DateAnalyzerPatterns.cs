using System.Linq;

namespace Mivolix.OCR.Accounting.Invoice.EN
{
    /// <summary>
    /// US date patterns and the invoice-date and due-date labels. The date patterns carry the
    /// named groups NumberDay, NumberMonth, Number4Year, Number2Year and strMonth, from which
    /// NormalizeDateString rebuilds a month-first date; the label lists also hold the French
    /// labels of Canadian invoices, which share this master.
    /// </summary>
    public class DateAnalyzerPatterns : IDateString
    {
        /// <summary>
        /// Day of the month, 1 to 31, with or without a leading zero.
        /// </summary>
        protected virtual string NumberDay { get => @"(?<NumberDay>(0?[1-9]|[12][0-9]|3[01]))(?!\d)"; }

        /// <summary>
        /// Month number, 1 to 12, with or without a leading zero.
        /// </summary>
        protected virtual string NumberMonth { get => @"(?<NumberMonth>(0?[1-9]|1[0-2]))(?!\d)"; }

        protected virtual string Number4Year { get => @"(?<Number4Year>((19|20)\d{2}))\b"; }

        protected virtual string Number2Year { get => @"(?<Number2Year>(\d{2}))\b"; }

        /// <summary>
        /// English month names, full or abbreviated; en-US parsing reads both.
        /// </summary>
        protected virtual string strMonth
        {
            get => @"(?<strMonth>(January|February|March|April|May|June|July|August|September|October|November|December|Jan|Feb|Mar|Apr|Jun|Jul|Aug|Sep|Oct|Nov|Dec))";
        }

        /// <summary>
        /// Up to four spaces that recognition may put around a separator.
        /// </summary>
        protected virtual string TotalSpaceLength { get => @"( ?){4}"; }

        /// <summary>
        /// Four-digit-year dates, month first as written in the US: 01/15/2026, Jan. 15, 2026,
        /// 15 Jan 2026 and 2026-01-15.
        /// </summary>
        public virtual string[] StrDateList4Year
        {
            get
            {
                return new string[]
                {
                    @"\b" + NumberMonth + TotalSpaceLength + @"[/,.\-]" + TotalSpaceLength + NumberDay + TotalSpaceLength + @"[/,.\-]" + TotalSpaceLength + Number4Year,
                    @"\b" + strMonth + @"\.?" + TotalSpaceLength + @"[,\-]?" + TotalSpaceLength + NumberDay + TotalSpaceLength + @"[,.'/\-]?" + TotalSpaceLength + Number4Year,
                    @"\b" + NumberDay + TotalSpaceLength + @"[/.\-]?" + TotalSpaceLength + strMonth + @"\.?" + TotalSpaceLength + @"[/,\-]?" + TotalSpaceLength + Number4Year,
                    @"\b" + Number4Year + @"[/.\-]" + NumberMonth + @"[/.\-]" + NumberDay,
                };
            }
        }

        /// <summary>
        /// Two-digit-year dates; separators are required so a run of digits is not read as a date.
        /// </summary>
        public virtual string[] StrDateList2Year
        {
            get
            {
                return new string[]
                {
                    @"\b" + NumberMonth + TotalSpaceLength + @"[/.\-]" + TotalSpaceLength + NumberDay + TotalSpaceLength + @"[/.\-]" + TotalSpaceLength + Number2Year,
                    @"\b" + strMonth + @"\.?" + TotalSpaceLength + @"[,\-]?" + TotalSpaceLength + NumberDay + TotalSpaceLength + @"[,'/\-]" + TotalSpaceLength + Number2Year,
                };
            }
        }

        /// <summary>
        /// Four-digit-year forms are tried before two-digit-year forms.
        /// </summary>
        public virtual string[] DateList
        {
            get { return StrDateList4Year.Concat(StrDateList2Year).ToArray(); }
        }

        /// <summary>
        /// Dates printed beside labels that are not the invoice or due date.
        /// </summary>
        public virtual string[] NGDateList
        {
            get
            {
                return new string[]
                {
                    @"\b(Ship(ping|ped)?|Order|Print(ed)?|Delivery|P\.?O\.?)\s*Date\s*:?[ \t]*[\w/.,\- ]{0,18}",
                };
            }
        }

        /// <summary>
        /// Invoice-date labels, most specific first; a bare "Date" comes last.
        /// </summary>
        public virtual string[] InvoiceDateSearchStr
        {
            get
            {
                return new string[]
                {
                    @"\bInvoice\s*Date",
                    @"\bDate\s*of\s*Invoice",
                    @"\bInv\.?\s*Date",
                    @"\bBill(ing)?\s*Date",
                    @"\bIssue\s*Date",
                    @"\bDate\s*Issued",
                    @"\bDate\s*de\s*(la\s*)?facture",
                    @"\bDate\s*d'?\s*[ée]mission",
                    @"\bDate\b",
                };
            }
        }

        /// <summary>
        /// Labels holding the word "Date" that are not the invoice date.
        /// </summary>
        public virtual string[] InvoiceDateIgnoreSearchStr
        {
            get
            {
                return new string[]
                {
                    @"\bDue\s*Date",
                    @"\bDate\s*Due",
                    @"\b(Ship(ping|ped)?|Order|Print(ed)?|Delivery|Payment|Start|End|P\.?O\.?)\s*Date",
                    @"\bDate\s*d'?\s*[ée]ch[ée]ance",
                    @"\bDate\s*(de\s*)?(livraison|commande|paiement)",
                };
            }
        }

        public virtual string[] DueDateSearchStr
        {
            get
            {
                return new string[]
                {
                    @"\bDue\s*Date",
                    @"\bPayment\s*Due(\s*Date)?",
                    @"\bDate\s*Due",
                    @"\bDue\s*By",
                    @"\bPay(ment)?\s*By",
                    @"\bDate\s*d'?\s*[ée]ch[ée]ance",
                    @"\b[ÉE]ch[ée]ance",
                    @"\bPayable\s*le",
                };
            }
        }

        /// <summary>
        /// "Due" also stands in amount labels, which never hold the due date.
        /// </summary>
        public virtual string[] DueDateIgnoreSearchStr
        {
            get
            {
                return new string[]
                {
                    @"\b(Amount|Balance|Total|Past|Montant)\s*Due",
                };
            }
        }
    }
}
