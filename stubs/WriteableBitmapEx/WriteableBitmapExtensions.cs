// Stand-in for the WriteableBitmapEx library (not served here): BitmapFactory.New and the
// FillEllipseCentered extension the survey heat map calls, drawing real pixels into a Pbgra32
// WriteableBitmap.
using System;

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Creates blank bitmaps.
    /// </summary>
    public static class BitmapFactory
    {
        /// <summary>
        /// New transparent Pbgra32 bitmap of the given size in pixels at 96 dpi (at least 1 x 1).
        /// </summary>
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            return new WriteableBitmap(Math.Max(1, pixelWidth), Math.Max(1, pixelHeight), 96, 96, PixelFormats.Pbgra32, null);
        }
    }

    /// <summary>
    /// Drawing on a Pbgra32 <see cref="WriteableBitmap"/>.
    /// </summary>
    public static class WriteableBitmapExtensions
    {
        /// <summary>
        /// Fills the ellipse centred on (xc, yc) with radii xr and yr in <paramref name="color"/>
        /// (premultiplied by its alpha), overwriting the pixels it covers; parts outside the bitmap
        /// are clipped and radii below 1 draw nothing.
        /// </summary>
        public static void FillEllipseCentered(this WriteableBitmap bmp, int xc, int yc, int xr, int yr, Color color)
        {
            if (xr < 1 || yr < 1)
            {
                return;
            }
            int a = color.A;
            int pixel = (a << 24) | ((color.R * a / 255) << 16) | ((color.G * a / 255) << 8) | (color.B * a / 255);
            int width = bmp.PixelWidth, height = bmp.PixelHeight;
            int y0 = Math.Max(0, yc - yr), y1 = Math.Min(height - 1, yc + yr);
            if (y0 > y1)
            {
                return;
            }

            int[] row = new int[2 * xr + 1];
            for (int i = 0; i < row.Length; i++)
            {
                row[i] = pixel;
            }
            for (int y = y0; y <= y1; y++)
            {
                double dy = (double)(y - yc) / yr;
                int half = (int)Math.Round(xr * Math.Sqrt(1 - dy * dy));
                int x0 = Math.Max(0, xc - half), x1 = Math.Min(width - 1, xc + half);
                if (x0 <= x1)
                {
                    bmp.WritePixels(new Int32Rect(x0, y, x1 - x0 + 1, 1), row, row.Length * 4, 0);
                }
            }
        }
    }
}
