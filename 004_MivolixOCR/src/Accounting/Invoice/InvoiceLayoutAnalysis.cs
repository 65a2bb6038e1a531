/*
 * Finds keyword positions on an OCR'd invoice and classifies how pairs of keywords sit relative to
 * each other. LayoutAnalysis reads the regex keyword and exclusion lists through the private
 * properties, which forward to the pattern object given to the constructor. It runs the searches
 * over the OCR text and writes each found keyword into the intermediate data, with its rectangle
 * refreshed from the character list. It then compares the invoice-number and invoice-date
 * keywords, and the terms and due-date keywords, and stores a Vertical, Horizontal or
 * NoRelationship result that the date analyzers use later.
 */
namespace Mivolix.OCR.Accounting.Invoice
{
    /// <summary>
    /// Invoiceのレイアウト解析です
    /// </summary>
    public class InvoiceLayoutAnalysis
    {
        #region メンバー変数
        /// <summary>
        /// 正規表現の配列
        /// </summary>
        private IInvoiceLayoutAnalysisRegexPattern _regxPattern;

        #endregion

        #region プロパティ

        /// <summary>
        /// 請求日の検索キーワード 正規表現
        /// </summary>
        private string[] InvoiceDateSearchString
        {
            get
            {
                // Each read goes to the pattern object at call time, so the lists are not cached
                // here; the other keyword properties below work the same way.
                return _regxPattern.InvoiceDateSearchString;
            }
        }

        /// <summary>
        /// 請求日の検索NGキーワード 正規表現
        /// </summary>
        private string[] InvoiceDateIgnoreSearchString
        {
            get
            {
                return _regxPattern.InvoiceDateIgnoreSearchString;
            }
        }

        /// <summary>
        /// 請求書Noの検索キーワード 正規表現
        /// </summary>
        private string[] SearchInvoiceNumberKeyword
        {
            get
            {
                return _regxPattern.SearchInvoiceNumberKeyword;
            }
        }

        /// <summary>
        /// 請求書Noの検索NGキーワード 正規表現
        /// </summary>
        private string[] SearchInvoiceNumberIgnoreKeywords
        {
            get
            {
                return _regxPattern.SearchInvoiceNumberIgnoreKeywords;
            }
        }

        /// <summary>
        /// 支払条件の検索キーワード 正規表現
        /// </summary>
        private string[] TermsSearchString
        {
            get
            {
                return _regxPattern.TermsSearchString;
            }
        }

        /// <summary>
        /// 支払条件の検索NGキーワード 正規表現
        /// </summary>
        private string[] TermsIgnoreSearchString
        {
            get
            {
                return _regxPattern.TermsIgnoreSearchString;
            }
        }

        /// <summary>
        /// 支払期限の検索キーワード 正規表現
        /// </summary>
        private string[] DueDateSearchString
        {
            get
            {
                return _regxPattern.DueDateSearchString;
            }
        }

        /// <summary>
        /// 支払期限の検索NGキーワード 正規表現
        /// </summary>
        private string[] DueDateIgnoreSearchString
        {
            get
            {
                return _regxPattern.DueDateIgnoreSearchString;
            }
        }

        #endregion

        #region メソッド
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="regexPattern">正規表現パターン</param>
        public InvoiceLayoutAnalysis(IInvoiceLayoutAnalysisRegexPattern regexPattern)
        {
            // A null pattern is rejected here, so every property getter can dereference the field
            // without a check.
            _regxPattern = regexPattern ?? throw new System.ArgumentNullException("InvoiceLayoutAnalysis : Regex pattern is null.");
        }

        /// <summary>
        /// レイアウトを解析して、システムが必要な文字位置を特定する
        /// </summary>
        /// <param name="interData">OCRの中間ファイル</param>
        public virtual void LayoutAnalysis(InvoiceIntermediateOcredData interData)
        {
            // 請求日
            interData.candidateInvoiceDateOcredObj = SearchKeyword(interData.OcredString, InvoiceDateSearchString, InvoiceDateIgnoreSearchString, interData.ChrInfoList);
            
            // 請求書No
            interData.candidateInvoiceNumberOcredObj = SearchInoviceNoKeyword(interData.OcredString, SearchInvoiceNumberKeyword, SearchInvoiceNumberIgnoreKeywords, interData.ChrInfoList);

            // 請求日ワードと請求書Number検出ワードの相関確認をして、値を設定する
            interData.numberDateVerticalHorizontalRelation = WordRelationSearch(interData, interData.candidateInvoiceNumberOcredObj, interData.candidateInvoiceDateOcredObj);

            // 支払条件
            interData.candidateTermsOcredObj = SearchKeyword(interData.OcredString, TermsSearchString, TermsIgnoreSearchString, interData.ChrInfoList);

            // 支払期限
            interData.candidateDueDateOcredObj = SearchKeyword(interData.OcredString, DueDateSearchString, DueDateIgnoreSearchString, interData.ChrInfoList);

            // 支払期限ワードと支払条件検出ワードの相関確認をして、値を設定する
            interData.termsDuedateVerticalHorizontalRelation = WordRelationSearch(interData, interData.candidateTermsOcredObj, interData.candidateDueDateOcredObj);
        }
        #endregion

        #region プライベートメソッド

