/*
 * French Canadian tax keyword regexes layered on CanadaTaxKeywordSearchRegexPatterns. It gives
 * bare label lists per tax kind (HST, GST, PST, QST, other), builds ignore lists partly from other
 * kinds' lists, and makes full search regexes by appending price expressions to each label. Every
 * property builds a fresh array on each read, and the ignore lists call nested getters, so reading
 * PSTIgnoreSearchWordString rebuilds the GST ignore words and the QST search regexes inside them.
 * Generated lists run label by label, with each label's price variants together.
 */
using Mivolix.OCR.Accounting.Invoice;
using Mivolix.OCR.Accounting.Invoice.ENCA;
using System.Collections.Generic;
using System.Linq;

namespace Mivolix.OCR.Accounting.Invoice.FR
{
    public class TaxFRKeywordSearchRegexPatterns : CanadaTaxKeywordSearchRegexPatterns
    {
        /// <summary>
        /// Seven raw labels read only by SearchFRTaxList; 'Sales T[ea]x ' keeps its trailing space,
        /// so the appended price part starts after that space.
        /// </summary>
        protected string[] SearchFRTaxWordList
        {
            get
            {
                return new string[] {
                "Sales T[ea]x ",
                "Tax\\s?8%'",
                "Total\\s?Tax",
                "\\bTax",
                "Sales\\s?Tax\\s?Total",
                "TAXE\\s?DE\\s?VENTE\\s?DU\\s?MOIS\\s?COURANT",
                "Taxes",
                };
            }
        }


        public override string[] HSTSearchWordString
        {
            get
            {
                // Specific HST forms come before the catch-all \bHST near the end; entries ending
                // in .* run to the end of the line, because . does not cross a newline unless the
                // Singleline option is set.
                return new string[] {
                "\\bHST\\s?(#|\\w|\\s)*13\\.0%\\s*",
                "\\bG\\.S\\.T\\.\\s?/\\s?H\\.S\\.T\\.\\s?-\\s?T\\.P\\.S\\.*\\s?/\\s?T\\.V\\.H\\.?",
                "\\bHST-F13\\.0%",
                "\\bGST\\s?/\\s?HST\\.*\\b",
                "\\b\\(?\\s?H\\)?\\s?HST.*",
                "\\b13\\.?0{0,3}\\%\\s?HST.*",
                "\\bTAX HST.*",
                "\\bH=HST 13%.*",
                "\\bHST 13\\,.*",
                "\\bHST in fuel.*",
                "\\bH=HST 13\\%.*",
                "\\bHST\\s?on\\s?sales",
                "\\bONHST",
                "\\bHST\\s?ON\\s?on\\s?Sales",
                "\\bh-HST\\s?@\\s?13%",
                "TOTAL\\s?GST/HST",
                "\\bG\\.S\\.T/H\\.S\\.T",
                "\\bTax\\s?8\\%'?",
                "\\bHST\\s?a\\s?Fuel\\s?Surcharge",
                "\\bHST(\\w|#|\\s)*\\.?\\d?%",
                "\\bHST",
                "\\bH\\.S\\.T\\.",
                };
            }
        }



