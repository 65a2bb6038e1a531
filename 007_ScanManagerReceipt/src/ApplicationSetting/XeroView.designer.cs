using Foundation;

namespace ScanManagerReceipt.ApplicationSetting
{
    [Register("XeroView")]
    partial class XeroView
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
