using Foundation;

namespace ScanManagerReceipt.MYOB
{
    [Register("MYOBLoginWindowController")]
    partial class MYOBLoginWindowController
    {
        [Outlet]
        WebKit.WebView webView { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (webView != null)
            {
                webView.Dispose();
                webView = null;
            }
        }
    }
}
