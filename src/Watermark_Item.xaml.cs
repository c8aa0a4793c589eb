/*
 * A single watermark element: text, an optional icon and a background shape, placed by its
 * alignments inside its parent. Every Set_ method applies one value to the controls and writes the
 * same value into Einstellungen.Save_Watermark, so the stored settings follow the last value set.
 * Load replays a saved object through the same setters. The constructor sets defaults the same
 * way, so constructing an item also writes those defaults to the settings.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Sniptool
{
    /// <summary>
    /// Interaktionslogik für Watermark_Item.xaml
    /// </summary>
    public partial class Watermark_Item : UserControl
    {
        /// <summary>
        /// Where the item sits in its parent; Set_Position maps each value to a vertical and a
        /// horizontal alignment.
        /// </summary>
        public enum Position 
        {
            Top_Left,
            Top_Center,
            Top_Right,
            Bottom_Left,
            Bottom_Center,
            Bottom_Right,
            Center
        }
        /// <summary>
        /// Nearest-neighbour scaling and aliased edges turn off smoothing when the item is
        /// rendered.
        /// </summary>
        public Watermark_Item()
        {
            InitializeComponent();
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            Set_Font_Family("Arial");
            Set_Font_Color(Brushes.Black.ToString());
            Set_Background_Color(Brushes.White.ToString());
            Set_Border_Color(Brushes.Black.ToString());
            Set_Border_Size(0);
            Set_Border_Radius(0);
            Set_Margin(0);
            Set_Opacity(0.35);
            Set_Size(34);
            Set_Text("www.company.example");
            Set_Image(null);
            Set_Position(Position.Bottom_Right);
        }

        /// <summary>
        /// A null object leaves the current values. Otherwise each saved field goes through its
        /// setter, so it is also written back to the settings.
        /// </summary>
        public void Load(Watermark_SaveLoad _load)
        {
            if (_load == null) return;
            Set_Font_Family(_load.Font_Family);
            Set_Font_Color(_load.Font_Color);
            Set_Background_Color(_load.Background_Color);
            Set_Border_Color(_load.Border_Color);
            Set_Border_Size(_load.Border_Size);
            Set_Border_Radius(_load.Border_Radius);
            Set_Margin(_load.Margin); 
            Set_Opacity(_load.Opacity);
            Set_Size(_load.Size);
            Set_Text(_load.Text);
            Set_Image(_load.Image_Source);
            Set_Position(_load.Position);
        }
        public void Set_Font_Family(string _fontfamily)
        {
            Text_Control.FontFamily = new FontFamily(_fontfamily);
            Einstellungen.Save_Watermark.Font_Family = _fontfamily;
        }
        /// <summary>
        /// Colours are strings parsed by ColorConverter, such as names or "#AARRGGBB" values;
        /// Brushes.Black.ToString() gives "#FF000000". An unparsable string throws before anything
        /// is stored.
        /// </summary>
        public void Set_Font_Color(string _fontcolor)
        {
            Text_Control.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_fontcolor));
            Einstellungen.Save_Watermark.Font_Color = _fontcolor;
        }
        public void Set_Background_Color(string _bg_color)
        {
            Background_Control.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_bg_color));
            Einstellungen.Save_Watermark.Background_Color = _bg_color;
        }
        public void Set_Border_Color(string _border_color)
        {
            Background_Control.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_border_color));
            Einstellungen.Save_Watermark.Border_Color = _border_color;
        }
        /// <summary>
        /// The drawn thickness is scaled by DPI_Down_Scale while the unscaled value is stored: 4 at
        /// a scale of 0.5 draws 2.
        /// </summary>
        public void Set_Border_Size(int _border_size)
        {
            double size = _border_size * Win32_Helper.DPI_Down_Scale;
            Background_Control.StrokeThickness = size;
            Einstellungen.Save_Watermark.Border_Size = _border_size;
        }
        public void Set_Border_Radius(int _border_radius)
        {
            Background_Control.RadiusX = _border_radius;
            Background_Control.RadiusY = _border_radius;
            Einstellungen.Save_Watermark.Border_Radius = _border_radius;
        }
        /// <summary>
        /// The item is inset by the margin while the background reaches out by the same amount.
        /// With 5, the item's box sits 5 inside and the shape extends 5 beyond it on each side.
        /// </summary>
        public void Set_Margin(int _margin)
        {
            Margin = new Thickness(_margin);
            Background_Control.Margin = new Thickness(-_margin);
            Einstellungen.Save_Watermark.Margin = _margin;
        }
        /// <summary>
        /// The raw bytes are stored, not the decoded image. Decoding sets only the width to 150
        /// pixels, so the height keeps the image's proportions; OnLoad lets the stream go after
        /// EndInit.
        /// </summary>
        public void Set_Image(Byte[] _img)
        {
            if (_img == null)
            {
                Icon_Control.Source = null; 
            }
            else
            {
                Icon_Control.Width = double.NaN;
                MemoryStream ms = new MemoryStream(_img);
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = ms;
                bitmapImage.DecodePixelWidth = 150;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                Icon_Control.Source = bitmapImage;
            }

            Einstellungen.Save_Watermark.Image_Source = _img;
        }

        public void Set_Opacity(double _opacity)
        {
            Opacity = _opacity;
            Einstellungen.Save_Watermark.Opacity = _opacity;
        }
        /// <summary>
        /// An empty string collapses the label to zero width and leaves its old content. Null is
        /// not equal to String.Empty, so it sets empty content at automatic width.
        /// </summary>
        public void Set_Text(string _text)
        {

            if (_text == String.Empty)
            {
                Text_Control.Width = 0;
            }
            else
            {
                Text_Control.Width = double.NaN;
                Text_Control.Content = _text;
            }
            Einstellungen.Save_Watermark.Text = _text;
        }
        /// <summary>
        /// The font size is half the height by integer division: 34 gives 17, and 35 also gives 17.
        /// </summary>
        public void Set_Size(int _size)
        {
            Height = _size;
            Text_Control.Height = _size;
            Text_Control.FontSize = _size / 2;
            Einstellungen.Save_Watermark.Size = _size;
        }

        /// <summary>
        /// Each known value sets both alignments; any other value changes no alignment but is still
        /// stored.
        /// </summary>
        public void Set_Position(Position _position)
        {
            if (_position == Position.Top_Left)
            {
                VerticalAlignment = VerticalAlignment.Top;
                HorizontalAlignment = HorizontalAlignment.Left;
            }
            if (_position == Position.Top_Center)
            {
                VerticalAlignment = VerticalAlignment.Top;
                HorizontalAlignment = HorizontalAlignment.Center;
            }
            if (_position == Position.Top_Right)
            {
                VerticalAlignment = VerticalAlignment.Top;
                HorizontalAlignment = HorizontalAlignment.Right;
            }
            if (_position == Position.Bottom_Left)
            {
                VerticalAlignment = VerticalAlignment.Bottom;
                HorizontalAlignment = HorizontalAlignment.Left;
            }
            if (_position == Position.Bottom_Center)
            {
                VerticalAlignment = VerticalAlignment.Bottom;
                HorizontalAlignment = HorizontalAlignment.Center;
            }
            if (_position == Position.Bottom_Right)
            {
                VerticalAlignment = VerticalAlignment.Bottom;
                HorizontalAlignment = HorizontalAlignment.Right;
            }
            if (_position == Position.Center)
            {
                VerticalAlignment = VerticalAlignment.Center;
                HorizontalAlignment = HorizontalAlignment.Center;
            }
            Einstellungen.Save_Watermark.Position = _position;
        }

    }
}
