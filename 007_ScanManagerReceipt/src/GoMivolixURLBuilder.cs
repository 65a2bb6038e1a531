using System;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Web addresses the app opens. Placeholder until the licence/purchase issue.
    /// </summary>
    public static class GoMivolixURLBuilder
    {
        public static string GetURLForPurchase()
        {
            throw new NotImplementedException();
        }
    }
}
