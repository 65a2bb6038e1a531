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

        // The same languages under the names the receipt manager uses.
        EN_US = English,
        EN_CA = CanadianEnglish,
        FR_CA = CanadianFrench,
        EN_AU = EnglishAustralia,
        EnglishOtherThanAustraliaAndCanada = English,
        EnglishCanada = CanadianEnglish,
        FranceCanada = CanadianFrench,
        EnglishAustraria = EnglishAustralia,
        USEnglish = English,
        CAEnglish = CanadianEnglish,
        CAFrench = CanadianFrench,
        AUEnglish = EnglishAustralia,
    }
}
