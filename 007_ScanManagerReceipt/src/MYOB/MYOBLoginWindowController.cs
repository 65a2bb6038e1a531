/*
 * Controls a sign-in window that loads an authorization page in a web view. Once the window loads,
 * it builds the authorization URL from Setting values and hands page-load events to the Receiver
 * delegate, which must be set beforehand. It also ends the application's modal session when the
 * window closes.
 */
using System;

using AppKit;

using Foundation;

using DralaNia.MYOB;

namespace ScanManagerReceipt.MYOB
{
    public partial class MYOBLoginWindowController : NSWindowController
    {
        public MYOBLoginWindowController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public MYOBLoginWindowController(NSCoder coder) : base(coder)
        {
        }

        public MYOBLoginWindowController() : base("MYOBLoginWindow")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            string state = Guid.NewGuid().ToString("N");
            NSString query = new NSString(Setting.kOuth2EndPoint +
              Setting.kClientID +
              "&redirect_uri=" + Setting.kRedirectURI +
              "&response_type=code&scope=CompanyFile");
            // Only characters that are not allowed in a URL are escaped, so the separators already
            // in the string stay as they are.
            query = query.CreateStringByAddingPercentEscapes(NSStringEncoding.UTF8);
            // The delegate is attached before the request starts, so the redirect's FinishedLoad
            // reaches the receiver.
            this.webView.FrameLoadDelegate = Receiver;
            this.webView.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(query)));
            // Closing the window by any means stops the modal loop with code -1001, which lets the
            // code that ran the window modally go on.
            this.Window.WillClose += (sender, e) => { 
                NSApplication.SharedApplication.StopModalWithCode(-1001);
            };
        }

        public new MYOBLoginWindow Window
        {
            get { return (MYOBLoginWindow)base.Window; }
        }



        public Uri Uri
        {
            get; set;
        }

        public ActionReceiver Receiver
        {
            get; set;
        }

    }
}
