/*
 * This contract has one get-only string array, whose contents each implementer chooses.
 */
namespace Mivolix.OCR.Accounting.Invoice
{
    /// <summary>
    /// 使用する無視ワードが記述されているインタフェース
    /// </summary>
    public interface IVendorIgnoreList
    {
        string[] IgnoreList
        {
            get;
        }
    }
}
