using System;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Web addresses the app opens. The address is the strings table's SCANSMART_PURCHASE_URL_WITH_RECEIPT,
    /// beside the help page's SCANSMART_HELP_URL_WITH_RECEIPT.
    /// </summary>
    public static class GoMivolixURLBuilder
    {
        public static string GetURLForPurchase()
        {
            return LocalizeManager.Instance.GetLocalizedString("SCANSMART_PURCHASE_URL_WITH_RECEIPT", "");
        }
    }
}
