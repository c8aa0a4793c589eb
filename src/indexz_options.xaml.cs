/*
 * Restyles an options panel: one brush pair colors the panel's fill and is handed on to each of
 * its four buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Sniptool {
    /// <summary>
    /// Interaktionslogik für IndexZ_Options.xaml
    /// </summary>
    public partial class IndexZ_Options : UserControl {
        public IndexZ_Options() {
            InitializeComponent();
        }

        /// <summary>
        /// Only the background brush is used for the fill here; the foreground brush reaches just
        /// the buttons.
        /// </summary>
        public void Set_BackGround(Brush bg_color, Brush fg_color) {
            Border.Fill = bg_color;
            BTN_TOP.Set_BackGround(bg_color, fg_color);
            BTN_NACH_OBEN.Set_BackGround(bg_color, fg_color);
            BTN_NACH_UNTEN.Set_BackGround(bg_color, fg_color);
            BTN_BOTTOM.Set_BackGround(bg_color, fg_color);
        }
    }
}
