// Stand-in for Android.Graphics: bitmaps, canvas and paint, with the pixel work handed on to SkiaSharp.
using System;
using System.Globalization;
using System.IO;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics;

public class Bitmap : Java.Lang.Object
{
    internal SKBitmap Sk;
    Config _config;

    internal Bitmap(SKBitmap sk, Config config)
    {
        Sk = sk;
        _config = config ?? Config.Argb8888;
    }

    public int Width => Sk.Width;
    public int Height => Sk.Height;
    public Config GetConfig() => _config;
    /// <summary>
    /// Nothing is freed in this stub, unlike Android, where recycling frees the pixel data and
    /// later drawing or pixel access on the bitmap throws.
    /// </summary>
    public void Recycle() { }

    public bool Compress(CompressFormat format, int quality, Stream stream) => Sk.Encode(stream, format.Format, quality);


    /// <summary>
    /// There are no range checks in this stub, unlike Android, which throws
    /// IllegalArgumentException when the region leaves the bitmap; here a region past the right
    /// edge reads into the next row.
    /// </summary>
    public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
    {
        var all = Sk.Pixels;
        for (var row = 0; row < height; row++)
            for (var col = 0; col < width; col++)
                pixels[offset + row * stride + col] = (int)(uint)all[(y + row) * Sk.Width + x + col];
    }

    public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
    {
        var all = Sk.Pixels;
        for (var row = 0; row < height; row++)
            for (var col = 0; col < width; col++)
                all[(y + row) * Sk.Width + x + col] = (SKColor)(uint)pixels[offset + row * stride + col];
        Sk.Pixels = all;
    }

    public static Bitmap CreateBitmap(int width, int height, Config config) =>
        new Bitmap(new SKBitmap(new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul)), config);

    public static Bitmap CreateBitmap(Bitmap source) => new Bitmap(source.Sk.Copy(), source._config);

    public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
        new Bitmap(src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight, SKImageInfo.PlatformColorType, SKAlphaType.Premul),
            new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest)), src._config);

    protected override void Dispose(bool disposing) => Sk?.Dispose();

    public sealed class Config : Java.Lang.Object
    {
        Config() { }
        public static readonly Config Argb8888 = new Config();
    }

    public sealed class CompressFormat : Java.Lang.Object
    {
        internal readonly SKEncodedImageFormat Format;
        CompressFormat(SKEncodedImageFormat format) { Format = format; }
        public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
        public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
    }
}

public static class BitmapFactory
{
    /// <summary>
    /// No density scaling is applied in this stub, unlike Android, which scales a drawable resource
    /// from its folder's density to the screen's.
    /// </summary>
    public static Bitmap DecodeResource(Resources res, int id)
    {
        using var s = res.OpenRawResource(id);
        return DecodeStream(s);
    }

    public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeStream(new MemoryStream(data, offset, length));
    /// <summary>Null when the data is no image (as on Android).</summary>
    public static Bitmap DecodeStream(Stream stream)
    {
        var ms = new MemoryStream();
        stream.CopyTo(ms);
        ms.Position = 0;
        using var codec = SKCodec.Create(ms);
        var sk = codec == null ? null : SKBitmap.Decode(codec, codec.Info.WithColorType(SKImageInfo.PlatformColorType).WithAlphaType(SKAlphaType.Premul));
        return sk == null ? null : new Bitmap(sk, null);
    }
}

public class Canvas : Java.Lang.Object
{
    internal readonly SKCanvas Sk;
    readonly Bitmap _bitmap;

    public Canvas(Bitmap bitmap)
    {
        _bitmap = bitmap;
        Sk = new SKCanvas(bitmap.Sk);
    }

    public int Save() => Sk.Save();
    public void Restore() => Sk.Restore();
    public void Concat(Matrix matrix) => Sk.Concat(in matrix.M);
    public bool ClipRect(RectF rect) { Sk.ClipRect(rect.Sk); return !Sk.IsClipEmpty; }
    public void DrawColor(Color color) { using var p = new SKPaint { Color = color.Sk }; Sk.DrawPaint(p); }
    public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint)
    {
        Sk.Save();
        Sk.Concat(in matrix.M);
        DrawBitmap(bitmap, 0f, 0f, paint);
        Sk.Restore();
    }
    public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
    {
        using var p = Paint.ToSk(paint);
        using var image = SKImage.FromBitmap(bitmap.Sk);
        Sk.DrawImage(image, left, top, new SKSamplingOptions(SKFilterMode.Linear), p);
    }
    public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint)
    {
        using var p = Paint.ToSk(paint);
        using var image = SKImage.FromBitmap(bitmap.Sk);
        Sk.DrawImage(image, src?.Sk ?? new SKRect(0, 0, bitmap.Width, bitmap.Height), dst.Sk, new SKSamplingOptions(SKFilterMode.Linear), p);
    }
    public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) =>
        DrawBitmap(bitmap, src, new RectF(dst.Left, dst.Top, dst.Right, dst.Bottom), paint);
    public void DrawCircle(float cx, float cy, float radius, Paint paint) { using var p = Paint.ToSk(paint); Sk.DrawCircle(cx, cy, radius, p); }
    public void DrawRect(Rect rect, Paint paint) { using var p = Paint.ToSk(paint); Sk.DrawRect(rect.Sk, p); }
}

