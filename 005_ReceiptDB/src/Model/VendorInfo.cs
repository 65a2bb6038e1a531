/*
 * Represents one vendor entry, with an Id, a text Value and preset and visibility flags. It is
 * built either from a value string or from a dictionary record, and displays as its Value.
 */
using ReceiptDB.Helper;
using System.Collections.Generic;
using System.Globalization;

namespace ReceiptDB.Model
{
    public class VendorInfo
    {
        public long Id { get; private set; }
        public string Value { get; private set; }
        public bool IsPreset { get; private set; }
        public bool IsVisible { get; set; } = true;
        
        /// <summary>
        /// Sets only Value. Id stays 0, IsPreset stays false, and IsVisible stays true from its
        /// initializer.
        /// </summary>
        public VendorInfo(string value)
        {
            this.Value = value;
        }

        public VendorInfo(Dictionary<string, object> dic)
        {
            var ci = CultureInfo.InvariantCulture;
            this.Id = DataBaseHelper.KeyValue<long>(dic, "Id", x => x.ToInt64(ci));
            this.IsPreset = DataBaseHelper.KeyValue<bool>(dic, "IsPreset", x => x.ToBoolean(ci));
            this.Value = DataBaseHelper.KeyValue<string>(dic, "Value", x => x.ToString());
            // The stored flag overwrites the default true set by the property initializer.
            this.IsVisible = DataBaseHelper.KeyValue<bool>(dic, "IsVisible", x => x.ToBoolean(ci));
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
