/*
 * Options window for the screenshot watermark, with a live preview. Each control's handler passes
 * its value to Aktive_Item, the item inside the preview control, so every change shows at once.
 * The constructor fixes the window size, fills the font and position lists and wires the handlers.
 * It then calls Load with the stored settings, so setting the controls there also reaches the
 * preview through those handlers. Closing the window saves Einstellungen.Save_Watermark and calls
 * Einstellungen.Load_Stamp. Watermark_SaveLoad holds the settings with defaults and writes and
 * reads them as XML in the Settings folder, returning itself when reading fails.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Windows.Ink;
using System.Xml;
using System.Xml.Serialization;

namespace Sniptool
{
    public partial class Watermark_Options : Window
    {
        /// <summary>
        /// Every setter call on this item redraws the preview; it must be assigned before any
        /// handler can fire.
        /// </summary>
        Watermark_Item Aktive_Item;
        /// <summary>
        /// Starts at Center and is overwritten only when the selected list entry matches one of the
        /// position names.
        /// </summary>
        Watermark_Item.Position Aktive_Position = Watermark_Item.Position.Center;

        public Watermark_Options()
        {
            InitializeComponent();
            // Equal minimum and maximum sizes make the window keep its designed size.
            MinWidth = this.Width;
            MaxWidth = this.Width;

            MinHeight = this.Height;
            MaxHeight = this.Height;

            BG_Grid.Background = Einstellungen.Theme_BackgroundColor;
            Foreground = Einstellungen.TextForeGroundColor;

            SnapsToDevicePixels = true;
            UseLayoutRounding = true;

            BG_Preview.Background = Einstellungen.BG_kariert;

            Aktive_Item = Prev_Watermark.Item_Control;

            // Load available Font's
            System.Drawing.Text.InstalledFontCollection InstalledFonts = new System.Drawing.Text.InstalledFontCollection();
            // Each installed family becomes an entry drawn in its own font; Content holds the
            // plain name that Load compares with the saved Font_Family.
            foreach (System.Drawing.FontFamily item in InstalledFonts.Families)
            {
                ListBoxItem font_item = new ListBoxItem();
                font_item.Content = item.Name;
                font_item.FontFamily = new FontFamily(item.Name);
                box_Fonts.Items.Add(font_item);
            }
            box_Fonts.SelectionChanged += Box_Fonts_SelectionChanged;

            // Position-Items
            box_Orientation.Items.Add("Top_Left");
            // These strings must equal the Watermark_Item.Position names, because Load selects by
            // Position.ToString() and the handler compares the same strings.
            box_Orientation.Items.Add("Top_Center");
            box_Orientation.Items.Add("Top_Right");
            box_Orientation.Items.Add("Bottom_Left");
            box_Orientation.Items.Add("Bottom_Center");
            box_Orientation.Items.Add("Bottom_Right");
            box_Orientation.Items.Add("Center");
            box_Orientation.SelectionChanged += Box_Orientation_SelectionChanged;

            // Watermark
            txt_Text.TextChanged += Txt_Text_TextChanged;
            btn_Add_Image.Click += Btn_Add_Image_Click;
            btn_Remove_Image.Click += Btn_Remove_Image_Click;
            slider_Size.ValueChanged += Slider_Size_ValueChanged;
            slider_Opacity.ValueChanged += Slider_Opacity_ValueChanged;
            slider_Margin.ValueChanged += Slider_Margin_ValueChanged;
            btn_Font_Color.MouseDown += Btn_Font_Color_MouseDown;
            btn_Background_Color.MouseDown += Btn_Background_Color_MouseDown;
            btn_Remove_Background_Color.MouseDown += Btn_Remove_Background_Color_MouseDown;
            btn_Border_Color.MouseDown += Btn_Border_Color_MouseDown;
            btn_Remove_Border_Color.MouseDown += Btn_Remove_Border_Color_MouseDown;
            slider_Border_Thickness.ValueChanged += Slider_Border_Thickness_ValueChanged;
            slider_Border_Radius.ValueChanged += Slider_Border_Radius_ValueChanged;

            Closed += Watermark_Options_Closed;

            // Load Settings
            Load(Einstellungen.Save_Watermark.Load());
        }

        private void Slider_Border_Radius_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates, so a slider value of 3.7 sends 3.
            Aktive_Item.Set_Border_Radius((int)slider_Border_Radius.Value);
        }

        private void Slider_Border_Thickness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Aktive_Item.Set_Border_Size((int)slider_Border_Thickness.Value);
        }

        private void Btn_Remove_Border_Color_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Removing passes the transparent brush's string form, the same kind of colour string
            // the dialogs pass, so Load can parse it back later.
            Aktive_Item.Set_Border_Color(Brushes.Transparent.ToString());
        }

        private void Btn_Border_Color_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog _dlg = new System.Windows.Forms.ColorDialog();
            _dlg.ShowDialog();

            // FromRgb gives an opaque colour, and its brush's ToString yields "#AARRGGBB"; for
            // example R=255, G=0, B=0 becomes "#FFFF0000", which ColorConverter reads back in
            // Load.
            Brush color = new SolidColorBrush(Color.FromRgb(_dlg.Color.R, _dlg.Color.G, _dlg.Color.B));
            btn_Border_Color.Fill = color;

            Aktive_Item.Set_Border_Color(color.ToString());

            _dlg = null;
        }

        private void Btn_Remove_Background_Color_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Aktive_Item.Set_Background_Color(Brushes.Transparent.ToString());
        }

        private void Btn_Background_Color_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog _dlg = new System.Windows.Forms.ColorDialog();
            // Cancel keeps the current colour.
            if (_dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            Brush color = new SolidColorBrush(Color.FromRgb(_dlg.Color.R, _dlg.Color.G, _dlg.Color.B));
            btn_Background_Color.Fill = color;

            Aktive_Item.Set_Background_Color(color.ToString());
            _dlg = null;
        }

        private void Btn_Font_Color_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog _dlg = new System.Windows.Forms.ColorDialog();
            // Cancel keeps the current colour.
            if (_dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            Brush color = new SolidColorBrush(Color.FromRgb(_dlg.Color.R, _dlg.Color.G, _dlg.Color.B));
            btn_Font_Color.Fill = color;

            Aktive_Item.Set_Font_Color(color.ToString());
            _dlg = null;
        }

        private void Box_Fonts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem Item = box_Fonts.SelectedItem as ListBoxItem;

            // The family was built from the installed font name, so ToString returns that name for
            // the preview.
            Aktive_Item.Set_Font_Family(Item.FontFamily.ToString());
        }

        private void Slider_Opacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The item takes a fraction while the slider shows percent: a slider value of 75 sends
            // 0.75, and Load multiplies by 100 to go back.
            Aktive_Item.Set_Opacity(slider_Opacity.Value / 100);
        }
        private void Slider_Margin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Aktive_Item.Set_Margin((int)slider_Margin.Value);
        }
        private void Slider_Size_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Aktive_Item.Set_Size((int)slider_Size.Value);
        }

        /// <summary>
        /// With null nothing changes and the controls keep their start values. Colour strings may
        /// be names such as "Black" or "#AARRGGBB" strings, as ColorConverter accepts both. If no
        /// font entry matches the saved name, the font selection stays as it was.
        /// </summary>
        private void Load(Watermark_SaveLoad _load)
        {
            if (_load != null)
            {
                // Font-Familie
                foreach (ListBoxItem item in box_Fonts.Items)
                {
                    if (item.Content.ToString() == _load.Font_Family)
                    {
                        box_Fonts.SelectedItem = item;
                    }
                }

                // Font Colore
                btn_Font_Color.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_load.Font_Color));
                Aktive_Item.Set_Font_Color(_load.Font_Color);

                // Back Color
                btn_Background_Color.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_load.Background_Color));
                Aktive_Item.Set_Background_Color(_load.Background_Color);

                // Sizes

                slider_Size.Value = _load.Size;
                // Opacity is saved as a fraction, so a saved 1 puts the slider at 100.
                slider_Opacity.Value = _load.Opacity * 100;
                slider_Margin.Value = _load.Margin;
                // A saved value equal to a slider's start value raises no change event.
                Aktive_Item.Set_Size(_load.Size);
                Aktive_Item.Set_Opacity(_load.Opacity);


                // Border
                slider_Border_Thickness.Value = _load.Border_Size;
                // Thickness and radius reach the preview only through the slider change events.
                slider_Border_Radius.Value = _load.Border_Radius;

                btn_Border_Color.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_load.Border_Color));
                Aktive_Item.Set_Border_Color(_load.Border_Color);

                this.txt_Text.Text = _load.Text;
                // Set_Text is called directly as well, because text equal to the current box text
                // raises no TextChanged.
                Aktive_Item.Set_Text(_load.Text);
                // The saved image bytes go straight to the preview; lbl_Path is not touched here.
                Aktive_Item.Set_Image(_load.Image_Source);
                // Position.ToString() gives the enum name, for example "Bottom_Left", which equals
                // one of the string entries added in the constructor and so selects it.
                this.box_Orientation.SelectedItem = _load.Position.ToString();
            }
        }

        private void Watermark_Options_Closed(object sender, EventArgs e)
        {
            // No separate save button is wired, so closing the window is what saves the settings.
            Einstellungen.Save_Watermark.Save();
            Einstellungen.Load_Stamp();
        }

        private void Box_Orientation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The branches are independent checks; an unknown string leaves the earlier position,
            // but Set_Position is still called with it.
            string _Item = box_Orientation.SelectedItem.ToString();
            if (_Item == "Top_Left")
            {
                Aktive_Position = Watermark_Item.Position.Top_Left;
            }
            if (_Item == "Top_Center")
            {
                Aktive_Position = Watermark_Item.Position.Top_Center;
            }
            if (_Item == "Top_Right")
            {
                Aktive_Position = Watermark_Item.Position.Top_Right;
            }
            if (_Item == "Bottom_Left")
            {
                Aktive_Position = Watermark_Item.Position.Bottom_Left;
            }
            if (_Item == "Bottom_Center")
            {
                Aktive_Position = Watermark_Item.Position.Bottom_Center;
            }
            if (_Item == "Bottom_Right")
            {
                Aktive_Position = Watermark_Item.Position.Bottom_Right;
            }
            if (_Item == "Center")
            {
                Aktive_Position = Watermark_Item.Position.Center;
            }

            Aktive_Item.Set_Position(Aktive_Position);
        }

        private void Btn_Add_Image_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog _dialog = new System.Windows.Forms.OpenFileDialog();
            // Cancelling changes nothing; a file that cannot be read is reported.
            _dialog.Filter = "Image files (*.*)|*.png; *.jpg; *.gif; *.bmp; *.tiff; ";
            // Cancelling the dialog returns before anything changes.
            if (_dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            string Path = _dialog.FileName;

            FileStream fs = null;
            try
            {
                fs = new FileStream(Path, FileMode.Open, FileAccess.Read);
                BitmapImage Logo_Image = new BitmapImage();
                Logo_Image.BeginInit();
                // OnLoad reads all pixels during EndInit, so the file stream can be closed right
                // after; Freeze makes the image read-only.
                Logo_Image.CacheOption = BitmapCacheOption.OnLoad;
                Logo_Image.StreamSource = fs;
                // With only the height set, WPF keeps the aspect ratio, so a 400x200 image decodes
                // to 200x100.
                Logo_Image.DecodePixelHeight = 100;
                Logo_Image.EndInit();
                Logo_Image.Freeze();

                fs.Close();
                fs.Dispose();

                lbl_Path.Content = System.IO.Path.GetFileName(Path);

                // The image is encoded again as PNG, so the stored bytes are always a PNG of the
                // 100-pixel-high version, whatever the source format.
                MemoryStream memStream = new MemoryStream();
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(Logo_Image));
                encoder.Save(memStream);

                if (Logo_Image != null)
                {
                    Aktive_Item.Set_Image(memStream.ToArray());
                }


                memStream.Close();
                memStream.Dispose();
                memStream = null;
                Logo_Image = null;
            }
            catch (Exception ex)
            {
                // Errors while opening, decoding or encoding are shown as a message box and the
                // preview keeps its image.
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Covers the case where decoding throws before the explicit close; disposing a
                // stream that is already closed does no harm.
                if (fs != null)
                    fs.Dispose();
            }
        }

        private void Btn_Remove_Image_Click(object sender, RoutedEventArgs e)
        {
            Aktive_Item.Set_Image(null);
            // Placeholder text for the image file name.
            lbl_Path.Content = "- - -";
        }

        private void Txt_Text_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Aktive_Item.Set_Text(txt_Text.Text);
        }
    }

    /// <summary>
    /// Settings record for the watermark, stored with XmlSerializer, which writes each public
    /// read/write property; the byte array is written as base64 text.
    /// </summary>
    [Serializable]
    public class Watermark_SaveLoad
    {
        public string Font_Family { get; set; }
        public string Font_Color { get; set; }
        public string Background_Color { get; set; }
        public string Border_Color { get; set; }
        public int Border_Size { get; set; }
        public int Border_Radius { get; set; }
        public int Size { get; set; }
        public double Opacity { get; set; }
        public int Margin { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// PNG bytes produced by Btn_Add_Image_Click, or null for no image.
        /// </summary>
        public byte[] Image_Source { get; set; }
        public Watermark_Item.Position Position { get; set; }
        /// <summary>
        /// XmlSerializer runs this constructor before it sets the values found in the file, so
        /// properties missing from the file keep these defaults; Border_Radius is not set and stays
        /// 0.
        /// </summary>
        public Watermark_SaveLoad()
        {
            Font_Family = "Arial";
            Font_Color = "Black";
            Background_Color = "Transparent";
            Border_Color = "Gray";
            Border_Size = 1;

            Size = 20;
            Opacity = 1;
            Margin = 5;

            Text = "www.vendor.example";
            Image_Source = null;
            Position = Watermark_Item.Position.Bottom_Left;
        }

        public void Save()
        {
            // FileMode.Create makes or overwrites the file. Nothing is caught, so a missing
            // Settings folder or a write error goes up to the caller, here the Closed handler.
            System.IO.FileStream FS = new System.IO.FileStream(Einstellungen.Sniptool_Folder + "/Settings/Watermark.dat", FileMode.Create);
            XmlSerializer XS = new XmlSerializer(typeof(Watermark_SaveLoad));
            XS.Serialize(FS, this);

            FS.Close();
            FS.Dispose();
            FS = null;
        }
        /// <summary>
        /// Returns a new instance read from the file and leaves this one unchanged; on any failure,
        /// such as a missing file or invalid XML, it returns this with its current values.
        /// </summary>
        public Watermark_SaveLoad Load()
        {
            try
            {
                using (System.IO.FileStream FSLOAD = new System.IO.FileStream(Einstellungen.Sniptool_Folder + "/Settings/Watermark.dat", FileMode.Open))
                {
                    XmlReaderSettings Reader_Settings = new XmlReaderSettings();
                    // With DTDs prohibited and no resolver, a DOCTYPE in the file makes reading
                    // throw, which ends in the catch and returns this.
                    Reader_Settings.DtdProcessing = DtdProcessing.Prohibit;
                    Reader_Settings.XmlResolver = null;

                    using (XmlReader Reader = XmlReader.Create(FSLOAD, Reader_Settings))
                    {
                        XmlSerializer XS = new XmlSerializer(typeof(Watermark_SaveLoad));
                        return (Watermark_SaveLoad)XS.Deserialize(Reader);
                    }
                }
            }
            catch (Exception)
            {
                return this;
            }
        }
    }
}
