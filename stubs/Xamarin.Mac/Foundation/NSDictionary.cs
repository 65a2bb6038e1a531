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

        protected NSDictionary(IntPtr handle) : base(handle)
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

        public NSDictionary(object key, object value)
        {
            Put(FromObject(key), FromObject(value));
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

        public static NSDictionary FromObjectAndKey(NSObject obj, NSObject key) => new NSDictionary(key, obj);

        public static NSDictionary FromObjectsAndKeys(NSObject[] objects, NSObject[] keys)
        {
            var d = new NSDictionary();
            for (var i = 0; i < objects.Length; i++)
            {
                d.Put(keys[i], objects[i]);
            }
            return d;
        }

        public static NSDictionary FromObjectsAndKeys(object[] objects, object[] keys)
        {
            return FromObjectsAndKeys(objects.Select(FromObject).ToArray(), keys.Select(FromObject).ToArray());
        }

        public nuint Count => (nuint)keys.Count;

        public NSObject[] Keys => keys.ToArray();

        public NSObject[] Values => keys.Select(k => map[k]).ToArray();

        public virtual NSObject this[NSObject key]
        {
            get => ObjectForKey(key);
            set => throw new NotSupportedException("NSDictionary is immutable");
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

        public bool ContainsKey(NSObject key) => key != null && map.ContainsKey(key);

        public bool TryGetValue(NSObject key, out NSObject value)
        {
            value = ObjectForKey(key);
            return value != null;
        }

        public override NSObject ValueForKey(NSString key) => ObjectForKey(key);

        public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => keys.Select(k => new KeyValuePair<NSObject, NSObject>(k, map[k])).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override bool IsEqual(NSObject anObject)
        {
            return anObject is NSDictionary d && d.keys.Count == keys.Count && keys.All(k => d.map.TryGetValue(k, out var v) && v.IsEqual(map[k]));
        }

        public override int GetHashCode() => keys.Count;

        public override string Description => "{" + string.Join("; ", keys.Select(k => k.Description + " = " + map[k].Description)) + "}";
    }

    [Register("NSMutableDictionary", true)]
    public class NSMutableDictionary : NSDictionary
    {
        public NSMutableDictionary()
        {
        }

        protected NSMutableDictionary(IntPtr handle) : base(handle)
        {
        }

        public NSMutableDictionary(NSDictionary other) : base(other)
        {
        }

        public NSMutableDictionary(NSObject key, NSObject value) : base(key, value)
        {
        }

        public static new NSMutableDictionary FromObjectAndKey(NSObject obj, NSObject key) => new NSMutableDictionary(key, obj);

        public static new NSMutableDictionary FromObjectsAndKeys(NSObject[] objects, NSObject[] keys)
        {
            return new NSMutableDictionary(NSDictionary.FromObjectsAndKeys(objects, keys));
        }

        public override NSObject this[NSObject key]
        {
            get => ObjectForKey(key);
            set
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

        public void Add(NSObject key, NSObject value)
        {
            Put(key, value);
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

        public void RemoveObjectForKey(NSObject key)
        {
            Drop(key);
        }

        public void Clear()
        {
            keys.Clear();
            map.Clear();
        }

        public void RemoveAllObjects()
        {
            Clear();
        }
    }
}
