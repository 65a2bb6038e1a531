// Headless stand-in for Xamarin.Mac's AppKit.NSMenu and NSMenuItem: items with titles, tags, states and actions.
using System;
using Foundation;

namespace AppKit
{
    [Register("NSMenu", true)]
    public partial class NSMenu : NSObject
    {
        public NSMenu()
        {
        }
    }
}