public class Paint : Java.Lang.Object
{
    public Paint() { }
    public bool AntiAlias { get; set; }
    public Color Color { get; set; } = Color.Black;

    internal static SKPaint ToSk(Paint paint) =>
        paint == null ? new SKPaint() : new SKPaint { IsAntialias = paint.AntiAlias, Color = paint.Color.Sk };
}

public struct Color
{
    public Color(int r, int g, int b) : this(r, g, b, 255) { }
    public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
    public Color(int argb) : this((argb >> 16) & 0xff, (argb >> 8) & 0xff, argb & 0xff, (argb >> 24) & 0xff) { }

    public byte A { get; set; }
    public byte R { get; set; }
    public byte G { get; set; }
    public byte B { get; set; }
    public int ToArgb() => A << 24 | R << 16 | G << 8 | B;
    internal SKColor Sk => new SKColor(R, G, B, A);

    public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);

    /// <summary>
    /// Unlike Android, which takes only #RRGGBB, #AARRGGBB and a set of color names, this stub also
    /// takes three-digit hex and strings without the '#', and a color name fails in uint.Parse with
    /// a FormatException; "#f80" gives 15*17, 8*17, 0*17, so red 255, green 136, blue 0.
    /// </summary>
    public static Color ParseColor(string colorString)
    {
        var hex = colorString.TrimStart('#');
        var value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return hex.Length switch
        {
            3 => new Color((int)(value >> 8 & 0xf) * 17, (int)(value >> 4 & 0xf) * 17, (int)(value & 0xf) * 17),
            6 => new Color((int)(value | 0xff000000)),
            8 => new Color((int)value),
            _ => throw new ArgumentException("Unknown color " + colorString)
        };
    }

    public static Color Black => new Color(0, 0, 0);
    public static Color White => new Color(255, 255, 255);
    public static Color Gray => new Color(0x88, 0x88, 0x88);
    public static Color Transparent => new Color(0, 0, 0, 0);
}

public class Matrix : Java.Lang.Object
{
    internal SKMatrix M = SKMatrix.Identity;
    public Matrix() { }
    internal Matrix(SKMatrix m) { M = m; }

    public bool PostScale(float sx, float sy) { M = M.PostConcat(SKMatrix.CreateScale(sx, sy)); return true; }
    public bool PostTranslate(float dx, float dy) { M = M.PostConcat(SKMatrix.CreateTranslation(dx, dy)); return true; }

    public void MapPoints(float[] dst, float[] src)
    {
        for (var i = 0; i + 1 < src.Length; i += 2)
        {
            var p = M.MapPoint(src[i], src[i + 1]);
            dst[i] = p.X;
            dst[i + 1] = p.Y;
        }
    }
}

public class Rect : Java.Lang.Object
{
    public int Left, Top, Right, Bottom;
    public Rect() { }
    public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }
    public Rect(Rect r) : this(r.Left, r.Top, r.Right, r.Bottom) { }
    public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    public int Width() => Right - Left;
    public int Height() => Bottom - Top;
    public bool Contains(int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
    internal SKRect Sk => new SKRect(Left, Top, Right, Bottom);
    public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
}

public class RectF : Java.Lang.Object
{
    public float Left, Top, Right, Bottom;
    public RectF() { }
    public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    internal SKRect Sk => new SKRect(Left, Top, Right, Bottom);
}

public class PorterDuff : Java.Lang.Object
{
    public sealed class Mode : Java.Lang.Object
    {
        Mode() { }
        public static readonly Mode SrcIn = new Mode();
    }
}

public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

public class Typeface : Java.Lang.Object
{
    Typeface(string family, TypefaceStyle style) { Family = family; Style = style; }
    internal string Family { get; }
    public TypefaceStyle Style { get; }
    public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
    public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName, style);
}
