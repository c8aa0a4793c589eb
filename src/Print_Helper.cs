using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Sniptool
{
    internal static class Print_Helper
    {
        static List<string> temp_files = new List<string>();
        private static string tempPath = Path.Combine(Path.GetTempPath(), "sniptool_screenshot.png");
        public static void ShowPrintPreview(Bitmap _image)
        {
            try
            {
                _image.Save(tempPath, ImageFormat.Png);
                _image.Dispose();
                _image = null;

                Process printProcess = new Process();
                printProcess.StartInfo.FileName = tempPath;
                printProcess.StartInfo.Verb = "Print";
                printProcess.Start();
            }
            catch (Exception ex) { }
        }

        public static void ShowEditorPreview(Bitmap _image)
        {
            try
            {
                _image.Save(tempPath, ImageFormat.Png);
                _image.Dispose();
                _image = null;

                Process printProcess = new Process();
                printProcess.StartInfo.FileName = "explorer.exe";
                printProcess.StartInfo.CreateNoWindow = false;
                printProcess.StartInfo.UseShellExecute = false;
                printProcess.StartInfo.Arguments = "\"" + tempPath + "\"";
                printProcess.StartInfo.RedirectStandardOutput = true;

                printProcess.Start();
            }
            catch (Exception ex) { }
        }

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
                File.Delete(tempPath);
            }
            catch (Exception ex) { }
        }
    }
}
