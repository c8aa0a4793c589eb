/*
 * Sends a finished image, given either as a GDI+ Bitmap or a WPF BitmapImage, to the clipboard,
 * the save dialog, the printer, a preview, the share window, an upload or the "open with" chooser.
 * When GDI+ is needed, To_Bitmap converts the BitmapImage through an in-memory PNG. Print, preview
 * and upload write to one fixed temp file and dispose the Bitmap they work on. "Open with" writes
 * a new uniquely named file each time and records it in temp_files, and Remove_Temp_Files deletes
 * both kinds. Failures are ignored, except in print and preview, which show the message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Sniptool
{
    /// <summary>
    /// What can be done with a finished image: clipboard, save, print, preview, upload, share and
    /// "open with". Each takes either a Bitmap (editor) or a BitmapImage (quick save), the other
    /// being null.
    /// </summary>
    internal static class Save_Image_Helper
    {
        /// <summary>
        /// Files written by Open_With_Dialog, kept until Remove_Temp_Files.
        /// </summary>
        static List<string> temp_files = new List<string>();
        /// <summary>
        /// Shared by print, preview and upload; each call overwrites the previous file.
        /// </summary>
        private static string tempPath = Path.Combine(Path.GetTempPath(), "sniptool_screenshot.png");

        /// <summary>
        /// A GDI+ Bitmap read from a stream needs that stream to stay open, so the result is an
        /// independent copy and the MemoryStream can be disposed.
        /// </summary>
        private static Bitmap To_Bitmap(BitmapImage _bitmapImage)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                PngBitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(_bitmapImage));
                enc.Save(ms);
                using (Bitmap bmp = new Bitmap(ms))
                {
                    return new Bitmap(bmp);
                }
            }
        }

        public static void Save_Image_To_Clipboard(Bitmap _image, BitmapImage _bitmapImage = null)
        {
            try
            {
                // A Bitmap goes through the WinForms clipboard, otherwise the WPF one; errors such
                // as a clipboard held by another process are ignored.
                if (_image != null)
                {
                    System.Windows.Forms.Clipboard.SetImage(_image);
                }
                else
                {
                    Clipboard.SetImage(_bitmapImage);
                }
            }
            catch (Exception) { }
        }

        public static void Save_Image_Dialog(Bitmap _image, BitmapImage _bitmapImage = null)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            // The filter order fixes the 1-based FilterIndex: 1 PNG, 2 JPEG, 3 GIF, 4 BMP, 5 TIFF.
            dialog.Filter = "PNG (*.png)|*.PNG|JPEG (*.jpg)|*.JPG|GIF (*.gif)|*.GIF|BMP (*.bmp)|*.BMP|TIFF (*.tiff)|*.TIFF";
            dialog.FilterIndex = Einstellungen.FilterIndex;
            if (dialog.ShowDialog() != true || dialog.FileName == string.Empty)
            {
                return;
            }
            try
            {
                Bitmap bmp = _image ?? To_Bitmap(_bitmapImage);
                switch (dialog.FilterIndex)
                {
                    case 2:
                        // JPEG is written at quality 100.
                        ImageCodecInfo jpgEncoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                        EncoderParameters encoderParameters = new EncoderParameters(1);
                        encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                        bmp.Save(dialog.FileName, jpgEncoder, encoderParameters);
                        break;
                    case 3:
                        bmp.Save(dialog.FileName, ImageFormat.Gif);
                        break;
                    case 4:
                        bmp.Save(dialog.FileName, ImageFormat.Bmp);
                        break;
                    case 5:
                        bmp.Save(dialog.FileName, ImageFormat.Tiff);
                        break;
                    // Index 1 and any unknown index save as PNG.
                    default:
                        bmp.Save(dialog.FileName, ImageFormat.Png);
                        break;
                }
                // The chosen format is remembered only after a successful save.
                Einstellungen.FilterIndex = dialog.FilterIndex;
            }
            catch (Exception) { }
        }

        public static void ShareImage(Bitmap _image, BitmapImage _bitmapImage, Window owner)
        {
            // Modal; returns once the share window closes.
            Share_Window win = new Share_Window(_image ?? To_Bitmap(_bitmapImage), Share_Window.IconType.ImgGur);
            win.Owner = owner;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.ShowDialog();
        }

        /// <summary>
        /// Windows' "open with" chooser on a temporary copy of the image.
        /// </summary>
        public static void Open_With_Dialog(Bitmap _image, BitmapImage _bitmapImage)
        {
            try
            {
                // The GUID in "N" form gives 32 hex digits, so earlier files that are still open
                // in other programs are not overwritten.
                string file = Path.Combine(Path.GetTempPath(), "sniptool_" + Guid.NewGuid().ToString("N") + ".png");
                (_image ?? To_Bitmap(_bitmapImage)).Save(file, ImageFormat.Png);
                temp_files.Add(file);
                Process.Start("rundll32.exe", "shell32.dll,OpenAs_RunDLL " + file);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Prints the PNG through the shell "Print" verb. The Bitmap passed in is disposed, so the
        /// caller must not use it afterwards.
        /// </summary>
        public static void ShowPrintPreview(Bitmap _image, BitmapImage _bitmapImage = null)
        {
            try
            {
                _image = _image ?? To_Bitmap(_bitmapImage);
                _image.Save(tempPath, ImageFormat.Png);
                _image.Dispose();
                _image = null;

                Process printProcess = new Process();
                printProcess.StartInfo.FileName = tempPath;
                printProcess.StartInfo.Verb = "Print";
                printProcess.Start();
                printProcess.Dispose();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Opens the PNG in explorer, which shows it in the default viewer; the path is quoted so
        /// spaces survive. The Bitmap is disposed as in printing.
        /// </summary>
        public static void ShowEditorPreview(Bitmap _image, BitmapImage _bitmapImage = null)
        {
            try
            {
                _image = _image ?? To_Bitmap(_bitmapImage);
                _image.Save(tempPath, ImageFormat.Png);
                _image.Dispose();
                _image = null;

                Process previewProcess = new Process();
                previewProcess.StartInfo.FileName = "explorer.exe";
                previewProcess.StartInfo.CreateNoWindow = false;
                previewProcess.StartInfo.UseShellExecute = false;
                previewProcess.StartInfo.Arguments = "\"" + tempPath + "\"";
                previewProcess.StartInfo.RedirectStandardOutput = true;

                previewProcess.Start();
                previewProcess.Dispose();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Uploads the image and returns the upload result, or null on any failure, including a
        /// null Bitmap. The Bitmap is disposed on success.
        /// </summary>
        public static ImGur_Upload_File ShareImage(Bitmap _image)
        {
            try
            {
                _image.Save(tempPath, ImageFormat.Png);
                _image.Dispose();
                _image = null;
                return ImgGur_Helper.PostToImgur(tempPath);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public static void Remove_Temp_Files()
        {
            try
            {
                // Deleting a missing file does not throw. The first delete that does throw ends
                // the loop before Clear, so the remaining paths are tried again on the next call.
                File.Delete(tempPath);
                foreach (string file in temp_files)
                {
                    File.Delete(file);
                }
                temp_files.Clear();
            }
            catch (Exception ex) { }
        }
    }
}
