// Stands in for SkiaSharp.Views.Desktop's Extensions.ToBitmap(SKBitmap): copies the Skia pixels into
// a System.Drawing.Bitmap (32-bit ARGB).
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace SkiaSharp.Views.Desktop
{
    public static class Extensions
    {
        public static Bitmap ToBitmap(this SKBitmap skiaBitmap)
        {
            var info = new SKImageInfo(skiaBitmap.Width, skiaBitmap.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
            using var pixels = new SKBitmap(info);
            if (!skiaBitmap.CopyTo(pixels, SKColorType.Bgra8888)) throw new InvalidOperationException("The bitmap can not be converted.");
            var bitmap = new Bitmap(info.Width, info.Height, PixelFormat.Format32bppPArgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, info.Width, info.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            try
            {
                var row = new byte[info.Width * 4];
                for (int y = 0; y < info.Height; y++)
                {
                    Marshal.Copy(pixels.GetPixels() + y * pixels.RowBytes, row, 0, row.Length);
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
            }
            finally { bitmap.UnlockBits(data); }
            return bitmap;
        }
    }
}
