using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace Sniptool
{
    /// <summary>
    /// Copies areas of the live screen into frozen images.
    /// </summary>
    public static class Make_ScreenShot_Helper
    {
        public static BitmapImage Rect_ScreenShot_image { get; set; }
        public static BitmapImage Path_ScreenShot_image { get; set; }

        /// <summary>
        /// Copies the screen area, given in absolute device-independent units, at physical pixels
        /// into Rect_ScreenShot_image.
        /// </summary>
        public static void Generate_Rect_Screenshot(System.Windows.Rect area)
        {
            int x = (int)(area.X * Win32_Helper.DPI_Up_Scale);
            int y = (int)(area.Y * Win32_Helper.DPI_Up_Scale);
            int width = (int)(area.Width * Win32_Helper.DPI_Up_Scale);
            int height = (int)(area.Height * Win32_Helper.DPI_Up_Scale);
            using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.CopyFromScreen(x, y, 0, 0, bmp.Size, CopyPixelOperation.SourceCopy);
                }
                bmp.SetResolution(Win32_Helper.DPI, Win32_Helper.DPI);
                MemoryStream ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                Rect_ScreenShot_image = To_BitmapImage(ms, width, height);
            }
        }

        /// <summary>
        /// The image as a frozen PNG-backed BitmapImage, at the same pixel size and DPI.
        /// </summary>
        public static BitmapImage To_BitmapImage(BitmapSource source)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            MemoryStream ms = new MemoryStream();
            encoder.Save(ms);
            return To_BitmapImage(ms, source.PixelWidth, source.PixelHeight);
        }

        /// <summary>
        /// A frozen image decoded at once from a PNG stream, which it keeps as StreamSource.
        /// </summary>
        public static BitmapImage To_BitmapImage(MemoryStream png, int pixel_width, int pixel_height)
        {
            png.Position = 0;
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.DecodePixelWidth = pixel_width;
            img.DecodePixelHeight = pixel_height;
            img.StreamSource = png;
            img.EndInit();
            img.Freeze();
            return img;
        }
    }
}
