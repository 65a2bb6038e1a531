// Headless stand-in for Xamarin.Mac's Foundation strings and simple values (NSString, NSNumber, NSValue, NSDate).
using System;
using System.Globalization;
using CoreGraphics;
using ObjCRuntime;

namespace Foundation
{
    public enum NSStringEncoding : ulong
    {
        UTF8 = 4,
    }

    [Register("NSString", true)]
    public class NSString : NSObject, IComparable<NSString>
    {
        readonly string value;

        public NSString(string str)
        {
            if (str == null)
            {
                throw new ArgumentNullException(nameof(str));
            }
            value = str;
        }

        public override string Description => value;

        public override string ToString() => value;

        /// <summary>The string of the NSString behind a handle (null for none).</summary>
        public static string FromHandle(IntPtr handle)
        {
            var o = Runtime.GetNSObject(handle);
            return o == null ? null : o.ToString();
        }

        public static explicit operator NSString(string str) => str == null ? null : new NSString(str);

        public static implicit operator string(NSString str) => str?.value;

        public override bool IsEqual(NSObject anObject) => anObject is NSString s && s.value == value;

        public override int GetHashCode() => value.GetHashCode();

        public override bool Equals(object obj) => obj is NSString s && s.value == value;

        public static bool operator ==(NSString a, NSString b) => ReferenceEquals(a, b) || (a is object && b is object && a.value == b.value);

        public static bool operator !=(NSString a, NSString b) => !(a == b);

        public bool HasPrefix(NSString prefix) => value.StartsWith(prefix.value, StringComparison.Ordinal);

        public int CompareTo(NSString other) => string.CompareOrdinal(value, other?.value);
    }

    /// <summary>The percent-escaping category of NSString.</summary>
    public static class NSUrlUtilities_NSString
    {
        public static NSString CreateStringByAddingPercentEscapes(this NSString This, NSStringEncoding encoding)
        {
            // Like CFURLCreateStringByAddingPercentEscapes with no extra characters: legal URL characters stay.
            const string keep = "!$&'()*+,-./:;=?@_~#[]";
            var sb = new System.Text.StringBuilder();
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(This.ToString()))
            {
                var c = (char)b;
                if (b < 128 && (char.IsLetterOrDigit(c) || keep.IndexOf(c) >= 0))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return new NSString(sb.ToString());
        }
    }

    [Register("NSValue", true)]
    public class NSValue : NSObject
    {
        object boxed;

        public NSValue()
        {
        }

        public static NSValue FromCGRect(CGRect rect) => new NSValue { boxed = rect };

        public CGRect CGRectValue => boxed is CGRect r ? r : CGRect.Empty;

        public override bool IsEqual(NSObject anObject) => anObject is NSValue v && v.GetType() == GetType() && Equals(v.boxed, boxed);

        public override int GetHashCode() => boxed?.GetHashCode() ?? 0;

        public override string Description => boxed?.ToString() ?? base.Description;
    }

    [Register("NSNumber", true)]
    public class NSNumber : NSValue, IComparable<NSNumber>
    {
        /// <summary>What the number was made from: 'b' bool, 'i' integer, 'd' floating.</summary>
        readonly char kind;
        readonly long integer;
        readonly double real;

        public NSNumber(bool value)
        {
            kind = 'b';
            integer = value ? 1 : 0;
            real = integer;
        }

        public NSNumber(int value) : this((long)value)
        {
        }

        public NSNumber(short value) : this((long)value)
        {
        }

        public NSNumber(byte value) : this((long)value)
        {
        }

        public NSNumber(long value)
        {
            kind = 'i';
            integer = value;
            real = value;
        }

        public NSNumber(float value) : this((double)value)
        {
        }

        public NSNumber(double value)
        {
            kind = 'd';
            real = value;
            integer = double.IsNaN(value) || double.IsInfinity(value) ? 0 : (long)value;
        }

        /// <summary>True when the number holds a boolean (plists write it as true/false).</summary>
        public bool IsBoolean => kind == 'b';

        /// <summary>True when the number holds a whole number.</summary>
        public bool IsInteger => kind == 'i' || kind == 'b';

        public bool BoolValue => kind == 'd' ? real != 0 : integer != 0;

        public int Int32Value => (int)integer;

        public long Int64Value => integer;

        public nint LongValue => (nint)integer;

        public nint NIntValue => (nint)integer;

        public double DoubleValue => kind == 'd' ? real : integer;

        public static NSNumber FromDouble(double value) => new NSNumber(value);

        public static NSNumber FromFloat(float value) => new NSNumber(value);

        public override bool IsEqual(NSObject anObject) => anObject is NSNumber n && n.DoubleValue == DoubleValue;

        public override int GetHashCode() => DoubleValue.GetHashCode();

        public int CompareTo(NSNumber other) => DoubleValue.CompareTo(other.DoubleValue);

        public override string Description => kind == 'd' ? real.ToString("R", CultureInfo.InvariantCulture) : integer.ToString(CultureInfo.InvariantCulture);
    }

    [Register("NSDate", true)]
    public class NSDate : NSObject, IComparable<NSDate>
    {
        static readonly DateTime Reference = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Now.</summary>
        public NSDate() : this((DateTime.UtcNow - Reference).TotalSeconds)
        {
        }

        NSDate(double seconds)
        {
            SecondsSinceReferenceDate = seconds;
        }

        public double SecondsSinceReferenceDate { get; }

        /// <summary>The moment as a UTC DateTime; a local or unspecified DateTime is taken as local time.</summary>
        public static explicit operator DateTime(NSDate d) => Reference.AddSeconds(d.SecondsSinceReferenceDate);

        public static explicit operator NSDate(DateTime dt)
        {
            var utc = dt.Kind == DateTimeKind.Utc ? dt : dt.ToUniversalTime();
            return new NSDate((utc - Reference).TotalSeconds);
        }

        public override bool IsEqual(NSObject anObject) => anObject is NSDate d && d.SecondsSinceReferenceDate == SecondsSinceReferenceDate;

        public override int GetHashCode() => SecondsSinceReferenceDate.GetHashCode();

        public int CompareTo(NSDate other) => SecondsSinceReferenceDate.CompareTo(other.SecondsSinceReferenceDate);

        public override string Description => ((DateTime)this).ToString("yyyy-MM-dd HH:mm:ss +0000", CultureInfo.InvariantCulture);
    }

    public struct NSRange : IEquatable<NSRange>
    {
        public nint Location;
        public nint Length;

        public NSRange(nint start, nint len)
        {
            Location = start;
            Length = len;
        }

        public bool Equals(NSRange other) => Location == other.Location && Length == other.Length;

        public override bool Equals(object obj) => obj is NSRange r && Equals(r);

        public override int GetHashCode() => HashCode.Combine(Location, Length);

        public override string ToString() => $"[Location={Location}, Length={Length}]";
    }
}
