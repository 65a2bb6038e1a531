/*
 * Holds one invoice's OCR results in the inherited OcredDictionary, keyed by the public static key
 * strings, and gives each field a property typed for its value. Getters go through Get, so a
 * missing entry, a null dictionary or an entry of the wrong type all read as null. Setters write
 * the dictionary entry directly, replacing whatever was stored under that key. The tax has a
 * general Tax entry plus one entry per kind (GST, HST, PST, QST, other), each under its own key,
 * so each can be filled on its own.
 */
namespace Mivolix.OCR.Accounting.Invoice
{
    /// <summary>
    /// Typed view over the inherited OcredDictionary, one key per invoice field, the invoice twin
    /// of ReceiptOcredData. Getters return null when the key is absent or the stored object is of
    /// another type.
    /// </summary>
    public class InvoiceOcredData : OcredData
    {
        /// <summary>
        /// The keys are public so other code can reach the same entries through OcredDictionary
        /// without these properties; changing a key string changes where the value is stored.
        /// </summary>
        static public readonly string VendorKey = "Vendor";
        static public readonly string InvoiceNoKey = "InvoiceNo";
        static public readonly string InvoiceDateKey = "InvoiceDate";
        static public readonly string DueDateKey = "DueDate";
        static public readonly string TermsKey = "Terms";
        static public readonly string TotalKey = "Total";
        static public readonly string SubTotalKey = "SubTotal";
        static public readonly string TaxKey = "Tax";
        static public readonly string Tax_GSTKey = "Tax_GST";
        static public readonly string Tax_HSTKey = "Tax_HST";
        static public readonly string Tax_PSTKey = "Tax_PST";
        static public readonly string Tax_QSTKey = "Tax_QST";
        static public readonly string Tax_OtherKey = "Tax_Other";
        static public readonly string CurrencyKey = "Currency";

        /// <summary>
        /// ContainsKey is checked before the indexer so that an absent key gives null instead of a
        /// KeyNotFoundException. The ?? false turns a null dictionary into the same miss. For
        /// example, a plain OcredObject stored under TotalKey reads as null from Total, yet it
        /// stays in the dictionary.
        /// </summary>
        private T Get<T>(string key) where T : OcredObject
        {
            return (OcredDictionary?.ContainsKey(key) ?? false) ? OcredDictionary[key] as T : null;
        }

        public VenderOcredObject Vendor
        {
            get => Get<VenderOcredObject>(VendorKey);
            // Assigning null stores a null entry rather than removing the key: the getter then
            // returns null, but ContainsKey on that key is still true.
            set => OcredDictionary[VendorKey] = value;
        }

        public OcredObject InvoiceNo
        {
            // Typed as the base OcredObject, so any object stored under InvoiceNoKey is returned,
            // whatever its subclass.
            get => Get<OcredObject>(InvoiceNoKey);
            set => OcredDictionary[InvoiceNoKey] = value;
        }

        public DateOcredObject InvoiceDate
        {
            get => Get<DateOcredObject>(InvoiceDateKey);
            set => OcredDictionary[InvoiceDateKey] = value;
        }

        public DateOcredObject DueDate
        {
            get => Get<DateOcredObject>(DueDateKey);
            set => OcredDictionary[DueDateKey] = value;
        }

        /// <summary>
        /// Payment terms in days ("Net 30" gives 30).
        /// </summary>
        public IntOcredObject Terms
        {
            get => Get<IntOcredObject>(TermsKey);
            set => OcredDictionary[TermsKey] = value;
        }

        public AmountOcredObject Total
        {
            get => Get<AmountOcredObject>(TotalKey);
            set => OcredDictionary[TotalKey] = value;
        }

        public AmountOcredObject SubTotal
        {
            get => Get<AmountOcredObject>(SubTotalKey);
            set => OcredDictionary[SubTotalKey] = value;
        }

        public AmountOcredObject Tax
        {
            get => Get<AmountOcredObject>(TaxKey);
            set => OcredDictionary[TaxKey] = value;
        }

        public AmountOcredObject Tax_GST
        {
            get => Get<AmountOcredObject>(Tax_GSTKey);
            set => OcredDictionary[Tax_GSTKey] = value;
        }

        public AmountOcredObject Tax_HST
        {
            get => Get<AmountOcredObject>(Tax_HSTKey);
            set => OcredDictionary[Tax_HSTKey] = value;
        }

        public AmountOcredObject Tax_PST
        {
            get => Get<AmountOcredObject>(Tax_PSTKey);
            set => OcredDictionary[Tax_PSTKey] = value;
        }

        public AmountOcredObject Tax_QST
        {
            get => Get<AmountOcredObject>(Tax_QSTKey);
            set => OcredDictionary[Tax_QSTKey] = value;
        }

        public AmountOcredObject Tax_Other
        {
            get => Get<AmountOcredObject>(Tax_OtherKey);
            set => OcredDictionary[Tax_OtherKey] = value;
        }

        public CurrencyOcredObject Currency
        {
            get => Get<CurrencyOcredObject>(CurrencyKey);
            set => OcredDictionary[CurrencyKey] = value;
        }
    }
}
