/*
 * Defines the typed results of receipt and invoice recognition, each a subclass of OcredObject.
 * Every class has a parameterless constructor and a copy constructor. All but the currency also
 * have a constructor that wraps a plain OcredObject through base(obj) and adds the parsed value
 * where the class has one. This lets a match held as an OcredObject be turned into the field type
 * it stands for.
 */
using System;

namespace Mivolix.OCR.Accounting
{
    /// <summary>
    /// レシートの店名の構造体
    /// </summary>
    public class VenderOcredObject : OcredObject
    {
        public VenderOcredObject() : base() { }
        public VenderOcredObject(VenderOcredObject obj) : base(obj) { }
        public VenderOcredObject(OcredObject obj) : base(obj) { }
    }

    /// <summary>
    /// 通貨の構造体
    /// </summary>
    public class CurrencyOcredObject : OcredObject
    {
        /// <summary>
        /// The e-names are the analyzers' spelling, the plain names the receipt manager's.
        /// </summary>
        public enum EnumCurrencyType
        {
            /// <summary>
            /// Each plain name is an alias with the same value as its e-name, so both spellings
            /// parse to one value and compare equal.
            /// </summary>
            eUnknown,
            eUSD,
            eCAD,
            eAUD,
            Unknown = eUnknown,
            USD = eUSD,
            CAD = eCAD,
            AUD = eAUD,
        }
        public EnumCurrencyType CurrencyType { get; set; }

        public CurrencyOcredObject() : base() { }

        /// <summary>
        /// Only CurrencyType is taken from obj; the implicit base() call sets the inherited part as
        /// the parameterless constructor does.
        /// </summary>
        public CurrencyOcredObject(CurrencyOcredObject obj) { CurrencyType = obj.CurrencyType; }

        public CurrencyOcredObject(EnumCurrencyType currencyType) { CurrencyType = currencyType; }
    }

    /// <summary>
    /// カード種別の構造体
    /// </summary>
    public class CardTypeOcredObject : OcredObject
    {
        public string CardName { get; set; }

        public CardTypeOcredObject() : base() { }

        public CardTypeOcredObject(CardTypeOcredObject obj) : base(obj) { }

        /// <summary>
        /// The card name is kept beside the matched text, which is passed to base(obj).
        /// </summary>
        public CardTypeOcredObject(OcredObject obj, string cardName) : base(obj) { CardName = cardName; }
    }

    /// <summary>
    /// カード番号の構造体
    /// </summary>
    public class CardNumberOcredObject : OcredObject
    {
        public CardNumberOcredObject() : base() { }
        public CardNumberOcredObject(CardNumberOcredObject obj) : base(obj) { }
        public CardNumberOcredObject(OcredObject obj) : base(obj) { }
    }

    /// <summary>
    /// 日付の構造体
    /// </summary>
    public class DateOcredObject : OcredObject
    {
        /// <summary>
        /// Nullable, so a date field can carry its matched text with a null date.
        /// </summary>
        public DateTime? DateTime { get; set; }
        public DateOcredObject() : base() { }
        public DateOcredObject(DateOcredObject obj) : base(obj) { DateTime = obj.DateTime; }
        public DateOcredObject(OcredObject obj, DateTime? date) : base(obj) { DateTime = date; }
    }

    /// <summary>
    /// A whole number read from the text, such as the days of payment terms.
    /// </summary>
    public class IntOcredObject : OcredObject
    {
        /// <summary>
        /// Zero after the parameterless constructor, since an int defaults to 0.
        /// </summary>
        public int Int { get; set; }
        public IntOcredObject() : base() { }
        public IntOcredObject(IntOcredObject obj) : base(obj) { Int = obj.Int; }
        public IntOcredObject(OcredObject obj, int value) : base(obj) { Int = value; }
    }

    /// <summary>
    /// 電話番号の構造体
    /// </summary>
    public class TelNoOcredObject : OcredObject
    {
        /// <summary>
        /// Like the vendor, card number and URL types, this adds no field to OcredObject.
        /// </summary>
        public TelNoOcredObject() : base() { }
        public TelNoOcredObject(TelNoOcredObject obj) : base(obj) { }
        public TelNoOcredObject(OcredObject obj) : base(obj) { }
    }

    /// <summary>
    /// URLの構造体
    /// </summary>
    public class URLOcredObject : OcredObject
    {
        public URLOcredObject() : base() { }
        public URLOcredObject(URLOcredObject obj) : base(obj) { }
        public URLOcredObject(OcredObject obj) : base(obj) { }
    }
}
