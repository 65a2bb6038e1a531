/*
 * Gives typed access to named entries of the inherited OcredDictionary, keyed by the string
 * constants below. Each getter returns null when the dictionary is null, when the key is absent,
 * or when the stored object is not of the property's type, because it uses as. Each setter writes
 * straight into the dictionary without a null check, so setting a property needs a non-null
 * OcredDictionary.
 */
namespace Mivolix.OCR.Accounting.Receipt
{
    public class ReceiptOcredData : OcredData
    {
        /// <summary>
        /// These are the dictionary keys the properties use; they are plain strings, so two
        /// properties sharing a value would read and write the same entry.
        /// </summary>
        static public readonly string VendorKey = "Vendor";
        static public readonly string TelNoKey = "TelNo";
        static public readonly string URLKey = "URL";
        static public readonly string ReceiptDateKey = "ReceiptDate";
        static public readonly string TotalKey = "Total";
        static public readonly string SubTotalKey = "SubTotal";
        static public readonly string TaxKey = "Tax";
        /// <summary>
        /// The tax breakdown keys are separate from TaxKey, so a combined tax and its components
        /// are stored as independent entries.
        /// </summary>
        static public readonly string Tax_GSTHSTKey = "Tax_GSTHST";
        static public readonly string Tax_PSTQSTKey = "Tax_PSTQST";
        static public readonly string Tax_QSTKey = "Tax_QST";
        static public readonly string Tax_GSTKey = "Tax_GST";
        static public readonly string Tax_HSTKey = "Tax_HST";
        static public readonly string Tax_PSTKey = "Tax_PST";
        static public readonly string Tax_OtherKey = "Tax_Other";
        static public readonly string CurrencyKey = "Currency";
        static public readonly string CardTypeKey = "CardType";
        static public readonly string CardNumberKey = "CardNumber";
        static public readonly string ChangeKey = "Change";
        static public readonly string PaymentMethodKey = "PaymentMethod";
        static public readonly string PurchasePriceKey = "PurchasePrice";

        /// <summary>
        /// The null-conditional check makes a missing dictionary read as null instead of throwing;
        /// the setter has no such check.
        /// </summary>
        public VenderOcredObject Vendor
        {
            get => (OcredDictionary?.ContainsKey(VendorKey) ?? false) ? OcredDictionary[VendorKey] as VenderOcredObject : null;
            set => OcredDictionary[VendorKey] = value;
        }

        public TelNoOcredObject TelNo
        {
            get => (OcredDictionary?.ContainsKey(TelNoKey) ?? false) ? OcredDictionary[TelNoKey] as TelNoOcredObject : null;
            set => OcredDictionary[TelNoKey] = value;
        }

        public URLOcredObject URL
        {
            get => (OcredDictionary?.ContainsKey(URLKey) ?? false) ? OcredDictionary[URLKey] as URLOcredObject : null;
            set => OcredDictionary[URLKey] = value;
        }

        /// <summary>
        /// ReceiptDate is the only entry typed as DateOcredObject.
        /// </summary>
        public DateOcredObject ReceiptDate
        {
            get => (OcredDictionary?.ContainsKey(ReceiptDateKey) ?? false) ? OcredDictionary[ReceiptDateKey] as DateOcredObject : null;
            set => OcredDictionary[ReceiptDateKey] = value;
        }

        /// <summary>
        /// Total, SubTotal, Tax, the tax breakdowns, Change and PurchasePrice all use
        /// AmountOcredObject, so only the key tells them apart.
        /// </summary>
        public AmountOcredObject Total
        {
            get => (OcredDictionary?.ContainsKey(TotalKey) ?? false) ? OcredDictionary[TotalKey] as AmountOcredObject : null;
            set => OcredDictionary[TotalKey] = value;
        }

        public AmountOcredObject SubTotal
        {
            get => (OcredDictionary?.ContainsKey(SubTotalKey) ?? false) ? OcredDictionary[SubTotalKey] as AmountOcredObject : null;
            set => OcredDictionary[SubTotalKey] = value;
        }

        public AmountOcredObject Tax
        {
            get => (OcredDictionary?.ContainsKey(TaxKey) ?? false) ? OcredDictionary[TaxKey] as AmountOcredObject : null;
            set => OcredDictionary[TaxKey] = value;
        }

