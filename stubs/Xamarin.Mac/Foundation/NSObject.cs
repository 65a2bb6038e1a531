// Headless stand-in for Xamarin.Mac's Foundation.NSObject: a managed object with a unique handle, key-value coding by
// reflection, and main-thread calls through the stand-in's loop (ObjCRuntime.MainLoop).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObjCRuntime;

namespace Foundation
{
    /// <summary>Marker passed to a base constructor that must not initialise anything.</summary>
    public sealed class NSObjectFlag
    {
        public static readonly NSObjectFlag Empty = null;
    }

    [Register("NSObject", true)]
    public partial class NSObject : INativeObject, IDisposable, IEquatable<NSObject>
    {
        IntPtr handle;

        public NSObject()
        {
            handle = Runtime.Register(this, IntPtr.Zero);
        }

        protected NSObject(IntPtr handle)
        {
            this.handle = Runtime.Register(this, handle);
        }

        protected NSObject(NSObjectFlag x)
        {
            handle = Runtime.Register(this, IntPtr.Zero);
        }

        [Export("initWithCoder:")]
        public NSObject(NSCoder coder)
        {
            handle = Runtime.Register(this, IntPtr.Zero);
        }

        public IntPtr Handle => handle;

        public virtual string Description => GetType().Name;

        public bool IsDisposed { get; private set; }

        [Export("awakeFromNib")]
        public virtual void AwakeFromNib()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops the managed side only. The object stays usable (in AppKit the native object lives on while a window
        /// or view holds it), so code that disposes outlets and then reads them again keeps working.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Handle keeps its registered value after disposal here, whereas Xamarin.Mac clears it
            // to IntPtr.Zero.
            IsDisposed = true;
        }

        public virtual bool IsEqual(NSObject anObject) => ReferenceEquals(this, anObject);

        public bool Equals(NSObject obj) => obj != null && IsEqual(obj);

        public override bool Equals(object obj) => obj is NSObject o && IsEqual(o);

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => Description;

        /// <summary>Wraps a .NET value: strings, numbers, booleans, NSObjects and null (as NSNull).</summary>
        public static NSObject FromObject(object obj)
        {
            switch (obj)
            {
                case null: return NSNull.Null;
                case NSObject o: return o;
                case string s: return new NSString(s);
                case bool b: return new NSNumber(b);
                case int i: return new NSNumber(i);
                case long l: return new NSNumber(l);
                case uint ui: return new NSNumber((long)ui);
                // Unsigned values are stored as long, so a ulong above long.MaxValue comes back
                // negative. Xamarin.Mac keeps them unsigned.
                case ulong ul: return new NSNumber((long)ul);
                case short sh: return new NSNumber(sh);
                case byte by: return new NSNumber(by);
                case float f: return new NSNumber(f);
                case double d: return new NSNumber(d);
                case decimal m: return new NSNumber((double)m);
                case IntPtr p: return new NSNumber((long)p);
                case DateTime dt: return (NSDate)dt;
                case System.Runtime.InteropServices.NFloat nf: return new NSNumber((double)nf);
            }
            return null;
        }

        public void InvokeOnMainThread(Action action) => MainLoop.Send(action);

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        /// <summary>Key-value coding: a property exported under the key, or a C# property of that name.</summary>
        [Export("valueForKey:")]
        public virtual NSObject ValueForKey(NSString key)
        {
            var p = FindKeyProperty(GetType(), key);
            // An unknown key gives null here, whereas Cocoa's valueForKey: raises an undefined-key
            // exception.
            return p == null ? null : FromObject(p.GetValue(this));
        }

        [Export("setValue:forKey:")]
        public virtual void SetValueForKey(NSObject value, NSString key)
        {
            var p = FindKeyProperty(GetType(), key);
            if (p == null || !p.CanWrite)
            {
                throw new InvalidOperationException($"[{GetType().Name} setValue:forKey:]: this class is not key value coding-compliant for the key {key}.");
            }
            p.SetValue(this, ToManaged(value, p.PropertyType));
        }

        internal static object ToManaged(NSObject value, Type t)
        {
            if (value == null || value is NSNull || t.IsInstanceOfType(value))
            {
                return value is NSNull ? null : value;
            }
            if (t == typeof(string))
            {
                return value.ToString();
            }
            if (value is NSNumber n)
            {
                if (t == typeof(System.Runtime.InteropServices.NFloat))
                {
                    return new System.Runtime.InteropServices.NFloat(n.DoubleValue);
                }
                if (t == typeof(IntPtr))
                {
                    return new IntPtr(n.Int64Value);
                }
                if (t.IsEnum)
                {
                    return Enum.ToObject(t, n.Int64Value);
                }
                // Converting through double rounds to the nearest even integer (2.5 becomes 2, 2.7
                // becomes 3). Cocoa key-value coding uses the number's integer value, which
                // truncates 2.7 to 2.
                return Convert.ChangeType(n.DoubleValue, t, System.Globalization.CultureInfo.InvariantCulture);
            }
            return value;
        }

        static PropertyInfo FindKeyProperty(Type t, string key)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var type = t; type != null; type = type.BaseType)
            {
                foreach (var p in type.GetProperties(all | BindingFlags.DeclaredOnly))
                {
                    var ex = p.GetCustomAttribute<ExportAttribute>() ?? p.GetMethod?.GetCustomAttribute<ExportAttribute>();
                    if (ex != null && ex.Selector == key)
                    {
                        return p;
                    }
                }
            }
            // This fallback ignores case, so keys that differ only in case find the same property.
            // Cocoa's key lookup is case-sensitive.
            return t.GetProperties(all).FirstOrDefault(p => string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase) && p.GetIndexParameters().Length == 0);
        }
    }

    /// <summary>The null object of collections.</summary>
    public class NSNull : NSObject
    {
        public static readonly NSNull Null = new NSNull();

        public override string Description => "<null>";
    }

    /// <summary>An archiver; the stand-in decodes nothing.</summary>
    public class NSCoder : NSObject
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, bool isWrapper)
        {
            Name = name;
            IsWrapper = isWrapper;
        }

        public string Name { get; set; }

        public bool IsWrapper { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Interface, AllowMultiple = true)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute()
        {
        }

        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        public string Selector { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OutletAttribute : ExportAttribute
    {
        public OutletAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionAttribute : ExportAttribute
    {
        public ActionAttribute(string selector) : base(selector)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ConnectAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
