/*
 * Represents one text value attached to a vendor through VendorId, together with preset and
 * visibility flags. It can be created from just a value string or from a dictionary record, and it
 * displays as its Value.
 */
using ReceiptDB.Helper;
using System.Collections.Generic;
using System.Globalization;

namespace ReceiptDB.Model
{
    public class VendorExtensionInfo
    {
        public long Id { get; private set; }
        public long VendorId { get; private set; }
        public string Value { get; private set; }
        public bool IsPreset { get; private set; }
        public bool IsVisible { get; set; } = true;
        
        /// <summary>
        /// Sets only Value. Id and VendorId stay 0, IsPreset stays false, and IsVisible keeps its
        /// initializer value of true.
        /// </summary>
        public VendorExtensionInfo(string value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Reads every member from the record. IsVisible here replaces the default true with the
        /// stored flag.
        /// </summary>
        public VendorExtensionInfo(Dictionary<string, object> dic)
        {
            var ci = CultureInfo.InvariantCulture;
            this.Id = DataBaseHelper.KeyValue<long>(dic, "Id", x => x.ToInt64(ci));
            this.VendorId = DataBaseHelper.KeyValue<long>(dic, "VendorId", x => x.ToInt64(ci));
            this.IsPreset = DataBaseHelper.KeyValue<bool>(dic, "IsPreset", x => x.ToBoolean(ci));
            this.Value = DataBaseHelper.KeyValue<string>(dic, "Value", x => x.ToString());
            this.IsVisible = DataBaseHelper.KeyValue<bool>(dic, "IsVisible", x => x.ToBoolean(ci));
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
