// Headless stand-in: the pixel store behind NSBitmapImageRep, CGImage and CIImage of the Xamarin.Mac stand-in.
// Pixels are kept as straight-alpha RGBA rows, top row first; the layout the Apple API reports (bits per sample,
// samples per pixel, alpha, colour space) is kept beside them and decides how the pixels are encoded.
// Decoding and encoding are handed to SixLabors.ImageSharp.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Tiff;
using SixLabors.ImageSharp.Formats.Tiff.Constants;
using SixLabors.ImageSharp.Metadata;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace CoreGraphics
{
    /// <summary>
    /// The stored Rgba32 array always holds 8-bit colour with alpha, whatever layout is reported,
    /// so a 1-bit grey buffer keeps full colour until Encode picks encoder settings from
    /// BitsPerSample, SamplesPerPixel and HasAlpha. Crop, Composite and Get take Core Graphics
    /// coordinates with y counted up from the bottom and turn them into indices into the top-first
    /// rows: yUp 0 in a 10-row buffer is array row 9. DpiX and DpiY go with the pixels into
    /// ToImage, so an encoded file states the resolution set from the rep's point size.
    /// </summary>
    internal enum PixelFileType
    {
        Tiff,
        Jpeg,
        Png,
    }

    internal sealed class PixelBuffer
    {
        internal const string RgbSpace = "NSCalibratedRGBColorSpace";
        internal const string WhiteSpace = "NSCalibratedWhiteColorSpace";
        internal const string CmykSpace = "NSDeviceCMYKColorSpace";

        public PixelBuffer(int width, int height, int bitsPerSample, int samplesPerPixel, bool hasAlpha, string colorSpaceName)
        {
            Width = Math.Max(0, width);
            Height = Math.Max(0, height);
            Pixels = new Rgba32[Width * Height];
            BitsPerSample = bitsPerSample;
            SamplesPerPixel = samplesPerPixel;
            HasAlpha = hasAlpha;
            ColorSpaceName = colorSpaceName;
            BitsPerPixel = bitsPerSample * samplesPerPixel;
            DpiX = DpiY = 72;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>Straight-alpha RGBA, row by row from the top.</summary>
        public Rgba32[] Pixels { get; }

        public int BitsPerSample { get; set; }

        public int SamplesPerPixel { get; set; }

        public bool HasAlpha { get; set; }

        public bool IsPlanar { get; set; }

        public string ColorSpaceName { get; set; }

        public int BitsPerPixel { get; set; }

        public int BytesPerRow => (Width * BitsPerPixel + 7) / 8;

        public double DpiX { get; set; }

        public double DpiY { get; set; }

        bool IsGray => SamplesPerPixel - (HasAlpha ? 1 : 0) == 1;

        /// <summary>Decodes a JPEG, PNG, TIFF, GIF or BMP file; null when the bytes are no image.</summary>
        public static PixelBuffer Decode(byte[] bytes)
        {
            Image<Rgba32> image;
            IImageFormat format;
            try
            {
                image = Image.Load<Rgba32>(bytes, out format);
            }
            catch (Exception)
            {
                // AppKit gives no image for anything it cannot decode, whatever the fault in the data.
                return null;
            }
            using (image)
            {
                int bps = 8, samples = 3;
                bool alpha = false;
                string space = RgbSpace;
                if (format is PngFormat)
                {
                    var png = image.Metadata.GetPngMetadata();
                    bps = png.BitDepth == PngBitDepth.Bit16 ? 16 : png.ColorType == PngColorType.Grayscale ? (int)(png.BitDepth ?? PngBitDepth.Bit8) : 8;
                    switch (png.ColorType)
                    {
                        case PngColorType.Grayscale:
                            samples = 1;
                            space = WhiteSpace;
                            break;
                        case PngColorType.GrayscaleWithAlpha:
                            samples = 2;
                            alpha = true;
                            space = WhiteSpace;
                            break;
                        case PngColorType.RgbWithAlpha:
                            samples = 4;
                            alpha = true;
                            break;
                        case PngColorType.Palette:
                            alpha = png.HasTransparency;
                            samples = alpha ? 4 : 3;
                            break;
                    }
                }
                else if (format is JpegFormat)
                {
                    var jpeg = image.Metadata.GetJpegMetadata();
                    if (jpeg.ColorType == JpegColorType.Luminance)
                    {
                        samples = 1;
                        space = WhiteSpace;
                    }
                    else if (jpeg.ColorType == JpegColorType.Cmyk)
                    {
                        samples = 4;
                        space = CmykSpace;
                    }
                }
                else if (format is TiffFormat)
                {
                    var tiff = image.Frames.RootFrame.Metadata.GetTiffMetadata();
                    var perSample = tiff.BitsPerSample;
                    int channels = perSample?.Channels ?? 3;
                    bps = perSample?.Channel0 ?? 8;
                    switch (tiff.PhotometricInterpretation)
                    {
                        case TiffPhotometricInterpretation.BlackIsZero:
                        case TiffPhotometricInterpretation.WhiteIsZero:
                            samples = channels;
                            alpha = channels > 1;
                            space = WhiteSpace;
                            break;
                        case TiffPhotometricInterpretation.PaletteColor:
                            bps = 8;
                            break;
                        case TiffPhotometricInterpretation.Separated:
                            samples = 4;
                            space = CmykSpace;
                            break;
                        default:
                            samples = Math.Max(3, channels);
                            alpha = channels > 3;
                            break;
                    }
                }
                else
                {
                    samples = 4;
                    alpha = true;
                }

                var buffer = new PixelBuffer(image.Width, image.Height, bps, samples, alpha, space);
                image.CopyPixelDataTo(buffer.Pixels);
                buffer.DpiX = ReadDpi(image.Metadata, image.Metadata.HorizontalResolution);
                buffer.DpiY = ReadDpi(image.Metadata, image.Metadata.VerticalResolution);
                return buffer;
            }
        }

        /// <summary>
        /// Dots per inch as AppKit reads them: a file that states no resolution (ImageSharp then reports its
        /// default) or only an aspect ratio is 72 dpi.
        /// </summary>
        static double ReadDpi(ImageMetadata meta, double value)
        {
            if (value <= 0)
            {
                return 72;
            }
            switch (meta.ResolutionUnits)
            {
                case PixelResolutionUnit.PixelsPerInch:
                    return value == ImageMetadata.DefaultHorizontalResolution ? 72 : value;
                case PixelResolutionUnit.PixelsPerCentimeter:
                    return value * 2.54;
                case PixelResolutionUnit.PixelsPerMeter:
                    return value * 0.0254;
                default:
                    return 72;
            }
        }

        public Image<Rgba32> ToImage()
        {
            var image = Image.LoadPixelData<Rgba32>(Pixels, Math.Max(1, Width), Math.Max(1, Height));
            image.Metadata.ResolutionUnits = PixelResolutionUnit.PixelsPerInch;
            image.Metadata.HorizontalResolution = DpiX;
            image.Metadata.VerticalResolution = DpiY;
            return image;
        }

        /// <summary>Encodes the pixels in the stored layout (bilevel, grey or colour, with or without alpha).</summary>
        public byte[] Encode(PixelFileType type)
        {
            using (var image = ToImage())
            using (var stream = new MemoryStream())
            {
                bool gray = IsGray;
                switch (type)
                {
                    case PixelFileType.Png:
                        image.Save(stream, new PngEncoder
                        {
                            ColorType = gray ? (HasAlpha ? PngColorType.GrayscaleWithAlpha : PngColorType.Grayscale) : (HasAlpha ? PngColorType.RgbWithAlpha : PngColorType.Rgb),
                            BitDepth = gray && BitsPerSample == 1 && !HasAlpha ? PngBitDepth.Bit1 : BitsPerSample == 16 ? PngBitDepth.Bit16 : PngBitDepth.Bit8,
                        });
                        break;
                    case PixelFileType.Jpeg:
                        image.Save(stream, new JpegEncoder
                        {
                            Quality = 90,
                            ColorType = gray ? JpegColorType.Luminance : JpegColorType.YCbCrRatio420,
                        });
                        break;
                    // A colour buffer is always written to TIFF as 24-bit RGB, which drops its
                    // alpha; AppKit keeps the alpha channel of an RGBA rep in its TIFF data.
                    default:
                        image.Save(stream, new TiffEncoder
                        {
                            BitsPerPixel = gray ? (BitsPerSample == 1 ? TiffBitsPerPixel.Bit1 : TiffBitsPerPixel.Bit8) : TiffBitsPerPixel.Bit24,
                            Compression = TiffCompression.None,
                        });
                        break;
                }
                return stream.ToArray();
            }
        }

        /// <summary>A copy scaled by the given factors with a Lanczos (3-lobe) kernel.</summary>
        public PixelBuffer ScaleLanczos(double scaleX, double scaleY)
        {
            int w = Math.Max(1, (int)Math.Round(Width * scaleX));
            int h = Math.Max(1, (int)Math.Round(Height * scaleY));
            using (var image = ToImage())
            {
                image.Mutate(x => x.Resize(w, h, KnownResamplers.Lanczos3));
                var result = new PixelBuffer(w, h, 8, 4, true, RgbSpace);
                image.CopyPixelDataTo(result.Pixels);
                return result;
            }
        }

        /// <summary>The part inside rect (pixels, origin at the bottom left as in Core Graphics).</summary>
        public PixelBuffer Crop(double x, double y, double width, double height)
        {
            int left = Math.Max(0, (int)Math.Floor(x));
            int bottom = Math.Max(0, (int)Math.Floor(y));
            int right = Math.Min(Width, (int)Math.Ceiling(x + width));
            int top = Math.Min(Height, (int)Math.Ceiling(y + height));
            var result = new PixelBuffer(Math.Max(0, right - left), Math.Max(0, top - bottom), BitsPerSample, SamplesPerPixel, HasAlpha, ColorSpaceName)
            {
                BitsPerPixel = BitsPerPixel,
                DpiX = DpiX,
                DpiY = DpiY,
            };
            for (int row = 0; row < result.Height; row++)
            {
                Array.Copy(Pixels, (Height - top + row) * Width + left, result.Pixels, row * result.Width, result.Width);
            }
            return result;
        }

        /// <summary>Writes one pixel (device space: origin at the bottom left) with the given operation.</summary>
        public void Composite(int x, int yUp, Rgba32 src, bool copy)
        {
            int i = (Height - 1 - yUp) * Width + x;
            if (copy)
            {
                Pixels[i] = src;
                return;
            }
            if (src.A == 255)
            {
                Pixels[i] = src;
                return;
            }
            if (src.A == 0)
            {
                return;
            }
            var dst = Pixels[i];
            float sa = src.A / 255f;
            float da = dst.A / 255f;
            float oa = sa + da * (1 - sa);
            Pixels[i] = new Rgba32(
                (byte)Math.Round((src.R * sa + dst.R * da * (1 - sa)) / oa),
                (byte)Math.Round((src.G * sa + dst.G * da * (1 - sa)) / oa),
                (byte)Math.Round((src.B * sa + dst.B * da * (1 - sa)) / oa),
                (byte)Math.Round(oa * 255));
        }

        /// <summary>Reads one pixel (origin at the bottom left).</summary>
        public Rgba32 Get(int x, int yUp) => Pixels[(Height - 1 - yUp) * Width + x];
    }
}
