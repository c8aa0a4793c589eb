/*
 * A user control whose rectangles dim to 0.8 opacity while the mouse moves over them and go back
 * to full opacity when it leaves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Sniptool
{
    /// <summary>
    /// Interaction logic for Filter_Bar.xaml
    /// </summary>
    public partial class Filter_Bar : UserControl
    {
        public Filter_Bar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Works only when the sender is a Rectangle, since the cast yields null otherwise.
        /// </summary>
        private void FILTER_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as System.Windows.Shapes.Rectangle).Opacity = 0.8;
        }

        /// <summary>
        /// Undoes the dimming set by the move handler.
        /// </summary>
        private void FILTER_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as System.Windows.Shapes.Rectangle).Opacity = 1;
        }
    }
}
