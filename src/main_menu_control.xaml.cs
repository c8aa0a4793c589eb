/*
 * Implements a menu control whose buttons share one tooltip label. Moving the mouse over the
 * control shows or hides the label according to the Einstellungen.Show_ToolTips setting, and
 * leaving the control hides it. Hover handlers put the hovered button's Tag text into the label,
 * and leave handlers reset it to "---". Set_BackGround passes one colour pair to the control's
 * background grids and to every listed button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Sniptool
{
    /// <summary>
    /// Interaction logic for Main_Menu_Control.xaml
    /// </summary>
    public partial class Main_Menu_Control : UserControl
    {

        public Main_Menu_Control()
        {
            InitializeComponent();
            // The label starts hidden, so no tooltip appears until the mouse moves over the
            // control.
            lbl_ToolTip.Visibility = Visibility.Hidden;
            this.MouseMove += Main_Menu_Control_MouseMove;
            this.MouseLeave += Main_Menu_Control_MouseLeave;
        }

        private void Main_Menu_Control_MouseLeave(object sender, MouseEventArgs e)
        {
            lbl_ToolTip.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The setting is read again on every move, so a change to Show_ToolTips takes effect the
        /// next time the mouse moves, without rebuilding the control.
        /// </summary>
        private void Main_Menu_Control_MouseMove(object sender, MouseEventArgs e)
        {
            if (Einstellungen.Show_ToolTips)
                lbl_ToolTip.Visibility = Visibility.Visible;
            else
                lbl_ToolTip.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Both grids get the same background brush; each button receives both brushes and applies
        /// them itself.
        /// </summary>
        public void Set_BackGround(Brush bg_color, Brush fg_color)
        {
            Main_Menu_BG.Background = bg_color;
            Menu_Control_Shadow_Grid.Background = bg_color;
            BTN_Rect_Select.Set_BackGround(bg_color, fg_color);
            BTN_Free_Select.Set_BackGround(bg_color, fg_color);
            BTN_Window_Select.Set_BackGround(bg_color, fg_color);
            BTN_Fullscreen_Select.Set_BackGround(bg_color, fg_color);
            BTN_Timer_Select.Set_BackGround(bg_color, fg_color);
            BTN_ADD_IMAGE.Set_BackGround(bg_color, fg_color);
            BTN_LOAD_PROJECT.Set_BackGround(bg_color, fg_color);
            BTN_ADD_STICKER.Set_BackGround(bg_color, fg_color);
            BTN_ADD_TEXT.Set_BackGround(bg_color, fg_color);
            BTN_PIXEL_IMAGE.Set_BackGround(bg_color, fg_color);
            BTN_BLUR_IMAGE.Set_BackGround(bg_color, fg_color);
            BTN_OVERLAY_IMAGE.Set_BackGround(bg_color, fg_color);
            BTN_COPYCUT_IMAGE.Set_BackGround(bg_color, fg_color);
            BTN_MOVE_ALL.Set_BackGround(bg_color, fg_color);
            BTN_UNDO.Set_BackGround(bg_color, fg_color);
            BTN_REDO.Set_BackGround(bg_color, fg_color);
            BTN_COPY.Set_BackGround(bg_color, fg_color);
            BTN_SAVE.Set_BackGround(bg_color, fg_color);
            BTN_PRINT.Set_BackGround(bg_color, fg_color);
            BTN_DELETE.Set_BackGround(bg_color, fg_color);
            BTN_SHOW_SHARE.Set_BackGround(bg_color, fg_color);
            BTN_UPLOAD.Set_BackGround(bg_color, fg_color);
            // The tooltip text stays gray whatever fg_color is passed.
            lbl_ToolTip.Foreground = Brushes.Gray;
        }

        /// <summary>
        /// The tooltip shows the button's Tag as text, so each button's tooltip is set through its
        /// Tag.
        /// </summary>
        private void BTN_MouseMove(object sender, MouseEventArgs e)
        {
            Button_GR btn = sender as Button_GR;
            lbl_ToolTip.Content = btn.Tag.ToString();
        }

        private void BTN_MouseLeave(object sender, MouseEventArgs e)
        {
            // "---" is the neutral text shown when no button is hovered.
            lbl_ToolTip.Content = "---";
        }

        /// <summary>
        /// Kept separate because the timer button is a Time_Control, not a Button_GR.
        /// </summary>
        private void BTN_Timer_Select_MouseMove(object sender, MouseEventArgs e)
        {
            Time_Control btn = sender as Time_Control;
            lbl_ToolTip.Content = btn.Tag.ToString();
        }

        private void BTN_Timer_Select_MouseLeave(object sender, MouseEventArgs e)
        {
            lbl_ToolTip.Content = "---";
        }
    }
}
