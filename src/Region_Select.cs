using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Sniptool
{
	/// <summary>
	/// A rectangle dragged with the mouse (older capture overlays).
	/// </summary>
	public class Region_Select : ScreenShotMoveTool
	{
		private bool move;
		private Point start;
		private Rect pos = new Rect(0, 0, 0, 0);

		public Region_Select()
		{
			IsHitTestVisible = false;
		}

		public override void Screen_MouseDown(object sender, MouseButtonEventArgs e)
		{
			move = true;
			start = e.GetPosition(this);
			pos = new Rect(start, start);
		}

		public override void Screen_MouseMove(object sender, MouseEventArgs e)
		{
			if (move && Mouse.LeftButton == MouseButtonState.Pressed)
			{
				pos = new Rect(start, e.GetPosition(this));
				InvalidateVisual();
			}
		}

		public override void Screen_MouseUp(object sender, MouseButtonEventArgs e)
		{
			move = false;
			InvalidateVisual();
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			drawingContext.DrawRectangle(Einstellungen.ScreenShotFillColor, new Pen(Einstellungen.ScreenShotRectColor, 1.0), pos);
		}

		public override Rect get_Pos()
		{
			return pos;
		}

		public override void set_Pos(Rect rect)
		{
			pos = rect;
			InvalidateVisual();
		}
	}

	/// <summary>
	/// Outlines the top-level window under the cursor (older capture overlays). The overlay's
	/// own origin on the screen turns window bounds into overlay coordinates.
	/// </summary>
	public class Window_Select : Region_Select
	{
		private readonly Point origin;

		public Window_Select() : this(0, 0)
		{
		}

		public Window_Select(double left, double top)
		{
			origin = new Point(left, top);
		}

		public override void Screen_MouseDown(object sender, MouseButtonEventArgs e)
		{
		}

		public override void Screen_MouseMove(object sender, MouseEventArgs e)
		{
			Point cursor = e.GetPosition(this);
			System.Text.StringBuilder className = new System.Text.StringBuilder(100);
			foreach (System.IntPtr window in Win32_Helper.GetChildWindows(System.IntPtr.Zero))
			{
				Win32_Helper.GetClassName(window, className, className.Capacity);
				if (!Win32_Helper.IsWindowVisible(window) || Win32_Helper.IsIconic(window) || Win32_Helper.IsInvisibleWin10BackgroundAppWindow(window) || className.ToString().Contains("Sniptool"))
				{
					continue;
				}
				Win32_Helper.RECT rec;
				Win32_Helper.GetWindowRect(window, out rec);
				Rect bounds = new Rect(rec.Left * Win32_Helper.DPI_Down_Scale - origin.X, rec.Top * Win32_Helper.DPI_Down_Scale - origin.Y, (rec.Right - rec.Left) * Win32_Helper.DPI_Down_Scale, (rec.Bottom - rec.Top) * Win32_Helper.DPI_Down_Scale);
				// The list runs from the topmost window down, so the first hit is the visible one.
				if (bounds.Contains(cursor))
				{
					set_Pos(bounds);
					return;
				}
			}
		}
	}
}
