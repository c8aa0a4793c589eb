/*
 * Shows the width and height a selection will be resized to and keeps the two in proportion while
 * the user edits them. Get_Aktive_Size loads the starting size into AktiveSize and the text boxes.
 * Each TextChanged handler parses its box, rescales the other box while the user types in it, and
 * reruns Check_Eingabe to enable or dim the OK and original-size buttons. The boxes are focusable
 * only while the mouse is over the bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Sniptool
{
    /// <summary>
    /// Interaction logic for Image_Size_Bar.xaml
    /// </summary>
    public partial class Image_Size_Bar : UserControl
    {
        public double New_Width { get; private set; }
        public double New_Height { get; private set; }
        public Size Original_Size { get; private set; }
        /// <summary>
        /// Size the proportions are computed from; set only by Get_Aktive_Size.
        /// </summary>
        private Size AktiveSize;
        private bool Zurücksetzen;
        public Image_Size_Bar()
        {
            InitializeComponent();
            txt_Width.TextChanged += txt_Width_TextChanged;
            txt_Height.TextChanged += txt_Height_TextChanged;
            MouseMove += (a, b) => 
            {
                txt_Width.Focusable = true;
                txt_Height.Focusable = true;
            };
            MouseLeave += (a, b) => 
            {
                txt_Width.Focusable = false;
                txt_Height.Focusable = false;
            };
        }

        private void txt_Width_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Non-numeric or empty text throws here and lands in the catch, which writes "0";
                // that assignment fires this handler again, and zero then disables the OK button.
                New_Width = System.Convert.ToDouble(txt_Width.Text);
                if (Zurücksetzen == true)
                    return;
                // Only the focused box drives the other, so setting txt_Height from code raises
                // its handler without writing back here. Example: with AktiveSize 800×600, typing
                // 400 gives scale 0.5 and height "300".
                if (txt_Width.IsKeyboardFocused == true)
                {
                    double h = Get_Scale_Height();
                    // The "#" format drops decimals, and a zero result formats as empty text,
                    // which the height handler then turns into "0".
                    string height = h.ToString("#");
                    txt_Height.Text = height;
                }
                    
                Check_Eingabe();
            }
            catch (Exception)
            {
                txt_Width.Text = "0";
                txt_Width.SelectAll();
            }
        }
        private void txt_Height_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                New_Height = System.Convert.ToDouble(txt_Height.Text);
                if (Zurücksetzen == true)
                    return;

                if (txt_Height.IsKeyboardFocused == true)
                {
                    double w = Get_Scale_Width();
                    string width = w.ToString("#");
                    txt_Width.Text = width;
                }
                    
                Check_Eingabe();

            }
            catch (Exception)
            {
                txt_Height.Text = "0";
                txt_Height.SelectAll();
            }
        }

        public void Get_Aktive_Size(double w, double h, Size original)
        {
            //Größe der Originalen Auswahl.Jenachdem wie die aktuellen DPI sind
            Original_Size = original;

            // The incoming size is multiplied by Win32_Helper.DPI_Up_Scale and rounded to five
            // decimals before display.
            double _w = Math.Round(w * Win32_Helper.DPI_Up_Scale, 5);
            double _h = Math.Round(h * Win32_Helper.DPI_Up_Scale, 5);

            Size generatedSize = new System.Windows.Size(_w, _h);
            AktiveSize = generatedSize;

            // These assignments fire the TextChanged handlers, which set New_Width and New_Height.
            txt_Width.Text = AktiveSize.Width.ToString("#");
            txt_Height.Text = AktiveSize.Height.ToString("#");

            txt_Width.Focusable = true;
            txt_Height.Focusable = true;
        }

        private double Get_Scale_Height()
        {
            double scale = New_Width / AktiveSize.Width;
            return AktiveSize.Height * scale;
        }
        private double Get_Scale_Width()
        {
            double scale = New_Height / AktiveSize.Height;
            return AktiveSize.Width * scale;
        }
        public Size Get_NEW_Size()
        {
            txt_Width.Focusable = false;
            txt_Height.Focusable = false;

            // Each product reduces to New_Width and New_Height, so the typed values are returned.
            double w = AktiveSize.Width * (New_Width / AktiveSize.Width);
            double h = AktiveSize.Height * (New_Height / AktiveSize.Height);
            return new Size(w, h);
        }

        private void Check_Eingabe()
        {
            // Zero or less, or anything above 2000, in either box disables the OK button and dims
            // it to 0.3 opacity.
            if(New_Width <= 0 || New_Width > 2000 || New_Height <= 0 || New_Height > 2000)
            {
                BTN_RESIZE_OK.IsEnabled = false;
                BTN_RESIZE_OK.Opacity = 0.3;
            }
                
            else
            {
                BTN_RESIZE_OK.IsEnabled = true;
                BTN_RESIZE_OK.Opacity = 1;
            }
                

            // The original-size button is offered only while the typed size differs from
            // Original_Size.
            if(New_Width != Original_Size.Width || New_Height != Original_Size.Height)
            {
                BTN_ORIGINAL_SIZE.Opacity = 1;
                BTN_ORIGINAL_SIZE.IsEnabled = true;
            }
            else
            {
                BTN_ORIGINAL_SIZE.Opacity = 0.3;
                BTN_ORIGINAL_SIZE.IsEnabled = false;
            }

        }
    }
}
