// Headless stand-in for AppKit.NSImage. Placeholder: the imaging part of the stand-in fills it.
using Foundation;

namespace AppKit
{
    [Register("NSImage", true)]
    public partial class NSImage : NSObject
    {
    }
}
