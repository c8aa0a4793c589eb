/*
 * Shows a panel of drawing-tool buttons with a hint row above them. Set_BackGround pushes one
 * background and foreground brush pair to the panel and every button, and Show_Control shows or
 * hides the whole panel. The hint row is shown while the mouse moves over the panel and hidden on
 * leave or press, but only when Einstellungen.Show_ToolTips is on. The label text comes from the
 * hovered button's Tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Sniptool
{
    /// <summary>
    /// Interaktionslogik für drawtools_options.xaml
    /// </summary>
    public partial class DrawTools_Options : UserControl
    {
        /// <summary>
        /// Holds the most recently hovered button. It starts as a placeholder, so it is not null
        /// before the first hover.
        /// </summary>
        private Button_GR Aktive_Button = new Button_GR();
        #region Constructors
        public DrawTools_Options()
        {
            InitializeComponent();
            this.MouseLeave += DrawTools_Options_MouseLeave;
            this.MouseMove += DrawTools_Options_MouseMove;
            this.MouseDown += DrawTools_Options_MouseDown;
        }

        #endregion

        #region Funktions
        /// <summary>
        /// Every tool button gets the same brush pair as the panel, so a button added to the panel
        /// needs its own line here to follow the theme.
        /// </summary>
        public void Set_BackGround(Brush bg_color, Brush fg_color)
        {
            this.Background = bg_color;
            this.BTN_MARKER.Set_BackGround(bg_color, fg_color);
            this.BTN_STIFT.Set_BackGround(bg_color, fg_color);
            this.BTN_SPRAY.Set_BackGround(bg_color, fg_color);
            this.BTN_RECTANGLE.Set_BackGround(bg_color, fg_color);
            this.BTN_FILLRECTANGLE.Set_BackGround(bg_color, fg_color);
            this.BTN_TRANSPARENT_RECTANGLE.Set_BackGround(bg_color, fg_color);
            this.BTN_LINE.Set_BackGround(bg_color, fg_color);
            this.BTN_ELLIPSE.Set_BackGround(bg_color, fg_color);
            this.BTN_ARROW.Set_BackGround(bg_color, fg_color);
            this.BTN_DOUBLE_ARROW.Set_BackGround(bg_color, fg_color);
            this.BTN_NUMBER.Set_BackGround(bg_color, fg_color);
            this.BTN_FILL_NUMBER.Set_BackGround(bg_color, fg_color);
            this.BTN_STAMP.Set_BackGround(bg_color, fg_color);
            this.BTN_STAMP_OPTIONS.Set_BackGround(bg_color, fg_color);

            // The hint label is grey whatever brushes are passed.
            this.lbl_ToolTip.Foreground = Brushes.Gray;
        }
        /// <summary>
        /// The sender must be a Button_GR with a non-null Tag. Otherwise the cast yields null, or
        /// ToString is called on null, and a NullReferenceException is thrown.
        /// </summary>
        private void BTN_MouseMove(object sender, MouseEventArgs e)
        {
            this.Aktive_Button = sender as Button_GR;
            this.lbl_ToolTip.Content = this.Aktive_Button.Tag.ToString();
        }
        private void BTN_MouseLeave(object sender, MouseEventArgs e)
        {
            // Resets the hint to the same placeholder text the label starts with.
            this.lbl_ToolTip.Content = "---";
        }
        /// <summary>
        /// Both branches hide the hint row, so it only reappears on the next mouse move over the
        /// panel.
        /// </summary>
        public void Show_Control(bool show)
        {
            if (show)
            {
                this.Visibility = Visibility.Visible;
                this.ToolTip_GR.Visibility = Visibility.Hidden;
            }
            else
            {
                this.Visibility = Visibility.Hidden;
                this.ToolTip_GR.Visibility = Visibility.Hidden;

            }
        }
        #region Show ToolTip
        /// <summary>
        /// When Show_ToolTips is off, these handlers do nothing and leave the hint row as it was.
        /// </summary>
        private void DrawTools_Options_MouseMove(object sender, MouseEventArgs e)
        {
            if(Einstellungen.Show_ToolTips == true)Show_ToolTips(true);
        }
        private void DrawTools_Options_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Einstellungen.Show_ToolTips == true) Show_ToolTips(false);
        }
        private void DrawTools_Options_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Einstellungen.Show_ToolTips == true) Show_ToolTips(false);
        }

        private void Show_ToolTips(bool show)
        {
            if (show == true)
            {
                this.ToolTip_GR.Visibility = Visibility.Visible;
            }
            else
            {
                this.ToolTip_GR.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        #endregion
    }
}