        /// <summary>
        /// ２つオブジェクトの相関関係（縦か横）を判定します。
        /// </summary>
        /// <param name="interData">OCR中間データ</param>
        /// <param name="CompareObject1">比較するワードの情報</param>
        /// <param name="CompareObject2">比較するワードの情報</param>
        /// <returns>相関関係</returns>
        protected InvoiceIntermediateOcredData.VerticalHorizontalRelation WordRelationSearch(InvoiceIntermediateOcredData interData, OcredObject CompareObject1, OcredObject CompareObject2)
        {

            // Both keywords must exist and have non-empty text; otherwise, including when either
            // search found nothing, the pair is reported as NoRelationship.
            if (CompareObject1 != null && CompareObject2 != null &&
                !string.IsNullOrEmpty(CompareObject1.Value) && !string.IsNullOrEmpty(CompareObject2.Value))
            {
                // Rectangles are refreshed first because the tests below read Left, Top, Width and
                // Height directly.
                interData.ChrInfoList.UpdateOcredObjectRect(CompareObject1);
                interData.ChrInfoList.UpdateOcredObjectRect(CompareObject2);
                // Overlapping horizontal extents, inclusive at the edges, mean the keywords share
                // a column. Example: Left 100 Width 50 spans 100 to 150 and Left 140 Width 80
                // spans 140 to 220; they overlap, so the result is Vertical. This test runs first,
                // so a pair that overlaps on both axes is reported as Vertical.
                if (CompareObject1.Left <= CompareObject2.Left + CompareObject2.Width && CompareObject1.Left + CompareObject1.Width >= CompareObject2.Left)
                {
                    return InvoiceIntermediateOcredData.VerticalHorizontalRelation.Vertical;
                }
                else if (CompareObject1.Top <= CompareObject2.Top + CompareObject2.Height && CompareObject1.Top + CompareObject1.Height >= CompareObject2.Top && SearchWordDuringObjects(CompareObject1, CompareObject2, interData.ChrInfoList))
                {
                    // Reached only when the vertical extents overlap and SearchWordDuringObjects
                    // finds nothing but whitespace in the text between the keywords, so two
                    // keywords on one row with other words between them are not paired.
                    return InvoiceIntermediateOcredData.VerticalHorizontalRelation.Horizontal;
                }
            }

            return InvoiceIntermediateOcredData.VerticalHorizontalRelation.NoRelationship;
        }

        /// <summary>
        /// キーワードを検索し、一番上のキーワード (OCR文字列から)
        /// </summary>
        ///<param name="ocredString">OCR文字列。</param>
        ///<param name="targetExpressionList">検索するキーワードの配列。</param>
        ///<param name="IgnoreList">「見つからない」と定義された単語を無視する。</param>
        ///<param name="chrInfoList">OCR文字列の文字座標。</param>
        ///<returns>Ocred情報</returns>
        protected OcredObject SearchKeyword(string ocredString, string[] targetExpressionList, string[] IgnoreList, Mivolix.OCR.Intermediate.ChrInfoList chrInfoList)
        {

            // The null-conditional yields null when SearchString returns no match, which skips the
            // rectangle update and returns null.
            OcredObject candidateOcredObject = OcrHelper.SearchString(ocredString, targetExpressionList
                                                                                    , IgnoreList, true)?.OcredObj;
            if (candidateOcredObject != null)
            {
                // The rectangle is filled from the character list, so callers can compare the
                // keyword's position at once.
                chrInfoList.UpdateOcredObjectRect(candidateOcredObject);
                return candidateOcredObject;
            }

            return candidateOcredObject;
        }
        /// <summary>
        /// キーワードを「請求書ナンバー」を検索し、一番上のキーワード (OCR文字列から)
        /// </summary>
        ///<param name="ocredString">OCR文字列。</param>
        ///<param name="targetExpressionList">検索するキーワードの配列。</param>
        ///<param name="IgnoreList">「見つからない」と定義された単語を無視する。</param>
        ///<param name="chrInfoList">OCR文字列の文字座標。</param>
        ///<returns>Ocred情報</returns>
        protected OcredObject SearchInoviceNoKeyword(string ocredString, string[] targetExpressionList, string[] IgnoreList, Mivolix.OCR.Intermediate.ChrInfoList chrInfoList)
        {
            // Stays null if no match is reported, and LayoutAnalysis then stores no invoice-number
            // keyword.
            OcredObject candidateOcredObject = null;

            OcrHelper.SearchString(ocredString, targetExpressionList, IgnoreList, true, 0, delegate (ref CFoundObject canInfo)
            {
                chrInfoList.UpdateOcredObjectRect(canInfo.OcredObj);
                // Keeps the match with the smallest Top, the highest on the page; a later match
                // with an equal Top does not replace the earlier one. The rectangle is updated
                // first because Top is only meaningful after that.
                if (candidateOcredObject == null || canInfo.OcredObj.Top < candidateOcredObject?.Top)
                    candidateOcredObject = canInfo.OcredObj;
                return false;
            }, null);

            return candidateOcredObject;
        }
        /// <summary>
        /// ２つのオブジェクト間に「空白以外の文字」が存在するかどうかを判定する
        /// </summary>
        /// <param name="Obj1">検索対象単語（位置情報）</param>
        /// <param name="Obj2">検索対象単語（位置情報）</param>
        /// <param name="ChrInfoList">OCR文字情報</param>
        /// <returns>true : 「空白以外の文字」が存在しない。  false : 見つかった</returns>
        protected bool SearchWordDuringObjects(OcredObject Obj1, OcredObject Obj2, Mivolix.OCR.Intermediate.ChrInfoList ChrInfoList)
        {
            // Only the positions strictly between the earlier End and the later Begin are scanned,
            // whichever order the objects come in. Example: End 10 and Begin 14 check indexes 11,
            // 12 and 13; adjacent or overlapping matches run no iteration and give true.
            for (int i = System.Math.Min(Obj1.End, Obj2.End) + 1; i < System.Math.Max(Obj1.Begin, Obj2.Begin); i++)
            {
                // Any character code containing something other than space, tab, newline, carriage
                // return or form feed counts as a word between the objects.
                if (System.Text.RegularExpressions.Regex.IsMatch(ChrInfoList[i].code, @"[^\s\t\n\r\f]"))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
