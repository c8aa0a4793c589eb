/*
 * Keeps a window's last state, bounds and maximized flag; Win_State_Helper holds two static
 * records, one for the editor and one for the start window. First_load is true while the bounds
 * are still the empty rect 0,0,0,0.
 */
using System.Windows;

namespace Sniptool
{
    public class Last_Win_State
    {
        public WindowState Window_State { get; set; }
        public Rect Window_Position { get; set; }
        public bool Is_Maximized { get; set; }

        public bool First_load()
        {
            if (Window_Position == new Rect(0, 0, 0, 0))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
    public static class Win_State_Helper
    {
        public static Last_Win_State Last_Editor_State = new Last_Win_State();

        public static Last_Win_State Last_Start_Window_State = new Last_Win_State();
    }
}
