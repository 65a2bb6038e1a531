/*
 * Describes one sales tax choice, with an Id, display name, decimal rate, and preset and
 * visibility flags. It is built from a dictionary record and displays as its name.
 */
using ReceiptDB.Helper;
using System.Collections.Generic;
using System.Globalization;

namespace ReceiptDB.Model
{
    public class SalesTaxInfo
    {
        public long Id { get; private set; }
        public string Name { get; private set; }
        public decimal Rate { get; private set; }
        public bool IsPreset { get; private set; }
        /// <summary>
        /// The initializer sets true, but the dictionary constructor then overwrites it with the
        /// stored flag.
        /// </summary>
        public bool IsVisible { get; set; } = true;
        
        public SalesTaxInfo(Dictionary<string, object> dic)
        {
            var ci = CultureInfo.InvariantCulture;
            this.Id = DataBaseHelper.KeyValue<long>(dic, "Id", x => x.ToInt64(ci));
            this.Name = DataBaseHelper.KeyValue<string>(dic, "Name", x => x.ToString());
            // The rate is read with the invariant culture, so the decimal separator in the stored
            // value does not depend on locale.
            this.Rate = DataBaseHelper.KeyValue<decimal>(dic, "Rate", x => x.ToDecimal(ci));
            this.IsPreset = DataBaseHelper.KeyValue<bool>(dic, "IsPreset", x => x.ToBoolean(ci));
            this.IsVisible = DataBaseHelper.KeyValue<bool>(dic, "IsVisible", x => x.ToBoolean(ci));
        }

        public override string ToString()
        {
            // Returns Name, so lists bound to these objects show the tax name.
            return Name;
        }
    }
}
