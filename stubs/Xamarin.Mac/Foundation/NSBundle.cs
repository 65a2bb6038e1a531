// Headless stand-in for Xamarin.Mac's Foundation.NSBundle: the main bundle is the program's build output; its
// resources are the Resources/ folder beside the program, its Info.plist is Resources/Info.plist.
using System;
using System.IO;

namespace Foundation
{
    [Register("NSBundle", true)]
    public class NSBundle : NSObject
    {
        static NSBundle main;
        NSDictionary info;

        NSBundle(string bundlePath)
        {
            BundlePath = bundlePath;
        }

        public static NSBundle MainBundle => main ?? (main = new NSBundle(AppContext.BaseDirectory.TrimEnd('/')));

        public string BundlePath { get; }

        public string ResourcePath => Path.Combine(BundlePath, "Resources");

        /// <summary>Resources/Info.plist (empty when there is none).</summary>
        public NSDictionary InfoDictionary
        {
            get
            {
                if (info == null)
                {
                    var path = Path.Combine(ResourcePath, "Info.plist");
                    info = File.Exists(path)
                        ? NSPropertyListSerialization.FromXml(File.ReadAllText(path), false) as NSDictionary ?? new NSDictionary()
                        : new NSDictionary();
                }
                return info;
            }
        }

        /// <summary>CFBundleIdentifier, or the program's name when there is no Info.plist.</summary>
        public string BundleIdentifier
        {
            get
            {
                var id = ObjectForInfoDictionary("CFBundleIdentifier")?.ToString();
                return string.IsNullOrEmpty(id) ? System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "unknown" : id;
            }
        }

        public NSObject ObjectForInfoDictionary(string key) => InfoDictionary[key];
    }
}
