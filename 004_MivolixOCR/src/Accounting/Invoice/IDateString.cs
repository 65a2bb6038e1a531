namespace Mivolix.OCR.Accounting.Invoice
{
    /// <summary>
    /// インボイス解析に使用する日付情報
    /// </summary>
    public interface IDateString
    {
        /// <summary>
        /// 請求日付順に検索する文字
        /// </summary>
        string[] InvoiceDateSearchStr
        {
            // Search words for the invoice date, which the summary says are tried in order.
            get;
        }

        /// <summary>
        /// 請求日付順に除外する文字
        /// </summary>
        string[] InvoiceDateIgnoreSearchStr
        {
            // Words whose presence excludes a candidate invoice date.
            get;
        }

        /// <summary>
        /// 支払日付順に検索する文字
        /// </summary>
        string[] DueDateSearchStr { get; }

        /// <summary>
        /// 支払日付除外処理用ワードリスト
        /// </summary>
        string[] DueDateIgnoreSearchStr
        {
            // Words whose presence excludes a candidate due date.
            get;
        }

        /// <summary>
        /// 適正として扱う日付リスト
        /// </summary>
        string[] DateList { get; }

        /// <summary>
        /// NGとして扱う日付リスト
        /// </summary>
        string[] NGDateList { get; }
    }
}
