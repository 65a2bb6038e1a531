namespace Mivolix.OCR.Parameter
{
    /// <summary>
    /// OCR言語指定
    /// </summary>
    public enum OCRLanguage
    {
        /// <summary>
        /// ロシア語
        /// </summary>
        LANG_RUS,

        /// <summary>
        /// トルコ語
        /// </summary>
        LANG_TUR,

        /// <summary>
        /// ギリシャ語
        /// </summary>
        LANG_GRE,

        /// <summary>
        /// 日本語
        /// </summary>
        LANG_JPN,

        /// <summary>
        /// 韓国語
        /// </summary>
        LANG_KRN,

        /// <summary>
        /// 簡体字中国語
        /// </summary>
        LANG_CHS,

        /// <summary>
        /// 繁体字中国語
        /// </summary>
        LANG_CHT,

        /// <summary>
        /// 英語
        /// </summary>
        LANG_ENG,

        /// <summary>
        /// フランス語
        /// </summary>
        LANG_FRE,

        /// <summary>
        /// ドイツ語
        /// </summary>
        LANG_GER,

        /// <summary>
        /// スペイン語
        /// </summary>
        LANG_SPA,

        /// <summary>
        /// イタリア語
        /// </summary>
        LANG_ITA,

        /// <summary>
        /// ポルトガル語
        /// </summary>
        LANG_POR,

        /// <summary>
        /// オランダ語
        /// </summary>
        LANG_DUT,

        /// <summary>
        /// ノルウェー語
        /// </summary>
        LANG_NOR,

        /// <summary>
        /// スウェーデン語
        /// </summary>
        LANG_SWE,

        /// <summary>
        /// フィンランド語
        /// </summary>
        LANG_FIN,

        /// <summary>
        /// ウクライナ語
        /// </summary>
        LANG_UKR,

        /// <summary>
        /// ポーランド語
        /// </summary>
        LANG_POL,

        /// <summary>
        /// チェコ語
        /// </summary>
        LANG_CZH,

        /// <summary>
        /// ハンガリー語
        /// </summary>
        LANG_HUN,

        /// <summary>
        /// ルーマニア語
        /// </summary>
        LANG_ROM,

        /// <summary>
        /// スロバキア語
        /// </summary>
        LANG_SLK,

        /// <summary>
        /// デンマーク語
        /// </summary>
        LANG_DAN,

        /// <summary>
        /// ベトナム語
        /// </summary>
        LANG_VIE,

        /// <summary>
        /// アラビア語
        /// </summary>
        LANG_ARA,

        /// <summary>
        /// マレー語
        /// </summary>
        LANG_MLY,

        /// <summary>
        /// タイ語
        /// </summary>
        LANG_THA,

        /// <summary>
        /// ヘブライ語
        /// </summary>
        LANG_HEB,

        // The same languages under the names the helper program uses.
        Russian = LANG_RUS,
        Turkish = LANG_TUR,
        Greek = LANG_GRE,
        Japanese = LANG_JPN,
        Korean = LANG_KRN,
        ChineseSimple = LANG_CHS,
        ChineseTraditional = LANG_CHT,
        English = LANG_ENG,
        French = LANG_FRE,
        German = LANG_GER,
        Spanish = LANG_SPA,
        Italian = LANG_ITA,
        Portuguese = LANG_POR,
        Dutch = LANG_DUT,
        Norwegian = LANG_NOR,
        Swedish = LANG_SWE,
        Finnish = LANG_FIN,
        Ukrainian = LANG_UKR,
        Polish = LANG_POL,
        Czech = LANG_CZH,
        Hungarian = LANG_HUN,
        Romanian = LANG_ROM,
        Slovak = LANG_SLK,
        Danish = LANG_DAN,
        Vietnamese = LANG_VIE,
        Arabic = LANG_ARA,
        Malay = LANG_MLY,
        Thai = LANG_THA,
        Hebrew = LANG_HEB,
    }
}
