/*
 * Each conversion runs on a thread-pool task. The image is decoded, scaled so its longer side is
 * at most the given size, box-blurred over a fraction of its rows from the top, and encoded as
 * JPEG at quality 90. The three public methods differ only in that fraction: half, all or none.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using LanlaZa.Mobile.Data.Handlers;

namespace LanlaZa.Mobile.Droid.Shared.ImageUtils
{
    /// <summary>Decodes an image, scales its longest side down, blurs rows of it and encodes it as JPEG.</summary>
    public class ImageConverters : IImageConverters
    {
        public Task<byte[]> BlurUpperHalf(byte[] originalImage, int resizeToMaxDimension = int.MaxValue) =>
            Convert(originalImage, resizeToMaxDimension, 0.5f);

        public Task<byte[]> BlurAll(byte[] originalImage, int resizeToMaxDimension = int.MaxValue) =>
            Convert(originalImage, resizeToMaxDimension, 1f);

        public Task<byte[]> Resize(byte[] originalImage, int resizeToMaxDimension) =>
            Convert(originalImage, resizeToMaxDimension, 0f);

        private static Task<byte[]> Convert(byte[] image, int maxDimension, float blurredPart) => Task.Run(() =>
        {
            var bitmap = BitmapFactory.DecodeByteArray(image, 0, image.Length)
                         ?? throw new ArgumentException("The image cannot be decoded.");
            // With the default int.MaxValue the ratio exceeds 1 and nothing is scaled; a 4000x3000
            // image with maxDimension 1000 gives ratio 0.25 and a 1000x750 bitmap.
            var ratio = (float)maxDimension / Math.Max(bitmap.Width, bitmap.Height);
            if (ratio < 1)
                bitmap = Bitmap.CreateScaledBitmap(bitmap, Math.Max(1, (int)(bitmap.Width * ratio)), Math.Max(1, (int)(bitmap.Height * ratio)), true);
            var rows = (int)(bitmap.Height * blurredPart);
            if (rows > 0)
                bitmap = Blur(bitmap, rows);
            using (var stream = new MemoryStream())
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
                return stream.ToArray();
            }
        });

        /// <summary>Box blur (a horizontal and a vertical pass) of the top rows.</summary>
        private static Bitmap Blur(Bitmap source, int rows)
        {
            // The radius is one fortieth of the longer side, at least 2: 1000x750 gives radius 25.
            int w = source.Width, h = source.Height, radius = Math.Max(2, Math.Max(w, h) / 40);
            var pixels = new int[w * h];
            source.GetPixels(pixels, 0, w, 0, 0, w, h);
            var temp = (int[])pixels.Clone();
            // The horizontal pass writes blurred rows into temp. The vertical pass reads temp and
            // writes only the first rows of each column back into pixels. It clamps at the last
            // blurred row, so the rows below stay unblurred and do not bleed in.
            for (var y = 0; y < rows; y++)
                BlurLine(pixels, temp, y * w, 1, w, radius);
            for (var x = 0; x < w; x++)
                BlurLine(temp, pixels, x, w, rows, radius);
            var result = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
            result.SetPixels(pixels, 0, w, 0, 0, w, h);
            return result;
        }

        private static void BlurLine(int[] src, int[] dst, int start, int stride, int count, int radius)
        {
            long a = 0, r = 0, g = 0, b = 0;
            // Out-of-range indices clamp to the line's first or last pixel, repeating the edge
            // pixels.
            int At(int i) => src[start + Math.Clamp(i, 0, count - 1) * stride];
            void Add(int color, int sign)
            {
                a += sign * ((color >> 24) & 0xFF);
                r += sign * ((color >> 16) & 0xFF);
                g += sign * ((color >> 8) & 0xFF);
                b += sign * (color & 0xFF);
            }
            for (var i = -radius; i <= radius; i++)
                Add(At(i), 1);
            var n = 2 * radius + 1;
            // Sliding window: each output averages 2*radius+1 pixels. The window then adds the
            // next pixel and drops the oldest.
            for (var i = 0; i < count; i++)
            {
                dst[start + i * stride] = (int)((a / n) << 24 | (r / n) << 16 | (g / n) << 8 | (b / n));
                Add(At(i + radius + 1), 1);
                Add(At(i - radius), -1);
            }
        }
    }
}
