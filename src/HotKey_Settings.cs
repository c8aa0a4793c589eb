using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Sniptool
{
    /// <summary>
    /// Joins the stored hotkeys, the hotkey window and the system-wide registration. The hotkeys
    /// are registered on a message-only window that lives as long as the program, since every
    /// main window closes at a mode switch.
    /// </summary>
    public static class HotKey_Settings
    {
        public static HotKey_Manager Hot_Key_Manager;
        public static Panel Hotkey_Controls_List;
        public static bool Hotkey_Load_Error;

        private const int WM_HOTKEY = 0x0312;
        private static HwndSource hotkey_window;
        private static readonly List<Action> hotkey_actions = new List<Action>();

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// Loads the hotkeys after the settings, saves the defaults when there was no file, and
        /// registers them.
        /// </summary>
        public static void Load_HotKeys()
        {
            Hot_Key_Manager = new HotKey_Manager();
            Hot_Key_Manager.Load_HotKeys();
            if (Hotkey_Load_Error)
            {
                Hot_Key_Manager.Save_HotKeys();
            }
            Register_HotKeys();
        }

        /// <summary>
        /// Opens the hotkey window over the owner, takes the edited hotkeys back, saves and
        /// registers them again. While the window is open no hotkey is registered, so a pressed
        /// combination reaches the editing control.
        /// </summary>
        public static void Change_HotKeys(bool show_window, Window owner)
        {
            if (!show_window)
            {
                return;
            }
            Unregister_HotKeys();
            Hotkey_Manager_Window win = new Hotkey_Manager_Window();
            win.Owner = owner;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.ShowDialog();

            Hot_Key_Manager.Rect_ScreenShot_HotKey.Set_Hot_Key(win.key_Rect_Screen.Aktive_Item);
            Hot_Key_Manager.Free_ScreenShot_HotKey.Set_Hot_Key(win.key_Free_Screen.Aktive_Item);
            Hot_Key_Manager.Window_ScreenShot_HotKey.Set_Hot_Key(win.key_Window_Screen.Aktive_Item);
            Hot_Key_Manager.Fullscreen_ScreenShot_HotKey.Set_Hot_Key(win.key_Fullscreen_Screen.Aktive_Item);
            Hot_Key_Manager.Record_ScreenShot_HotKey.Set_Hot_Key(win.key_Record_Screen.Aktive_Item);
            Hot_Key_Manager.Record_GIF_ScreenShot_HotKey.Set_Hot_Key(win.key_Record_GIF_Screen.Aktive_Item);
            Hot_Key_Manager.Quick_Aktive_Mode_HotKey.Set_Hot_Key(win.key_Show_Aktive_Mode.Aktive_Item);
            Hot_Key_Manager.Save_HotKeys();
            Register_HotKeys();
        }

        public static void Register_HotKeys()
        {
            if (hotkey_window == null)
            {
                // HWND_MESSAGE (-3) as parent makes a window that only receives messages.
                hotkey_window = new HwndSource(new HwndSourceParameters("Sniptool_HotKeys") { ParentWindow = new IntPtr(-3), Width = 0, Height = 0 });
                hotkey_window.AddHook(HotKey_WndProc);
            }
            Unregister_HotKeys();
            Register(Hot_Key_Manager.Rect_ScreenShot_HotKey, Windows_Helper.Rectangle_ScreenShot);
            Register(Hot_Key_Manager.Free_ScreenShot_HotKey, Windows_Helper.Free_ScreenShot);
            Register(Hot_Key_Manager.Window_ScreenShot_HotKey, Windows_Helper.Window_ScreenShot);
            Register(Hot_Key_Manager.Fullscreen_ScreenShot_HotKey, Windows_Helper.FullScreen_ScreenShot);
            Register(Hot_Key_Manager.Record_ScreenShot_HotKey, Windows_Helper.Record_MPEG_ScreenShot);
            Register(Hot_Key_Manager.Record_GIF_ScreenShot_HotKey, Windows_Helper.Record_GIF_ScreenShot);
            Register(Hot_Key_Manager.Quick_Aktive_Mode_HotKey, () => Windows_Helper.Show_Aktive_Window_Hotkey(Windows_Helper.Aktive_Window_Mode));
        }

        private static void Register(Hotkey_Items item, Action action)
        {
            hotkey_actions.Add(action);
            if (item.is_enabled && item.Key != Key.None)
            {
                RegisterHotKey(hotkey_window.Handle, hotkey_actions.Count, (uint)item.Key_Modifier, (uint)KeyInterop.VirtualKeyFromKey(item.Key));
            }
        }

        private static void Unregister_HotKeys()
        {
            for (int id = 1; id <= hotkey_actions.Count; id++)
            {
                UnregisterHotKey(hotkey_window.Handle, id);
            }
            hotkey_actions.Clear();
        }

        private static IntPtr HotKey_WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            int id = wParam.ToInt32();
            if (msg == WM_HOTKEY && id >= 1 && id <= hotkey_actions.Count)
            {
                handled = true;
                hotkey_actions[id - 1]();
            }
            return IntPtr.Zero;
        }
    }
}
