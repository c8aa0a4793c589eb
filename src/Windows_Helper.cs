/*
 * Manages the application's top-level windows and the screen capture flow through static state
 * shared by every method. At startup Set_Main_StartWindow picks a main window mode: editor, start
 * window, dock bar or tray. Set_Aktive_Window_Mode closes the other main windows and opens the
 * chosen one. Each Open_ method creates its window only while its field is null, and each Closed
 * handler clears that field and switches back to the main mode when another mode was active. A
 * capture hides Aktive_Window, shows a selection window and sends the finished selection to the
 * editor, a save window, the clipboard or a recorder. A 250 ms exit timer asks to close the
 * application once the main mode is active and none of its windows are open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using static Sniptool.BG_ScreenShotWindow;

namespace Sniptool
{
    /// <summary>
    /// Holds the state shared across all windows, so every member is static.
    /// </summary>
    public static class Windows_Helper
    {
        /// <summary>
        /// Non-null only while a capture is in progress; Start_ScreenShot refuses to begin another
        /// capture until Screen_ScreenShot_Finished sets it back to null.
        /// </summary>
        public static BG_ScreenShotWindow screen_win;
        public static Autosave_Window auto_save_win;
        public static Quick_Save_Window quick_save_win;
        public static Editor_Window editor_win;
        public static Start_Window start_win;
        public static EINSTELLUNGEN_Window Settings_win;
        public static Tray_Mode_Window tray_win;
        /// <summary>
        /// Uses the same class as tray_win and is told apart only by Dock_Mode being set to true in
        /// Open_Dock_Window.
        /// </summary>
        public static Tray_Mode_Window dock_win;
        public static Record_Window record_win;
        public static Upload_History_Explorer upload_win;
        public static Watermark_Options watermark_win;
        public enum Window_Mode
        {
            None,
            Editor,
            Start_Window,
            Tray_Window,
            Dock_Window
        }
        public enum ScreenShot_Mode
        {
            Editor,
            Quick_Shot,
            Auto_Save,
            Clipboard
        }
        /// <summary>
        /// Changed only by Set_Aktive_Window_Mode; the exit timer compares it with
        /// Main_Window_Mode.
        /// </summary>
        public static Window_Mode Aktive_Window_Mode;
        /// <summary>
        /// Read when a selection finishes outside editor mode; nothing in this class assigns it.
        /// </summary>
        public static ScreenShot_Mode Aktive_Screenshot_Mode;
        /// <summary>
        /// Created once for the whole process; Set_Main_StartWindow restarts it on each call.
        /// </summary>
        static DispatcherTimer exit_timer = new DispatcherTimer();
        /// <summary>
        /// Created anew for every capture and set back to null when that capture finishes.
        /// </summary>
        static DispatcherTimer start_timer;
        /// <summary>
        /// Start ScreenShot Procedure
        /// </summary>
        static void Start_ScreenShot(Screenshot_Select_Control.Select_Type _type)
        {
            if(auto_save_win != null)
            {
                auto_save_win.Close();
            }
            if (screen_win != null)
            {
                return;
            }         

            Win32_Helper.Show_Window(false, Aktive_Window);
            // Blocks the UI thread for the configured number of whole seconds; for example, a
            // value of 3 waits 3000 ms, and 0 adds no delay.
            Thread.Sleep(Einstellungen.Wait_Time_Screenshot * 1000);
            // The timer is created for every selection type, even when it is never started.
            // Screen_ScreenShot_Finished stops it and detaches its handler without checking it for
            // null.
            start_timer = new DispatcherTimer();
            start_timer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            start_timer.Tick += Start_timer_Tick;
            Make_ScreenShot_Helper.Generate_Rect_Screenshot(new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight));
            screen_win = new BG_ScreenShotWindow(_type);            
            screen_win.ScreenShot_Finished += Screen_ScreenShot_Finished;
            // Input stays off until the timer's first tick 50 ms later. A full-screen selection
            // never starts the timer, so that window is never enabled here.
            screen_win.IsEnabled = false;
            screen_win.Show();
            
            if(_type != Screenshot_Select_Control.Select_Type.FullScreen)
            {
                start_timer.Start();
            }
        }
        /// <summary>
        /// Runs at most once per capture: it enables and activates the selection window, then stops
        /// its own timer.
        /// </summary>
        private static void Start_timer_Tick(object sender, EventArgs e)
        {
            screen_win.IsEnabled = true;
            screen_win.Focus();
            screen_win.Activate();
            start_timer.Stop();
            start_timer.IsEnabled = false;
        }

        /// <summary>
        /// Held in a static field so the mutex stays referenced, and so owned, for the life of the
        /// process.
        /// </summary>
        private static System.Threading.Mutex _instanceMutex = null;
        /// <summary>
        /// Requests initial ownership of a mutex named "Sniptool". If createdNew comes back false,
        /// another process already created that name, so this one shows a message and exits.
        /// </summary>
        public static void Check_Is_Running()
        {
            bool createdNew;
            _instanceMutex = new Mutex(true, "Sniptool", out createdNew);
            if (!createdNew)
            {
                string[] commandLineArgs = System.Environment.GetCommandLineArgs();
                if (commandLineArgs != null && commandLineArgs.Length > 1)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    for (int i = 1; i < commandLineArgs.Length; i++)
                    {
                        sb.AppendLine(commandLineArgs[i]);
                    }

                    string test = sb.ToString();
                }
                MessageBox.Show("Sniptool is already running !", "Sniptool", MessageBoxButton.OK, MessageBoxImage.Information);
                Environment.Exit(0);
            }
        }
        /// <summary>
        /// When no confirmation is configured, it saves the settings, removes temp files and ends
        /// the process right away. Otherwise it asks first. If the user declines, it reopens the
        /// main mode's window and returns false.
        /// </summary>
        public static bool Close_Application()
        {
            if (!Einstellungen.Close_Sniptool_Dialog)
            {
                Einstellungen.Einstellungen_SPEICHERN();
                Save_Image_Helper.Remove_Temp_Files();
                Environment.Exit(0);
                return true;
            }
            else
            {
                NEW_Window dlg = new NEW_Window("Close Sniptool ?", NEW_Window.IconType.Close);
                dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dlg.ShowDialog();
                if (dlg.Yes)
                {
                    Einstellungen.Einstellungen_SPEICHERN();
                    Save_Image_Helper.Remove_Temp_Files();
                    Environment.Exit(0);
                    return true;
                }
                else
                {
                    // Reopening the main window matters here. Without it, the exit timer would
                    // find no main window on its next tick and show the dialog again.
                    Set_Aktive_Window_Mode(Main_Window_Mode);
                    return false;
                }
            }

        }
        /// <summary>
        /// Does nothing if an editor is already open. The new window becomes Aktive_Window, so
        /// later captures hide and show it.
        /// </summary>
        public static void Open_Editor()
        {
            if (editor_win != null)
            {
                return;
            }
            editor_win = new Editor_Window();
            editor_win.Closed += Editor_win_Closed;
            editor_win.Show();
            Aktive_Window = editor_win;
        }

        /// <summary>
        /// Nulling the field lets Open_Editor create a fresh window later. If the editor is not the
        /// main mode, the main mode's window is reopened. If it is the main mode, nothing reopens,
        /// and the exit timer will then offer to close the application.
        /// </summary>
        private static void Editor_win_Closed(object sender, EventArgs e)
        {
            editor_win.Clear();
            editor_win.Closed -= Editor_win_Closed;
            editor_win = null;
            if (Main_Window_Mode != Window_Mode.Editor)
            {
                Set_Aktive_Window_Mode(Main_Window_Mode);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Same single-instance pattern as Open_Editor, used for the start window.
        /// </summary>
        public static void Open_Start_Window()
        {
            if (start_win != null)
            {
                return;
            }
            start_win = new Start_Window();
            start_win.Closed += Start_win_Closed;
            start_win.Show();
            Aktive_Window = start_win;
        }

        /// <summary>
        /// Same teardown as Editor_win_Closed; reopens the main mode unless the start window is the
        /// main mode.
        /// </summary>
        private static void Start_win_Closed(object sender, EventArgs e)
        {
            start_win.Clear();
            start_win.Closed -= Start_win_Closed;
            start_win = null;
            if (Main_Window_Mode != Window_Mode.Start_Window)
            {
                Set_Aktive_Window_Mode(Main_Window_Mode);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Dock_Mode is set before Show, so the window opens already in dock form with its menu
        /// hidden.
        /// </summary>
        public static void Open_Dock_Window()
        {
            if (dock_win != null)
            {
                return;
            }
            dock_win = new Tray_Mode_Window();
            dock_win.Closed += Dock_win_Closed;
            dock_win.Dock_Mode = true;
            dock_win.Show_Menu(false);
            dock_win.Show();
            Aktive_Window = dock_win;
        }

        /// <summary>
        /// Same teardown as the other Closed handlers; reopens the main mode unless the dock is the
        /// main mode.
        /// </summary>
        private static void Dock_win_Closed(object sender, EventArgs e)
        {
            dock_win.Clear();
            dock_win.Closed -= Dock_win_Closed;
            dock_win = null;
            if (Main_Window_Mode != Window_Mode.Dock_Window)
            {
                Set_Aktive_Window_Mode(Main_Window_Mode);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Set_Aktive_Window_Mode's tray case calls Tray_Helper.Load_Tray_Mode rather than this
        /// method.
        /// </summary>
        public static void Open_Tray_Window()
        {
            if (tray_win != null)
            {
                return;
            }
            tray_win = new Tray_Mode_Window();
            tray_win.Closed += Tray_win_Closed;
            tray_win.Show();
            Aktive_Window = tray_win;
        }

        private static void Tray_win_Closed(object sender, EventArgs e)
        {
            tray_win.Clear();
            tray_win.Closed -= Tray_win_Closed;
            tray_win = null;

            // Closing the tray window also removes tray mode before any switch back to the main
            // mode.
            Tray_Helper.Remove_Tray_Mode();

            if (Main_Window_Mode != Window_Mode.Tray_Window)
            {
                Set_Aktive_Window_Mode(Main_Window_Mode);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Modal: ShowDialog returns only after the window closes. A caller inside
        /// Screen_ScreenShot_Finished therefore waits here before the capture is torn down.
        /// Clipboard mode passes only_Clipboard as true.
        /// </summary>
        public static void Open_Quick_Save_Window(BitmapImage _img, BitmapImage _bg_img, Rect _pos, System.Collections.Generic.List<Point> _points, bool only_Clipboard)
        {
            quick_save_win = new Quick_Save_Window(_img, _bg_img, only_Clipboard);
            quick_save_win.Set_Position(_pos, _points);
            quick_save_win.Closed += Quick_save_win_Closed;
            quick_save_win.ShowDialog();
        }
        private static void Quick_save_win_Closed(object sender, EventArgs e)
        {
            quick_save_win.Clear();
            quick_save_win.Closed -= Quick_save_win_Closed;
            quick_save_win.Close();
            quick_save_win = null;
        }
        /// <summary>
        /// An image takes precedence over a path. A path is used only when no image is given and it
        /// is not the empty string. With neither, no window opens. The window is not modal; its
        /// ScreenShot_Finished event tears it down.
        /// </summary>
        public static void Open_Auto_Save_Window(BitmapImage _img, string _path)
        {
            if (auto_save_win != null)
            {
                auto_save_win = null;
            }
            if (_img != null)
            {
                auto_save_win = new Autosave_Window(_img);
            }
            else if (_path != string.Empty)
            {
                auto_save_win = new Autosave_Window(_path);
            }
            else
            {
                return;
            }
                  
            auto_save_win.ScreenShot_Finished += Auto_save_win_ScreenShot_Finished;
            auto_save_win.Show();
        }
        /// <summary>
        /// Runs when the autosave window reports it is done; it clears, detaches and closes the
        /// window, then frees the field for the next capture.
        /// </summary>
        private static void Auto_save_win_ScreenShot_Finished(object sender, EventArgs e)
        {
            auto_save_win.Clear();
            auto_save_win.ScreenShot_Finished -= Auto_save_win_ScreenShot_Finished;
            auto_save_win.Close();
            auto_save_win = null;
        }

        /// <summary>
        /// Set by Record_MPEG_ScreenShot or Record_GIF_ScreenShot before a capture starts; read
        /// when that selection finishes as a recording.
        /// </summary>
        private static Record_Window.Record_Type Aktive_Record_Type;

        /// <summary>
        /// Blocks until the recording window closes. A non-empty Save_Record_String is then passed
        /// as a file path to the autosave window.
        /// </summary>
        public static void Open_Record_Window(Rect _area_size, Record_Window.Record_Type _record_type)
        {
            record_win = new Record_Window(_area_size, _record_type);
            record_win.ShowDialog();
            if(record_win.Save_Record_String != string.Empty)
            {
                Open_Auto_Save_Window(null, record_win.Save_Record_String);
            }
            record_win.Clear();
            record_win.Close();
            record_win = null;
        }

        /// <summary>
        /// Both the hotkey button and the enable-hotkeys box open the hotkey change. After the
        /// modal dialog closes, settings are saved right away.
        /// </summary>
        public static void Open_Options()
        {
            Settings_win = new EINSTELLUNGEN_Window();
            Settings_win.BTN_HOTKEY_OPTIONS.MouseDown += (a, b) =>
            {
                HotKey_Settings.Change_HotKeys(true, Settings_win);
            };
            Settings_win.box_Enable_HotKeys.MouseDown += (a, b) =>
            {
                HotKey_Settings.Change_HotKeys(true, Settings_win);
            };
            Settings_win.ShowDialog();
            Settings_win.Clear();
            Einstellungen.Einstellungen_SPEICHERN();
        }
        /// <summary>
        /// Shown modally and centred on the given owner window.
        /// </summary>
        public static void Open_Watermark_Options(Window owner)
        {
            watermark_win = new Watermark_Options();
            watermark_win.Owner = owner;
            watermark_win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            watermark_win.ShowDialog();
        }
        /// <summary>
        /// A null owner centres the dialog on the screen instead of on an owner. The field is
        /// cleared once the modal dialog returns.
        /// </summary>
        public static void Open_Upload(Window owner)
        {
            upload_win = new Upload_History_Explorer();
            if (owner != null)
            {
                upload_win.Owner = owner;
                upload_win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                upload_win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            upload_win.ShowDialog();
            upload_win = null;
        }
        /// <summary>
        /// Any exception from starting the process is swallowed, so a failure to open the folder
        /// gives no message.
        /// </summary>
        public static void Open_Sniptool_Folder()
        {
            string folder = Einstellungen.Sniptool_Folder;
            try
            {
                System.Diagnostics.Process.Start(folder);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Ends every capture. It routes a valid selection, shows the hidden window again and stops
        /// the start timer. It then closes the selection window, drops the static capture images
        /// and forces a full garbage collection.
        /// </summary>
        private static void Screen_ScreenShot_Finished(object sender, EventArgs e)
        {
            if (screen_win == null)
            {
                return;
            }
            // While the editor is the active window, a finished selection goes to the editor,
            // whatever screenshot mode is chosen. A recording takes the branch below.
            if (Aktive_Window_Mode == Window_Mode.Editor && !screen_win.Is_Record)
            {
                // An all-zero rectangle counts as no selection, so nothing is routed and the
                // capture is simply torn down.
                if (screen_win.Screenshot_IMAGE != null && screen_win.Screenshot_RECTANGLE != new Rect(0, 0, 0, 0))
                {
                    Set_Aktive_ScreenShot_Mode(ScreenShot_Mode.Editor);
                }
            }
            else
            {
                if (screen_win.Screenshot_IMAGE != null && screen_win.Screenshot_RECTANGLE != new Rect(0, 0, 0, 0))
                {                 
                if (!screen_win.Is_Record)
                {
                    // Outside the editor, the selection goes to the save path chosen by the
                    // current screenshot mode.
                    Set_Aktive_ScreenShot_Mode(Aktive_Screenshot_Mode);
                }
                }
                if (screen_win.Screenshot_IMAGE != null && screen_win.Screenshot_RECTANGLE != new Rect(0, 0, 0, 0) && screen_win.Is_Record)
                {
                    // Recording happens while the selection window is still open.
                    // Open_Record_Window blocks until the recording ends, so the teardown below
                    // waits for it.
                    Open_Record_Window(screen_win.Screenshot_RECTANGLE, Aktive_Record_Type);
                }
            }
            // Tray mode has no visible main window to bring back, so Aktive_Window stays hidden;
            // it is hidden through WPF as well, so the next Show brings the bar back.
            if (Aktive_Window_Mode != Window_Mode.Tray_Window)
            {
                // Reverses the hide done in Start_ScreenShot. If the editor was opened during
                // routing, Aktive_Window now refers to it.
                Win32_Helper.Show_Window(true, Aktive_Window);
            }
            else if (Aktive_Window != null)
            {
                Aktive_Window.Hide();
            }
            // Must come after routing; start_timer exists here because Start_ScreenShot creates it
            // before it sets screen_win.
            start_timer.Stop();
            start_timer.IsEnabled = false;
            start_timer.Tick -= Start_timer_Tick;
            start_timer = null;

            screen_win.Clear();
            screen_win.ScreenShot_Finished -= Screen_ScreenShot_Finished;

            Win32_Helper.DeleteObject(new WindowInteropHelper(screen_win).Handle);            
            
            screen_win.Close();
            screen_win = null;

            // Releases the static bitmaps from this capture so the collection below can reclaim
            // them.
            Make_ScreenShot_Helper.Rect_ScreenShot_image = null;
            Make_ScreenShot_Helper.Path_ScreenShot_image = null;
            sender = null;
            e = null;

            // The first collection queues finalizers for unreachable objects. The wait runs those
            // finalizers, and the second blocking collection reclaims what they released.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);
            GC.WaitForPendingFinalizers();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);
        }

        /// <summary>
        /// Stays None until Set_Main_StartWindow runs; the Closed handlers and the close dialog
        /// return to this mode.
        /// </summary>
        public static Window_Mode Main_Window_Mode = Window_Mode.None;
        /// <summary>
        /// Maps a saved name to a mode, and any unrecognised name becomes Start_Window. For
        /// example, "Tray_Window" also sets First_in_Tray. The mode is switched only when it
        /// differs, and its ToString name, such as "Dock_Window", is saved. That saved name is one
        /// of the strings this method accepts.
        /// </summary>
        public static void Set_Main_StartWindow(string _window)
        {
            Window_Mode _mode = Window_Mode.Start_Window;
            if(_window == "Start_Window") 
            {
                _mode = Window_Mode.Start_Window;
            }
            if (_window == "Editor")
            {
                _mode = Window_Mode.Editor;
            }
            if(_window == "Dock_Window")
            {
                _mode = Window_Mode.Dock_Window;
            }
            if (_window == "Tray_Window")
            {
                Einstellungen.First_in_Tray = true;
                _mode = Window_Mode.Tray_Window;
            }
            if(_mode != Main_Window_Mode)
            {
                Set_Aktive_Window_Mode(_mode);
            }
            Main_Window_Mode = _mode;
            Einstellungen.Aktive_MainWindow_Type = _mode.ToString();
            exit_timer.Stop();
            exit_timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            exit_timer.Start();
            // The handler is attached once, however often the main mode is set.
            exit_timer.Tick -= Exit_timer_Tick;
            exit_timer.Tick += Exit_timer_Tick;
        }

        /// <summary>
        /// Polls every 250 ms. Example: the main mode is Editor and the user closes the editor.
        /// Editor_win_Closed nulls the field without switching modes, so Aktive_Window_Mode is
        /// still Editor. With all four fields null, the next tick offers to close.
        /// </summary>
        private static void Exit_timer_Tick(object sender, EventArgs e)
        {
            if (Aktive_Window_Mode == Main_Window_Mode && start_win == null && editor_win == null && tray_win == null && dock_win == null)
            {
                // The timer pauses while the close dialog is open, so only one dialog shows.
                exit_timer.Stop();
                Close_Application();
                // Reached only if the user declined, in which case Close_Application has already
                // reopened the main window.
                exit_timer.Start();
            }
        }
        
        /// <summary>
        /// Closing a window raises its Closed handler right away. That handler may call this method
        /// again when that window's mode is not the main mode. A nested call can open the main
        /// window, which a later check in the same case then closes again before the target window
        /// opens.
        /// </summary>
        public static void Set_Aktive_Window_Mode(Window_Mode _mode)
        {
            if (auto_save_win != null)
            {
                auto_save_win.Close();
            }
            switch (_mode)
            {
                case Window_Mode.Editor:
                    if (start_win != null)
                    {
                        start_win.Close();
                    }
                    if (tray_win != null)
                    {
                        tray_win.Close();
                    }
                    if (dock_win != null)
                    {
                        dock_win.Close();
                    }
                    Open_Editor();
                    Aktive_Window_Mode = _mode;
                    break;
              
                case Window_Mode.Start_Window:
                    if (editor_win != null)
                    {
                        editor_win.Close();
                    }
                    if (tray_win != null)
                    {
                        tray_win.Close();
                    }
                    if (dock_win != null)
                    {
                        dock_win.Close();
                    }
                    Open_Start_Window();
                    Aktive_Window_Mode = _mode;
                    break;            
                case Window_Mode.Dock_Window:
                    if (editor_win != null)
                    {
                        editor_win.Close();
                    }
                    if (start_win != null)
                    {
                        start_win.Close();
                    }
                    if (tray_win != null)
                    {
                        tray_win.Close();
                    }                   
                    Open_Dock_Window();
                    Aktive_Window_Mode = _mode;
                    break;

                case Window_Mode.Tray_Window:
                    if (editor_win != null)
                    {
                        editor_win.Close();
                    }
                    if (start_win != null)
                    {
                        start_win.Close();
                    }
                    if (dock_win != null)
                    {
                        dock_win.Close();
                    }
                    // Tray mode is loaded through Tray_Helper instead of Open_Tray_Window.
                    Tray_Helper.Load_Tray_Mode();
                    Aktive_Window_Mode = _mode;
                    break;               
                // None changes nothing, not even Aktive_Window_Mode.
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Brings back the given mode's window for a hotkey. The editor and start window are
        /// restored and activated. Tray and dock windows get Show_Menu(false). If that window is
        /// not open, nothing happens.
        /// </summary>
        public static void Show_Aktive_Window_Hotkey(Window_Mode _mode)
        {
            switch (_mode)
            {
                case Window_Mode.Editor:
                    if (editor_win != null)
                    {
                        SystemCommands.RestoreWindow(editor_win);
                        editor_win.Activate();                        
                    }
                    break;               
                case Window_Mode.Start_Window:
                    if (start_win != null)
                    {
                        SystemCommands.RestoreWindow(start_win);
                        start_win.Activate();
                    }
                    break;               
                case Window_Mode.Tray_Window:
                    if (tray_win != null)
                    {
                        tray_win.Show_Menu(false);
                    }
                    break;             
                case Window_Mode.Dock_Window:
                    if (dock_win != null)
                    {
                        dock_win.Show_Menu(false);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads the selection from screen_win, so it must run while the capture window still
        /// exists. The clipboard copy at the end applies in every mode when Autosave_Clipboard is
        /// set.
        /// </summary>
        private static void Set_Aktive_ScreenShot_Mode(ScreenShot_Mode _mode)
        {
            switch (_mode)
            {
                case ScreenShot_Mode.Editor:
                    if(editor_win != null)
                    {
                        
                        // Unless ScreenShot_Combine is set, the new image replaces the drawing
                        // area's content instead of being added beside it.
                        if (!Einstellungen.ScreenShot_Combine)
                        {
                            editor_win.Clear_DrawArea();
                        }
                        editor_win.Add_Image_Control(screen_win.Screenshot_IMAGE, null);
                    }
                    else
                    {
                        // With no editor open, switching to editor mode opens one and closes the
                        // other main windows before the image is added.
                        Set_Aktive_Window_Mode(Window_Mode.Editor);
                        editor_win.Add_Image_Control(screen_win.Screenshot_IMAGE, null);
                    }
                    break;
                case ScreenShot_Mode.Quick_Shot:
                    Open_Quick_Save_Window(screen_win.Screenshot_IMAGE, screen_win.Background_img, screen_win.Screenshot_RECTANGLE, screen_win.Screenshot_POINTS, false);
                    break;
                case ScreenShot_Mode.Auto_Save:
                    Open_Auto_Save_Window(screen_win.Screenshot_IMAGE, null);
                    break;
                case ScreenShot_Mode.Clipboard:
                    Open_Quick_Save_Window(screen_win.Screenshot_IMAGE, screen_win.Background_img, screen_win.Screenshot_RECTANGLE, screen_win.Screenshot_POINTS, true);
                    break;
                default:
                    break;
            }
            if (Einstellungen.Autosave_Clipboard)
            {
                Save_Image_Helper.Save_Image_To_Clipboard(null, screen_win.Screenshot_IMAGE);
            }
        }

        /// <summary>
        /// Auto_Detect_Rect decides whether the rectangle selection also offers detected child
        /// windows.
        /// </summary>
        public static void Rectangle_ScreenShot()
        {
            if (Einstellungen.Auto_Detect_Rect)
            {
                Start_ScreenShot(Screenshot_Select_Control.Select_Type.Rect_And_ChilWindow);
            }
            else
            {
                Start_ScreenShot(Screenshot_Select_Control.Select_Type.Rectangle);
            }
        }
        public static void Free_ScreenShot()
        {
            Start_ScreenShot(Screenshot_Select_Control.Select_Type.FreeHand);
        }
        public static void Window_ScreenShot()
        {
            Start_ScreenShot(Screenshot_Select_Control.Select_Type.Window);
        }
        public static void FullScreen_ScreenShot()
        {
            Start_ScreenShot(Screenshot_Select_Control.Select_Type.FullScreen);
        }
        /// <summary>
        /// The record type is set and the capture started only when ffmpeg is present. Otherwise
        /// the download dialog is shown instead.
        /// </summary>
        public static void Record_MPEG_ScreenShot()
        {
            if (Check_Allow_Record())
            {
                Aktive_Record_Type = Record_Window.Record_Type.Record_MPEG;
                Start_ScreenShot(Screenshot_Select_Control.Select_Type.Rect_And_NormalWindow);
            }
        }
        public static void Record_GIF_ScreenShot()
        {
            if (Check_Allow_Record())
            {
                Aktive_Record_Type = Record_Window.Record_Type.Record_GIF;
                Start_ScreenShot(Screenshot_Select_Control.Select_Type.Rect_And_NormalWindow);
            }
        }

        /// <summary>
        /// Looks for ffmpeg.exe in External\FFMPEG under the Sniptool folder. If it is missing, a
        /// modal download dialog is shown and false is returned even after the dialog closes, so
        /// the user must start the recording again.
        /// </summary>
        private static bool Check_Allow_Record()
        {
            if (!File.Exists(System.IO.Path.Combine(Einstellungen.Sniptool_Folder, "External", "FFMPEG", "ffmpeg.exe")))
            {
                Download_FFMPEG_Window win = new Download_FFMPEG_Window();
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                win.ShowDialog();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Set by each Open_ method for the main windows. Start_ScreenShot hides this window, and
        /// Screen_ScreenShot_Finished shows it again.
        /// </summary>
        public static Window Aktive_Window;
    }
}
