/*
 * Runs an external FFmpeg executable to capture a rectangle of the desktop into a video, or to
 * convert a video to a GIF, and keeps the running process in a shared static field. Start_Record
 * turns the requested rectangle from device-independent units into physical pixels, fits it to the
 * virtual screen and builds the gdigrab arguments. Start_Process then runs the encoder hidden,
 * with its streams redirected. Stop_Record needs a process already started, because it asks that
 * process to quit through standard input. Encoder stderr lines build up in a report, and any line
 * containing "error", in any case, is shown in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Sniptool
{
    public static class Record_Helper
    {
        /// <summary>
        /// Both Start_Record and Start_Gif_Convert overwrite this, so it holds whichever output was
        /// started last.
        /// </summary>
        static string outputFile = "output.mp4";
        static string Error_Report = "";
        /// <summary>
        /// Start_Process replaces this on every start, and only Stop_Record sets it back to null.
        /// </summary>
        public static Process proc;
        public static event EventHandler Record_Finished;
        static string FFmpeg_File = Einstellungen.Sniptool_Folder + "/External/FFMPEG/ffmpeg.exe";
        public static void OnRecord_Finished(EventArgs e)
        {
            // The sender is null because the class is static.
            Record_Finished?.Invoke(null, e);
        }
        public static bool Record_Exists()
        {
            if (File.Exists(FFmpeg_File) == true)
            {
                return true;
            }
            return false;
        }
        public static void Start_Record(double pos_X, double pos_Y, double width, double height, string output_File)
        {
            // When the executable is missing, this returns without starting anything.
            if (!Record_Exists())
                return;
            try
            {
                outputFile = output_File;
                // FFmpeg asks before overwriting an existing file, so deleting it first keeps the
                // hidden process from stalling.
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }
                // Virtual-screen metrics are in device-independent units, and scaling gives
                // pixels. Left and top can be negative on multi-monitor setups.
                int Screen_Width = (int)(System.Windows.SystemParameters.VirtualScreenWidth * Win32_Helper.DPI_Up_Scale);
                int Screen_Height = (int)(System.Windows.SystemParameters.VirtualScreenHeight * Win32_Helper.DPI_Up_Scale);
                int Screen_left = (int)(System.Windows.SystemParameters.VirtualScreenLeft * Win32_Helper.DPI_Up_Scale);
                int Screen_top = (int)(System.Windows.SystemParameters.VirtualScreenTop * Win32_Helper.DPI_Up_Scale);
                // The caller's position is relative to the virtual-screen origin. At scale 1.5
                // with VirtualScreenLeft -1920, pos_X 100 becomes 150 + (-2880) = -2730.
                pos_X = (int)(pos_X * Win32_Helper.DPI_Up_Scale) + Screen_left;
                pos_Y = (int)(pos_Y * Win32_Helper.DPI_Up_Scale) + Screen_top;
                width = (int)(width * Win32_Helper.DPI_Up_Scale);
                height = (int)(height * Win32_Helper.DPI_Up_Scale);
                pos_X = pos_X < Screen_left ? Screen_left : pos_X;
                pos_Y = pos_Y < Screen_top ? Screen_top : pos_Y;
                if (width > Screen_Width)
                    width = Screen_Width;

                if (height > Screen_Height)
                    height = Screen_Height;

                // libx264 with yuv420p needs even sizes. An odd width rounds up unless it fills
                // the screen: 301 becomes 302, and a full width of 1365 becomes 1364.
                if (width % 2 != 0)
                {
                    width = width < Screen_Width ? width + 1 : width - 1;
                }
                if (height % 2 != 0)
                {
                    height = height < Screen_Height ? height + 1 : height - 1;
                }
                // This slides the origin back so the rectangle ends at the screen edge. With
                // Screen_left 0 and a width of 1920, pos_X 1800 and width 300 become pos_X 1620.
                if (pos_X + width > Screen_left + Screen_Width)
                {
                    pos_X -= (pos_X + width) - (Screen_left + Screen_Width);
                }
                if (pos_Y + height > Screen_top + Screen_Height)
                {
                    pos_Y -= (pos_Y + height) - (Screen_top + Screen_Height);
                }
                // The output path is quoted so paths with spaces stay a single argument.
                string Params = "-f gdigrab -framerate 30 -show_region 0 " +
                 "-offset_x " + pos_X + " " +
                 "-offset_y " + pos_Y + " " +
                 "-video_size " + width + "x" + height +
                 " -i desktop " + "-codec:a libfdk_aac " + "-b:a 32k " +
                 "-codec:v libx264 " + "-pix_fmt yuv420p " + "-rtbufsize 150M " + "-movflags +faststart " + "-crf 28 " + "-tune zerolatency " + "-preset ultrafast " + "\"" + outputFile + "\"";
                Start_Process(Params);
            }
            catch (Exception ex)
            {
                // Nothing records, so Stop_Record finds no process.
                proc = null;
                System.Windows.MessageBox.Show(ex.Message, "FFmpeg - Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// The process handle goes into proc, where Stop_Record can find it later.
        /// </summary>
        static void Start_Process(string arguments)
        {
            if (proc != null)
                proc.Dispose();
            proc = new Process();
            proc.StartInfo.FileName = FFmpeg_File;
            proc.StartInfo.Arguments = arguments;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            // Both streams are read asynchronously so their buffers never fill and block the
            // encoder. Stdin is redirected so Stop_Record can send "q".
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.RedirectStandardInput = true;
            proc.ErrorDataReceived += Proc_ErrorDataReceived;
            proc.EnableRaisingEvents = true;
            proc.Start();
            proc.BeginOutputReadLine();
            proc.BeginErrorReadLine();
        }
        public static string Start_Gif_Convert(string _source)
        {
            if (!Record_Exists())
                return string.Empty;
            try
            {
                // Every ".mp4" in the path is replaced, including any in folder names. -y lets the
                // hidden encoder overwrite an existing GIF instead of asking on stdin.
                string outputFile_gif = _source.Replace(".mp4", ".gif");
                string Params = "-y -i " + "\"" + _source + "\"" + " " + "\"" + outputFile_gif + "\"";
                outputFile = outputFile_gif;
                Start_Process(Params);
                // This returns as soon as the process starts, while the conversion is still
                // running.
                return outputFile_gif;
            }
            catch
            {
                return string.Empty;
            }
        }

        private static void Proc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // A null Data value marks the end of the stream.
            if(e.Data != null)
            {
                Error_Report += e.Data + Environment.NewLine;

                // The match ignores case. This handler runs on a background thread, not the UI
                // thread.
                if (e.Data.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    System.Windows.MessageBox.Show(e.Data, "FFmpeg - Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }
            }
        }

        public static void Stop_Record()
        {
            // Sending "q" makes FFmpeg finish and write the file before WaitForExit returns. With
            // no process, because the start failed, there is nothing to stop.
            if (proc == null)
                return;
            StreamWriter sw = proc.StandardInput;
            sw.WriteLine("q");
            sw.Dispose();
            sw.Close();
            proc.WaitForExit();
            proc.Close();
            proc.Dispose();
            proc = null;
        }
        public static void Cancel_Record()
        {
            // taskkill forcibly ends every ffmpeg.exe process, not just proc, and leaves the proc
            // field set.
            Process proc_Cancel = new Process();
            ProcessStartInfo cancel_Info = new ProcessStartInfo()
            {
                FileName = "taskkill",
                Arguments = "/F /IM ffmpeg.exe",
                UseShellExecute = false,
                CreateNoWindow = true
            };
            proc_Cancel.StartInfo = cancel_Info;
            proc_Cancel.Start();
            proc_Cancel.Dispose();
        }
    }
}
