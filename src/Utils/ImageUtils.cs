/*
 * Renders an image stream into a new white bitmap of the target size, scaling the image to fit
 * while keeping its aspect ratio and centring it. Data that cannot be decoded is replaced by the
 * system error icon, and an optional one-pixel black border is drawn in either case.
 */
using System.Drawing;
using System.IO;

namespace Evdenia.Utils
{
    internal class ImageUtils
    {
        public static Bitmap CreateBitmap(Stream imgMemoryStream, int targetWidth, int targetHeight,
            bool paintBorders)
        {
            var result = new Bitmap(targetWidth, targetHeight);

            using (var g = Graphics.FromImage(result))
            {
                g.Clear(Color.White);

                try
                {
                    using (var image = Image.FromStream(imgMemoryStream))
                    {
                        // The larger of the two shrink ratios wins so that both sides fit. A
                        // 400x200 image in a 100x100 target gives ratios 4 and 2, so ratio 4
                        // yields a 100x50 picture placed at (0, 25).
                        var ratio = (double)image.Width / targetWidth >
                                        (double)image.Height / targetHeight
                            ? (double)image.Width / targetWidth
                            : (double)image.Height / targetHeight;
                        var imageWidth = MathUtils.IntRound(image.Width / ratio);
                        var imageHeight = MathUtils.IntRound(image.Height / ratio);

                        g.DrawImage(
                            image,
                            new Rectangle(
                                MathUtils.IntRound((targetWidth - imageWidth) / 2.0),
                                MathUtils.IntRound((targetHeight - imageHeight) / 2.0),
                                imageWidth,
                                imageHeight));

                        // The caller's stream is disposed here only after a successful draw; when
                        // decoding fails it is left open.
                        imgMemoryStream.Dispose();
                    }
                }
                catch (System.ArgumentException)
                {
                    // Image.FromStream throws ArgumentException for data it cannot decode. The
                    // icon is centred on each axis where it fits and pinned to 0 on an axis where
                    // the target is smaller.
                    var errorImageWidth = SystemIcons.Error.Width < targetWidth
                        ? MathUtils.IntRound((targetWidth - SystemIcons.Error.Width) / 2.0)
                        : 0;
                    var errorImageHeight = SystemIcons.Error.Height < targetHeight
                        ? MathUtils.IntRound((targetHeight - SystemIcons.Error.Height) / 2.0)
                        : 0;

                    g.DrawIcon(SystemIcons.Error, errorImageWidth, errorImageHeight);
                }
                finally
                {
                    if (paintBorders)
                    {
                        // Subtracting one from width and height keeps the right and bottom edges
                        // inside the bitmap.
                        g.DrawRectangle(
                            Pens.Black,
                            new Rectangle(0, 0, targetWidth - 1, targetHeight - 1));

                    }
                }
            }

            return result;
        }
    }
}
