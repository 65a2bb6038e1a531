// Headless stand-in for Xamarin.Mac's WebKit.WebView (legacy WebKit) and its main frame: nothing is fetched or shown.
// LoadRequest records the request and prints one line to stderr.
using System;
using Foundation;
using AppKit;

namespace WebKit
{
    [Register("WebView", true)]
    public class WebView : NSView
    {
        WebFrame mainFrame;

        protected WebView(IntPtr handle) : base(handle)
        {
        }

        public WebFrame MainFrame => mainFrame ?? (mainFrame = new WebFrame(this));

        public WebFrameLoadDelegate FrameLoadDelegate { get; set; }

        internal void OnLoadRequested(NSUrlRequest request)
        {
            Console.Error.WriteLine("WebView: load " + request?.Url?.AbsoluteString);
        }
    }

    [Register("WebFrame", true)]
    public class WebFrame : NSObject
    {
        internal WebFrame(WebView webView)
        {
            WebView = webView;
        }

        public WebView WebView { get; }

        /// <summary>The page the frame shows (null before any load).</summary>
        public WebDataSource DataSource { get; internal set; }

        public void LoadRequest(NSUrlRequest request)
        {
            DataSource = new WebDataSource(request);
            WebView.OnLoadRequested(request);
        }
    }

    [Register("WebDataSource", true)]
    public class WebDataSource : NSObject
    {
        internal WebDataSource(NSUrlRequest request)
        {
            Request = request;
        }

        public NSUrlRequest Request { get; }
    }

    [Register("WebFrameLoadDelegate", true)]
    public class WebFrameLoadDelegate : NSObject
    {
        public WebFrameLoadDelegate()
        {
        }

        [Export("webView:didFinishLoadForFrame:")]
        public virtual void FinishedLoad(WebView sender, WebFrame forFrame)
        {
        }
    }
}
