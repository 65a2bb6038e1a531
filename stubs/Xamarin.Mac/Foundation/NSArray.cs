// Headless stand-in for Xamarin.Mac's Foundation.NSArray and NSMutableArray: ordered lists of NSObjects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ObjCRuntime;

namespace Foundation
{
    [Register("NSArray", true)]
    public class NSArray : NSObject, IEnumerable<NSObject>
    {
        internal readonly List<NSObject> items = new List<NSObject>();

        public NSArray()
        {
        }

        protected NSArray(IntPtr handle) : base(handle)
        {
        }

        internal NSArray(IEnumerable<NSObject> objects)
        {
            items.AddRange(objects.Select(o => o ?? NSNull.Null));
        }

        public nuint Count => (nuint)items.Count;

        /// <summary>The handle of the item at the index.</summary>
        public IntPtr ValueAt(nuint idx) => items[(int)idx].Handle;

        public T GetItem<T>(nuint index) where T : class, INativeObject => items[(int)index] as T;

        public NSObject this[nint index] => items[(int)index];

        public static NSArray FromNSObjects(params NSObject[] items) => new NSArray(items ?? new NSObject[0]);

        public static NSArray FromObjects(params object[] items) => new NSArray((items ?? new object[0]).Select(FromObject));

        public static NSArray FromStrings(params string[] items) => new NSArray((items ?? new string[0]).Select(s => s == null ? (NSObject)NSNull.Null : new NSString(s)));

        public static NSArray From(NSObject[] items) => FromNSObjects(items);

        public static T[] ArrayFromHandle<T>(IntPtr handle) where T : class, INativeObject
        {
            var a = Runtime.GetNSObject(handle) as NSArray;
            return a?.items.OfType<T>().ToArray();
        }

        public bool Contains(NSObject anObject) => items.Contains(anObject);

        public nuint IndexOf(NSObject obj)
        {
            var i = items.IndexOf(obj);
            return i < 0 ? nuint.MaxValue : (nuint)i;
        }

        public IEnumerator<NSObject> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        public override bool IsEqual(NSObject anObject) => anObject is NSArray a && a.items.SequenceEqual(items);

        public override int GetHashCode() => items.Count;

        /// <summary>Key-value coding on an array answers an array of each item's value.</summary>
        public override NSObject ValueForKey(NSString key) => new NSArray(items.Select(i => i.ValueForKey(key)));

        public override string Description => "(" + string.Join(", ", items.Select(i => i.Description)) + ")";
    }

    [Register("NSMutableArray", true)]
    public class NSMutableArray : NSArray
    {
        public NSMutableArray()
        {
        }

        public NSMutableArray(nuint capacity)
        {
        }

        protected NSMutableArray(IntPtr handle) : base(handle)
        {
        }

        public NSMutableArray(params NSObject[] items) : base(items)
        {
        }

        public void Add(NSObject obj)
        {
            items.Add(obj ?? throw new ArgumentNullException(nameof(obj)));
        }

        public void AddObjects(NSObject[] source)
        {
            foreach (var o in source)
            {
                Add(o);
            }
        }

        public void Insert(NSObject obj, nint index)
        {
            items.Insert((int)index, obj);
        }

        public void RemoveObject(nint index)
        {
            items.RemoveAt((int)index);
        }

        public void Remove(NSObject obj)
        {
            items.RemoveAll(o => o.IsEqual(obj));
        }

        public void RemoveAllObjects()
        {
            items.Clear();
        }

        public void ReplaceObject(nint index, NSObject withObject)
        {
            items[(int)index] = withObject;
        }
    }
}
