/*
 * Carries the store name, category, sub-category and description of the previously registered
 * store from a database row, taking every column as text through ToString.
 */
using ReceiptDB.Helper;
using System.Collections.Generic;

namespace ReceiptDB.Model
{
    /// <summary>
    /// 前回登録店舗セット
    /// </summary>
    public class LastVendorSet
    {
        /// <summary>
        /// Store name
        /// 店舗名
        /// </summary>
        public string Vendor { get; set; }
        /// <summary>
        /// Category
        /// カテゴリ
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        /// Sub-category
        /// サブカテゴリ
        /// </summary>
        public string SubCategory { get; set; }
        /// <summary>
        /// Description
        /// 説明
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The keys used here must match the dictionary's key names exactly; no culture is passed
        /// because all four values are kept as strings.
        /// </summary>
        public LastVendorSet(Dictionary<string, object> dic)
        {
            Vendor = DataBaseHelper.KeyValue(dic, "Vendor", x => x.ToString());
            Category = DataBaseHelper.KeyValue(dic, "Category", x => x.ToString());
            SubCategory = DataBaseHelper.KeyValue(dic, "SubCategory", x => x.ToString());
            Description = DataBaseHelper.KeyValue(dic, "Description", x => x.ToString());
        }
    }
}
