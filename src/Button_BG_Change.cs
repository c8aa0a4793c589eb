/*
 * Each click moves a 30x30 swatch, and an optionally attached canvas, to the next of five
 * background brushes; Counter records which preset is shown.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Sniptool
{
    /// <summary>
    /// Steps the editor canvas's background through a few presets with each click.
    /// </summary>
    public class Button_BG_Change : UserControl
    {
        /// <summary>
        /// Counter indexes this array, so reordering it changes what a stored counter shows.
        /// </summary>
        private static readonly Brush[] Presets = { Brushes.Transparent, Brushes.White, Brushes.Black, Brushes.Gray, Einstellungen.BG_kariert };
        private Canvas target;

        public int Counter { get; private set; }

        public Button_BG_Change()
        {
            Width = 30;
            Height = 30;
            Margin = new System.Windows.Thickness(10);
            BorderBrush = Brushes.Gray;
            BorderThickness = new System.Windows.Thickness(1);
            Background = Presets[0];
            Cursor = Cursors.Hand;
            MouseDown += (a, b) => Set_Background(Counter + 1);
        }

        public void Load(Canvas canvas)
        {
            target = canvas;
        }

        public void Set_Background(int index)
        {
            // Wraps any integer into 0 to 4, including negatives: 5 gives 0, and -1 gives ((-1 %
            // 5) + 5) % 5 = 4.
            Counter = ((index % Presets.Length) + Presets.Length) % Presets.Length;
            Background = Presets[Counter];
            // Before Load is called, a click recolours only the swatch.
            if (target != null)
            {
                target.Background = Presets[Counter];
            }
        }
    }
}
