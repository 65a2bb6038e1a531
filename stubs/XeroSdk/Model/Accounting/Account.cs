// Stand-in replacement of the Xero SDK's Account model (only the members the receipt manager uses).
namespace Xero.NetStandard.OAuth2.Model.Accounting
{
    /// <summary>
    /// One account of the organisation's chart of accounts.
    /// </summary>
    public class Account
    {
        /// <summary>
        /// The kind of bank account; only bank-type accounts have one.
        /// </summary>
        public enum BankAccountTypeEnum
        {
            BANK,
            CREDITCARD,
            PAYPAL
        }

        public string Name { get; set; }

        /// <summary>
        /// Null for accounts that are not bank accounts.
        /// </summary>
        public BankAccountTypeEnum? BankAccountType { get; set; }
    }
}
