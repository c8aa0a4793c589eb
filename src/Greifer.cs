using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Sniptool
{
    /// <summary>
    /// A corner grip of the move control: a small white square that resizes the image when dragged.
    /// </summary>
    public class Greifer : UserControl
    {
        public Greifer()
        {
            Width = 10;
            Height = 10;
            Background = Brushes.White;
            BorderBrush = Brushes.Black;
            BorderThickness = new System.Windows.Thickness(1);
            Cursor = Cursors.SizeAll;
        }
    }
}
