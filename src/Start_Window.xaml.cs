/*
 * The code-behind for a fixed-size WPF start window whose quick buttons start screenshots,
 * recordings, the editor, the options, the output folder and uploads, each by calling into
 * Windows_Helper. The constructor loads scale and effect settings, builds the XAML, wires the
 * system window commands, locks the window to its designed size and applies the theme brushes from
 * Einstellungen. Window state and bounds are saved to Win_State_Helper.Last_Start_Window_State on
 * closing and read back on Loaded, with a fallback position when the saved one touches a screen
 * edge. Hovering a button shows its Tag text in lbl_ToolTip, and leaving it restores the default
 * text.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static Sniptool.Einstellungen;

namespace Sniptool
{
    /// <summary>
    /// Interaktionslogik für Start_Window.xaml
    /// </summary>
    public partial class Start_Window : Window
    {
        #region Variablen zum Handling

        /// <summary>
        /// Default tooltip text, made of the application title and a fixed suffix; it is shown at
        /// startup and whenever the pointer leaves a button.
        /// </summary>
        private String ToolTip_StandartText = String.Concat(Einstellungen.Title, " - www.toolvendor.example");

        #endregion Variablen zum Handling

        #region Konstruktor und Destructor

        public Start_Window()
        {
            // Runs before InitializeComponent, so the scale and effect settings are loaded before
            // the XAML elements are created.
            Einstellungen.Load_Scale_and_Effects();
            InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            // Maximize and restore are enabled only when ResizeMode allows resizing, and minimize
            // only when ResizeMode is not NoResize.
            this.CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));

            Title = Einstellungen.Title;

            WindowState = WindowState.Normal;
            // Setting min and max to the current Width and Height locks the window at its XAML
            // size, so a 400x120 window can be neither shrunk nor grown.
            MinWidth = Width;
            MaxWidth = Width;
            MinHeight = Height;
            MaxHeight = Height;
            // These two subscriptions are removed again in Clear.
            Loaded += Start_Window_Loaded;
            Closing += Start_Window_Closing;
            lbl_ToolTip.Content = ToolTip_StandartText;
            // Applies the current theme once at startup; the options button applies it again after
            // the options are opened.
            Change_Color_Design(Theme_BackgroundColor, ButtonForegroundColor, ButtonActiveForegroundColor);
        }

        private void Start_Window_Closing(object sender, CancelEventArgs e)
        {
            // Bounds are truncated to whole pixels before storing, so Loaded on the next instance
            // can restore the same state and place.
            Win_State_Helper.Last_Start_Window_State.Window_State = WindowState;
            Win_State_Helper.Last_Start_Window_State.Window_Position = new Rect((int)Left, (int)Top, (int)Width, (int)Height);
        }

        /// <summary>
        /// Unsubscribes the handlers, empties and drops the grid, and collapses the window to zero
        /// size. Afterwards BG_Grid is null, so nothing that touches it, such as
        /// Change_Color_Design, may run on this instance.
        /// </summary>
        public void Clear()
        {
            Loaded -= Start_Window_Loaded;
            Closing -= Start_Window_Closing;

            BG_Grid.Children.Clear();
            BG_Grid = null;
            Content = null;
            Width = 0;
            Height = 0;
            InvalidateVisual();
        }

        private void Start_Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Forces a layout pass first, so Width and Height hold their laid-out values before
            // the screen-edge check below.
            UpdateLayout();
            WindowState = Win_State_Helper.Last_Start_Window_State.Window_State;
            Left = (int)Win_State_Helper.Last_Start_Window_State.Window_Position.X;
            Top = (int)Win_State_Helper.Last_Start_Window_State.Window_Position.Y;

            // Also catches a position of exactly zero. For example, on a 1920x1080 primary screen
            // a 400-wide window at Left 1600 gives 1600+400=2000 >= 1920, so it is moved.
            if (Left <= 0 || Top <= 0 || (Left + Width) >= SystemParameters.PrimaryScreenWidth || (Top + Height) >= SystemParameters.PrimaryScreenHeight)
            {
                // Puts the window near the bottom-right corner: with 1920x1080 and a 400x120
                // window, Left = 1920-(400+25) = 1495 and Top = 1080-(120+50) = 910.
                Point newWindowPos = new Point((int)(SystemParameters.PrimaryScreenWidth - (Width + 25)), (int)(SystemParameters.PrimaryScreenHeight - (Height + 50)));
                Left = newWindowPos.X;
                Top = newWindowPos.Y;
            }
            // Re-measures and re-arranges at the window's size so the layout matches straight away.
            // A window is the root of its own layout, so it is arranged at 0,0, not at Left,Top.
            Measure(RenderSize);
            Arrange(new Rect(0, 0, (int)Width, (int)Height));
        }

        #endregion Konstruktor und Destructor

        #region Funktionen

        /// <summary>
        /// Paints both grids and every quick button, then writes the brushes into the application
        /// resources under fixed keys, so styles that look up those keys pick up the theme.
        /// Aktivate fills two keys, and the tooltip label takes TextForeGroundColor from
        /// Einstellungen instead of a parameter.
        /// </summary>
        private void Change_Color_Design(Brush Color, Brush ForeGround, Brush Aktivate)
        {
            //Passe die Icon Farben an
            BG_Grid.Background = Color;
            BG_Grid_Shadow_Grid.Background = Color;

            BTN_Rect_Select_QUICK.Set_BackGround(Color, ForeGround);
            BTN_Free_Select_QUICK.Set_BackGround(Color, ForeGround);
            BTN_Window_Select_QUICK.Set_BackGround(Color, ForeGround);
            BTN_Fullscreen_Select_QUICK.Set_BackGround(Color, ForeGround);
            BTN_RECORD_QUICK.Set_BackGround(Color, ForeGround);
            BTN_RECORD_GIF_QUICK.Set_BackGround(Color, ForeGround);
            BTN_OPTIONS_QUICK.Set_BackGround(Color, ForeGround);
            BTN_EDITOR_QUICK.Set_BackGround(Color, ForeGround);
            BTN_OPEN_FOLDER.Set_BackGround(Color, ForeGround);
            BTN_UPLOAD.Set_BackGround(Color, ForeGround);

            BTN_Timer_Select_QUICK.Set_BackGround(Color, ForeGround);
            lbl_ToolTip.Foreground = TextForeGroundColor;
            Select_Screenshot_Control.Set_BackGround(Color, ForeGround);

            //Passe das Theme an
            Application.Current.Resources["WindowBackgroundColorBrush"] = Color;
            Application.Current.Resources["ForegroundColorBrush"] = ForeGround;
            Application.Current.Resources["BlueColorBrush"] = Aktivate;
            Application.Current.Resources["HighlightColorBrush"] = Aktivate;
        }

        #endregion Funktionen

        #region Icon Button Subroutinen

        private void BTN_MouseMove(object sender, MouseEventArgs e)
        {
            // The handler expects a Button_GR sender with a non-null Tag; any other sender or a
            // missing Tag leaves nothing to show.
            Button_GR btn = sender as Button_GR;
            lbl_ToolTip.Content = btn.Tag.ToString();
        }

        private void BTN_MouseLeave(object sender, MouseEventArgs e)
        {
            lbl_ToolTip.Content = ToolTip_StandartText;
        }

        private void BTN_Timer_Select_QUICK_MouseMove(object sender, MouseEventArgs e)
        {
            // Same as BTN_MouseMove, but for the timer control, which is a Time_Control rather
            // than a Button_GR.
            Time_Control btn = sender as Time_Control;
            lbl_ToolTip.Content = btn.Tag.ToString();
        }

        private void BTN_Timer_Select_QUICK_MouseLeave(object sender, MouseEventArgs e)
        {
            lbl_ToolTip.Content = ToolTip_StandartText;
        }

        private void lbl_ToolTip_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the product web page; any exception from starting the process is
                // swallowed, so clicking the label never throws.
                System.Diagnostics.Process.Start("https://www.toolvendor.example/");
            }
            catch (Exception)
            {
            }
        }

        private void BTN_UPLOAD_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.Open_Upload(null);
        }

        private void BTN_Rect_Select_QUICK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.Rectangle_ScreenShot();
        }

        private void BTN_Free_Select_QUICK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.Free_ScreenShot();
        }

        private void BTN_Window_Select_QUICK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.Window_ScreenShot();
        }

        private void BTN_Fullscreen_Select_QUICK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.FullScreen_ScreenShot();
        }

        private void BTN_RECORD_QUICK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.Record_MPEG_ScreenShot();
        }

        private void BTN_RECORD_GIF_QUICK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.Record_GIF_ScreenShot();
        }

        private void BTN_EDITOR_QUICK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.Set_Aktive_Window_Mode(Windows_Helper.Window_Mode.Editor);
        }

        private void BTN_OPTIONS_QUICK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The theme is reapplied once Open_Options returns, so changed colours show here, and
            // then Set_Main_StartWindow is called with the current Aktive_MainWindow_Type.
            Windows_Helper.Open_Options();
            Change_Color_Design(Theme_BackgroundColor, ButtonForegroundColor, ButtonActiveForegroundColor);
            Windows_Helper.Set_Main_StartWindow(Aktive_MainWindow_Type);
        }

        private void BTN_OPEN_FOLDER_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.Open_Sniptool_Folder();
        }

        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only the two resizable modes enable maximize and restore; CanMinimize and NoResize
            // disable them.
            e.CanExecute = ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip;
        }

        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Minimize stays enabled for every mode except NoResize.
            e.CanExecute = ResizeMode != ResizeMode.NoResize;
        }

        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
        }

        private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // Any switch to Maximized is undone at once, so the window keeps its fixed size
            // whatever requested the maximize.
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                WindowState = System.Windows.WindowState.Normal;
            }
        }

        #endregion Icon Button Subroutinen
    }
}
