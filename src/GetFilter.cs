/*
 * Recolours an image by turning it into 32-bit BGRA bytes and multiplying each pixel's normalised
 * [r g b a 1] by a chosen matrix. The three filter methods each build a new matrix on every call,
 * and GetFilterImage applies any of them pixel by pixel through Channel. Channel clamps each
 * result to 0–1 before turning it back into a byte.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Sniptool
{
    /// <summary>
    /// Colour filters for the editor's images: a 5×5 colour matrix applied to every pixel, as a
    /// row vector [r g b a 1] times the matrix.
    /// </summary>
    public static class GetFilter
    {
        /// <summary>
        /// Each output colour is the weighted luma sum 0.299 r + 0.587 g + 0.114 b, with alpha
        /// unchanged; pure red gives 0.299, or byte 76, in all three channels.
        /// </summary>
        public static float[][] GrayFilter()
        {
            return new float[][]
            {
                new float[] { 0.299f, 0.299f, 0.299f, 0, 0 },
                new float[] { 0.587f, 0.587f, 0.587f, 0, 0 },
                new float[] { 0.114f, 0.114f, 0.114f, 0, 0 },
                new float[] { 0, 0, 0, 1, 0 },
                new float[] { 0, 0, 0, 0, 1 }
            };
        }

        /// <summary>
        /// Each colour becomes 1.5 (r + g + b) − 1: a gray of 0.5 gives 1.25, clamped to white, and
        /// 0.2 gives −0.1, clamped to black. The change falls at a gray of about 0.22.
        /// </summary>
        public static float[][] BlackWhiteFilter()
        {
            // A strong gray contrast that clamps nearly every pixel to black or white.
            return new float[][]
            {
                new float[] { 1.5f, 1.5f, 1.5f, 0, 0 },
                new float[] { 1.5f, 1.5f, 1.5f, 0, 0 },
                new float[] { 1.5f, 1.5f, 1.5f, 0, 0 },
                new float[] { 0, 0, 0, 1, 0 },
                new float[] { -1, -1, -1, 0, 1 }
            };
        }

        /// <summary>
        /// The last row adds 1, so each colour becomes 1 − value: a red of 200 becomes 55, and
        /// alpha stays as it was.
        /// </summary>
        public static float[][] NegativeFilter()
        {
            return new float[][]
            {
                new float[] { -1, 0, 0, 0, 0 },
                new float[] { 0, -1, 0, 0, 0 },
                new float[] { 0, 0, -1, 0, 0 },
                new float[] { 0, 0, 0, 1, 0 },
                new float[] { 1, 1, 1, 0, 1 }
            };
        }

        /// <summary>
        /// A new frozen image: the source with the filter applied, at the source's size and DPI.
        /// </summary>
        public static BitmapImage GetFilterImage(float[][] filter, BitmapImage source)
        {
            // Bgra32 stores four bytes per pixel in B, G, R, A order with no row padding, so the
            // stride is simply width × 4.
            FormatConvertedBitmap bgra = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            int stride = bgra.PixelWidth * 4;
            byte[] pixels = new byte[stride * bgra.PixelHeight];
            bgra.CopyPixels(pixels, stride, 0);
            float[] input = new float[5];
            for (int i = 0; i < pixels.Length; i += 4)
            {
                // The bytes are read into the row order the matrix expects; the fixed 1 in the
                // fifth slot lets the last row add a constant.
                input[0] = pixels[i + 2] / 255f;
                input[1] = pixels[i + 1] / 255f;
                input[2] = pixels[i] / 255f;
                input[3] = pixels[i + 3] / 255f;
                input[4] = 1;
                // All four inputs were copied before any byte is written, so writing red does not
                // change the green or blue result of the same pixel.
                pixels[i + 2] = Channel(filter, input, 0);
                pixels[i + 1] = Channel(filter, input, 1);
                pixels[i] = Channel(filter, input, 2);
                pixels[i + 3] = Channel(filter, input, 3);
            }
            return Make_ScreenShot_Helper.To_BitmapImage(BitmapSource.Create(bgra.PixelWidth, bgra.PixelHeight, source.DpiX, source.DpiY, PixelFormats.Bgra32, null, pixels, stride));
        }

        private static byte Channel(float[][] filter, float[] input, int column)
        {
            float value = 0;
            for (int row = 0; row < 5; row++)
            {
                value += input[row] * filter[row][column];
            }
            // Values outside 0–1 are clamped before rounding: 1.2 gives 255, −0.3 gives 0, and 0.5
            // gives 127.5, which rounds to 128.
            return (byte)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
        }
    }
}
