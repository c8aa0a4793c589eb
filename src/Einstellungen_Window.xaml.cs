/*
 * Shows the saved options in a WPF window and keeps them in step with the static Einstellungen
 * settings. The Loaded handler reads every value into the controls, and from then on each
 * control's event handler writes its new value back at once. The geladen flag separates those two
 * phases for the slider, whose change event would otherwise fire while the stored value is being
 * loaded. The four start-mode buttons act as a radio group that is stored as a mode name string.
 * Theme tiles replace the shared colour brushes and repaint the window through Change_Color, and
 * Clear empties the window's visual tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Sniptool
{
    public partial class EINSTELLUNGEN_Window : Window
    {
        /// <summary>
        /// False until EINSTELLUNGEN_Window_Loaded has finished. While it is false,
        /// Slider_ABSTAND_ValueChanged ignores events, so loading the stored spacing into the
        /// slider does not echo straight back into the settings.
        /// </summary>
        private bool geladen;

        public Boolean Mode_Changed { get; private set; }

        public EINSTELLUNGEN_Window()
        {
            InitializeComponent();
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            // Loaded fills the controls from the settings. ContentRendered is raised after the
            // first render, and so after Loaded, and marks which start-mode button is active.
            Loaded += EINSTELLUNGEN_Window_Loaded;
            this.ContentRendered += EINSTELLUNGEN_Window_ContentRendered;
        }

        private void EINSTELLUNGEN_Window_ContentRendered(object sender, EventArgs e)
        {
            // A stored type that equals a mode name lights exactly one button; for example
            // "Editor" lights only BTN_EDITOR_MODE. A stored value that matches no mode leaves all
            // four unlit. The comparison uses the same ToString names that the mode button
            // handlers store.
            BTN_EDITOR_MODE.Is_Aktive = Einstellungen.Aktive_MainWindow_Type == Windows_Helper.Window_Mode.Editor.ToString();
            BTN_SCREENSHOT_MODE.Is_Aktive = Einstellungen.Aktive_MainWindow_Type == Windows_Helper.Window_Mode.Start_Window.ToString();
            BTN_TRAY_MODE.Is_Aktive = Einstellungen.Aktive_MainWindow_Type == Windows_Helper.Window_Mode.Tray_Window.ToString();
            BTN_DOCK_MODE.Is_Aktive = Einstellungen.Aktive_MainWindow_Type == Windows_Helper.Window_Mode.Dock_Window.ToString();
        }

        public void Clear()
        {
            // Removing the Loaded handler keeps EINSTELLUNGEN_Window_Loaded, and with it
            // Change_Color, from running after BG_Grid is set to null below, since Change_Color
            // writes to BG_Grid.
            this.Loaded -= EINSTELLUNGEN_Window_Loaded;

            // Children are detached before the grid reference and the window content are dropped,
            // so the controls no longer hang off the window's tree. The zero size and
            // InvalidateVisual then make the emptied window redraw as nothing.
            BG_Grid.Children.Clear();
            BG_Grid = null;

            Content = null;
            Width = 0;
            Height = 0;

            InvalidateVisual();
        }

        private void EINSTELLUNGEN_Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Theme colours are applied first, so the buttons and background already match the
            // stored theme when the window first shows.
            Change_Color(Einstellungen.Theme_BackgroundColor, Einstellungen.ButtonForegroundColor);

            // This raises ValueChanged while geladen is still false, so the handler returns early
            // and the label is set by hand further down.
            Slider_ABSTAND.Value = Einstellungen.Abstand;
            // Setting IsChecked to true raises the box's Checked handler, which writes the same
            // value back; a false value on a box that is already unchecked raises nothing. For
            // box_Select_Animation this means Einstellungen.Select_Line_Animation(true) runs
            // during load when that option is on.
            box_MultiShot.IsChecked = Einstellungen.ScreenShot_Combine;
            box_MoveDrawTools.IsChecked = Einstellungen.MoveDrawTools;

            box_Show_Lupe.IsChecked = Einstellungen.Show_Lupe;
            box_Show_ToolTips.IsChecked = Einstellungen.Show_ToolTips;
            box_AutoStart.IsChecked = Einstellungen.AutoStart;

            box_Autosave_History.IsChecked = Einstellungen.Auto_History_Save;
            box_Autosave_History_Dialog.IsChecked = Einstellungen.Show_Dialog_History_Save;
            box_DrawTool_Shadow.IsChecked = Einstellungen.DrawToolsShadow;
            box_Screenshot_Border.IsChecked = Einstellungen.ScreenShot_Border;
            box_Auto_Position.IsChecked = Einstellungen.Auto_Update_CenterPosition;
            box_LiveShot.IsChecked = Einstellungen.LiveShot;
            box_Auto_Detect_Rect.IsChecked = Einstellungen.Auto_Detect_Rect;
            box_Show_Coordinates.IsChecked = Einstellungen.Show_Coordinates;
            box_Select_Animation.IsChecked = Einstellungen.Select_Animation;
            box_Enable_Watermark.IsChecked = Einstellungen.Watermark_ScreenShot;
            box_Close_Sniptool_Dialog.IsChecked = Einstellungen.Close_Sniptool_Dialog;
            box_Autosave_Clipboard.IsChecked = Einstellungen.Autosave_Clipboard;
            box_Clean_Up_Dialog.IsChecked = Einstellungen.Show_Dialog_Clean_Up;           

            Foreground = Einstellungen.TextForeGroundColor;

            lbl_ABSTAND.Content = Einstellungen.Abstand.ToString();

            // Set last, after every control holds its stored value, so only later user moves of
            // the slider reach the settings.
            geladen = true;
        }

        private void Slider_ABSTAND_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (geladen == false) { return; }
            
            // The cast truncates toward zero, so a slider value of 7.8 is shown and stored as 7.
            // The label and Einstellungen.Abstand always get the same integer.
            int value = (int)Slider_ABSTAND.Value;
            lbl_ABSTAND.Content = value.ToString();
            Einstellungen.Abstand = value;          
        }       

        /// <summary>
        /// Each checkbox has a Checked and an Unchecked handler that store true or false for one
        /// setting. The boxes are two-state by default, so the pair together follows every change.
        /// </summary>
        private void box_MultiShot_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.ScreenShot_Combine = false;
        }

        private void box_MultiShot_Checked(object sender, RoutedEventArgs e)
        {
            Einstellungen.ScreenShot_Combine = true;
        }

        private void box_MoveDrawTools_Checked(object sender, RoutedEventArgs e)
        {
            Einstellungen.MoveDrawTools = true;
        }

        private void box_MoveDrawTools_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.MoveDrawTools = false;
        }

        private void Set_Theme_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The four brushes are taken from the clicked Set_Theme tile; the cast expects the
            // sender to be such a tile.
            Set_Theme theme = sender as Set_Theme;

            Einstellungen.Theme_BackgroundColor = theme.Background_Color;
            Einstellungen.ButtonForegroundColor = theme.Foreground_Color;
            Einstellungen.ButtonActiveForegroundColor = theme.Aktive_Color;
            Einstellungen.TextForeGroundColor = theme.TextForeGroundColor;

            // Freeze makes the brushes read-only, which lets WPF share them across elements and
            // threads without change tracking. Because only references were copied, the tile's own
            // brushes are frozen too.
            Einstellungen.Theme_BackgroundColor.Freeze();
            Einstellungen.ButtonForegroundColor.Freeze();
            Einstellungen.ButtonActiveForegroundColor.Freeze();
            Einstellungen.TextForeGroundColor.Freeze();

            // Change_Color receives only the background and button foreground. The text colour it
            // applies is read from Einstellungen.TextForeGroundColor, which is why the settings
            // are updated before this call. ButtonActiveForegroundColor is stored but not applied
            // here.
            Change_Color(Einstellungen.Theme_BackgroundColor, Einstellungen.ButtonForegroundColor);
        }

        private void Change_Color(Brush bg_color, Brush fg_color)
        {
            // Each Button_GR repaints itself through Set_BackGround with the same pair of brushes.
            LOGO_Settings.Set_BackGround(bg_color, fg_color);
            BTN_EDITOR_MODE.Set_BackGround(bg_color, fg_color);
            BTN_SCREENSHOT_MODE.Set_BackGround(bg_color, fg_color);
            BTN_TRAY_MODE.Set_BackGround(bg_color, fg_color);
            BTN_DOCK_MODE.Set_BackGround(bg_color, fg_color);

            BTN_STAMP_OPTIONS.Set_BackGround(bg_color, fg_color);
            BTN_HOTKEY_OPTIONS.Set_BackGround(bg_color, fg_color);
           
            BG_Grid.Background = bg_color;
            // Every label and checkbox in the XAML binds its Foreground to the window's Foreground
            // by element name, so this one assignment recolours all their text.
            Foreground = Einstellungen.TextForeGroundColor;
        }

        private void box_Show_Lupe_Checked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Show_Lupe = true;
        }

        private void box_Show_Lupe_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Show_Lupe = false;
        }

        private void box_DrawTool_Shadow_Checked(object sender, RoutedEventArgs e)
        {
            Einstellungen.DrawToolsShadow = true;
        }

        private void box_DrawTool_Shadow_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.DrawToolsShadow = false;
        }

        private void box_Screenshot_Border_Checked(object sender, RoutedEventArgs e)
        {
            Einstellungen.ScreenShot_Border = true;
        }

        private void box_Screenshot_Border_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.ScreenShot_Border = false;
        }

        private void box_Show_ToolTips_Checked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Show_ToolTips = true;
        }

        private void box_Show_ToolTips_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Show_ToolTips = false;
        }

        private void BTN_EDITOR_MODE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The mode is stored as the enum member's name, the same text
            // EINSTELLUNGEN_Window_ContentRendered compares against. The four buttons are then set
            // by hand so that exactly one stays active, like a radio group. The other three mode
            // handlers follow the same pattern.
            Einstellungen.Aktive_MainWindow_Type = Windows_Helper.Window_Mode.Editor.ToString();
            
            BTN_EDITOR_MODE.Is_Aktive = true;
            BTN_SCREENSHOT_MODE.Is_Aktive = false;
            BTN_TRAY_MODE.Is_Aktive = false;
            BTN_DOCK_MODE.Is_Aktive = false;
        }

        private void BTN_SCREENSHOT_MODE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Einstellungen.Aktive_MainWindow_Type = Windows_Helper.Window_Mode.Start_Window.ToString();

            BTN_EDITOR_MODE.Is_Aktive = false;
            BTN_SCREENSHOT_MODE.Is_Aktive = true;
            BTN_TRAY_MODE.Is_Aktive = false;
            BTN_DOCK_MODE.Is_Aktive = false;
        }

        private void BTN_TRAY_MODE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Einstellungen.Aktive_MainWindow_Type = Windows_Helper.Window_Mode.Tray_Window.ToString();

            BTN_EDITOR_MODE.Is_Aktive = false;
            BTN_SCREENSHOT_MODE.Is_Aktive = false;
            BTN_TRAY_MODE.Is_Aktive = true;
            BTN_DOCK_MODE.Is_Aktive = false;
        }

        private void BTN_DOCK_MODE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Einstellungen.Aktive_MainWindow_Type = Windows_Helper.Window_Mode.Dock_Window.ToString();

            BTN_EDITOR_MODE.Is_Aktive = false;
            BTN_SCREENSHOT_MODE.Is_Aktive = false;
            BTN_TRAY_MODE.Is_Aktive = false;
            BTN_DOCK_MODE.Is_Aktive = true;
        }

        private void box_AutoStart_Checked(object sender, RoutedEventArgs e)
        {
            // Only the AutoStart value in Einstellungen is set here; this window does nothing else
            // when the box is toggled.
            Einstellungen.AutoStart = true;
        }

        private void box_AutoStart_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.AutoStart = false;
        }

        private void box_Autosave_History_Checked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Auto_History_Save = true;
        }

        private void box_Autosave_History_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Auto_History_Save = false;
        }

        private void BTN_ABOUT_SNIPTOOL_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // ShowDialog blocks this handler until the about box closes. Owner is set first, which
            // ties the dialog to this window so it stays above it.
            INFO_Window about = new INFO_Window();
            about.Owner = this;
            about.ShowDialog();
        }

        private void box_Auto_Position_Checked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Auto_Update_CenterPosition = true;
        }

        private void box_Auto_Position_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Auto_Update_CenterPosition = false;
        }

        private void box_LiveShot_Checked(object sender, RoutedEventArgs e)
        {
            Einstellungen.LiveShot = true;
        }

        private void box_LiveShot_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.LiveShot = false;
        }

        private void box_Auto_Detect_Rect_Checked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Auto_Detect_Rect = true;
        }

        private void box_Auto_Detect_Rect_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Auto_Detect_Rect = false;
        }

        private void box_Show_Coordinates_Checked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Show_Coordinates = true;
        }

        private void box_Show_Coordinates_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Show_Coordinates = false;
        }

        private void box_Select_Animation_Checked(object sender, RoutedEventArgs e)
        {
            // Unlike the other boxes, this option goes through Einstellungen.Select_Line_Animation
            // instead of a property. It runs on every Checked or Unchecked event, including the
            // one raised while loading.
            Einstellungen.Select_Line_Animation(true);
        }

        private void box_Select_Animation_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Select_Line_Animation(false);
        }

        private void box_Enable_Watermark_Checked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Watermark_ScreenShot = true;
        }

        private void box_Enable_Watermark_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Watermark_ScreenShot = false;
        }

        private void BTN_STAMP_OPTIONS_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The current window is passed to Windows_Helper.Open_Watermark_Options;
            // box_Enable_Watermark only switches the watermark on or off.
            Windows_Helper.Open_Watermark_Options(this);
        }

        private void box_Autosave_History_Dialog_Checked(object sender, RoutedEventArgs e)
        {
            // Show_Dialog_History_Save has its own box, separate from box_Autosave_History. This
            // window enforces no link between the two, so they can be on or off in any
            // combination.
            Einstellungen.Show_Dialog_History_Save = true;
        }

        private void box_Autosave_History_Dialog_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Show_Dialog_History_Save = false;
        }

        private void box_Close_Sniptool_Dialog_Checked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Close_Sniptool_Dialog = true;
        }

        private void box_Close_Sniptool_Dialog_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Close_Sniptool_Dialog = false;
        }

        private void box_Autosave_Clipboard_Checked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Autosave_Clipboard = true;
        }

        private void box_Autosave_Clipboard_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Autosave_Clipboard = false;
        }

        private void box_Clean_Up_Dialog_Checked(object sender, RoutedEventArgs e)
        {
            // As with every handler here, there is no apply or cancel step, so closing the window
            // keeps whatever was toggled.
            Einstellungen.Show_Dialog_Clean_Up = true;
        }

        private void box_Clean_Up_Dialog_Unchecked(object sender, RoutedEventArgs e)
        {
            Einstellungen.Show_Dialog_Clean_Up = false;
        }
    }
}
