// Stand-in for Android.Graphics (pixel work handed on to SkiaSharp), Android.Graphics.Drawables,
// Android.Text and Android.Util.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Android.Content.Res;
using Android.Graphics.Drawables;
using SkiaSharp;

namespace Android.Graphics
{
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
        public bool HasAlpha => Sk.AlphaType != SKAlphaType.Opaque;
        public bool IsRecycled { get; private set; }
        public Config GetConfig() => _config;
        public void Recycle() => IsRecycled = true;

        public bool Compress(CompressFormat format, int quality, Stream stream) => Sk.Encode(stream, format.Format, quality);

        public int GetPixel(int x, int y) => (int)(uint)Sk.GetPixel(x, y);
        public void SetPixel(int x, int y, int color) => Sk.SetPixel(x, y, (SKColor)(uint)color);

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

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            var subset = new SKBitmap();
            source.Sk.ExtractSubset(subset, new SKRectI(x, y, x + width, y + height));
            return new Bitmap(subset.Copy(), source._config);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight, SKImageInfo.PlatformColorType, SKAlphaType.Premul),
                new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest)), src._config);

        protected override void Dispose(bool disposing) => Sk?.Dispose();

        public sealed class Config : Java.Lang.Object
        {
            Config() { }
            public static readonly Config Argb8888 = new Config();
            public static readonly Config Rgb565 = new Config();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            internal readonly SKEncodedImageFormat Format;
            CompressFormat(SKEncodedImageFormat format) { Format = format; }
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
            public static readonly CompressFormat Webp = new CompressFormat(SKEncodedImageFormat.Webp);
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds;
            public int InSampleSize;
            public int OutWidth;
            public int OutHeight;
            public Bitmap.Config InPreferredConfig;
        }

        public static Bitmap DecodeResource(Resources res, int id) => DecodeResource(res, id, null);
        public static Bitmap DecodeResource(Resources res, int id, Options opts)
        {
            using var s = res.OpenRawResource(id);
            return DecodeStream(s, null, opts);
        }
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts) =>
            DecodeStream(new MemoryStream(data, offset, length), null, opts);
        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName))
                return null;
            using var s = File.OpenRead(pathName);
            return DecodeStream(s, null, opts);
        }
        public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            ms.Position = 0;
            using var codec = SKCodec.Create(ms);
            if (codec == null)
                return null;
            if (opts != null)
            {
                opts.OutWidth = codec.Info.Width;
                opts.OutHeight = codec.Info.Height;
                if (opts.InJustDecodeBounds)
                    return null;
            }
            var sk = SKBitmap.Decode(codec, codec.Info.WithColorType(SKImageInfo.PlatformColorType).WithAlphaType(SKAlphaType.Premul));
            if (sk == null)
                return null;
            var sample = opts?.InSampleSize ?? 1;
            if (sample > 1)
            {
                var scaled = sk.Resize(new SKImageInfo(Math.Max(1, sk.Width / sample), Math.Max(1, sk.Height / sample), SKImageInfo.PlatformColorType, SKAlphaType.Premul),
                    new SKSamplingOptions(SKFilterMode.Linear));
                sk.Dispose();
                sk = scaled;
            }
            if (opts != null)
            {
                opts.OutWidth = sk.Width;
                opts.OutHeight = sk.Height;
            }
            return new Bitmap(sk, opts?.InPreferredConfig);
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

        public int Width => _bitmap.Width;
        public int Height => _bitmap.Height;
        public int Save() => Sk.Save();
        public void Restore() => Sk.Restore();
        public void Translate(float dx, float dy) => Sk.Translate(dx, dy);
        public void Scale(float sx, float sy) => Sk.Scale(sx, sy);
        public void Scale(float sx, float sy, float px, float py) => Sk.Scale(sx, sy, px, py);
        public void Concat(Matrix matrix) => Sk.Concat(in matrix.M);
        public bool ClipRect(RectF rect) { Sk.ClipRect(rect.Sk); return !Sk.IsClipEmpty; }
        public bool ClipRect(Rect rect) { Sk.ClipRect(rect.Sk); return !Sk.IsClipEmpty; }
        public bool ClipRect(float left, float top, float right, float bottom) => ClipRect(new RectF(left, top, right, bottom));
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
        public void DrawRect(RectF rect, Paint paint) { using var p = Paint.ToSk(paint); Sk.DrawRect(rect.Sk, p); }
        public void DrawRect(Rect rect, Paint paint) { using var p = Paint.ToSk(paint); Sk.DrawRect(rect.Sk, p); }
    }

    [Flags]
    public enum PaintFlags { AntiAlias = 1, FilterBitmap = 2 }

    public class Paint : Java.Lang.Object
    {
        public Paint() { }
        public Paint(PaintFlags flags) { AntiAlias = flags.HasFlag(PaintFlags.AntiAlias); }
        public bool AntiAlias { get; set; }
        public Color Color { get; set; } = Color.Black;
        public int Alpha { get => Color.A; set => Color = new Color(Color.R, Color.G, Color.B, value); }
        public float StrokeWidth { get; set; }

        internal static SKPaint ToSk(Paint paint) =>
            paint == null ? new SKPaint() : new SKPaint { IsAntialias = paint.AntiAlias, Color = paint.Color.Sk, StrokeWidth = paint.StrokeWidth };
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
        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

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
        public static Color LightGray => new Color(0xcc, 0xcc, 0xcc);
        public static Color DarkGray => new Color(0x44, 0x44, 0x44);
        public static Color Transparent => new Color(0, 0, 0, 0);
        public override string ToString() => $"#{ToArgb():X8}";
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix M = SKMatrix.Identity;
        public Matrix() { }
        internal Matrix(SKMatrix m) { M = m; }

        public bool IsIdentity => M.IsIdentity;
        public void Reset() => M = SKMatrix.Identity;
        public void SetScale(float sx, float sy) => M = SKMatrix.CreateScale(sx, sy);
        public void SetTranslate(float dx, float dy) => M = SKMatrix.CreateTranslation(dx, dy);
        public bool PostScale(float sx, float sy) { M = M.PostConcat(SKMatrix.CreateScale(sx, sy)); return true; }
        public bool PostScale(float sx, float sy, float px, float py) { M = M.PostConcat(SKMatrix.CreateScale(sx, sy, px, py)); return true; }
        public bool PostTranslate(float dx, float dy) { M = M.PostConcat(SKMatrix.CreateTranslation(dx, dy)); return true; }
        public void MapPoints(float[] pts) => MapPoints(pts, pts);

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
        public int CenterX() => (Left + Right) / 2;
        public int CenterY() => (Top + Bottom) / 2;
        public bool IsEmpty => Left >= Right || Top >= Bottom;
        public bool Contains(int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
        internal SKRect Sk => new SKRect(Left, Top, Right, Bottom);
        public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
    }

    public class RectF : Java.Lang.Object
    {
        public float Left, Top, Right, Bottom;
        public RectF() { }
        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public float Width() => Right - Left;
        public float Height() => Bottom - Top;
        internal SKRect Sk => new SKRect(Left, Top, Right, Bottom);
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            Mode() { }
            public static readonly Mode SrcIn = new Mode();
            public static readonly Mode SrcOver = new Mode();
            public static readonly Mode Multiply = new Mode();
        }
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        Typeface(string family, TypefaceStyle style) { Family = family; Style = style; }
        internal string Family { get; }
        public TypefaceStyle Style { get; }
        public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
        public static Typeface DefaultBold { get; } = new Typeface("sans-serif", TypefaceStyle.Bold);
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName, style);
        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(family?.Family, style);
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal string Name;
        public Rect Bounds { get; set; } = new Rect();
        public virtual int IntrinsicWidth => -1;
        public virtual int IntrinsicHeight => -1;
        public int Alpha { get; set; } = 255;
        public void SetAlpha(int alpha) => Alpha = alpha;
        public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public virtual bool SetState(int[] stateSet) => false;
        public Drawable Mutate() => this;
        public virtual void Draw(Canvas canvas) { }
        public override string ToString() => Name ?? base.ToString();
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public BitmapDrawable(Bitmap bitmap) : this(null, bitmap) { }
        public Bitmap Bitmap { get; }
        public override int IntrinsicWidth => Bitmap?.Width ?? -1;
        public override int IntrinsicHeight => Bitmap?.Height ?? -1;

        public override void Draw(Canvas canvas)
        {
            if (Bitmap != null)
                canvas.DrawBitmap(Bitmap, null, Bounds, null);
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
        public override void Draw(Canvas canvas) => canvas.DrawRect(Bounds, new Paint { Color = Color });
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, TextVariationEmailAddress = 0x20, TextVariationPassword = 0x80,
        TextVariationVisiblePassword = 0x90
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceURI, string name);
        int GetAttributeResourceValue(string namespaceURI, string attribute, int defaultValue);
        bool GetAttributeBooleanValue(string namespaceURI, string attribute, bool defaultValue);
        int GetAttributeIntValue(string namespaceURI, string attribute, int defaultValue);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public int DensityDpi { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}