        /// <summary>
        /// The combined GST/HST entry is stored on its own beside the separate GST, HST, PST and
        /// QST entries; its getter reads only its own key.
        /// </summary>
        public AmountOcredObject Tax_GSTHST
        {
            get => (OcredDictionary?.ContainsKey(Tax_GSTHSTKey) ?? false) ? OcredDictionary[Tax_GSTHSTKey] as AmountOcredObject : null;
            set => OcredDictionary[Tax_GSTHSTKey] = value;
        }

        public AmountOcredObject Tax_PSTQST
        {
            get => (OcredDictionary?.ContainsKey(Tax_PSTQSTKey) ?? false) ? OcredDictionary[Tax_PSTQSTKey] as AmountOcredObject : null;
            set => OcredDictionary[Tax_PSTQSTKey] = value;
        }

        public AmountOcredObject Tax_GST
        {
            get => (OcredDictionary?.ContainsKey(Tax_GSTKey) ?? false) ? OcredDictionary[Tax_GSTKey] as AmountOcredObject : null;
            set => OcredDictionary[Tax_GSTKey] = value;
        }

        public AmountOcredObject Tax_HST
        {
            get => (OcredDictionary?.ContainsKey(Tax_HSTKey) ?? false) ? OcredDictionary[Tax_HSTKey] as AmountOcredObject : null;
            set => OcredDictionary[Tax_HSTKey] = value;
        }

        public AmountOcredObject Tax_PST
        {
            get => (OcredDictionary?.ContainsKey(Tax_PSTKey) ?? false) ? OcredDictionary[Tax_PSTKey] as AmountOcredObject : null;
            set => OcredDictionary[Tax_PSTKey] = value;
        }

        public AmountOcredObject Tax_QST
        {
            get => (OcredDictionary?.ContainsKey(Tax_QSTKey) ?? false) ? OcredDictionary[Tax_QSTKey] as AmountOcredObject : null;
            set => OcredDictionary[Tax_QSTKey] = value;
        }

        public AmountOcredObject Tax_Other
        {
            get => (OcredDictionary?.ContainsKey(Tax_OtherKey) ?? false) ? OcredDictionary[Tax_OtherKey] as AmountOcredObject : null;
            set => OcredDictionary[Tax_OtherKey] = value;
        }

        public CurrencyOcredObject Currency
        {
            get => (OcredDictionary?.ContainsKey(CurrencyKey) ?? false) ? OcredDictionary[CurrencyKey] as CurrencyOcredObject : null;
            set => OcredDictionary[CurrencyKey] = value;
        }

        public CardTypeOcredObject CardType
        {
            get => (OcredDictionary?.ContainsKey(CardTypeKey) ?? false) ? OcredDictionary[CardTypeKey] as CardTypeOcredObject : null;
            set => OcredDictionary[CardTypeKey] = value;
        }
        public CardNumberOcredObject CardNumber
        {
            get => (OcredDictionary?.ContainsKey(CardNumberKey) ?? false) ? OcredDictionary[CardNumberKey] as CardNumberOcredObject : null;
            set => OcredDictionary[CardNumberKey] = value;
        }
        public AmountOcredObject Change
        {
            get => (OcredDictionary?.ContainsKey(ChangeKey) ?? false) ? OcredDictionary[ChangeKey] as AmountOcredObject : null;
            set => OcredDictionary[ChangeKey] = value;
        }
        public PaymentMethodOcredObject PaymentMethod
        {
            get => (OcredDictionary?.ContainsKey(PaymentMethodKey) ?? false) ? OcredDictionary[PaymentMethodKey] as PaymentMethodOcredObject : null;
            set => OcredDictionary[PaymentMethodKey] = value;
        }
        /// <summary>
        /// A new entry needs both a key constant above and a property following this same pattern.
        /// </summary>
        public AmountOcredObject PurchasePrice
        {
            get => (OcredDictionary?.ContainsKey(PurchasePriceKey) ?? false) ? OcredDictionary[PurchasePriceKey] as AmountOcredObject : null;
            set => OcredDictionary[PurchasePriceKey] = value;
        }
    }
}
