/*
 * Implements a small selector for the screenshot delay. Two buttons step a count between 0 and 5,
 * a label shows it, and every change is written straight back to
 * Einstellungen.Wait_Time_Screenshot. The constructor loads the stored value first, so the control
 * opens on the saved delay. Set_BackGround passes colors down to the logo and both buttons, and
 * Show_Icon switches the width between 80 and 40.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sniptool
{
    /// <summary>
    /// Interaction logic for Time_Control.xaml
    /// </summary>
    public partial class Time_Control : UserControl
    {        
        private Brush ForeGroundColor;
        public Brush Color { get; set; }
        public Brush AktivateColor { get; set; }
        private int _time_Count;
        /// <summary>
        /// The setter both refreshes the label and stores the value in the settings, so every
        /// assignment keeps display and setting in step.
        /// </summary>
        public int Time_Count
        {
            get { return _time_Count;}
            set { _time_Count = value; lbl_Anzeige.Content = _time_Count.ToString(); Einstellungen.Wait_Time_Screenshot = _time_Count; }
        }
        private int _icon_Margin;
        public int Icon_Margin
        {
            get { return _icon_Margin; }
            set { _icon_Margin = value; }
        }
        private bool _show_icon;
        public bool Show_Icon
        {
            get { return _show_icon; }
            set
            {
                _show_icon = value;
                if (_show_icon == true)
                {
                    Width = 80;
                    Logo.Visibility = Visibility.Visible;
                }
                else
                {
                    Width = 40;
                    Logo.Visibility = Visibility.Hidden;
                }
            }
        }
        public Time_Control()
        {
            InitializeComponent();
            MouseMove += Time_Control_MouseMove;
            MouseLeave += Time_Control_MouseLeave;
            // Assigning through the property rather than the field makes the label show the stored
            // delay on startup.
            Time_Count = Einstellungen.Wait_Time_Screenshot; ;
        }
        private void Time_Control_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            
        }
        private void Time_Control_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            
        }

        public void Set_BackGround(Brush bg_color, Brush fg_color)
        {
            Logo.Set_BackGround(bg_color, fg_color);  
            AktivateColor = Einstellungen.ButtonActiveForegroundColor;
            ForeGroundColor = fg_color;
            lbl_Anzeige.Foreground = fg_color;
            BTN_LEFT.Set_BackGround(bg_color, fg_color);
            BTN_RIGHT.Set_BackGround(bg_color, fg_color);
        }        
        private void BTN_LEFT_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The 0 to 5 bounds are enforced only by these click handlers; for example, at 5 a
            // right click changes nothing.
            if (Time_Count > 0)
            {
                Time_Count--;
            }
        }
        private void BTN_RIGHT_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Time_Count < 5)
            {
                Time_Count++;
            }
        }
    }
}
