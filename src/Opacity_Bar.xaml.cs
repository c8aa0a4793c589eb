/*
 * Wraps an opacity slider, exposing its current value through Transparent and letting callers move
 * the slider with Set_Opacity.
 */
using System.Windows.Controls;
using System.Windows;

namespace Sniptool
{
    /// <summary>
    /// Interaction logic for Opacity_Bar.xaml
    /// </summary>
    public partial class Opacity_Bar : UserControl
    {
        /// <summary>
        /// Holds the slider value copied by the change handler; assigning it does not move the
        /// slider.
        /// </summary>
        public double Transparent { get; set; }
        public Opacity_Bar()
        {
            this.InitializeComponent();
        }

        private void Slider_Opacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Transparent = Slider_Opacity.Value;
        }

        internal void Set_Opacity(double opacity)
        {
            // WPF coerces this into the slider's Minimum–Maximum range.
            Slider_Opacity.Value = opacity;
        }
    }
}
