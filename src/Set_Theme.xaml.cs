/*
 * A theme preview control that holds a background, foreground and active brush plus a border
 * opacity, and paints them onto a preview button, grid and border. Each setter except the one for
 * the text foreground stores its value and then repaints through Update_Button. The constructor
 * assigns the fields directly, so no repaint happens until a property is set.
 */
using System.IO.Compression;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Sniptool
{
    public partial class Set_Theme : UserControl
    {
        private Brush _background_Color;

        public Brush Background_Color
        {
            get => _background_Color;
            set
            {
                _background_Color = value;
                Update_Button();
            }
        }

        private Brush _foreground_Color;

        public Brush Foreground_Color
        {
            get => _foreground_Color;
            set
            {
                _foreground_Color = value;
                Update_Button();
            }
        }

        private Brush _aktive_Color;

        public Brush Aktive_Color
        {
            get => _aktive_Color;
            set
            {
                _aktive_Color = value;
                Update_Button();
            }
        }

        private double _transparent_Color;

        public double Transparent_Color
        {
            get => _transparent_Color;
            set
            {
                _transparent_Color = value;
                Update_Button();
            }
        }

        /// <summary>
        /// Only stored: assigning it does not call Update_Button, so the preview is not redrawn
        /// when it changes.
        /// </summary>
        private Brush _textForeGroundColor;

        public Brush TextForeGroundColor
        {
            get => _textForeGroundColor;
            set
            {
                _textForeGroundColor = value;
            }
        }



        public Set_Theme()
        {
            InitializeComponent();

            // Fields are written directly rather than through the setters, so Update_Button does
            // not run while the control is being constructed.
            _background_Color = Brushes.White;
            _foreground_Color = Brushes.White;
            _aktive_Color = Brushes.White;
            _textForeGroundColor = Brushes.White;
            _transparent_Color = 1;
        }


        /// <summary>
        /// Pushes the current field values onto the named child controls. Transparent_Color becomes
        /// the border's Opacity, so 1 draws it fully and 0 hides it.
        /// </summary>
        public void Update_Button()
        {
            Button_GR.Set_BackGround(_background_Color, _foreground_Color);
            Button_GR.AktivateColor = _aktive_Color;
            BG_Grid.Background = _background_Color;

            Border_Gr.Stroke = _aktive_Color;
            Border_Gr.Opacity = _transparent_Color;        
        }

    }
}
