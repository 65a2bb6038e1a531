// Headless stand-in for Xamarin.Mac's Foundation.NSDictionary and NSMutableDictionary: key/value tables that keep
// the insertion order; key-value coding reads and writes entries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    [Register("NSDictionary", true)]
    public partial class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
    {
        internal readonly List<NSObject> keys = new List<NSObject>();
        internal readonly Dictionary<NSObject, NSObject> map = new Dictionary<NSObject, NSObject>();

        public NSDictionary()
        {
        }

        public NSDictionary(NSDictionary other)
        {
            if (other != null)
            {
                foreach (var k in other.keys)
                {
                    Put(k, other.map[k]);
                }
            }
        }

        public NSDictionary(NSObject key, NSObject value)
        {
            Put(key, value);
        }

        internal void Put(NSObject key, NSObject value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            if (!map.ContainsKey(key))
            {
                keys.Add(key);
            }
            map[key] = value;
        }

        internal bool Drop(NSObject key)
        {
            if (key != null && map.Remove(key))
            {
                keys.RemoveAll(k => k.IsEqual(key));
                return true;
            }
            return false;
        }

        public virtual NSObject this[NSString key]
        {
            get => ObjectForKey(key);
            set => throw new NotSupportedException("NSDictionary is immutable");
        }

        public virtual NSObject this[string key]
        {
            get => ObjectForKey(new NSString(key));
            set => throw new NotSupportedException("NSDictionary is immutable");
        }

        public NSObject ObjectForKey(NSObject key) => key != null && map.TryGetValue(key, out var v) ? v : null;

        public override NSObject ValueForKey(NSString key) => ObjectForKey(key);

        public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => keys.Select(k => new KeyValuePair<NSObject, NSObject>(k, map[k])).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override bool IsEqual(NSObject anObject)
        {
            return anObject is NSDictionary d && d.keys.Count == keys.Count && keys.All(k => d.map.TryGetValue(k, out var v) && v.IsEqual(map[k]));
        }

        public override int GetHashCode() => keys.Count;

        /// <summary>
        /// Joins the entries on one line in insertion order, as "{k = v; k2 = v2}". Cocoa puts each
        /// "key = value;" on its own indented line and lists the keys in ascending order when they
        /// support compare:.
        /// </summary>
        public override string Description => "{" + string.Join("; ", keys.Select(k => k.Description + " = " + map[k].Description)) + "}";
    }

    [Register("NSMutableDictionary", true)]
    public class NSMutableDictionary : NSDictionary
    {
        public NSMutableDictionary()
        {
        }

        public NSMutableDictionary(NSDictionary other) : base(other)
        {
        }

        public override NSObject this[NSString key]
        {
            get => ObjectForKey(key);
            set => SetObject(value, key);
        }

        public override NSObject this[string key]
        {
            get => ObjectForKey(new NSString(key));
            set => SetObject(value, new NSString(key));
        }

        public void SetObject(NSObject obj, NSObject key)
        {
            Put(key, obj);
        }

        /// <summary>Sets the entry; a null value removes it (as setValue:forKey: does).</summary>
        public override void SetValueForKey(NSObject value, NSString key)
        {
            if (value == null)
            {
                Drop(key);
            }
            else
            {
                Put(key, value);
            }
        }

        public bool Remove(NSObject key) => Drop(key);
    }
}
