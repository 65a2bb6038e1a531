/*
 * French words and month names that exclude text from the vendor name candidates, placed ahead of
 * the English ignore patterns. InvoiceOcrFRVendorAnalyzer only hands a VendorFRIgnoreList to the
 * vendor analyzer base.
 */
using System.Linq;

namespace Mivolix.OCR.Accounting.Invoice.FR
{
    /// <summary>[任意ベンダー名候補]除外リストDataClass
    /// </summary>
    public class VendorFRIgnoreList : EN.VendorENIgnoreList
    {
        /// <summary>除外リスト
        /// </summary>
        /// <remarks>フランス語</remarks>
        private readonly string[] FR_IgnoreList = new string[]
        {  
            @"\btermes(\b|$)",
            @"\bconditions(\b|$)",
            @"\btaxe(\b|$)",
            @"\b(janvier|f[ée]vrie[pr]|mars|avril|mai|juin|juillet|ao[uû]t|septembre|octobre|novembre|d[ée]cembre)(\b|$)",
            @"\bfacture(\b|$)",
        };

        /// <summary>除外文字配列
        /// </summary>
        public override string[] IgnoreList
        {
            // French patterns come first, then the inherited list, in a new array on each read.
            // The (\b|$) ending also accepts a match at the very end of the text.
            get { return FR_IgnoreList.Concat(base.IgnoreList).ToArray(); }
        }
    }

    /// <summary>ベンダー名解析アナライザー
    /// </summary>
    /// <remarks>
    /// 指定された位置からトップに上っていき、文字のある一行目の文字列を取得する。
    /// 一行目がベンダー候補リストにある場合、その行の文字列に見られる画像海部の文字列を対象に
    /// ベンダー名の解析を行う。
    /// </remarks>
    public class InvoiceOcrFRVendorAnalyzer : InvoiceOcrVendorAnalyzerBase
    {
        /// <summary>コンストラクタ
        /// </summary>
        /// <remarks>フランス語依存の「除外候補」対象のリストを生成する</remarks>
        public InvoiceOcrFRVendorAnalyzer()
            : base(new VendorFRIgnoreList())
        { }

    }

}
