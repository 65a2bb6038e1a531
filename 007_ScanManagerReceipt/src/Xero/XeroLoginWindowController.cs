/*
 * Shows Xero's OAuth authorization page in a web view inside a login window. WindowDidLoad builds
 * the authorize URL from the client id, scopes and redirect URI in Setting, then escapes it. It
 * then hands the web view's frame-load events to Receiver and loads the page. Closing the window
 * by any means ends the modal session with code -1001.
 */
using System;
using AppKit;
using Foundation;
using DralaNia.Xero;
using WebKit;

namespace ScanManagerReceipt.Xero
{
    [Register("XeroLoginWindowController")]
    public class XeroLoginWindowController : NSWindowController
    {
        [Outlet]
        WebView webView { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (webView != null)
            {
                webView.Dispose();
                webView = null;
            }
        }

        #region Lifecycle
        #region Constructors

        // Called when created from unmanaged code
        public XeroLoginWindowController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public XeroLoginWindowController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public XeroLoginWindowController() : base("XeroLoginWindow")
        {
        }

        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        #endregion

        #region NSWindowDelegate

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();
            string state = System.Guid.NewGuid().ToString("N");
            var url = new NSString(
                "https://login.xero.com/identity/connect/authorize?"
                + "response_type=" + "code"
                + "&client_id=" + Setting.kClientID
                + "&scope=" + "openid profile email offline_access accounting.transactions accounting.contacts accounting.settings accounting.attachments"
                + "&redirect_uri=" + Setting.kRedirectURI
            );

            // Percent escaping turns the spaces between scopes into %20 so that NSUrl accepts the
            // string; the parameters are not escaped one by one.
            url = NSUrlUtilities_NSString.CreateStringByAddingPercentEscapes(
                url,
                NSStringEncoding.UTF8);

            // Receiver is read here, so it must be assigned before Window is first accessed; a
            // null Receiver leaves the load events unhandled.
            webView.FrameLoadDelegate = Receiver;
            webView.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(url)));
            // Uses the same -1001 code as the import dialog's cancel, so whoever runs this window
            // modally sees a close as a cancel.
            Window.WillClose += (object sender, EventArgs e) =>
            {
                NSApplication.SharedApplication.StopModalWithCode(-1001);
            };
        }

        #endregion

        public new XeroLoginWindow Window
        {
            get { return (XeroLoginWindow)base.Window; }
        }

        #region Member Variables
        public Uri Uri { get; set; }
        #endregion

        public ActionReceiver Receiver { get; set; }
    }
    #region Window

    [Register("XeroLoginWindow")]
    public class XeroLoginWindow : NSWindow
    {
        public XeroLoginWindow(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public XeroLoginWindow(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }

    #endregion
}
