/*
 * Uploads the bitmap once the window has loaded and reports the outcome in the status label. The
 * copy and open buttons both act on the link box text, and this code switches them on only after
 * an upload has returned a result.
 */
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;

namespace Sniptool
{
    /// <summary>
    /// Uploads an image to the image host and shows the link, or the failure.
    /// </summary>
    public partial class Share_Window : Window
    {
        public enum IconType
        {
            ImgGur
        }

        public Share_Window(Bitmap _image, IconType _type)
        {
            InitializeComponent();
            Title = Einstellungen.Title;
            BG_Grid.Background = Einstellungen.Theme_BackgroundColor;
            lbl_Status.Foreground = Einstellungen.TextForeGroundColor;
            Loaded += async (a, b) =>
            {
                // The upload runs on a pool thread so the window stays responsive, and the await
                // resumes on the UI thread, so the controls below can be set directly.
                ImGur_Upload_File file = await Task.Run(() => Save_Image_Helper.ShareImage(_image));
                if (file == null)
                {
                    lbl_Status.Content = "Upload failed.";
                    return;
                }
                lbl_Status.Content = "Uploaded:";
                txt_Link.Text = file.data.link;
                BTN_COPY.IsEnabled = true;
                BTN_OPEN.IsEnabled = true;
            };
        }

        private void BTN_COPY_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(txt_Link.Text);
        }

        private void BTN_OPEN_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(txt_Link.Text);
        }
    }
}
