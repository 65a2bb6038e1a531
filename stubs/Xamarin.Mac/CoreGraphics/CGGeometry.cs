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

        public nfloat X { get; set; }

        public nfloat Y { get; set; }

        public bool Equals(CGPoint other) => X == other.X && Y == other.Y;

        public override bool Equals(object obj) => obj is CGPoint p && Equals(p);

        public override int GetHashCode() => HashCode.Combine(X, Y);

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

        public bool Equals(CGSize other) => Width == other.Width && Height == other.Height;

        public override bool Equals(object obj) => obj is CGSize s && Equals(s);

        public override int GetHashCode() => HashCode.Combine(Width, Height);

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

        public bool Contains(CGPoint pt) => pt.X >= X && pt.X < X + Width && pt.Y >= Y && pt.Y < Y + Height;

        public void Offset(nfloat dx, nfloat dy)
        {
            X += dx;
            Y += dy;
        }

        public bool Equals(CGRect other) => X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;

        public override bool Equals(object obj) => obj is CGRect r && Equals(r);

        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0},Y={1},Width={2},Height={3}}}", (double)X, (double)Y, (double)Width, (double)Height);
    }
}
