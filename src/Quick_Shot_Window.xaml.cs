/*
 * Runs the capture bar, a borderless window with two states: docked at the top centre of the
 * primary screen, or floating at a remembered position. The Loaded handler picks the state from
 * Einstellungen.Quick_Start_Dock. Set_Dock_Position and Set_Aktive_Position switch between the
 * states and save that flag to the application settings. While docked, moving the mouse over the
 * grid grows the bar to QuickStartSize height and leaving it shrinks the bar back to Min_Height,
 * using short height animations. Dragging stores the new position in Einstellungen; the button
 * handlers pass captures and other actions to Windows_Helper.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Sniptool
{
    /// <summary>
    /// Interaktionslogik für Quick_Shot_Window.xaml: the capture bar of the tray and dock modes.
    /// </summary>
    public partial class Tray_Mode_Window : Window
    {
        /// <summary>
        /// Top-left corner recorded by Set_Dock_Position. Check_Start_Position compares against it
        /// exactly, so a drag of even one pixel ends the docked hover behaviour. It stays (0,0)
        /// until the bar is first docked.
        /// </summary>
        Point Start_Position;
        /// <summary>
        /// Where Set_Aktive_Position places the bar. It comes from the saved settings, the
        /// bottom-right fallback, or Get_Last_Position after a drag.
        /// </summary>
        Point Last_Position;
        /// <summary>
        /// 130 ms for every grow or shrink animation.
        /// </summary>
        TimeSpan Duration = new TimeSpan(0, 0, 0, 0, 130);
        /// <summary>
        /// Collapsed height of the docked bar; the constructor sets it to 5.
        /// </summary>
        int Min_Height;
        /// <summary>
        /// Text the label shows whenever no button is under the mouse.
        /// </summary>
        string ToolTip_StandartText = Einstellungen.Title + " - www.toolvendor.example";
        /// <summary>
        /// Set by Show_Menu, so that a later Loaded does not hide a bar that was already asked to
        /// show.
        /// </summary>
        bool menu_shown;
        bool dock_mode;
        //property

        /// <summary>
        /// The dock bar starts docked at the top centre of the screen.
        /// </summary>
        public bool Dock_Mode
        {
            get => dock_mode;
            set
            {
                // Only this setter writes dock_mode. Set_Dock_Position and Set_Aktive_Position
                // change Einstellungen.Quick_Start_Dock alone, so the two values can differ after
                // the user docks or drags.
                dock_mode = value;
                Einstellungen.Quick_Start_Dock = value;
            }
        }

        //Methoden
        public Tray_Mode_Window()
        {
            // Must come first, because Set_BackGround and lbl_ToolTip use elements created from
            // the XAML.
            InitializeComponent();
            Set_BackGround(Einstellungen.Theme_BackgroundColor, Einstellungen.ButtonForegroundColor);
            Title = Einstellungen.Title;
            //Window Standardset
            this.Min_Height = 5;
            WindowState = WindowState.Normal;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            // Positioning waits for Loaded so that Width and Height are known. Clear detaches this
            // handler.
            this.Loaded += new RoutedEventHandler(Quick_Shot_Window_Loaded);
            lbl_ToolTip.Content = ToolTip_StandartText;
        }

        void Quick_Shot_Window_Loaded(object sender, RoutedEventArgs e)
        {
            // In tray mode the bar stays hidden until the tray icon or the hotkey asks for it.
            if (!Dock_Mode && !menu_shown)
            {
                Hide();
            }
            // The saved flag, not Dock_Mode, decides between the floating and the docked position.
            if (!Einstellungen.Quick_Start_Dock)
            {
                //Set last pos
                if (Einstellungen.Last_Position_X <= 0 || Einstellungen.Last_Position_Y <= 0 || Einstellungen.Last_Position_X >= SystemParameters.PrimaryScreenWidth * Einstellungen.Windows_Scale_Factor || Einstellungen.Last_Position_Y >= SystemParameters.PrimaryScreenHeight * Einstellungen.Windows_Scale_Factor)
                {
                    // The saved position counts as invalid when either coordinate is 0 or less, or
                    // lies past the screen size times Windows_Scale_Factor. An invalid position,
                    // including a bar left exactly at the left or top edge, moves to the
                    // bottom-right corner. For example, a 1920×1080 screen and a 400×60 bar give
                    // (1920−425, 1080−110) = (1495, 970).
                    Last_Position = new Point(SystemParameters.PrimaryScreenWidth - (this.Width + 25), SystemParameters.PrimaryScreenHeight - (this.Height + 50));
                }
                else
                {
                    Last_Position = new Point(Einstellungen.Last_Position_X, Einstellungen.Last_Position_Y);
                }
                // If this position equals Start_Position, Set_Aktive_Position docks the bar again.
                Set_Aktive_Position();
            }
            else
            {
                //Set Dock Position
                Set_Dock_Position();
            }
        }

        /// <summary>
        /// Called from the constructor and again after the options dialog, so a theme change shows
        /// at once. The label takes TextForeGroundColor from the settings, not fg_color.
        /// </summary>
        public void Set_BackGround(Brush bg_color, Brush fg_color)
        {
            this.BG_Grid.Background = bg_color;
            this.BTN_LOGO_Head.Set_BackGround(bg_color, fg_color);
            this.BTN_Rect_Select_QUICK.Set_BackGround(bg_color, fg_color);
            this.BTN_Free_Select_QUICK.Set_BackGround(bg_color, fg_color);
            this.BTN_Window_Select_QUICK.Set_BackGround(bg_color, fg_color);
            this.BTN_Fullscreen_Select_QUICK.Set_BackGround(bg_color, fg_color);
            this.BTN_RECORD_QUICK.Set_BackGround(bg_color, fg_color);
            this.BTN_OPTIONS_QUICK.Set_BackGround(bg_color, fg_color);
            this.BTN_EDITOR_QUICK.Set_BackGround(bg_color, fg_color);
            this.BTN_CLOSE.Set_BackGround(bg_color, fg_color);
            this.BTN_MINIMIZE.Set_BackGround(bg_color, fg_color);
            this.BTN_DOCK.Set_BackGround(bg_color, fg_color);
            this.BTN_OPEN_FOLDER.Set_BackGround(bg_color, fg_color);
            this.BTN_Timer_Select_QUICK.Set_BackGround(bg_color, fg_color);
            this.lbl_ToolTip.Foreground = Einstellungen.TextForeGroundColor;
        }

        private void BTN_MouseMove(object sender, MouseEventArgs e)
        {
            // Sender must be a Button_GR whose Tag holds its hint text.
            Button_GR btn = sender as Button_GR;
            lbl_ToolTip.Content = btn.Tag.ToString();
        }

        private void BTN_MouseLeave(object sender, MouseEventArgs e)
        {
            lbl_ToolTip.Content = ToolTip_StandartText;
        }

        /// <summary>
        /// Docks the bar: top centre, collapsed, topmost, with the new corner stored as both
        /// Start_Position and Last_Position, and the docked flag saved.
        /// </summary>
        public void Set_Dock_Position()
        {
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Top = 0;
            this.Left = SystemParameters.PrimaryScreenWidth / 2  - this.Width / 2;
            if (this.Height != this.Min_Height)
            {
                Thread.Sleep(600); //Wait old animation - finished
            }
            // Collapses to Min_Height; mouse movement over the grid expands it again.
            Move_Height_Animation(this.Min_Height);
            this.Topmost = true;
            // Layout must settle before Left and Top are read, so that Start_Position matches the
            // values Check_Start_Position will later compare.
            this.UpdateLayout();
            Start_Position = new Point(this.Left, this.Top);
            // An immediate Set_Aktive_Position then finds the start position and docks again
            // rather than moving away.
            Last_Position = Start_Position;
            Einstellungen.Quick_Start_Dock = true;
            // Copies the flag into the persistent settings and saves it, so the next start opens
            // docked.
            Sniptool.Properties.Settings.Default.Quick_Start_Dock = Einstellungen.Quick_Start_Dock;
            Sniptool.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Without a FillBehavior set, the animation keeps holding Height after it ends, so a plain
        /// assignment to Height has no visible effect until the animation is removed. Show_Menu
        /// does this by passing null.
        /// </summary>
        private void Move_Height_Animation(double Height)
        {
            DoubleAnimation animation = new DoubleAnimation(Height, Duration);
            this.BeginAnimation(HeightProperty, animation);
        }

        /// <summary>
        /// Called on mouse-up after a drag. It stores the window's current corner in the settings
        /// and in Last_Position.
        /// </summary>
        public void Get_Last_Position()
        {
            this.UpdateLayout();
            Einstellungen.Last_Position_X = Left;
            Einstellungen.Last_Position_Y = Top;
            Last_Position = new Point(Einstellungen.Last_Position_X, Einstellungen.Last_Position_Y);
        }

        /// <summary>
        /// Undocks the bar: moves it to Last_Position, drops topmost and saves the undocked flag.
        /// If that spot is the docked corner, it docks the bar straight back.
        /// </summary>
        public void Set_Aktive_Position()
        {
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            this.Left = Last_Position.X;
            this.Top = Last_Position.Y;
            this.Topmost = false;
            Einstellungen.Quick_Start_Dock = false;
            Sniptool.Properties.Settings.Default.Quick_Start_Dock = Einstellungen.Quick_Start_Dock;
            Sniptool.Properties.Settings.Default.Save();
            this.UpdateLayout();

            if (Check_Start_Position())
            {
                Set_Dock_Position();
            }
        }

        /// <summary>
        /// DragMove returns only after the button is released. The check after it then clears the
        /// docked flag in Einstellungen if the bar ended away from the dock spot; the persistent
        /// settings are not saved here.
        /// </summary>
        private void Move_Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                WindowState = WindowState.Normal;
                DragMove();
                if (!Check_Start_Position())
                {
                    Einstellungen.Quick_Start_Dock = false;
                    Topmost = false;
                }
            }

            // A double-click on the move grid docks the bar.
            if (e.ClickCount == 2)  //double-click
            {
                Set_Dock_Position();
            }
        }

        private bool Check_Start_Position()
        {
            // Exact double comparison; only an untouched docked bar matches.
            if (Left == Start_Position.X && Top == Start_Position.Y)
            {
                return true;
            }
            return false;
        }

        private void BG_Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            // Shrinks only while docked and not already collapsed.
            if (this.Height == Min_Height || !Check_Start_Position())
                return;
            Move_Height_Animation(Min_Height);
        }

        private void BG_Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // While an expansion is running, Height holds an in-between value, so each MouseMove
            // starts a new animation from that value toward the same target.
            if (this.Height == Einstellungen.QuickStartSize.Height || !Check_Start_Position())
            {
                return;
            }
            Move_Height_Animation(Einstellungen.QuickStartSize.Height);
        }

        /// <summary>
        /// Ends every press on the move grid, whether or not it dragged.
        /// </summary>
        private void Move_Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Get_Last_Position();
        }

        private void BTN_MINIMIZE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Handled, so the click does not reach Move_Grid_MouseDown, which restores the bar.
            e.Handled = true;
            // Minimizing leaves the dock state and position unchanged.
            WindowState = WindowState.Minimized;
        }

        private void BTN_DOCK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Set_Dock_Position();
        }

        private void BTN_Timer_Select_QUICK_MouseMove(object sender, MouseEventArgs e)
        {
            // The timer button is a Time_Control, not a Button_GR, so it needs its own hover
            // handler.
            Time_Control btn = sender as Time_Control;
            lbl_ToolTip.Content = btn.Tag.ToString();
        }

        private void BTN_Timer_Select_QUICK_MouseLeave(object sender, MouseEventArgs e)
        {
            lbl_ToolTip.Content = ToolTip_StandartText;
        }

        /// <summary>
        /// Shows the bar; a click on the tray icon brings it up beside the tray.
        /// </summary>
        public void Show_Menu(bool from_tray)
        {
            menu_shown = true;
            // Before Loaded, the Loaded handler still does the positioning. A docked bar is never
            // moved here.
            if (IsLoaded && from_tray && !Dock_Mode)
            {
                // A bar docked before is held at its docked height; beside the tray it opens whole.
                BeginAnimation(HeightProperty, null);
                Height = Einstellungen.QuickStartSize.Height;
                // Same bottom-right corner as the fallback in the Loaded handler.
                Last_Position = new Point(SystemParameters.PrimaryScreenWidth - (this.Width + 25), SystemParameters.PrimaryScreenHeight - (this.Height + 50));
                // Also saves the undocked flag to the persistent settings.
                Set_Aktive_Position();
            }
            Show();
            // Restores the bar if it was minimized, then brings it to the front.
            WindowState = WindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Keeps a later Loaded from hiding or repositioning the bar.
        /// </summary>
        public void Clear()
        {
            this.Loaded -= Quick_Shot_Window_Loaded;
        }

        private void BTN_CLOSE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Closing the bar of the main mode ends the program through the exit timer.
            e.Handled = true;
            Close();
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

        private void BTN_EDITOR_QUICK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.Set_Aktive_Window_Mode(Windows_Helper.Window_Mode.Editor);
        }

        private void BTN_OPTIONS_QUICK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.Open_Options();
            // Reapplies the theme and the chosen main window type from the settings once
            // Open_Options returns.
            Set_BackGround(Einstellungen.Theme_BackgroundColor, Einstellungen.ButtonForegroundColor);
            Windows_Helper.Set_Main_StartWindow(Einstellungen.Aktive_MainWindow_Type);
        }

        private void BTN_OPEN_FOLDER_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.Open_Sniptool_Folder();
        }

        private void lbl_ToolTip_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the vendor web page through the shell; any failure to start it is ignored.
            try
            {
                System.Diagnostics.Process.Start("https://www.toolvendor.example/");
            }
            catch (Exception ex)
            {

            }
        }
    }

    /// <summary>
    /// Win32 structures and user32/dwmapi imports for reading window bounds, titles and class names
    /// and for moving windows and the cursor.
    /// </summary>
    public class Declarations
    {
        /// <summary>
        /// Integer screen point, separate from the WPF Point used by the window code.
        /// </summary>
        public struct Point
        {
            public int x;
            public int y;

            public Point(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }
        /// <summary>
        /// Field order and int size match the Win32 RECT, so it marshals by reference directly.
        /// </summary>
        public struct RECT
        {
            public int Left;        // x position of upper-left corner  
            public int Top;         // y position of upper-left corner  
            public int Right;       // x position of lower-right corner 
            public int Bottom;      // y position of lower-right corner 
        }

        /// <summary>
        /// Attribute for DwmGetWindowAttribute that returns the visible frame bounds, without the
        /// drop shadow that GetWindowRect includes.
        /// </summary>
        public const int DWMWA_EXTENDED_FRAME_BOUNDS = 9;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern Int64 GetWindowRect(IntPtr hwnd, ref RECT lpRect);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool GetClientRect(IntPtr hwnd, ref RECT lpRect);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// Calls the callback once for each top-level window.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.Dll")]
        public static extern Int32 EnumWindows(Get_Window_Rect.WinCallBack x, Int32 y);

        [System.Runtime.InteropServices.DllImport("User32.Dll")]
        public static extern void GetWindowText(Int32 h, System.Text.StringBuilder s, Int32 nMaxCount);

        [System.Runtime.InteropServices.DllImport("User32.Dll")]
        public static extern void GetClassName(Int32 h, System.Text.StringBuilder s, Int32 nMaxCount);

        /// <summary>
        /// cbAttribute is the byte size of RECT, 16.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
        public static extern int DwmGetWindowAttribute(IntPtr hwnd, int dwAttribute, out RECT pvAttribute, int cbAttribute);

        [System.Runtime.InteropServices.DllImport("user32.DLL")]
        public static extern IntPtr FindWindow(string className, string windowName);

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        extern public static bool SetForegroundWindow(IntPtr handle);

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public extern static bool SetCursorPos(int X, int Y);

        [System.Runtime.InteropServices.DllImport("user32")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
    }
}
