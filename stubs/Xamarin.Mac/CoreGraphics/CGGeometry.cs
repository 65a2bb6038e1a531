// Headless stand-in for Xamarin.Mac's CoreGraphics geometry (CGPoint, CGSize, CGRect), nfloat-based.
using System;
using System.Globalization;

namespace CoreGraphics
{
    public struct CGPoint : IEquatable<CGPoint>
    {
        public static readonly CGPoint Empty;

        public CGPoint(nfloat x, nfloat y)
        {
            X = x;
            Y = y;
        }

        public CGPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public CGPoint(double x, double y)
        {
            X = (nfloat)x;
            Y = (nfloat)y;
        }

        public nfloat X { get; set; }

        public nfloat Y { get; set; }

        public bool IsEmpty => X == 0 && Y == 0;

        public bool Equals(CGPoint other) => X == other.X && Y == other.Y;

        public override bool Equals(object obj) => obj is CGPoint p && Equals(p);

        public override int GetHashCode() => HashCode.Combine(X, Y);

        public static bool operator ==(CGPoint a, CGPoint b) => a.Equals(b);

        public static bool operator !=(CGPoint a, CGPoint b) => !a.Equals(b);

        public static CGPoint operator +(CGPoint p, CGSize s) => new CGPoint(p.X + s.Width, p.Y + s.Height);

        public static CGPoint operator -(CGPoint p, CGSize s) => new CGPoint(p.X - s.Width, p.Y - s.Height);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0}, Y={1}}}", (double)X, (double)Y);
    }

    public struct CGSize : IEquatable<CGSize>
    {
        public static readonly CGSize Empty;

        public CGSize(nfloat width, nfloat height)
        {
            Width = width;
            Height = height;
        }

        public CGSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public CGSize(double width, double height)
        {
            Width = (nfloat)width;
            Height = (nfloat)height;
        }

        public nfloat Width { get; set; }

        public nfloat Height { get; set; }

        public bool IsEmpty => Width == 0 && Height == 0;

        public bool Equals(CGSize other) => Width == other.Width && Height == other.Height;

        public override bool Equals(object obj) => obj is CGSize s && Equals(s);

        public override int GetHashCode() => HashCode.Combine(Width, Height);

        public static bool operator ==(CGSize a, CGSize b) => a.Equals(b);

        public static bool operator !=(CGSize a, CGSize b) => !a.Equals(b);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{Width={0}, Height={1}}}", (double)Width, (double)Height);
    }

    public struct CGRect : IEquatable<CGRect>
    {
        public static readonly CGRect Empty;

        public CGRect(CGPoint location, CGSize size)
        {
            X = location.X;
            Y = location.Y;
            Width = size.Width;
            Height = size.Height;
        }

        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public CGRect(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public CGRect(double x, double y, double width, double height)
        {
            X = (nfloat)x;
            Y = (nfloat)y;
            Width = (nfloat)width;
            Height = (nfloat)height;
        }

        public nfloat X { get; set; }

        public nfloat Y { get; set; }

        public nfloat Width { get; set; }

        public nfloat Height { get; set; }

        public nfloat Left => X;

        public nfloat Top => Y;

        public nfloat Right => X + Width;

        public nfloat Bottom => Y + Height;

        public nfloat MinX => X;

        public nfloat MinY => Y;

        public nfloat MidX => X + Width / 2;

        public nfloat MidY => Y + Height / 2;

        public nfloat MaxX => X + Width;

        public nfloat MaxY => Y + Height;

        public CGPoint Location
        {
            get => new CGPoint(X, Y);
            set
            {
                X = value.X;
                Y = value.Y;
            }
        }

        public CGSize Size
        {
            get => new CGSize(Width, Height);
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        public bool IsEmpty => Width <= 0 || Height <= 0;

        public bool Contains(CGPoint pt) => pt.X >= X && pt.X < X + Width && pt.Y >= Y && pt.Y < Y + Height;

        public bool Contains(CGRect r) => r.X >= X && r.Y >= Y && r.Right <= Right && r.Bottom <= Bottom;

        public bool IntersectsWith(CGRect r) => r.X < Right && X < r.Right && r.Y < Bottom && Y < r.Bottom;

        public void Offset(nfloat dx, nfloat dy)
        {
            X += dx;
            Y += dy;
        }

        public void Inflate(nfloat dx, nfloat dy)
        {
            X -= dx;
            Y -= dy;
            Width += dx * 2;
            Height += dy * 2;
        }

        public static CGRect Intersect(CGRect a, CGRect b)
        {
            if (!a.IntersectsWith(b))
            {
                return Empty;
            }
            var x = NFloatMax(a.X, b.X);
            var y = NFloatMax(a.Y, b.Y);
            return new CGRect(x, y, NFloatMin(a.Right, b.Right) - x, NFloatMin(a.Bottom, b.Bottom) - y);
        }

        static nfloat NFloatMax(nfloat a, nfloat b) => a > b ? a : b;

        static nfloat NFloatMin(nfloat a, nfloat b) => a < b ? a : b;

        public bool Equals(CGRect other) => X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;

        public override bool Equals(object obj) => obj is CGRect r && Equals(r);

        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);

        public static bool operator ==(CGRect a, CGRect b) => a.Equals(b);

        public static bool operator !=(CGRect a, CGRect b) => !a.Equals(b);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0},Y={1},Width={2},Height={3}}}", (double)X, (double)Y, (double)Width, (double)Height);
    }
}
