// Headless stand-in for Xamarin.Mac's NSFormatter, NSNumberFormatter and NSDateFormatter, NSLocale:
// formatting follows the process culture (NSLocale.CurrentLocale), as Cocoa follows the user's region.
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Foundation
{
    [Register("NSFormatter", true)]
    public class NSFormatter : NSObject
    {
        public NSFormatter()
        {
        }

        protected NSFormatter(NSObjectFlag t) : base(t)
        {
        }

        [Export("initWithCoder:")]
        public NSFormatter(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Here this falls back to the value's ToString, and GetObjectValue below always succeeds
        /// with the text as an NSString. Cocoa's NSFormatter raises an exception from both unless a
        /// subclass overrides them.
        /// </summary>
        [Export("stringForObjectValue:")]
        public virtual string StringFor(NSObject value) => value?.ToString();

        [Export("getObjectValue:forString:errorDescription:")]
        public virtual bool GetObjectValue(out NSObject obj, string str, out NSString error)
        {
            obj = str == null ? null : new NSString(str);
            error = null;
            return true;
        }

        [Export("isPartialStringValid:newEditingString:errorDescription:")]
        public virtual bool IsPartialStringValid(string partialString, out string newString, out NSString error)
        {
            newString = null;
            error = null;
            return true;
        }
    }

    public enum NSNumberFormatterStyle : ulong
    {
        None = 0,
        Decimal = 1,
        Currency = 2,
        Percent = 3,
    }

    public enum NSNumberFormatterRoundingMode : ulong
    {
        Ceiling = 0,
        Floor = 1,
        Down = 2,
        Up = 3,
        HalfEven = 4,
        HalfDown = 5,
        HalfUp = 6,
        RoundDown = Down,
    }

    [Register("NSNumberFormatter", true)]
    public class NSNumberFormatter : NSFormatter
    {
        NSNumberFormatterStyle style;
        NSLocale locale;

        public NSNumberFormatter()
        {
            NumberStyle = NSNumberFormatterStyle.None;
        }

        public NSLocale Locale
        {
            get => locale ?? NSLocale.CurrentLocale;
            set
            {
                locale = value;
                NumberStyle = style;
            }
        }

        /// <summary>Setting the style resets digits, grouping and symbols to that style's defaults for the locale.</summary>
        public NSNumberFormatterStyle NumberStyle
        {
            get => style;
            set
            {
                style = value;
                var nf = Locale.Culture.NumberFormat;
                switch (value)
                {
                    case NSNumberFormatterStyle.Currency:
                        MinimumFractionDigits = MaximumFractionDigits = nf.CurrencyDecimalDigits;
                        UsesGroupingSeparator = true;
                        break;
                    case NSNumberFormatterStyle.Decimal:
                        MinimumFractionDigits = 0;
                        MaximumFractionDigits = 3;
                        UsesGroupingSeparator = true;
                        break;
                    default:
                        MinimumFractionDigits = MaximumFractionDigits = 0;
                        UsesGroupingSeparator = false;
                        break;
                }
                GroupingSeparator = value == NSNumberFormatterStyle.Currency ? nf.CurrencyGroupSeparator : nf.NumberGroupSeparator;
                DecimalSeparator = value == NSNumberFormatterStyle.Currency ? nf.CurrencyDecimalSeparator : nf.NumberDecimalSeparator;
                CurrencySymbol = nf.CurrencySymbol;
                GroupingSize = 3;
                MaximumIntegerDigits = 42;
                MinimumIntegerDigits = value == NSNumberFormatterStyle.None ? 1 : 1;
            }
        }

        public nint MaximumFractionDigits { get; set; }

        public nint MinimumFractionDigits { get; set; }

        public nint MaximumIntegerDigits { get; set; }

        public nint MinimumIntegerDigits { get; set; }

        public nuint GroupingSize { get; set; }

        public string GroupingSeparator { get; set; }

        public string DecimalSeparator { get; set; }

        public string CurrencySymbol { get; set; }

        public bool UsesGroupingSeparator { get; set; }

        public NSNumberFormatterRoundingMode RoundingMode { get; set; } = NSNumberFormatterRoundingMode.HalfEven;

        public override string StringFor(NSObject value) => value is NSNumber n ? StringFromNumber(n) : null;

        public string StringFromNumber(NSNumber number)
        {
            // The cast to decimal throws OverflowException for NaN, infinities and values beyond
            // decimal's range. In those cases Cocoa returns a string such as "NaN".
            var v = (decimal)number.DoubleValue;
            if (style == NSNumberFormatterStyle.Percent)
            {
                v *= 100;
            }
            var scale = (decimal)Math.Pow(10, (long)MaximumFractionDigits);
            v = Round(v * scale) / scale;
            var negative = v < 0;
            v = Math.Abs(v);
            var intPart = decimal.Truncate(v);
            var frac = v - intPart;
            var intDigits = intPart.ToString(CultureInfo.InvariantCulture);
            if (intDigits.Length > (int)MaximumIntegerDigits)
            {
                intDigits = intDigits.Substring(intDigits.Length - (int)MaximumIntegerDigits);
            }
            intDigits = intDigits.TrimStart('0');
            if (intDigits.Length < (int)MinimumIntegerDigits)
            {
                intDigits = intDigits.PadLeft((int)MinimumIntegerDigits, '0');
            }
            if (UsesGroupingSeparator && GroupingSize > 0)
            {
                var sb = new StringBuilder();
                for (var i = 0; i < intDigits.Length; i++)
                {
                    if (i > 0 && (intDigits.Length - i) % (int)GroupingSize == 0)
                    {
                        sb.Append(GroupingSeparator);
                    }
                    sb.Append(intDigits[i]);
                }
                intDigits = sb.ToString();
            }
            var fracDigits = frac.ToString("F" + (long)MaximumFractionDigits, CultureInfo.InvariantCulture);
            fracDigits = fracDigits.Contains('.') ? fracDigits.Substring(fracDigits.IndexOf('.') + 1) : string.Empty;
            while (fracDigits.Length > (int)MinimumFractionDigits && fracDigits.EndsWith("0", StringComparison.Ordinal))
            {
                fracDigits = fracDigits.Substring(0, fracDigits.Length - 1);
            }
            var digits = fracDigits.Length > 0 ? intDigits + DecimalSeparator + fracDigits : intDigits;
            var nf = Locale.Culture.NumberFormat;
            switch (style)
            {
                case NSNumberFormatterStyle.Currency:
                    var pattern = negative ? NegativeCurrencyPatterns[nf.CurrencyNegativePattern] : PositiveCurrencyPatterns[nf.CurrencyPositivePattern];
                    return pattern.Replace("$", CurrencySymbol).Replace("n", digits);
                // The sign always comes first as "-", and "%" always follows the digits directly.
                // Cocoa takes both from the locale, and some locales put a space before the
                // percent sign. Cocoa's percent style also groups thousands, which the default
                // branch of NumberStyle turns off here.
                case NSNumberFormatterStyle.Percent:
                    return (negative ? "-" : string.Empty) + digits + "%";
                default:
                    return (negative ? "-" : string.Empty) + digits;
            }
        }

        static readonly string[] PositiveCurrencyPatterns = { "$n", "n$", "$ n", "n $" };

        static readonly string[] NegativeCurrencyPatterns =
        {
            "($n)", "-$n", "$-n", "$n-", "(n$)", "-n$", "n-$", "n$-", "-n $", "-$ n", "n $-", "$ n-", "$ -n", "n- $", "($ n)", "(n $)", "$- n",
        };

        decimal Round(decimal v)
        {
            switch (RoundingMode)
            {
                case NSNumberFormatterRoundingMode.Ceiling: return Math.Ceiling(v);
                case NSNumberFormatterRoundingMode.Floor: return Math.Floor(v);
                case NSNumberFormatterRoundingMode.Down: return decimal.Truncate(v);
                case NSNumberFormatterRoundingMode.Up: return v < 0 ? Math.Floor(v) : Math.Ceiling(v);
                case NSNumberFormatterRoundingMode.HalfDown: return v - decimal.Truncate(v) == 0.5m || v - decimal.Truncate(v) == -0.5m ? decimal.Truncate(v) : Math.Round(v, MidpointRounding.AwayFromZero);
                case NSNumberFormatterRoundingMode.HalfUp: return Math.Round(v, MidpointRounding.AwayFromZero);
                default: return Math.Round(v, MidpointRounding.ToEven);
            }
        }

        public NSNumber NumberFromString(string text)
        {
            if (text == null)
            {
                return null;
            }
            var t = text.Replace(CurrencySymbol ?? "\0", string.Empty).Replace(GroupingSeparator ?? "\0", string.Empty).Replace("%", string.Empty).Trim();
            var neg = t.StartsWith("(", StringComparison.Ordinal) && t.EndsWith(")", StringComparison.Ordinal);
            t = t.Trim('(', ')').Replace(DecimalSeparator ?? ".", ".");
            if (!double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
            {
                return null;
            }
            if (neg)
            {
                d = -d;
            }
            if (style == NSNumberFormatterStyle.Percent)
            {
                d /= 100;
            }
            return d == Math.Floor(d) && Math.Abs(d) < long.MaxValue ? new NSNumber((long)d) : new NSNumber(d);
        }

        public override bool GetObjectValue(out NSObject obj, string str, out NSString error)
        {
            obj = NumberFromString(str);
            error = obj == null ? new NSString("Invalid number") : null;
            return obj != null;
        }
    }

    public enum NSDateFormatterStyle : ulong
    {
        None = 0,
        Short = 1,
        Medium = 2,
    }

    [Register("NSDateFormatter", true)]
    public class NSDateFormatter : NSFormatter
    {
        public NSDateFormatter()
        {
        }

        /// <summary>A Unicode date pattern ("yyyyMMdd", "dd/MM/yyyy HH:mm").</summary>
        public string DateFormat { get; set; }

        public NSDateFormatterStyle DateStyle { get; set; }

        public NSDateFormatterStyle TimeStyle { get; set; }

        public NSLocale Locale { get; set; }

        public bool Lenient { get; set; }

        CultureInfo Culture => (Locale ?? NSLocale.CurrentLocale).Culture;

        /// <summary>
        /// Always the machine's local zone. Cocoa's NSDateFormatter has a settable time zone, which
        /// this stub lacks.
        /// </summary>
        TimeZoneInfo Zone => TimeZoneInfo.Local;

        string DotNetPattern
        {
            get
            {
                if (!string.IsNullOrEmpty(DateFormat))
                {
                    return ToDotNet(DateFormat);
                }
                var dtf = Culture.DateTimeFormat;
                // Medium style is a fixed "MMM d, yyyy" pattern whatever the locale. Cocoa's
                // medium style follows the locale's own order and wording.
                var date = DateStyle == NSDateFormatterStyle.None ? null : DateStyle == NSDateFormatterStyle.Short ? dtf.ShortDatePattern : DateStyle == NSDateFormatterStyle.Medium ? "MMM d, yyyy" : dtf.LongDatePattern;
                var time = TimeStyle == NSDateFormatterStyle.None ? null : TimeStyle == NSDateFormatterStyle.Short ? dtf.ShortTimePattern : dtf.LongTimePattern;
                return string.Join(" ", new[] { date, time }.Where(s => s != null));
            }
        }

        /// <summary>Turns a Unicode (ICU) pattern into a .NET custom format.</summary>
        internal static string ToDotNet(string pattern)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < pattern.Length;)
            {
                var c = pattern[i];
                if (c == '\'')
                {
                    var end = pattern.IndexOf('\'', i + 1);
                    if (end < 0)
                    {
                        end = pattern.Length;
                    }
                    var lit = pattern.Substring(i + 1, end - i - 1);
                    sb.Append(lit.Length == 0 ? "\\'" : "'" + lit + "'");
                    i = end + 1;
                    continue;
                }
                var n = 1;
                while (i + n < pattern.Length && pattern[i + n] == c)
                {
                    n++;
                }
                switch (c)
                {
                    case 'y': sb.Append(n == 2 ? "yy" : "yyyy"); break;
                    case 'M': case 'L': sb.Append(new string('M', Math.Min(n, 4))); break;
                    case 'd': sb.Append(n == 1 ? "%d" : "dd"); break;
                    // In ICU, 'e' and 'ee' give the local day of week as a number, and five
                    // letters give a narrow one-letter name. Here every width gives an abbreviated
                    // or full day name.
                    case 'E': case 'e': case 'c': sb.Append(n >= 4 ? "dddd" : "ddd"); break;
                    case 'H': sb.Append(n == 1 ? "%H" : "HH"); break;
                    case 'h': sb.Append(n == 1 ? "%h" : "hh"); break;
                    case 'm': sb.Append(n == 1 ? "%m" : "mm"); break;
                    case 's': sb.Append(n == 1 ? "%s" : "ss"); break;
                    case 'S': sb.Append(new string('f', Math.Min(n, 7))); break;
                    case 'a': sb.Append("tt"); break;
                    case 'Z': case 'x': case 'X': sb.Append("zzz"); break;
                    // Lowercase 'z' in ICU is a zone name such as "PST". Here it gives a numeric
                    // offset, like the other zone letters.
                    case 'z': sb.Append("zzz"); break;
                    default:
                        if (char.IsLetter(c))
                        {
                            sb.Append(new string(c, n));
                        }
                        else
                        {
                            foreach (var ch in new string(c, n))
                            {
                                sb.Append(ch == '/' || ch == ':' || ch == '\\' || ch == '%' ? "\\" + ch : ch.ToString());
                            }
                        }
                        break;
                }
                i += n;
            }
            return sb.ToString();
        }

        public string ToString(NSDate date)
        {
            if (date == null)
            {
                return null;
            }
            var t = TimeZoneInfo.ConvertTimeFromUtc((DateTime)date, Zone);
            return t.ToString(DotNetPattern, Culture);
        }

        public override string StringFor(NSObject value) => value is NSDate d ? ToString(d) : null;

        /// <summary>The date the text gives in the pattern, or null.</summary>
        public NSDate Parse(string date)
        {
            if (date == null)
            {
                return null;
            }
            if (DateTime.TryParseExact(date, DotNetPattern, Culture, DateTimeStyles.AllowWhiteSpaces, out var t)
                || (Lenient && DateTime.TryParse(date, Culture, DateTimeStyles.None, out t)))
            {
                var utc = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(t, DateTimeKind.Unspecified), Zone);
                return (NSDate)utc;
            }
            return null;
        }

        public override bool GetObjectValue(out NSObject obj, string str, out NSString error)
        {
            obj = Parse(str);
            error = obj == null ? new NSString("Invalid date") : null;
            return obj != null;
        }
    }

    [Register("NSLocale", true)]
    public class NSLocale : NSObject
    {
        internal readonly CultureInfo Culture;

        NSLocale(CultureInfo culture)
        {
            if (culture.Name.Length == 0)
            {
                culture = CultureInfo.GetCultureInfo("en-US");
            }
            Culture = culture;
            LocaleIdentifier = culture.Name.Replace('-', '_');
        }

        /// <summary>The process culture (LANG=en_AU.UTF-8 gives en_AU); no culture gives en_US.</summary>
        public static NSLocale CurrentLocale => new NSLocale(CultureInfo.CurrentCulture);

        public string LocaleIdentifier { get; }

        public string CountryCode
        {
            get
            {
                // Takes the last part as the country, so a script-only identifier such as zh_Hans
                // gives "Hans". Cocoa gives null there.
                var parts = LocaleIdentifier.Split('_');
                return parts.Length > 1 ? parts[parts.Length - 1] : null;
            }
        }

        public override string Description => LocaleIdentifier;
    }
}
