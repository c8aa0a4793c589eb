/*
 * Draws the saved watermark layout over a screenshot and returns the result as a new frozen
 * BitmapImage, or null if any step throws. A Watermark_Control is laid out at the screenshot's
 * size, rendered to a bitmap and drawn over the screenshot in a DrawingVisual. That visual is
 * rendered again and passed through PNG.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Sniptool
{
    public static class Create_Image_With_Watermark
    {
        public static BitmapImage Add_Watermark(BitmapImage screenshot)
        {
            try
            {
                // The size comes from DecodePixelWidth and DecodePixelHeight, so the screenshot
                // must have been decoded with both set.
                int pixel_width = screenshot.DecodePixelWidth;
                int pixel_height = screenshot.DecodePixelHeight;
                double width_with_dpi = pixel_width * Win32_Helper.DPI_Down_Scale;
                double height_with_dpi = pixel_height * Win32_Helper.DPI_Down_Scale;
                Watermark_Control wmc = new Watermark_Control();
                wmc.Width = width_with_dpi;
                wmc.Height = height_with_dpi;
                wmc.Item_Control.Load(Einstellungen.Save_Watermark.Load());

                // The control is not in a visual tree, so Measure and Arrange are needed to give
                // it a size before rendering.
                wmc.Measure(new Size(width_with_dpi, height_with_dpi));
                wmc.Arrange(new Rect(0, 0, width_with_dpi, height_with_dpi));
                wmc.UpdateLayout();



                RenderTargetBitmap targetWatermarkBM = new RenderTargetBitmap(pixel_width, pixel_height, Win32_Helper.DPI, Win32_Helper.DPI, PixelFormats.Default);
                targetWatermarkBM.Render(wmc);

                DrawingVisual drawingVisual = new DrawingVisual();

                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    // Order matters: the screenshot first, then the watermark bitmap on top.
                    drawingContext.DrawImage(screenshot, new Rect(0, 0, width_with_dpi, height_with_dpi));
                    drawingContext.DrawImage(targetWatermarkBM, new Rect(0, 0, width_with_dpi, height_with_dpi));
                    drawingContext.Close();
                }

                RenderTargetBitmap targetScreenshotBM = new RenderTargetBitmap(pixel_width, pixel_height, Win32_Helper.DPI, Win32_Helper.DPI, PixelFormats.Default);
                targetScreenshotBM.Render(drawingVisual);

                MemoryStream ms = new MemoryStream();
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add((BitmapFrame.Create(targetScreenshotBM)));
                encoder.Save(ms);
                ms.Position = 0;
                // OnLoad decodes the PNG in EndInit, so the stream can be closed afterwards; the
                // frozen image can be used from other threads.
                BitmapImage newimg = new BitmapImage();
                newimg.BeginInit();
                newimg.CacheOption = BitmapCacheOption.OnLoad;
                newimg.StreamSource = ms;
                newimg.EndInit();
                newimg.Freeze();
                ms.Close();
                ms.Dispose();
                ms = null;

                wmc = null;
                targetWatermarkBM = null;
                drawingVisual = null;
                targetScreenshotBM = null;

                return newimg;
            }
            catch (Exception)
            {
                return null;
            }


        }
    }
}
