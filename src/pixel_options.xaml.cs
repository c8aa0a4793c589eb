using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Sniptool {
    /// <summary>
    /// Interaktionslogik für Pixel_Options.xaml
    /// </summary>
    public partial class Pixel_Options : UserControl {
        private int _scale;

        public int Scale {
            get {
                return _scale;
            }
            set {
                _scale = value;
                // Writing the truncated value back fires ValueChanged once more. For example, 3.7
                // becomes 3, the handler sets 3 again, and since nothing changes the loop stops.
                // The slider therefore only holds whole numbers.
                Slider_Scale.Value = _scale;

            }
        }

        public event EventHandler OptionChanged;

        // Create the OnOptionChanged method to raise the event
        protected virtual void OnOptionChanged(EventArgs e) {
            OptionChanged?.Invoke(this, e);
        }


        public Pixel_Options() {
            InitializeComponent();
            // Takes the slider's initial value as the starting scale.
            Scale = (int)Slider_Scale.Value;
        }

        public void Set_BackGround(Brush bg_color, Brush fg_color) {
             this.Background = bg_color;
        }

        private void Slider_Scale_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            Scale = (int)Slider_Scale.Value;
        }

        private void Slider_Scale_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
            // This fires only when the mouse is released, not on every ValueChanged, so listeners
            // get one change per drag. The event arguments are null.
            OptionChanged?.Invoke(this, null);  
        }

        private void Slider_Scale_KeyUp(object sender, KeyEventArgs e) {
            // The arrow keys change the value without the mouse, so the release of a key is one
            // change as well.
            OptionChanged?.Invoke(this, null);
        }
    }
}
