using Mivolix.OCR.Intermediate;

namespace Mivolix.OCR
{
    /// <summary>
    /// 文字列チェック処理を外から与えるためのデリゲート
    /// </summary>
    public delegate bool ValidationDelegate(ref CFoundObject candidateInfo);
}