        public override string[] GSTSearchWordString
        {
            get
            {
                // The [^VQ\n]* tails stop at the first V or Q, so on 'TPS 5% TVQ 9.975%' the
                // pattern \bT[.]?P[.]?S[.]?[^VQ\n]* matches 'TPS 5% T'. \bGST[^PST\n]* stops at
                // any P, S or T character, matching 'GST 5% ' in 'GST 5% PST'.
                return new string[] {
                "TAXE\\s?FÉDÉRALE",
                @"T?[ae]i?[tx][eé]?[\-\s]*F[e9][dI][\-\s]*/?\s*Tax", // Taxe Fédérale, Tax Fed/Tax

                // Tax P.S.S, T.P.S./G.S.T, TPS/GST
                "\\bT[\\s.,]?P[\\s.,]?S[\\s.,]?\\s{2,}",
                "T[\\s.]?P[\\s.]?S[\\s.]?\\/\\s?G[\\s.]?S[\\s.]?T[\\s.]?:?\\s?",
                "\\bT[\\s.,]?P[\\s.,]?S[\\s.,]?/\\s?G[\\s.,]?S[\\s.,]?T[\\s.,]?:?\\s?",
                "\\bGST[^PST\\n]*",
                @"\bGST\s?/\s?TPS.*",
                @"\bTPS\s?/\s?GST.*",
                "\\bT[\\s.,]?P[\\s.,]?S[\\s.,]?:?\\b",
                 @"\bT[.]?P[.]?S[.]?\s*-\s*[\d\s]*\b",   
                @"\bT[.]?P[.]?S[.]?\s*[^VQ\n\s]*",
                @"\bT[.]?P[.]?S[.]?[^VQ\n]*",   
                @"\bTPS\/TVH[^VQ\n]*",            
                @"\bTPS\/GST[^VQ\n]*",
                @"\b5\% GST[^VQ\n]*",
                @"\b5\.?0{0,3}\%\s?HST.*",
                @"\bhst5\%.*",
                @"\bR\=?HST 5\%.*",
                @"\bR\=HST.*",
                @"\bFHST.*",
                @"\bHST\-F.*",
                @"\bHST\(?\s?Fed\)?.*",
                @"FedHST.*",
                @"\bHSTFED.*",
                @"\bGST\(?\s?Federal\)?.*",
                @"\bHST5 include.*",
                @"\bF\-HST INCL.*",
                @"\b\(?\s?G\)?GST.*",
                @"\bHST_?2.*",
                @"\bTVH 5\.000\%.*",
                @"\bTPS \- Carb[^VQ\n]",  // TPS - Carburant:
                @"T[.]?P[.]?S[^VQ\n]*",
                @"\bG\.S\.T\.?",
                @"\bTPS\s?/\s?GST\s?/\s?HST",
                "\\bSST'?",
                "\\bTotal\\s?GST",
                "\\bGST/TPS\\s?-\\s?HST/TVH",
                "Goods\\s?and\\s?Services\\s?Tax",
                "\\bT[\\s.]?P[\\s.]?S[\\s.]?:?\\b" ,
                "I[\\s.]?F[\\s.]?S[\\s.]?:?\\b",
                "I[\\s.]?P[\\s.]?S[\\s.]?:?\\b",
                };
            }
        }
        public override string[] PSTSearchWordString
        {
            get
            {
                // Provincial labels, including HST variants marked Prov, ON, 8% or P-, and PST
                // tagged SK.
                return new string[] { 
                "TAXE\\s?PROVINCIALE\\b",

                "\\bPST.*",
                @"ProvHST.*",
                @"\bHSTON.*",
                @"\bHST\(?\s?Prov\)?.*",
                @"\bHST8\%C\(?\s?ON\)?.*",
                @"\bTAX ON.*",
                @"\bHST1.*",
                @"\bHST8 include.*",
                @"\bP\-HST INCL.*",
                @"\b7\% TAX.*",
                @"\bPST SK.*",
                @"\bHST\s?-\s?ON",
                @"\bSASK\s?-\s?PST",
                @"\bPS-T",
                "\\bProvincial\\s?Sales\\s?Tax",
                @"Tax?e?[.\s]*Provt?\s?/?\s*Tax",
                @"Tax?e?[.\s]*Paw?\s?/?\s*Tax",
                };
            }
        }

