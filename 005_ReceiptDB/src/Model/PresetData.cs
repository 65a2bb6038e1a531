/*
 * Model objects for three preset lookup lists (card numbers, card types and categories), each
 * built from one row given as a column-name-to-value dictionary. Every class reads Id, Value,
 * IsPreset and IsVisible using invariant-culture conversions, and CategoryInfo also reads
 * ParentId. IsVisible is the only property with a public setter.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using ReceiptDB.Helper;

namespace ReceiptDB.Model
{
    #region "CardNumber"
    public class CardNumberInfo
    {
        public long Id { get; private set; }
        public string Value { get; private set; }
        public bool IsPreset { get; private set; }
        /// <summary>
        /// The true initializer runs before the constructor body, so the value read from the
        /// dictionary always replaces it.
        /// </summary>
        public bool IsVisible { get; set; } = true;
        #region "Constructor"
        public CardNumberInfo(Dictionary<string, object> dic)
        {
            // Invariant culture keeps the numeric and boolean conversions independent of the
            // machine's regional settings.
            CultureInfo ci = CultureInfo.InvariantCulture;
            Id = dic.KeyValue("Id", x => x.ToInt64(ci));
            IsPreset = dic.KeyValue("IsPreset", x => x.ToBoolean(ci));
            Value = dic.KeyValue("Value", x => x.ToString());
            IsVisible = dic.KeyValue("IsVisible", x => x.ToBoolean(ci));
        }
        #endregion
        #region "Convert"
        /// <summary>
        /// Returns the stored text unchanged, so the object shows as its value wherever it is
        /// converted to a string; the other two classes do the same.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }
        #endregion
    }
    #endregion
    #region "CardType"
    public class CardTypeInfo
    {
        public long Id { get; private set; }
        public string Value { get; private set; }
        public bool IsPreset { get; private set; }
        public bool IsVisible { get; set; } = true;
        #region "Constructor"
        public CardTypeInfo(Dictionary<string, object> dic)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            Id = dic.KeyValue("Id", x => x.ToInt64(ci));
            IsPreset = dic.KeyValue("IsPreset", x => x.ToBoolean(ci));
            Value = dic.KeyValue("Value", x => x.ToString());
            IsVisible = dic.KeyValue("IsVisible", x => x.ToBoolean(ci));
        }
        #endregion
        #region "Convert"
        public override string ToString()
        {
            return Value;
        }
        #endregion
    }
    #endregion
    #region "Category"
    public class CategoryInfo
    {
        public long Id { get; private set; }
        public long ParentId { get; private set; }
        public string Value { get; private set; }
        public bool IsPreset { get; private set; }

        public bool IsVisible { get; set; } = true;
        #region "Constructor"
        public CategoryInfo(Dictionary<string, object> dic)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            Id = dic.KeyValue("Id", x => x.ToInt64(ci));
            // Read with the same invariant 64-bit conversion as Id, so both hold row ids of the
            // same kind.
            ParentId = dic.KeyValue("ParentId", x => x.ToInt64(ci));
            IsPreset = dic.KeyValue("IsPreset", x => x.ToBoolean(ci));
            Value = dic.KeyValue("Value", x => x.ToString());
            IsVisible = dic.KeyValue("IsVisible", x => x.ToBoolean(ci));
        }
        #endregion
        #region "Convert"
        public override string ToString()
        {
            return Value;
        }
        #endregion
    }
    #endregion
}
