/*
 * A WPF color and stroke-size picker for drawing. A color comes from clicking a palette rectangle
 * or from the Windows Forms color dialog, and the size comes from a slider. Both are mirrored on a
 * preview line and ellipse. ChangeCompleted is raised after a swatch click, after a confirmed
 * dialog, or after the slider's mouse-up, so listeners should read Color and DrawSize then.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Sniptool
{
    public partial class Color_Bar : UserControl
    {
        #region "--------vars---------"

        /// <summary>
        /// Border brush restored to a swatch when the pointer leaves it, set to white in the
        /// constructor.
        /// </summary>
        Brush OnMouseMove_Color;

        public Brush Color { get; set; }
        public int DrawSize { get; set; }

        #endregion

        #region "--------events-------"

        public event EventHandler ChangeCompleted;

        //Create a Function Protected Of Virtual Type 
        //Then Create a Thing That We Can Trigger the Event In This Control
        protected virtual void OnChangeCompleted(EventArgs e)
        {
            if (ChangeCompleted != null)
                ChangeCompleted(this, e);
        }

        #endregion

        #region "----constructor----"

        public Color_Bar()
        {
            InitializeComponent();

            OnMouseMove_Color = Brushes.White;
            Preview_Ellipse.Visibility = System.Windows.Visibility.Hidden;

            // Aliased edges with layout rounding keep the thin swatch borders crisp instead of
            // blurred.
            STP_Colors.SnapsToDevicePixels = false;
            STP_Colors.UseLayoutRounding = true;
            RenderOptions.SetEdgeMode(STP_Colors, EdgeMode.Aliased);

            //Another way to Scale
            if (Win32_Helper.DPI_Up_Scale != 1)
            {
                // At any DPI scale other than 1, the palette is shrunk by 4% on both axes.
                STP_Colors.LayoutTransform = new ScaleTransform(0.96, 0.96);
            }
        }

        #endregion

        #region "-----Events----"

        //color_clicked
        private void Color_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rect = sender as Rectangle;
            // The swatch's own Fill brush becomes Color, so this handler expects to be attached
            // only to Rectangle swatches.
            this.Color = rect.Fill;

            this.Preview_Line.Stroke = this.Color;
            this.Preview_Ellipse.Fill = this.Color;

            //changed
            if (ChangeCompleted != null)
                ChangeCompleted(null, null);
        }

        //drawing_slider
        private void Slider_Size_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.Preview_Line.StrokeThickness = Slider_Size.Value;
            if (this.Preview_Ellipse.Visibility == Visibility.Visible)
            {
                // The ellipse is scaled about its centre by the slider value divided by 6, so a
                // value of 12 draws it twice its size; while hidden, only the line thickness
                // follows the slider.
                double size = this.Slider_Size.Value / 6;
                this.Preview_Ellipse.RenderTransform = new ScaleTransform(size, size, this.Preview_Ellipse.Width / 2, this.Preview_Ellipse.Height / 2);
            }
        }

        //color_mouse_enter
        private void Color_MouseMove(object sender, MouseEventArgs e)
        {
            (sender as Rectangle).Stroke = Brushes.Black;
            (sender as Rectangle).StrokeThickness = 1;
        }

        //color_mouse_leave
        private void Color_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Rectangle).Stroke = OnMouseMove_Color;
            (sender as Rectangle).StrokeThickness = 1;
        }

        // complete
        private void Slider_Size_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DrawSize is truncated from the slider value (7.8 becomes 7) and is committed only on
            // mouse-up, so value changes without a mouse release update the preview but not
            // DrawSize.
            this.DrawSize = (int)this.Slider_Size.Value;

            //changed
            if (ChangeCompleted != null)
                ChangeCompleted(null, null);
        }

        private void btn_ColorDialog_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            using(System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog())
            {
                // Lets the user define a custom color.
                cd.AllowFullOpen = true;
                cd.FullOpen = true;
                cd.SolidColorOnly = false;
                // Update the color if the user clicks OK
                if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The dialog's System.Drawing color is rebuilt as a WPF color, alpha included,
                    // and wrapped in a new brush.
                    this.Color = new SolidColorBrush(System.Windows.Media.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B));

                    this.Preview_Line.Stroke = this.Color;
                    this.Preview_Ellipse.Fill = this.Color;

                    //changed
                    if (ChangeCompleted != null)
                        ChangeCompleted(null, null);
                }
            }
        }
        #endregion

    }
}
