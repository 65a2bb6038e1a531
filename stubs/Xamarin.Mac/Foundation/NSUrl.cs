// Headless stand-in for Xamarin.Mac's Foundation.NSUrl and NSUrlRequest: parsed URLs, nothing is fetched.
using System;
using System.IO;

namespace Foundation
{
    [Register("NSURL", true)]
    public class NSUrl : NSObject
    {
        readonly string text;

        /// <summary>A URL from its text; AbsoluteString keeps the text as given.</summary>
        public NSUrl(string urlString)
        {
            text = urlString ?? throw new ArgumentNullException(nameof(urlString));
        }

        /// <summary>A file URL for the path.</summary>
        public NSUrl(string path, bool isDir)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            var full = System.IO.Path.GetFullPath(path);
            if (isDir && !full.EndsWith("/", StringComparison.Ordinal))
            {
                full += "/";
            }
            text = new Uri(full).AbsoluteUri;
        }

        public static NSUrl FromString(string s)
        {
            return s != null && Uri.TryCreate(s, UriKind.RelativeOrAbsolute, out _) ? new NSUrl(s) : null;
        }

        Uri Uri => Uri.TryCreate(text, UriKind.Absolute, out var u) ? u : null;

        public string AbsoluteString => text;

        /// <summary>The path, percent escapes removed and without a trailing slash.</summary>
        public string Path
        {
            get
            {
                var u = Uri;
                if (u == null)
                {
                    return text;
                }
                var p = Uri.UnescapeDataString(u.AbsolutePath);
                return p.Length > 1 && p.EndsWith("/", StringComparison.Ordinal) ? p.TrimEnd('/') : p;
            }
        }

        public override bool IsEqual(NSObject anObject) => anObject is NSUrl u && u.text == text;

        public override int GetHashCode() => text.GetHashCode();

        public override string Description => text;
    }

    [Register("NSURLRequest", true)]
    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url)
        {
            Url = url;
        }

        public virtual NSUrl Url { get; protected set; }
    }
}
