/*
 * Loads a vector icon from a relative resource and paints its shapes either in the foreground
 * colour or, while active, in AktivateColor. Bar_Host holds at most one pop-up bar at a time. A
 * click outside that bar opens the pop-up when a bar is present and then raises ChangeCompleted.
 * Color and DrawSize are read from the attached Color_Bar and fall back to null and 0 when there
 * is none.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Sniptool
{
    /// <summary>
    /// The icon button of every toolbar. It shows one vector icon in the foreground colour and can
    /// host one pop-up bar (colour, filter, opacity or size), shown when the button is clicked.
    /// </summary>
    public partial class Button_GR : UserControl
    {
        /// <summary>
        /// Icons are white until Set_BackGround supplies another foreground.
        /// </summary>
        private Brush foreground_color = Brushes.White;
        private bool is_aktive;
        private string icon_xaml;
        private Color_Bar color_Bar;

        public Filter_Bar filter_Bar { get; private set; }
        public Opacity_Bar opacity_Bar { get; private set; }
        public Image_Size_Bar resize_Bar { get; private set; }

        /// <summary>
        /// Raised when the hosted Color_Bar raises its own, and when the button itself is clicked.
        /// </summary>
        public event EventHandler ChangeCompleted;

        public Button_GR()
        {
            InitializeComponent();
            // Read once here; a later change takes effect at the next Color_Icon call, for example
            // when Is_Aktive is assigned.
            AktivateColor = Einstellungen.ButtonActiveForegroundColor;
            MouseDown += Button_GR_MouseDown;
        }

        public Brush AktivateColor { get; set; }

        public bool Is_Aktive
        {
            get => is_aktive;
            set
            {
                is_aktive = value;
                // Repaints on every assignment, even when the value does not change.
                Color_Icon(Icon_Box.Child);
            }
        }

        /// <summary>
        /// The relative resource path of the icon, e.g. "Xaml/icon_close.xaml".
        /// </summary>
        public string Icon_Xaml
        {
            get => icon_xaml;
            set
            {
                icon_xaml = value;
                // Because the icon is cleared first, a null or empty value simply leaves the
                // button without an icon.
                Icon_Box.Child = null;
                if (!string.IsNullOrEmpty(value))
                {
                    using (var stream = Application.GetResourceStream(new Uri(value, UriKind.Relative)).Stream)
                    {
                        // The loaded root must be a UIElement, or the cast throws.
                        Icon_Box.Child = (UIElement)XamlReader.Load(stream);
                    }
                    Color_Icon(Icon_Box.Child);
                }
            }
        }

        /// <summary>
        /// These read the colour bar's current values, not the ones passed to Add_Color_Bar.
        /// </summary>
        public Brush Color => color_Bar?.Color;

        public int DrawSize => color_Bar == null ? 0 : color_Bar.DrawSize;

        public void Set_BackGround(Brush bg, Brush fg)
        {
            Background = bg;
            foreground_color = fg;
            Color_Icon(Icon_Box.Child);
        }

        private void Color_Icon(object element)
        {
            // Only Shape fills are set, and recursion descends only through Panel children, so
            // shapes inside other containers keep their own colour.
            if (element is Shape shape)
            {
                shape.Fill = is_aktive ? AktivateColor : foreground_color;
            }
            else if (element is Panel panel)
            {
                foreach (UIElement child in panel.Children)
                {
                    Color_Icon(child);
                }
            }
        }

        public void Add_Color_Bar(Color_Bar bar, int min, int max, int size, Brush color)
        {
            color_Bar = bar;
            // Minimum and Maximum are set before Value, because a slider clamps Value to its
            // current range and would otherwise cut off a size above the old maximum.
            bar.Slider_Size.Minimum = min;
            bar.Slider_Size.Maximum = max;
            bar.Slider_Size.Value = size;
            // Color_Bar itself updates DrawSize only when the slider is released.
            bar.DrawSize = size;
            bar.Color = color;
            bar.Preview_Line.Stroke = color;
            bar.Preview_Ellipse.Fill = color;
            bar.ChangeCompleted += (a, b) => ChangeCompleted?.Invoke(this, EventArgs.Empty);
            // Each Add_* call replaces the hosted bar, but the field set by an earlier call keeps
            // its reference.
            Bar_Host.Child = bar;
        }

        /// <summary>
        /// Valid only after Add_Color_Bar; with no colour bar, color_Bar is null.
        /// </summary>
        public void Show_PreviewAndSlider(bool show)
        {
            Visibility v = show ? Visibility.Visible : Visibility.Collapsed;
            color_Bar.Preview_Line.Visibility = v;
            color_Bar.Slider_Size.Visibility = v;
        }

        public void Show_Ellipse_Preview(bool show)
        {
            // Hidden keeps the layout space, so swapping line and ellipse does not shift the bar,
            // unlike the Collapsed state above.
            color_Bar.Preview_Ellipse.Visibility = show ? Visibility.Visible : Visibility.Hidden;
            color_Bar.Preview_Line.Visibility = show ? Visibility.Hidden : Visibility.Visible;
        }

        public void Add_Filter_Bar(Filter_Bar bar)
        {
            filter_Bar = bar;
            Bar_Host.Child = bar;
        }

        public void Add_Opacity_Bar(Opacity_Bar bar)
        {
            opacity_Bar = bar;
            Bar_Host.Child = bar;
        }

        public void Add_Resize_Bar(Image_Size_Bar bar)
        {
            resize_Bar = bar;
            Bar_Host.Child = bar;
        }

        private void Button_GR_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks inside the pop-up bar bubble up to the button too; they belong to the bar.
            if (Bar_Host.IsMouseOver)
            {
                return;
            }
            if (Bar_Host.Child != null)
            {
                // A button without a bar only raises ChangeCompleted.
                Bar_Popup.IsOpen = true;
            }
            ChangeCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
