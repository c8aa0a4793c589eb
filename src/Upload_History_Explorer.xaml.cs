using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Sniptool
{
    /// <summary>
    /// Lists the upload history, newest first; a link can be opened or copied.
    /// </summary>
    public partial class Upload_History_Explorer : Window
    {
        public Upload_History_Explorer()
        {
            InitializeComponent();
            Title = Einstellungen.Title + " - Upload";
            BG_Grid.Background = Einstellungen.Theme_BackgroundColor;
            foreach (ImGur_Image image in ImgGur_Helper.Load_History().AsEnumerable().Reverse())
            {
                string date = DateTimeOffset.FromUnixTimeSeconds(image.datetime).LocalDateTime.ToString("g");
                List_Uploads.Items.Add(new ListBoxItem() { Content = date + "   " + image.link, Tag = image.link });
            }
        }

        private string Selected_Link => (List_Uploads.SelectedItem as ListBoxItem)?.Tag as string;

        private void BTN_COPY_Click(object sender, RoutedEventArgs e)
        {
            if (Selected_Link != null)
            {
                Clipboard.SetText(Selected_Link);
            }
        }

        private void BTN_OPEN_Click(object sender, RoutedEventArgs e)
        {
            if (Selected_Link != null)
            {
                Process.Start(Selected_Link);
            }
        }
    }
}
