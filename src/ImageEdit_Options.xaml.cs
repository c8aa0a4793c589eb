/*
 * Builds the image-edit toolbar and passes its settings on to child bars. The constructor attaches
 * a filter bar, a resize bar and an opacity bar to their buttons and fills the comment box.
 * Set_Size and Set_Opacity forward the current selection's values to those bars, and
 * Set_BackGround applies one color pair to every button. Hovering a button writes its Tag text
 * into lbl_ToolTip. The hint panel ToolTip_GR is shown on mouse move and hidden on leave or click,
 * in each case only when Einstellungen.Show_ToolTips is true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Sniptool
{
    /// <summary>
    /// Interaction logic for ImageEdit_Options.xaml
    /// </summary>
    public partial class ImageEdit_Options : UserControl
    {
        /// <summary>
        /// Holds the button last hovered; BTN_MouseMove replaces this placeholder instance.
        /// </summary>
        Button_GR Aktive_Button = new Button_GR();
        public ImageEdit_Options()
        {
            InitializeComponent();
            BTN_FILTER.Add_Filter_Bar(new Filter_Bar());
            BTN_RESIZE.Add_Resize_Bar(new Image_Size_Bar());
            BTN_OPACITY.Add_Opacity_Bar(new Opacity_Bar());
            // These handlers only toggle ToolTip_GR; the label text is set per button in
            // BTN_MouseMove.
            this.MouseLeave += ImageEdit_Options_MouseLeave;
            this.MouseMove += ImageEdit_Options_MouseMove;
            this.MouseDown += ImageEdit_Options_MouseDown;

            // Content is the label the user sees; Tag carries a bracketed token kept separate from
            // the display text.
            box_Comment.Items.Add(new ComboBoxItem() { Content = "Date", Tag = "[Date]" });
            box_Comment.Items.Add(new ComboBoxItem() { Content = "Time", Tag = "[Time]" });
            box_Comment.Items.Add(new ComboBoxItem() { Content = "Date-Time", Tag = "[Date-Time]" });
            box_Comment.Items.Add(new ComboBoxItem() { Content = "Watermark", Tag = "[Watermark]" });
            box_Comment.Items.Add(new ComboBoxItem() { Content = "None", Tag = "[None]" });
        }
        public void Set_BackGround(Brush bg_color, Brush fg_color)
        {
            this.Background = bg_color;
            BTN_RESIZE.Set_BackGround(bg_color, fg_color);
            BTN_CUT_IMAGE.Set_BackGround(bg_color, fg_color);
            BTN_ROTATE.Set_BackGround(bg_color, fg_color);
            BTN_FLIP_X.Set_BackGround(bg_color, fg_color);
            BTN_FLIP_Y.Set_BackGround(bg_color, fg_color);
            BTN_FILTER.Set_BackGround(bg_color, fg_color);
            BTN_OPACITY.Set_BackGround(bg_color, fg_color);
            BTN_SHADOW.Set_BackGround(bg_color, fg_color);
            BTN_GLOW.Set_BackGround(bg_color, fg_color);
            BTN_ZURÜCKSETZEN.Set_BackGround(bg_color, fg_color);
            BTN_COMMENT.Set_BackGround(bg_color, fg_color);
            box_Comment.Foreground = fg_color;
            // The hint label stays gray whatever fg_color is passed.
            lbl_ToolTip.Foreground = Brushes.Gray;

        }
        /// <summary>
        /// Passes the selection size on to the resize bar, which applies the DPI scale and fills
        /// its width and height boxes.
        /// </summary>
        public void Set_Size(double w, double h, Size originalSize)
        {
            ///Größe des "Originales" Bildes / der Auswahl
            BTN_RESIZE.resize_Bar.Get_Aktive_Size(w, h, originalSize);
        }
        public void Set_Opacity(double opacity)
        {
            BTN_OPACITY.opacity_Bar.Set_Opacity(opacity);
        }

        private void BTN_MouseMove(object sender, MouseEventArgs e)
        {
            Aktive_Button = sender as Button_GR;
            lbl_ToolTip.Content = Aktive_Button.Tag.ToString();
        }
        private void BTN_MouseLeave(object sender, MouseEventArgs e)
        {
            // Three dashes mark that no button is hovered.
            lbl_ToolTip.Content = "---";
        }

        public void Show_Control(bool show)
        {
            if(show == true)
            {
                this.Visibility = Visibility.Visible;
                // Both branches hide ToolTip_GR, so the hint panel only comes back on the next
                // mouse move over the toolbar.
                ToolTip_GR.Visibility = Visibility.Hidden;
            }
            else
            {
                this.Visibility = Visibility.Hidden;
                ToolTip_GR.Visibility = Visibility.Hidden;
            }
        }

        private void ImageEdit_Options_MouseMove(object sender, MouseEventArgs e)
        {
            if(Einstellungen.Show_ToolTips == true)
                Show_ToolTips(true);
        }
        private void ImageEdit_Options_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Einstellungen.Show_ToolTips == true)
                Show_ToolTips(false);
        }
        private void ImageEdit_Options_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Einstellungen.Show_ToolTips == true)
                Show_ToolTips(false);
        }
        private void Show_ToolTips(bool show)
        {
            if (show == true)
                ToolTip_GR.Visibility = Visibility.Visible;
            else
                ToolTip_GR.Visibility = Visibility.Hidden;
        }
        private void BTN_COMMENT_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each press toggles the dropdown, so a second press on BTN_COMMENT closes it again.
            if (box_Comment.IsDropDownOpen == true)
                box_Comment.IsDropDownOpen = false;
            else
                box_Comment.IsDropDownOpen = true;

        }
    }
}
