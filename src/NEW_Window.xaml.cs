/*
 * Shows a themed yes/no dialog with a message and one of three icons. It can also show a "don't
 * show again" checkbox. A button press stores the answer in Yes and closes the window. The caller
 * then reads Yes, and Show_Dialog_Checked, which follows the checkbox through its Checked and
 * Unchecked events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sniptool
{
    /// <summary>
    /// Interaktionslogik für NEW_Window.xaml
    /// </summary>
    public partial class NEW_Window : Window
    {

        public enum IconType {Delete,Save,Close }
        public bool Yes { get; private set; }
        bool _show_dialog_box;

        /// <summary>
        /// Hidden keeps the checkbox's layout space when it is off, so the dialog's layout does not
        /// change between the two modes.
        /// </summary>
        public bool Show_Dialog_Box
        {
            get { return _show_dialog_box; }
            set{         
                _show_dialog_box = value;
                if (_show_dialog_box==true)
                {
                    box_Dont_Show.Visibility = Visibility.Visible;
                }
                else
                {
                    box_Dont_Show.Visibility = Visibility.Hidden;
                }
            }
        }
        public bool Show_Dialog_Checked { get; private set; }
        public NEW_Window(string text , IconType icon_type)
        {
            
            InitializeComponent();
            // Yes stays false unless YES is pressed, so closing the window any other way counts as
            // "no".
            Yes = false;

            lbl_TEXT.Content = text;
            Setting_Grid.Background = Einstellungen.Theme_BackgroundColor;
            BTN_YES.Set_BackGround(Einstellungen.Theme_BackgroundColor, Einstellungen.ButtonForegroundColor);
            BTN_NO.Set_BackGround(Einstellungen.Theme_BackgroundColor, Einstellungen.ButtonForegroundColor);
            Logo.Set_BackGround(Einstellungen.Theme_BackgroundColor, Einstellungen.ButtonForegroundColor);
            BG_Icon.Fill = Einstellungen.Theme_BackgroundColor;
            box_Dont_Show.Foreground = Einstellungen.TextForeGroundColor;
            // Each IconType value matches exactly one of these checks and picks its icon XAML.
            if (icon_type== IconType.Delete)
            {
                Image_Icon.Icon_Xaml = "Xaml/icon_delete.xaml";
            }
            if (icon_type == IconType.Save)
            {
                Image_Icon.Icon_Xaml = "Xaml/icon_save.xaml";
            }
            if (icon_type == IconType.Close)
            {
                Image_Icon.Icon_Xaml = "Xaml/icon_close.xaml";
            }
            Show_Dialog_Box = false;
            // The handlers are attached after the setup above, so only the user's clicks on the
            // checkbox change Show_Dialog_Checked.
            box_Dont_Show.Checked += Box_Dont_Show_Checked;
            box_Dont_Show.Unchecked += Box_Dont_Show_Unchecked;
        }

        private void Box_Dont_Show_Unchecked(object sender, RoutedEventArgs e)
        {
           
            Show_Dialog_Checked = false;
        }

        private void Box_Dont_Show_Checked(object sender, RoutedEventArgs e)
        {           
            Show_Dialog_Checked = true;
        }

        private void BTN_YES_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close_With_Answer(true);
        }

        private void BTN_NO_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close_With_Answer(false);
        }
       /// <summary>
       /// Yes is set before Close, so it already holds the answer once the window has closed.
       /// </summary>
       void Close_With_Answer(bool yes)
        {
            this.Yes = yes;
            Close();
        }
    }
}
