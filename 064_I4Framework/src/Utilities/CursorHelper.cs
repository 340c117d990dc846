/*
 * Turns a WPF element into a cursor. It lays out and renders the element to a bitmap, encodes that
 * bitmap as PNG, and wraps it in a cursor-file header in memory for the Cursor constructor.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace I4Framework.Utilities
{
    public static class CursorHelper
    {
        /// <summary>A cursor that shows the element (for drag and drop), its hot spot at (xHotSpot, yHotSpot).</summary>
        public static Cursor CreateCursor(UIElement element, int xHotSpot = 0, int yHotSpot = 0, double dpiX = 96, double dpiY = 96)
        {
            // Measuring and arranging lay out an element that isn't in a visible tree, so it
            // renders at its desired size.
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(element.DesiredSize));
            // Converts device-independent units to pixels. For example, a width of 50.4 at dpiX
            // 144 is 75.6, which rounds up to 76.
            int width = (int)System.Math.Ceiling(element.DesiredSize.Width * dpiX / 96), height = (int)System.Math.Ceiling(element.DesiredSize.Height * dpiY / 96);
            // Max(…, 1) keeps an empty element from asking for a zero-sized bitmap.
            var bitmap = new RenderTargetBitmap(System.Math.Max(width, 1), System.Math.Max(height, 1), dpiX, dpiY, PixelFormats.Pbgra32);
            bitmap.Render(element);
            var png = new MemoryStream();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(png);

            // A .cur file: one PNG image with its hot spot.
            var cur = new MemoryStream();
            var w = new BinaryWriter(cur);
            w.Write((short)0); w.Write((short)2); w.Write((short)1);
            // These byte fields can't hold 256 or more, so larger sizes are written as 0.
            w.Write((byte)(bitmap.PixelWidth >= 256 ? 0 : bitmap.PixelWidth)); w.Write((byte)(bitmap.PixelHeight >= 256 ? 0 : bitmap.PixelHeight));
            w.Write((byte)0); w.Write((byte)0);
            w.Write((short)xHotSpot); w.Write((short)yHotSpot);
            // 22 is the number of bytes written before the PNG: 3 shorts, 4 bytes, 2 shorts and 2
            // ints. The image data therefore starts right after this header.
            w.Write((int)png.Length); w.Write(22);
            w.Write(png.ToArray());
            cur.Position = 0;
            return new Cursor(cur);
        }
    }
}
