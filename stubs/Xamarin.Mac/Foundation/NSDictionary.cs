// Headless stand-in for Xamarin.Mac's Foundation.NSDictionary and NSMutableDictionary: ordered key/value tables.
using System;
using System.Collections.Generic;

namespace Foundation
{
    [Register("NSDictionary", true)]
    public partial class NSDictionary : NSObject
    {
        public NSDictionary()
        {
        }
    }
}
