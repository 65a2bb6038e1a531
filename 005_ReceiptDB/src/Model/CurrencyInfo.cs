/*
 * Holds one currency entry read from a database row dictionary, converting the number and flags
 * with the invariant culture, and uses Value as its text form.
 */
using ReceiptDB.Helper;
using System.Collections.Generic;
using System.Globalization;

namespace ReceiptDB.Model
{
    /// <summary>
    /// 通貨登録情報
    /// </summary>
    public class CurrencyInfo
    {
        public long Id { get; private set; }
        public string Value { get; private set; }
        /// <summary>
        /// プリセット値か
        /// </summary>
        public bool IsPreset { get; private set; }
        /// <summary>
        /// Starts true, but the dictionary constructor replaces it with the stored flag.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        public CurrencyInfo(Dictionary<string, object> dic)
        {
            // The invariant culture keeps number and boolean conversion independent of the
            // machine's locale.
            CultureInfo ci = CultureInfo.InvariantCulture;
            Id = DataBaseHelper.KeyValue(dic, "Id", x => x.ToInt64(ci));
            IsPreset = DataBaseHelper.KeyValue(dic, "IsPreset", x => x.ToBoolean(ci));
            Value = DataBaseHelper.KeyValue(dic, "Value", x => x.ToString());
            IsVisible = DataBaseHelper.KeyValue(dic, "IsVisible", x => x.ToBoolean(ci));

        }

        public override string ToString()
        {
            return Value;
        }
    }
}
