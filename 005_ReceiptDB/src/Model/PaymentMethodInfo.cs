/*
 * Holds one payment method entry with an id, a text value and preset and visibility flags. It is
 * filled either from a database row dictionary or from a bare value, and uses Value as its text
 * form.
 */
using ReceiptDB.Helper;
using System.Collections.Generic;
using System.Globalization;

namespace ReceiptDB.Model
{
    /// <summary>
    /// 支払い方法登録情報
    /// </summary>
    public class PaymentMethodInfo
    {
        public long Id { get; private set; }
        public string Value { get; private set; }
        /// <summary>
        /// プリセット値か
        /// </summary>
        public bool IsPreset { get; private set; }
        /// <summary>
        /// Stays true for the single-value constructor; the dictionary constructor replaces it.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Sets only Value, so Id stays 0 and IsPreset stays false.
        /// </summary>
        public PaymentMethodInfo(string value)
        {
            Value = value;
        }

        public PaymentMethodInfo(Dictionary<string, object> dic)
        {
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
