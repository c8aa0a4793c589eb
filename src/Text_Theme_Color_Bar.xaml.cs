/*
 * Shows a strip of text theme swatches in STP_Colors. Hovering a swatch outlines its background
 * rectangle in black and leaving restores the white outline. Clicking copies the swatch's
 * foreground and background brushes into Color and Background_Color and raises ChangeCompleted
 * with a null sender and null args, so listeners read the brushes from this bar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Sniptool
{
    public partial class Text_Theme_Color_Bar : UserControl
    {
        public Brush Color { get; set; }
        public Brush Background_Color { get; set; }
        public event System.EventHandler ChangeCompleted;
        protected virtual void OnChangeCompleted(System.EventArgs e)
        {
            if (ChangeCompleted != null)
                ChangeCompleted(this, e);
        }

        /// <summary>
        /// Outline brush restored on mouse leave; set to white in the constructor.
        /// </summary>
        private Brush OnMouseMove_Color;
        public Text_Theme_Color_Bar()
        {
            InitializeComponent();
            OnMouseMove_Color = Brushes.White;

            STP_Colors.SnapsToDevicePixels = false;
            STP_Colors.UseLayoutRounding = true;
            RenderOptions.SetEdgeMode(STP_Colors, EdgeMode.Aliased);
            // When DPI_Up_Scale is not 1 the swatch panel is shrunk to 96 percent through its
            // layout transform, so the surrounding layout also gets the smaller size.
            if (Win32_Helper.DPI_Up_Scale != 1)
            {
                STP_Colors.LayoutTransform = new ScaleTransform(0.96, 0.96);
            }
        }

        /// <summary>
        /// The handlers expect sender to be a Text_Theme_Select. Any other sender gives a null theme
        /// and throws.
        /// </summary>
        private void Theme_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var theme = sender as Text_Theme_Select;
            Color = theme.ForeGroundColor;
            Background_Color = theme.BackGroundColor;

            if (ChangeCompleted != null)
                ChangeCompleted(null, null);
        }

        private void Theme_MouseMove(object sender, MouseEventArgs e)
        {
            var theme = sender as Text_Theme_Select;

            theme.rect_BackGroundColor.Stroke = Brushes.Black;
            theme.rect_BackGroundColor.StrokeThickness = 1.0;
        }

        private void Theme_MouseLeave(object sender, MouseEventArgs e)
        {
            var theme = sender as Text_Theme_Select;
            theme.rect_BackGroundColor.Stroke = OnMouseMove_Color;
            theme.rect_BackGroundColor.StrokeThickness = 1.0;
        }
    }
}
