// Stand-in for the WriteableBitmapEx package: only the members MultiBackgrounds calls.
// Every bitmap is Pbgra32: one int per pixel, A << 24 | R << 16 | G << 8 | B, colours premultiplied.
using System.Runtime.InteropServices;

namespace System.Windows.Media.Imaging
{
    /// <summary>Keeps a bitmap locked until disposed, then marks it all dirty and unlocks it.</summary>
    public sealed class BitmapContext : IDisposable
    {
        private WriteableBitmap bitmap;

        public BitmapContext(WriteableBitmap bitmap)
        {
            this.bitmap = bitmap;
            bitmap.Lock();
        }

        public void Dispose()
        {
            if (bitmap == null)
            {
                return;
            }
            bitmap.AddDirtyRect(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight));
            bitmap.Unlock();
            bitmap = null;
        }
    }

    public static class WriteableBitmapExtensions
    {
        public enum Interpolation
        {
            Bilinear,
        }

        public enum BlendMode
        {
            None,
            Mask,
        }

        public static BitmapContext GetBitmapContext(this WriteableBitmap bmp)
        {
            return new BitmapContext(bmp);
        }

        public static void Clear(this WriteableBitmap bmp, Color color)
        {
            bmp.FillRectangle(0, 0, bmp.PixelWidth, bmp.PixelHeight, color);
        }

        /// <summary>Fills columns x1 to x2 - 1 and rows y1 to y2 - 1 (x2, y2 exclusive), clipped to the bitmap.</summary>
        public static void FillRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            x1 = Math.Max(x1, 0);
            y1 = Math.Max(y1, 0);
            x2 = Math.Min(x2, bmp.PixelWidth);
            y2 = Math.Min(y2, bmp.PixelHeight);
            if (x2 <= x1 || y2 <= y1)
            {
                return;
            }
            var pixels = new int[(x2 - x1) * (y2 - y1)];
            Array.Fill(pixels, color.A << 24 | color.R * color.A / 255 << 16 | color.G * color.A / 255 << 8 | color.B * color.A / 255);
            Write(bmp, x1, y1, x2 - x1, y2 - y1, pixels);
        }

        /// <summary>One-pixel outline of the box FillRectangle fills: columns x1 and x2 - 1, rows y1 and y2 - 1.</summary>
        public static void DrawRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            if (x2 <= x1 || y2 <= y1)
            {
                return;
            }
            bmp.FillRectangle(x1, y1, x2, y1 + 1, color);
            bmp.FillRectangle(x1, y2 - 1, x2, y2, color);
            bmp.FillRectangle(x1, y1, x1 + 1, y2, color);
            bmp.FillRectangle(x2 - 1, y1, x2, y2, color);
        }

        public static WriteableBitmap Resize(this WriteableBitmap bmp, int width, int height, Interpolation interpolation)
        {
            // Like Crop, a new bitmap is at least one pixel each way.
            width = Math.Max(width, 1);
            height = Math.Max(height, 1);
            int sw = bmp.PixelWidth, sh = bmp.PixelHeight;
            int[] src = Read(bmp);
            var pixels = new int[width * height];
            for (int y = 0; y < height; y++)
            {
                // Pixel centres are matched: destination centre y + 0.5 samples source position sy + 0.5.
                double sy = Math.Clamp((y + 0.5) * sh / height - 0.5, 0, sh - 1);
                int y0 = (int)sy, y1 = Math.Min(y0 + 1, sh - 1);
                for (int x = 0; x < width; x++)
                {
                    double sx = Math.Clamp((x + 0.5) * sw / width - 0.5, 0, sw - 1);
                    int x0 = (int)sx, x1 = Math.Min(x0 + 1, sw - 1);
                    pixels[y * width + x] = Lerp(Lerp(src[y0 * sw + x0], src[y0 * sw + x1], sx - x0), Lerp(src[y1 * sw + x0], src[y1 * sw + x1], sx - x0), sy - y0);
                }
            }
            return Create(width, height, pixels);
        }

        /// <summary>
        /// Draws sourceRect of source scaled into destRect (nearest pixel), clipped to dest. The destination pixels
        /// drawn are those whose centres lie in destRect, i.e. columns Round(destRect.Left) to Round(destRect.Right) - 1.
        /// None copies the source pixel; Mask scales every channel of the destination pixel by the source alpha / 255.
        /// </summary>
        public static void Blit(this WriteableBitmap dest, Rect destRect, WriteableBitmap source, Rect sourceRect, BlendMode blendMode)
        {
            int dw = dest.PixelWidth, sw = source.PixelWidth, sh = source.PixelHeight;
            int x1 = Math.Clamp((int)Math.Round(destRect.Left), 0, dw), x2 = Math.Clamp((int)Math.Round(destRect.Right), 0, dw);
            int y1 = Math.Clamp((int)Math.Round(destRect.Top), 0, dest.PixelHeight), y2 = Math.Clamp((int)Math.Round(destRect.Bottom), 0, dest.PixelHeight);
            if (x2 <= x1 || y2 <= y1)
            {
                return;
            }
            int[] src = Read(source);
            int[] old = blendMode == BlendMode.Mask ? Read(dest) : null;
            var pixels = new int[(x2 - x1) * (y2 - y1)];
            for (int y = y1; y < y2; y++)
            {
                int sy = Math.Clamp((int)Math.Floor(sourceRect.Y + (y + 0.5 - destRect.Y) * sourceRect.Height / destRect.Height), 0, sh - 1);
                for (int x = x1; x < x2; x++)
                {
                    int sx = Math.Clamp((int)Math.Floor(sourceRect.X + (x + 0.5 - destRect.X) * sourceRect.Width / destRect.Width), 0, sw - 1);
                    int s = src[sy * sw + sx];
                    pixels[(y - y1) * (x2 - x1) + x - x1] = blendMode == BlendMode.Mask ? Lerp(0, old[y * dw + x], (s >> 24 & 255) / 255.0) : s;
                }
            }
            Write(dest, x1, y1, x2 - x1, y2 - y1, pixels);
        }

        /// <summary>
        /// A new bitmap of region: its edges rounded to the nearest pixel, clipped to the bitmap, and at least one pixel
        /// each way (a region that is empty or outside the bitmap gives the nearest edge pixel).
        /// </summary>
        public static WriteableBitmap Crop(this WriteableBitmap bmp, Rect region)
        {
            int sw = bmp.PixelWidth, sh = bmp.PixelHeight;
            int x = Math.Clamp((int)Math.Round(region.Left), 0, sw - 1);
            int y = Math.Clamp((int)Math.Round(region.Top), 0, sh - 1);
            int width = Math.Clamp((int)Math.Round(region.Right) - x, 1, sw - x);
            int height = Math.Clamp((int)Math.Round(region.Bottom) - y, 1, sh - y);
            int[] src = Read(bmp);
            var pixels = new int[width * height];
            for (int row = 0; row < height; row++)
            {
                Array.Copy(src, (y + row) * sw + x, pixels, row * width, width);
            }
            return Create(width, height, pixels);
        }

        // a + (b - a) * t for each of the four channels, rounded.
        private static int Lerp(int a, int b, double t)
        {
            int result = 0;
            for (int shift = 0; shift < 32; shift += 8)
            {
                int ca = a >> shift & 255, cb = b >> shift & 255;
                result |= (int)(ca + (cb - ca) * t + 0.5) << shift;
            }
            return result;
        }

        private static int[] Read(WriteableBitmap bmp)
        {
            int width = bmp.PixelWidth, height = bmp.PixelHeight;
            var pixels = new int[width * height];
            bmp.Lock();
            for (int row = 0; row < height; row++)
            {
                Marshal.Copy(bmp.BackBuffer + row * bmp.BackBufferStride, pixels, row * width, width);
            }
            bmp.Unlock();
            return pixels;
        }

        // Writes pixels, width per row, into the rectangle x, y, width, height of bmp.
        private static void Write(WriteableBitmap bmp, int x, int y, int width, int height, int[] pixels)
        {
            bmp.Lock();
            for (int row = 0; row < height; row++)
            {
                Marshal.Copy(pixels, row * width, bmp.BackBuffer + (y + row) * bmp.BackBufferStride + x * 4, width);
            }
            bmp.AddDirtyRect(new Int32Rect(x, y, width, height));
            bmp.Unlock();
        }

        private static WriteableBitmap Create(int width, int height, int[] pixels)
        {
            var bmp = new WriteableBitmap(width, height, 96, 96, PixelFormats.Pbgra32, null);
            Write(bmp, 0, 0, width, height, pixels);
            return bmp;
        }
    }
}
