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

        internal NSArray(IEnumerable<NSObject> objects)
        {
            items.AddRange(objects.Select(o => o ?? NSNull.Null));
        }

        public nuint Count => (nuint)items.Count;

        /// <summary>The handle of the item at the index.</summary>
        public IntPtr ValueAt(nuint idx) => items[(int)idx].Handle;

        public T GetItem<T>(nuint index) where T : class, INativeObject => items[(int)index] as T;

        public static NSArray FromStrings(params string[] items) => new NSArray((items ?? new string[0]).Select(s => s == null ? (NSObject)NSNull.Null : new NSString(s)));

        public IEnumerator<NSObject> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        public override bool IsEqual(NSObject anObject) => anObject is NSArray a && a.items.SequenceEqual(items);

        public override int GetHashCode() => items.Count;

        /// <summary>Key-value coding on an array answers an array of each item's value.</summary>
        public override NSObject ValueForKey(NSString key) => new NSArray(items.Select(i => i.ValueForKey(key)));

        /// <summary>
        /// Prints the items on one line as "(a, b)". Cocoa's description puts each item on its own
        /// indented line inside the parentheses.
        /// </summary>
        public override string Description => "(" + string.Join(", ", items.Select(i => i.Description)) + ")";
    }

    [Register("NSMutableArray", true)]
    public class NSMutableArray : NSArray
    {
        public NSMutableArray()
        {
        }

        public NSMutableArray(params NSObject[] items) : base(items)
        {
        }

        public void Add(NSObject obj)
        {
            items.Add(obj ?? throw new ArgumentNullException(nameof(obj)));
        }
    }
}
