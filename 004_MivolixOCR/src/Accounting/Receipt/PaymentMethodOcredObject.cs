/*
 * Adds a payment method to an OcredObject. One constructor attaches a method to an existing OCR
 * result; the other copies another payment object, including its method.
 */
namespace Mivolix.OCR.Accounting.Receipt
{
    /// <summary>
    /// 支払方法の構造体
    /// </summary>
    public class PaymentMethodOcredObject : OcredObject
    {
        /// <summary>
        /// The e-names are the analyzers' spelling, the plain names the receipt manager's.
        /// </summary>
        public enum EnumPaymentMethod
        {
            eUnknown,
            eCash,
            eCard,
            eDebit,
            eCheck,
            /// <summary>
            /// Each alias shares its e-name's value, so the two compare equal and parse to the same
            /// value, while ToString on such a value may give either name. New objects start at
            /// eUnknown, value 0.
            /// </summary>
            Unknown = eUnknown,
            Cash = eCash,
            Card = eCard,
            Debit = eDebit,
            Check = eCheck,
        }
        public EnumPaymentMethod PaymentMethod { get; set; }
        public PaymentMethodOcredObject() : base() { }
        public PaymentMethodOcredObject(PaymentMethodOcredObject obj) : base(obj)
        {
            PaymentMethod = obj.PaymentMethod;
        }
        public PaymentMethodOcredObject(OcredObject obj, EnumPaymentMethod paymentMethod) : base(obj)
        {
            PaymentMethod = paymentMethod;
        }
    }
}
