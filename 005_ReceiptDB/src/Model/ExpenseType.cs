namespace ReceiptDB.Model
{
    /// <summary>
    /// 経費種別</summary>
    public enum ExpenseType
    {
        /// <summary>
        /// 未分類（その他）
        /// </summary>
        None = 0,

        /// <summary>
        /// 個人
        /// </summary>
        Personal = 1,

        /// <summary>
        /// 事業
        /// </summary>
        Business = 2,

        /// <summary>
        /// 地方での事業
        /// </summary>
        Business2 = 3,
    }
}