        public override string[] QSTSearchWordString
        {
            get
            {
                // [QO0] and [QO0U] accept O, zero or U in the Q position, so 'T.V.O' fits
                // \bT[\s.,]?V[\s.,]?[QO0][\s.,]?:?\b. The second entry may also take a following
                // run of at least ten digits beginning with 10.
                return new string[] { 
                "\\bQST\\s?ON\\s?SALES?\\s?((\\@|iD)\\s?[\\d.]+\\%?)?\\s?", 
                "\\bT[\\s.,]?V[\\s.,]?[QO0][\\s.,]?/\\s?[PQO0][\\s.,]?S[\\s.,]?T[\\s.,]?:?\\s*(10[\\d]{8,})?\\b",
                "\\bT[\\s.,]?V[\\s.,]?[QO0][\\s.,]?/\\s?[PQO0][\\s.,]?S[\\s.,]?T[\\s.,]?:?\\s?",
                "\\bT[\\s.,]?V[\\s.,]?[QO0][\\s.,]?:?\\b",
                "\\bT[\\s.,]?V[\\s.,]?[QO0][\\s.,]?:?",
                "\\b[QO0][.,\\s]?S[.,\\s]?T[.,\\s]?\\s*-\\s*[\\dA-Z]*\\b",
                @"\bT[.]?V[.]?Q\s?\(?9[,.]975\%\)?:",
                @"\bT[.,\s]?V[.,\s]?[QO0U][.,\s]?\s*-\s*[\dA-Z]*\b",
                "\\bT[\\s.,]?V[\\s.,]?H[\\s.,]?\\s?Canada\\s*\\b",
                @"\bT[.]?V[.]?H[.]?\s*[^VQ\n\s]*",
                "\\bT[\\s.,]?V[\\s.,]?[QO0U][\\s.,]?\\b",
                @"\b[QOU][.]?S[.]?T.*",
                @"\bQ[.]?S[.]?T.*",
                @"\bT[.]?V[.]?[QO0U].*",
                @"\bT[.]?V[.]?P[.]?\b",
                @"\bT[.]?V[.]?P.*",
                @"\bT[.]?V[.]?[QO0U]\/[QO0U]ST.*",
                @"\bTVP/TV[QO0U].*",
                @"\bT[.]?V[.]?[QO0U]/PST.*",
                @"\bT[.]?V[.]?H[.]? 9.975\%.*",
                @"\bT[.]?V[.]?[QO0U][.]? \- Carb.*",
                @"\bQST[^PST\n]*",
                // Postについた例外文字に対応させる
                @"\bTVQ\s*:",
                @"\bW[COQ]\s?:?\b",
                };
            }
        }
        public override string[] OtherSearchWordString
        {
            get
            {
                // Only one other-tax label; it also feeds the ignore lists below.
                return new string[] {
                "\\bP[\\=\\s]?Prep Food Tax.*",
                 };
            }
        }

        /// <summary>
        /// GST除外キーワードリスト
        /// </summary>
        public override string[] GSTIgnoreSearchWordString
        {
            get
            {
                // Order: full QST search regexes, then other-tax search regexes, then literal HST
                // and GST labels. QSTSearchString and OtherSearchString are not overridden in this
                // class, so they come from the base class.
                return QSTSearchString.Concat(OtherSearchString.Concat(new string[] {
                "GST\\/HST",
                @"ProvHST.*",
                @"\bHSTON.*",
                @"\bHST\(?\s?Prov\)?.*",
                @"\bHST8\%C\(?\s?ON\)?.*",
                @"\bHST1.*",
                @"\bHST8 include.*",
                @"\bP\-HST INCL.*",
                @"\b7\% TAX.*",
                @"\bPST SK.*",
                @"\bGST\s?/\s?HST\.*\b",
                @"\bGST#",
                @"\bCustoms\s?GST",
                }.ToArray())).ToArray();
            }
        }

        /// <summary>
        /// PST除外キーワードリスト
        /// </summary>
        public override string[] PSTIgnoreSearchWordString
        {
            get
            {
                // Built on the GST ignore words, so every read also rebuilds those and the QST
                // regexes inside them.
                return GSTIgnoreSearchWordString.Concat(OtherSearchWordString.Concat(new string[] {
                "HST Tax on","[GST|PST|HST] Reg","TOTAL","OST", "N[\\'\\-]? PST : ",
                "T[.]?V[.]?Q[.]?\\s?/\\s?P[.]?S[.]?T[.]?\\s?:?",
                }.ToArray())).ToArray();
            }
        }

