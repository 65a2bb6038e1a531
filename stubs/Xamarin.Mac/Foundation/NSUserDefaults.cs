// Headless stand-in for Xamarin.Mac's Foundation.NSUserDefaults: each domain is an XML property-list file,
// $HOME/Library/Preferences/<domain>.plist. StandardUserDefaults uses the bundle identifier of Resources/Info.plist.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Foundation
{
    [Register("NSUserDefaults", true)]
    public class NSUserDefaults : NSObject
    {
        static NSUserDefaults standard;
        static readonly object sync = new object();
        readonly string domain;
        readonly NSMutableDictionary registered = new NSMutableDictionary();
        NSMutableDictionary values;

        public NSUserDefaults()
            : this(NSBundle.MainBundle.BundleIdentifier)
        {
        }

        public NSUserDefaults(string suiteName)
        {
            domain = suiteName;
            values = ReadDomain(domain) ?? new NSMutableDictionary();
        }

        public static NSUserDefaults StandardUserDefaults
        {
            get
            {
                lock (sync)
                {
                    return standard ?? (standard = new NSUserDefaults());
                }
            }
        }

        /// <summary>Forgets the shared instance, so the next StandardUserDefaults reads the files again (tests).</summary>
        public static void ResetStandardUserDefaults()
        {
            lock (sync)
            {
                standard = null;
            }
        }

        /// <summary>Folder of the preference files: $HOME/Library/Preferences.</summary>
        public static string PreferencesDirectory
        {
            get
            {
                var home = Environment.GetEnvironmentVariable("HOME");
                if (string.IsNullOrEmpty(home))
                {
                    home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                }
                return Path.Combine(home, "Library", "Preferences");
            }
        }

        static string DomainPath(string domainName) => Path.Combine(PreferencesDirectory, domainName + ".plist");

        static NSMutableDictionary ReadDomain(string domainName)
        {
            var path = DomainPath(domainName);
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                return NSPropertyListSerialization.FromXml(File.ReadAllText(path), true) as NSMutableDictionary;
            }
            catch (Exception e) when (e is System.Xml.XmlException || e is FormatException || e is IOException)
            {
                Console.Error.WriteLine($"[NSUserDefaults] cannot read {path}: {e.Message}");
                return null;
            }
        }

        static void WriteDomain(string domainName, NSDictionary dict)
        {
            Directory.CreateDirectory(PreferencesDirectory);
            var path = DomainPath(domainName);
            var tmp = path + "." + Guid.NewGuid().ToString("N");
            File.WriteAllText(tmp, NSPropertyListSerialization.ToXml(dict));
            File.Move(tmp, path, true);
        }

        void Save()
        {
            lock (sync)
            {
                WriteDomain(domain, values);
            }
        }

        /// <summary>Another domain's stored values (a copy), or null when it has none.</summary>
        public NSDictionary PersistentDomainForName(string domainName)
        {
            lock (sync)
            {
                if (domainName == domain)
                {
                    return new NSDictionary(values);
                }
                var d = ReadDomain(domainName);
                return d == null ? null : new NSDictionary(d);
            }
        }

        /// <summary>Changes are written at once; this reads the file again (another process may have written it).</summary>
        public bool Synchronize()
        {
            lock (sync)
            {
                values = ReadDomain(domain) ?? values;
                return true;
            }
        }

        /// <summary>The stored value (property-list containers come back as immutable copies).</summary>
        public NSObject ObjectForKey(string defaultName)
        {
            lock (sync)
            {
                var key = new NSString(defaultName);
                var v = values.ObjectForKey(key) ?? registered.ObjectForKey(key);
                return Copy(v);
            }
        }

        /// <summary>An immutable deep copy of a property-list tree.</summary>
        static NSObject Copy(NSObject v)
        {
            switch (v)
            {
                case NSDictionary d:
                    var r = new NSDictionary();
                    foreach (var kv in d)
                    {
                        r.Put(kv.Key, Copy(kv.Value));
                    }
                    return r;
                case NSArray a:
                    return new NSArray(a.Select(Copy));
            }
            return v;
        }

        public override NSObject ValueForKey(NSString key) => ObjectForKey(key);

        public override void SetValueForKey(NSObject value, NSString key)
        {
            if (value == null)
            {
                RemoveObject(key);
                return;
            }
            if (!NSPropertyListSerialization.IsValidForFormat(value, NSPropertyListFormat.Xml))
            {
                throw new ArgumentException($"Attempt to insert non-property list object {value.Description} for key {key}");
            }
            lock (sync)
            {
                values.SetObject(Copy(value), key);
                Save();
            }
        }

        public void RemoveObject(string defaultName)
        {
            lock (sync)
            {
                if (values.Remove(new NSString(defaultName)))
                {
                    Save();
                }
            }
        }

        public string StringForKey(string defaultName)
        {
            var v = ObjectForKey(defaultName);
            return v is NSString || v is NSNumber ? v.ToString() : null;
        }

        public bool BoolForKey(string defaultName)
        {
            switch (ObjectForKey(defaultName))
            {
                case NSNumber n: return n.BoolValue;
                case NSString s:
                    var t = s.ToString().Trim();
                    return t.Equals("YES", StringComparison.OrdinalIgnoreCase) || t.Equals("true", StringComparison.OrdinalIgnoreCase)
                        || (long.TryParse(t, out var l) && l != 0);
            }
            return false;
        }

        public nint IntForKey(string defaultName)
        {
            switch (ObjectForKey(defaultName))
            {
                case NSNumber n: return n.NIntValue;
                case NSString s: return double.TryParse(s.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? (nint)(long)d : 0;
            }
            return 0;
        }

        public void SetString(string value, string defaultName) => SetValueForKey(value == null ? null : new NSString(value), new NSString(defaultName));

        public void SetBool(bool value, string defaultName) => SetValueForKey(new NSNumber(value), new NSString(defaultName));

        public void SetInt(nint value, string defaultName) => SetValueForKey(new NSNumber((long)value), new NSString(defaultName));
    }
}
