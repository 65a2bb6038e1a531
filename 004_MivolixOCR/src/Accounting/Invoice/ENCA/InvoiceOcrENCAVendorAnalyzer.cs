/*
 * Canadian English vendor analyzer that passes the base vendor analyzer a new EN vendor ignore
 * list and adds no other behaviour.
 */
using Mivolix.OCR.Accounting.Invoice.EN;

namespace Mivolix.OCR.Accounting.Invoice.ENCA
{
    /////////////////////////////////////////////////////////////////////////////////////////////////
    #region InvoiceOcrENVendorAnalyzer
    public class InvoiceOcrENCAVendorAnalyzer : InvoiceOcrVendorAnalyzerBase
    {
        public InvoiceOcrENCAVendorAnalyzer() : base(new VendorENIgnoreList()) { }
    }
    #endregion //InvoiceOcrENVendorAnalyzer
    /////////////////////////////////////////////////////////////////////////////////////////////////
}
