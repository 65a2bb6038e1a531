/*
 * Gives typed access to the receipt fields held in the inherited OcredDictionary, one string key
 * per field. Each property reads through a guarded lookup and an as-cast, and writes straight to
 * the dictionary. The dictionary is the only state, so properties and direct key access see the
 * same entries. The static Key properties expose the keys so analyzers can label results, as
 * ReceiptOcrTelNoAnalyzer does with TelNoKey, and CreateResult swaps whole entries through these
 * properties.
 */
namespace Mivolix.OCR.Receipt
{
    /// <summary>
    /// ReceiptのOCR結果
    /// </summary>
    public class ReceiptOcredData : OcredData
    {
        #region constants
        /// <summary>
        /// Key strings are private; outside code reaches them through the static Key properties.
        /// Changing one moves the dictionary slot that the matching property reads and writes.
        /// </summary>
        private const string keyVendor = "Vendor";
        private const string keyReceiptDate = "ReceiptDate";
        private const string keySubTotal = "SubTotal";
        private const string keyTax = "Tax";
        private const string keyTax_GSTHST = "Tax_GSTHST";
        private const string keyTax_PSTQST = "Tax_PSTQST";
        private const string keyTax_GST = "Tax_GST";
        private const string keyTax_HST = "Tax_HST";
        private const string keyTax_PST = "Tax_PST";
        private const string keyTax_QST = "Tax_QST";
        private const string keyTax_Other = "Tax_Other";
        private const string keyCurrency = "Currency";
        private const string keyCardType = "CardType";
        private const string keyCardNumber = "CardNumber";
        private const string keyChange = "Change";
        private const string keyPaymentMethod = "PaymentMethod";
        private const string keyPurchasePrice = "PurchasePrice";
        private const string keyTotal = "Total";
        private const string keyTelNo = "TelNo";
        private const string keyURL = "URL";
        #endregion
        #region property
        public static string VendorKey => keyVendor;
        /// <summary>
        /// Returns null when OcredDictionary is null, when the key is absent, or when the stored
        /// object is not a VenderOcredObject, because the as-cast yields null rather than throwing.
        /// Example: a plain OcredObject stored under VendorKey reads back as null.
        /// </summary>
        public VenderOcredObject Vendor
        {
            get
            {
                if (OcredDictionary?.ContainsKey(VendorKey) ?? false)
                {
                    return OcredDictionary[VendorKey] as VenderOcredObject;
                }
                return null;
            }
            // Unlike the getter, the setter indexes OcredDictionary without a null check, so the
            // dictionary must exist before any field is set. Assigning null stores null under the
            // key, so the getter reports null as well.
            set { OcredDictionary[VendorKey] = value; }
        }
        public static string ReceiptDateKey => keyReceiptDate;
        public DateOcredObject ReceiptDate
        {
            get
            {
                if (OcredDictionary?.ContainsKey(ReceiptDateKey) ?? false)
                {
                    return OcredDictionary[ReceiptDateKey] as DateOcredObject;
                }
                return null;
            }
            // ReceiptDate holds a DateOcredObject, whose nullable DateTime may be empty even when
            // the entry exists.
            set { OcredDictionary[ReceiptDateKey] = value; }
        }
        public static string SubTotalKey => keySubTotal;
        /// <summary>
        /// SubTotal, Change, PurchasePrice and Total share the AmountOcredObject type, so only the
        /// key tells these amounts apart. When a full-size result exists, CreateResult leaves
        /// SubTotal, Change, PurchasePrice, Tax_GSTHST and Tax_PSTQST as the full-size pass found
        /// them.
        /// </summary>
        public AmountOcredObject SubTotal
        {
            get
            {
                if (OcredDictionary?.ContainsKey(SubTotalKey) ?? false)
                {
                    return OcredDictionary[SubTotalKey] as AmountOcredObject;
                }
                return null;
            }
            set { OcredDictionary[SubTotalKey] = value; }
        }
        public static string TaxKey => keyTax;
        /// <summary>
        /// Tax is the overall amount; CreateResult replaces it together with the HST, GST, PST, QST
        /// and other parts.
        /// </summary>
        public AmountOcredObject Tax
        {
            get
            {
                if (OcredDictionary?.ContainsKey(TaxKey) ?? false)
                {
                    return OcredDictionary[TaxKey] as AmountOcredObject;
                }
                return null;
            }
            set { OcredDictionary[TaxKey] = value; }
        }
        public static string Tax_GSTHSTKey => keyTax_GSTHST;
        /// <summary>
        /// From here on the tax properties index with the private constant rather than the Key
        /// property; both give the same string, so either access path hits the same entry.
        /// </summary>
        public AmountOcredObject Tax_GSTHST
        {
            get
            {
                if (OcredDictionary?.ContainsKey(keyTax_GSTHST) ?? false)
                {
                    return OcredDictionary[keyTax_GSTHST] as AmountOcredObject;
                }
                return null;
            }
            set { OcredDictionary[keyTax_GSTHST] = value; }
        }
        public static string Tax_PSTQSTKey => keyTax_PSTQST;
        /// <summary>
        /// Tax_GSTHST and Tax_PSTQST are keys separate from the single-tax ones, so setting Tax_GST
        /// does not fill Tax_GSTHST.
        /// </summary>
        public AmountOcredObject Tax_PSTQST
        {
            get
            {
                if (OcredDictionary?.ContainsKey(keyTax_PSTQST) ?? false)
                {
                    return OcredDictionary[keyTax_PSTQST] as AmountOcredObject;
                }
                return null;
            }
            set { OcredDictionary[keyTax_PSTQST] = value; }
        }
        public static string Tax_GSTKey => keyTax_GST;
        public AmountOcredObject Tax_GST
        {
            get
            {
                if (OcredDictionary?.ContainsKey(keyTax_GST) ?? false)
                {
                    return OcredDictionary[keyTax_GST] as AmountOcredObject;
                }
                return null;
            }
            set { OcredDictionary[keyTax_GST] = value; }
        }
        public static string Tax_HSTKey => keyTax_HST;
        public AmountOcredObject Tax_HST
        {
            get
            {
                if (OcredDictionary?.ContainsKey(keyTax_HST) ?? false)
                {
                    return OcredDictionary[keyTax_HST] as AmountOcredObject;
                }
                return null;
            }
            set { OcredDictionary[keyTax_HST] = value; }
        }
        public static string Tax_PSTKey => keyTax_PST;
        public AmountOcredObject Tax_PST
        {
            get
            {
                if (OcredDictionary?.ContainsKey(keyTax_PST) ?? false)
                {
                    return OcredDictionary[keyTax_PST] as AmountOcredObject;
                }
                return null;
            }
            set { OcredDictionary[keyTax_PST] = value; }
        }
        public static string Tax_QSTKey => keyTax_QST;
        public AmountOcredObject Tax_QST
        {
            get
            {
                if (OcredDictionary?.ContainsKey(keyTax_QST) ?? false)
                {
                    return OcredDictionary[keyTax_QST] as AmountOcredObject;
                }
                return null;
            }
            set { OcredDictionary[keyTax_QST] = value; }
        }
        public static string Tax_OtherKey => keyTax_Other;
        /// <summary>
        /// Tax_Other is taken along with Tax when CreateResult prefers the scaled tax.
        /// </summary>
        public AmountOcredObject Tax_Other
        {
            get
            {
                if (OcredDictionary?.ContainsKey(keyTax_Other) ?? false)
                {
                    return OcredDictionary[keyTax_Other] as AmountOcredObject;
                }
                return null;
            }
            set { OcredDictionary[keyTax_Other] = value; }
        }
        public static string CurrencyKey => keyCurrency;
        /// <summary>
        /// Currency's CurrencyType defaults to eUnknown on a new object, so a present entry does
        /// not by itself mean the currency was recognised.
        /// </summary>
        public CurrencyOcredObject Currency
        {
            get
            {
                if (OcredDictionary?.ContainsKey(CurrencyKey) ?? false)
                {
                    return OcredDictionary[CurrencyKey] as CurrencyOcredObject;
                }
                return null;
            }
            set { OcredDictionary[CurrencyKey] = value; }
        }
        public static string CardTypeKey => keyCardType;
        public CardTypeOcredObject CardType
        {
            get
            {
                if (OcredDictionary?.ContainsKey(CardTypeKey) ?? false)
                {
                    return OcredDictionary[CardTypeKey] as CardTypeOcredObject;
                }
                return null;
            }
            set { OcredDictionary[CardTypeKey] = value; }
        }
        public static string CardNumberKey => keyCardNumber;
        /// <summary>
        /// CardNumber and CardType are merged separately by CreateResult, so after a merge they can
        /// come from different images.
        /// </summary>
        public CardNumberOcredObject CardNumber
        {
            get
            {
                if (OcredDictionary?.ContainsKey(CardNumberKey) ?? false)
                {
                    return OcredDictionary[CardNumberKey] as CardNumberOcredObject;
                }
                return null;
            }
            set { OcredDictionary[CardNumberKey] = value; }
        }
        public static string ChangeKey => keyChange;
        public AmountOcredObject Change
        {
            get
            {
                if (OcredDictionary?.ContainsKey(ChangeKey) ?? false)
                {
                    return OcredDictionary[ChangeKey] as AmountOcredObject;
                }
                return null;
            }
            set { OcredDictionary[ChangeKey] = value; }
        }
        public static string PaymentMethodKey => keyPaymentMethod;
        /// <summary>
        /// PaymentMethod's enum defaults to eUnknown, so check the value as well as the entry.
        /// </summary>
        public PaymentMethodOcredObject PaymentMethod
        {
            get
            {
                if (OcredDictionary?.ContainsKey(PaymentMethodKey) ?? false)
                {
                    return OcredDictionary[PaymentMethodKey] as PaymentMethodOcredObject;
                }
                return null;
            }
            set { OcredDictionary[PaymentMethodKey] = value; }
        }
        public static string PurchasePriceKey => keyPurchasePrice;
        public AmountOcredObject PurchasePrice
        {
            get
            {
                if (OcredDictionary?.ContainsKey(PurchasePriceKey) ?? false)
                {
                    return OcredDictionary[PurchasePriceKey] as AmountOcredObject;
                }
                return null;
            }
            set { OcredDictionary[PurchasePriceKey] = value; }
        }
        public static string TotalKey => keyTotal;
        /// <summary>
        /// Total is one of the fields whose AnalyzeLog gathers the losing candidate's log during a
        /// merge.
        /// </summary>
        public AmountOcredObject Total
        {
            get
            {
                if (OcredDictionary?.ContainsKey(TotalKey) ?? false)
                {
                    return OcredDictionary[TotalKey] as AmountOcredObject;
                }
                return null;
            }
            set { OcredDictionary[TotalKey] = value; }
        }
        public static string TelNoKey => keyTelNo;
        /// <summary>
        /// Results labelled TelNoKey by ReceiptOcrTelNoAnalyzer carry a Value with colons mapped to
        /// 1 and dashes and spaces removed.
        /// </summary>
        public TelNoOcredObject TelNo
        {
            get
            {
                if (OcredDictionary?.ContainsKey(TelNoKey) ?? false)
                {
                    return OcredDictionary[TelNoKey] as TelNoOcredObject;
                }
                return null;
            }
            set { OcredDictionary[TelNoKey] = value; }
        }
        public static string URLKey => keyURL;
        /// <summary>
        /// ReceiptOcrURLAnalyzer labels its result with URLKey and keeps the matched text
        /// unchanged.
        /// </summary>
        public URLOcredObject URL
        {
            get
            {
                if (OcredDictionary?.ContainsKey(URLKey) ?? false)
                {
                    return OcredDictionary[URLKey] as URLOcredObject;
                }
                return null;
            }
            set { OcredDictionary[URLKey] = value; }
        }

        #endregion
    }
}
