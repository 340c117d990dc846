/*
 * Produces a faded copy of an image by redrawing it into a new bitmap of the same size through a
 * color matrix whose alpha entry is the given opacity, leaving the source image as it was.
 */
using System.Drawing.Imaging;
using System.Drawing;

namespace WPF.MDI
{
    public static class BitmapExtensions
    {
        public static Image SetOpacity(this Image image, float opacity)
        {
            var colorMatrix = new ColorMatrix();
            // Matrix33 scales only alpha, so 0.5 turns a fully opaque pixel (alpha 255) into about
            // 128, while 1 keeps it unchanged.
            colorMatrix.Matrix33 = opacity;
            var imgAttribute = new ImageAttributes();
            imgAttribute.SetColorMatrix(
               colorMatrix,
               ColorMatrixFlag.Default,
               ColorAdjustType.Bitmap);

            //行数也就是高度，列数是宽度
            var output = new Bitmap(image.Width, image.Height);
            using (var graphics = Graphics.FromImage(output))
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.DrawImage(image,
                    new Rectangle(0, 0, image.Width, image.Height), //将原始图片显示在（0,0）到（image.Width, image.Height）这个矩形内
                    0, 0, image.Width, image.Height,
                    GraphicsUnit.Pixel,
                    imgAttribute);
            }
            return output;
        }
    }
}
