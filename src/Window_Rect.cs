using System.Windows;

namespace Sniptool
{
    /// <summary>
    /// One window under the cursor that the selection control can snap to.
    /// </summary>
    public class Window_Rect
    {
        public Window_Rect(Rect rect, int zIndex, string className)
        {
            Rect = rect;
            Z_Index = zIndex;
            ClassName = className;
        }

        public Rect Rect { get; }
        public int Z_Index { get; }
        public string ClassName { get; }
        public Size Size => Rect.Size;
        public double X => Rect.X;
        public double Y => Rect.Y;
        public double Width => Rect.Width;
        public double Height => Rect.Height;
    }

    public class Get_Window_Rect
    {
        public delegate bool WinCallBack(int hwnd, int lParam);
    }
}