        /// <summary>
        /// QST除外キーワードリスト
        /// </summary>
        public override string[] QSTIgnoreSearchWordString
        {
            get
            {
                // Starts with every GST search word, then the other-tax words, then total,
                // currency and sous-total labels; the last two patterns need whitespace between N
                // and the tax letters.
                return GSTSearchWordString.Concat(OtherSearchWordString.Concat(new string[] { "T\\.V\\.Q\\.\\s*Total", "COSTCO", "OSTCO", "Total", "CAD", "TOTAL\\s*AMOUNT", "SOUS\\s*-?\\s*TOTAL", "TOTAL", "QST\\s?No",
                @"T[\s.]?V[\s.]?Q[\s.]?.*SOUS\s*-?\s*TOTAL",
                @"N\s+T[\s.]?V[\s.]?Q[\s.]?\s?:?",
                @"N\s+T[\s.]?P[\s.]?S[\s.]?\s?:?",
                }.ToArray())).ToArray();
            }
        }

        //-----------------------------------------------------------
        // プロパティ
        //-----------------------------------------------------------

        /// <summary>
        /// TAX解析用価格検索文言リスト
        /// </summary>
        protected virtual string[] SearchFRTaxList
        {
            // The result has seven labels times the PRICE_EXPRESSION_FORTAXLIST count, grouped by
            // label: all price variants for 'Sales T[ea]x ' come first. The property is virtual,
            // so a subclass that overrides it also changes TaxSearchString.
            get
            {
                //検索文字列の生成
                List<string> retlist = new List<string>();
                // TAX語尾者に価格X"検索文字列を連結する
                foreach (string searchstr in SearchFRTaxWordList)
                {
                    //数値部検索テーブルループ
                    foreach (string astr in PRICE_EXPRESSION_FORTAXLIST)
                    {
                        // Nothing is inserted between the two parts; the price expression must
                        // match exactly where the label match ends.
                        retlist.Add(searchstr + astr);
                    }
                }
                return retlist.ToArray();
            }
        }

        /// <summary>
        /// GST解析用価格検索文言リスト
        /// </summary>
        public override string[] GSTSearchString
        {
            get
            {
                // Tracing 'Total GST: $1,234.50' after the label \bTotal\s?GST: [^\d\n]* takes ':
                // ', [S$\s]? takes '$', PriceInt takes '1,234' (one to three digits, then groups
                // of three after an optional comma or dot), and PriceDec takes '50'. The second
                // decimal digit is optional, so '12.5' gives PriceDec '5'.
                string p = @"[\:\b \t]?\b" + @"[^\d\n]*" + @"[S$\s]?" + @"(?<PriceInt>-?\b[$s]?\d{1,3}([,.]?\d{3})*\b)" + @"[.][ ]?(?<PriceDec>(\d)[ ]?(\d)?)" + @"\b(?!%)" + @"\-?";

                List<string> retlist = new List<string>();
                foreach (string searchstr in GSTSearchWordString)
                {
                    foreach (string expstr in TaxExpressionString)
                    {
                        retlist.Add(searchstr + expstr);
                    }
                    // For each label the TaxExpressionString variants come first and p last, so
                    // each label adds the TaxExpressionString count plus one entries.
                    retlist.Add(searchstr + p);
                }
                return retlist.ToArray();
            }

        }


        /// <summary>
        /// QST除外キーワードリスト
        /// </summary>
        public override string[] QSTIgnoreSearchString
        {
            get
            {
                List<string> retlist = new List<string>();
                // Unlike GSTSearchString, no extra price pattern is appended here; an empty label
                // list yields an empty array.
                foreach (string searchstr in QSTIgnoreSearchWordString)
                {
                    foreach (string expstr in TaxExpressionString)
                    {
                        retlist.Add(searchstr + expstr);
                    }
                }
                return retlist.ToArray();
            }

        }



        /// <summary>
        /// TAX解析用価格検索文言リスト
        /// </summary>
        public override string[] TaxSearchString
        {
            get
            {
                // Replaces the inherited tax list outright instead of extending it.
                return SearchFRTaxList;
            }
        }

    }
}
