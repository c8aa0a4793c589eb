using System.Windows.Controls;
using System.Windows.Media;

namespace Sniptool
{
    /// <summary>
    /// One swatch of the text colour bar: a text colour on a background colour.
    /// </summary>
    public partial class Text_Theme_Select : UserControl
    {
        public Text_Theme_Select()
        {
            InitializeComponent();
        }

        public Brush ForeGroundColor
        {
            get => txt_ForeGroundColor.Foreground;
            set => txt_ForeGroundColor.Foreground = value;
        }

        public Brush BackGroundColor
        {
            get => rect_BackGroundColor.Fill;
            set => rect_BackGroundColor.Fill = value;
        }
    }
}
