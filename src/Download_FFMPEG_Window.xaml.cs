/*
 * Lets the user download FFMPEG as a ZIP archive from the URL in the settings and unpack it into
 * the External/FFMPEG subfolder of the Sniptool folder. The constructor checks for a 64-bit OS and
 * asks the server for the file size before the download button can be used. The click handler then
 * starts an asynchronous download. Its progress and completion events drive the progress bar, the
 * extraction and the closing of the window. The three path fields are shared by every step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Sniptool
{
    /// <summary>
    /// Interaktionslogik für Download_FFMPEG_Window.xaml
    /// </summary>
    public partial class Download_FFMPEG_Window : Window
    {
        string download_file_url = Properties.Settings.Default.FFMPEG_Download_Url;
        /// <summary>
        /// The ZIP is saved inside the same folder it is later extracted into, and it is deleted
        /// after a successful unpack.
        /// </summary>
        string save_download_file = Einstellungen.Sniptool_Folder + "/External/FFMPEG/ffmpeg.zip";
        string extract_file_folder = Einstellungen.Sniptool_Folder + "/External/FFMPEG";
        
        public Download_FFMPEG_Window()
        {
            InitializeComponent();

            //-----------------------
            //   Check OS Architecture
            //-----------------------
            bool x64 = Environment.Is64BitOperatingSystem;

            // On a 32-bit OS the button stays disabled and no request is sent to the server.
            if (!x64)
            {
                btn_Download.IsEnabled = false;
                lbl_File_Info.Foreground = Brushes.Red;
                lbl_File_Info.Content = "Sniptool don't support 32 bit systems...";
                return;
            }
            
            using (var client = new WebClient())
            {
                try
                {
                    // Only the headers are wanted, so the response stream is closed at once.
                    client.OpenRead(download_file_url).Close();
                    // If the Content-Length header is missing, the indexer yields null and
                    // Convert.ToInt64 turns it into 0, so the label shows 0.00 MB.
                    Int64 bytes_total = Convert.ToInt64(client.ResponseHeaders["Content-Length"]);

                    // Example: 78,643,200 bytes / 1024 / 1024 gives "75.00 MB".
                    lbl_File_Info.Content = "ffmpeg.exe [ " + ((bytes_total / 1024f) / 1024f).ToString("#0.00") + " MB ]";

                }
                catch (Exception)
                {
                    // Any failure of the header request leaves the download button disabled.
                    lbl_File_Info.Content = "Error: File not Found!";
                    lbl_File_Info.Foreground = Brushes.Red;
                    btn_Download.IsEnabled = false;
                }
            }
        }

        // Download FFMPEG Click
        private void btn_Download_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // The button is disabled first, so a second click cannot start another download to
                // the same file.
                btn_Download.IsEnabled = false;


                //Prüfen ob der Download Folder bereits exisitert
                if (!Directory.Exists(extract_file_folder))
                {
                    // CreateDirectory also creates missing parent folders, so the full path exists
                    // before the file is written.
                    Directory.CreateDirectory(extract_file_folder);
                }

                using (var client = new WebClient())
                {
                    client.DownloadProgressChanged += Wc_DownloadProgressChanged;


                    client.DownloadFileAsync(new Uri(download_file_url), save_download_file);
                    client.DownloadFileCompleted += Wc_DownloadFileCompleted;



                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                this.Close();
            }
        }

        private void Wc_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // A failed download is reported as it is; there is nothing to extract.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
                return;
            }
            // Extract the files from the ZIP to location of the download
            try
            {
                // Without the overwrite option, extraction throws if a file from the archive
                // already exists in the folder; the catch then shows the message and the ZIP stays
                // on disk.
                ZipFile.ExtractToDirectory(save_download_file, extract_file_folder);


                //Prüfen ob der Downloadfile bereits exisitert, und Löschen, wenn es exisitert
                if (File.Exists(save_download_file))
                {
                    File.Delete(save_download_file);
                }

                // The window closes only after both extraction and deletion have succeeded.
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The same percentage from 0 to 100 feeds both the bar and the text label.
            load_Bar.Value = e.ProgressPercentage;
            lbl_Prozent.Content = e.ProgressPercentage.ToString() + "%";
        }


        private void Logo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicking the logo opens the FFMPEG website in the default browser; any failure
                // is silently ignored.
                Process.Start("https://ffmpeg.org/");
            }
            catch (Exception)
            {

            }
        }

    }
}
