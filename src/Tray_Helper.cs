/*
 * Puts the program into the system tray and takes it out again. Load_Tray_Mode builds one
 * NotifyIcon from an embedded icon resource, shows a balloon only while
 * Einstellungen.First_in_Tray is true, and then opens the tray window. Remove_Tray_Mode hides and
 * disposes the icon. The static _notifyIcon is the shared state: non-null means tray mode is
 * active, so a second load does nothing. A click on the icon opens the tray window's menu if that
 * window exists.
 */
using System.IO;
using System;
using System.Windows;
using System.Windows.Forms;

namespace Sniptool
{
    public static class Tray_Helper
    {
        private static NotifyIcon _notifyIcon;

        public static void Load_Tray_Mode()
        {
            if (_notifyIcon != null)
            {
                return;
            }

            _notifyIcon = new NotifyIcon();

            Stream ico = System.Windows.Application.GetResourceStream(new Uri(@"pack://application:,,,/Editor/Images/sniptool_icon.ico", UriKind.RelativeOrAbsolute)).Stream;
            _notifyIcon.Icon = new System.Drawing.Icon(ico);
            ico.Dispose();
            ico.Close();

            _notifyIcon.Text = "Sniptool";
            _notifyIcon.BalloonTipText = "Sniptool";
            _notifyIcon.Visible = true;

            _notifyIcon.MouseClick += _notifyIcon_MouseClick;

            if (Einstellungen.First_in_Tray == true)
            {
                _notifyIcon.ShowBalloonTip(3);
                // The flag is cleared right after the balloon, so later entries into tray mode
                // show no balloon.
                Einstellungen.First_in_Tray = false;
            }
            Windows_Helper.Open_Tray_Window();
        }

        public static void Remove_Tray_Mode()
        {
            if (_notifyIcon != null)
            {
                _notifyIcon.Visible = false;
                // The icon is hidden and released before the reference is dropped, so no orphan
                // icon stays in the tray. A later Load_Tray_Mode then creates a new one.
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }
        }

        static void _notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if(Windows_Helper.tray_win != null)
            {
                Windows_Helper.tray_win.Show_Menu(true);
            }
        }
    }
}
