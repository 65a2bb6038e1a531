namespace Mivolix.OCR.Accounting
{
    /// <summary>
    /// OCR言語指定
    /// </summary>
    public enum AccountingOcrLanguage
    {
        /// <summary>
        /// アメリカ英語
        /// </summary>
        English,

        /// <summary>
        /// カナダ英語
        /// </summary>
        CanadianEnglish,

        /// <summary>
        /// オーストラリア英語
        /// </summary>
        EnglishAustralia,

        /// <summary>
        /// A fourth language choice, next to the English variants listed above.
        /// </summary>
        CanadianFrench,
    }
}
