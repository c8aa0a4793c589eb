/*
 * A clickable thumbnail tile. It decodes an image file at 128 px width into Show_Image and
 * enlarges itself to 130 percent around its centre while the mouse is over it. It also keeps the
 * file path plus the category folder and name that the explorer assigns. Clear unhooks the hover
 * handlers and drops the image.
 */
using System;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Sniptool
{
    public partial class Sticker_Item : UserControl
    {
        BitmapImage img;
        public string Kategorie { get; set; }
        public string Path { get; set; }

        public string Kategorie_Name { get; set; }

        public Sticker_Item(string path)
        {
            InitializeComponent();

            img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.None;
            img.DecodePixelWidth = 128;
            img.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
            img.EndInit();

            Show_Image.Source = img;
            Path = path;
            Cursor = Cursors.Hand;

            MouseMove += Sticker_Item_MouseMove;
            MouseLeave += Sticker_Item_MouseLeave;
        }

        /// <summary>
        /// After this runs, Show_Image and Content are null, so the tile can no longer display
        /// anything.
        /// </summary>
        public void Clear()
        {
            MouseMove -= Sticker_Item_MouseMove;
            MouseLeave -= Sticker_Item_MouseLeave;

            img.UriSource = null;
            img = null;
            Show_Image.Source = null;
            Show_Image = null;
            Content = null;
        }

        private void Sticker_Item_MouseLeave(object sender, MouseEventArgs e)
        {
            // Resets the scale to 1. The scale is centred on half the rendered size, so the tile
            // grows and shrinks in place.
            RenderTransform = new ScaleTransform(1, 1, RenderSize.Width / 2, RenderSize.Height / 2);

        }

        private void Sticker_Item_MouseMove(object sender, MouseEventArgs e)
        {
            RenderTransform = new ScaleTransform(1.3, 1.3, RenderSize.Width / 2, RenderSize.Height / 2);

        }
    }
}
