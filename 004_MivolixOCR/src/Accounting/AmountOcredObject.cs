/*
 * An OCR object that also carries a decimal amount; both copy constructors pass the source to the
 * base constructor and then set Amount.
 */
namespace Mivolix.OCR.Accounting
{
    public class AmountOcredObject : OcredObject
    {
        public decimal Amount { get; set; }
		
		public AmountOcredObject()
		{
		}

        public AmountOcredObject(AmountOcredObject obj)
            : base(obj)
        {
            this.Amount = obj.Amount;
        }

        public AmountOcredObject(OcredObject obj, decimal amount)
            : base(obj)
        {
            this.Amount = amount;
        }
    }
}
