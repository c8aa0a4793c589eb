/*
 * Abstract Canvas base for tools driven by mouse down, move and up handlers. Subclasses report and
 * accept their bounds through get_Pos and set_Pos and share the Points and Window_Move fields.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sniptool {
    public abstract class ScreenShotMoveTool : Canvas	{
        public List<Point> Points;
        public bool Window_Move;

        public abstract void Screen_MouseMove(object sender, MouseEventArgs e);
        public abstract void Screen_MouseDown(object sender, MouseButtonEventArgs e);
        public abstract void Screen_MouseUp(object sender, MouseButtonEventArgs e);

        public abstract Rect get_Pos();
        public abstract void set_Pos(Rect rect);
    }
}
