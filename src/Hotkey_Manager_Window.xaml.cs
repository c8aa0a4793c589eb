/*
 * Fills the hotkey window. It applies the theme colors and publishes its panel of Hotkey_Control
 * children as HotKey_Settings.Hotkey_Controls_List. Then it gives each control its title and the
 * matching item of HotKey_Settings.Hot_Key_Manager. Two buttons reset or deactivate every control
 * in that list.
 */
using System.Windows;
using System.Windows.Controls;

namespace Sniptool
{
    /// <summary>
    /// Interaktionslogik für Hotkey_Manager_Window.xaml
    /// </summary>
    public partial class Hotkey_Manager_Window : Window
    {
        public Hotkey_Manager_Window()
        {
            InitializeComponent();

            BG_Grid.Background = Einstellungen.Theme_BackgroundColor;
            this.Foreground = Einstellungen.TextForeGroundColor;
            // This must be set before any control can be clicked, because activation and the
            // duplicate check both loop over this list.
            HotKey_Settings.Hotkey_Controls_List = STP_Controls;
            // Titles must differ, because controls tell themselves apart from the others by title.
            key_Rect_Screen.HotKey_Title = "Rectangle Screenshot";
            key_Rect_Screen.Load_HotKey(HotKey_Settings.Hot_Key_Manager.Rect_ScreenShot_HotKey);
            key_Free_Screen.HotKey_Title = "Free Screenshot";
            key_Free_Screen.Load_HotKey(HotKey_Settings.Hot_Key_Manager.Free_ScreenShot_HotKey);
            key_Window_Screen.HotKey_Title = "Window Screenshot";
            key_Window_Screen.Load_HotKey(HotKey_Settings.Hot_Key_Manager.Window_ScreenShot_HotKey);
            key_Fullscreen_Screen.HotKey_Title = "Fullscreen Screenshot";
            key_Fullscreen_Screen.Load_HotKey(HotKey_Settings.Hot_Key_Manager.Fullscreen_ScreenShot_HotKey);
            key_Record_Screen.HotKey_Title = "Record MPEG Screenshot";
            key_Record_Screen.Load_HotKey(HotKey_Settings.Hot_Key_Manager.Record_ScreenShot_HotKey);
            key_Record_GIF_Screen.HotKey_Title = "Record GIF Screenshot";
            key_Record_GIF_Screen.Load_HotKey(HotKey_Settings.Hot_Key_Manager.Record_GIF_ScreenShot_HotKey);
            key_Show_Aktive_Mode.HotKey_Title = "Open Sniptool";
            key_Show_Aktive_Mode.Load_HotKey(HotKey_Settings.Hot_Key_Manager.Quick_Aktive_Mode_HotKey);

            HotKey_Settings.Hotkey_Load_Error = false;
        }

        private void btn_Reset_All_Click(object sender, RoutedEventArgs e)
        {
            // Each control goes back to the default it was loaded with.
            foreach (Hotkey_Control child in HotKey_Settings.Hotkey_Controls_List.Children)
            {
                child.Reset_HotKeys();
            }
        }

        private void btn_Deaktivate_All_Click(object sender, RoutedEventArgs e)
        {
            // Clears the keys of every control and marks each one disabled, as the Deactivate All
            // label says.
            foreach (Hotkey_Control child in HotKey_Settings.Hotkey_Controls_List.Children)
            {
                child.Deaktivate_HotKeys();
            }
        }
    }
}
