/*
 * Lets the user draw a freehand lasso over the screen. Mouse-down starts a fresh Points list,
 * moves with the left button held append points and request a redraw, and mouse-up ends the
 * stroke. OnRender draws the points as a closed, filled and outlined shape only while a stroke is
 * in progress. get_Pos reports the bounding box of the collected points.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace Sniptool
{
	public class Free_Hand_Select : ScreenShotMoveTool
	{

		/// <summary>
		/// True from mouse-down until the stroke ends; while false, OnRender draws nothing.
		/// </summary>
		private bool move;

		public StreamGeometry streamGeometry;

		private Pen Stift;

		public Free_Hand_Select()
		{
			this.Points = new List<Point>();
			RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
			IsHitTestVisible = false;

			this.Stift = new Pen(Einstellungen.ScreenShotRectColor, 1.0);
			this.Stift.Freeze();
		}

		public override void Screen_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.Points.Clear();
			this.move = true;
			this.Points.Add(e.GetPosition(this));
		}

		public override void Screen_MouseMove(object sender, MouseEventArgs e)
		{
			// Ends the stroke if the button is already up when a move arrives, even without a
			// MouseUp call.
			if (Mouse.LeftButton != MouseButtonState.Pressed)
			{
				this.move = false;
			}
			if (this.move && Mouse.LeftButton == MouseButtonState.Pressed)
			{
				this.Points.Add(e.GetPosition(this));
				this.InvalidateVisual();
			}
		}

		public override void Screen_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// With move cleared, the redraw requested here renders nothing, so the lasso
			// disappears on release.
			this.move = false;
			this.InvalidateVisual ();
			this.UpdateLayout ();
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			if (!this.move)
			{
				return;
			}
			if (this.Points.Count == 0)
			{
				return;
			}
			if (this.move)
			{
				this.streamGeometry = new StreamGeometry();
				using (StreamGeometryContext streamGeometryContext = this.streamGeometry.Open())
				{
					// The figure is closed and filled, so the last point joins back to the first.
					streamGeometryContext.BeginFigure(new Point(this.Points[0].X, this.Points[0].Y), true, true);
					PointCollection pointCollection = new PointCollection();
					for (int i = 0; i < this.Points.Count; i++)
					{
						pointCollection.Add(new Point(this.Points[i].X, this.Points[i].Y));
					}
					streamGeometryContext.PolyLineTo(pointCollection, true, true);
				}
				drawingContext.DrawGeometry(Einstellungen.ScreenShotFillColor,Stift,this.streamGeometry);
			}
		}

		public override Rect get_Pos()
		{
			if (Points.Count == 0)
				return new Rect(0, 0, 0, 0);
			// Coordinates are truncated to int. For example, points (3.7, 5) and (10.2, 1) give
			// left 3, right 10, top 1 and bottom 5.
			var sortedPoints = Points.OrderBy(a => a.X).ToList();

			int left = (int)sortedPoints[0].X;
			int right = (int)sortedPoints[sortedPoints.Count - 1].X;

			sortedPoints = sortedPoints.OrderBy(a => a.Y).ToList();

			int top = (int)sortedPoints[0].Y;
			int bottom = (int)sortedPoints[sortedPoints.Count - 1].Y;

			return new Rect(new Point(left, top), new Point(right, bottom));
		}

		public override void set_Pos(Rect rect)
		{
		}
	}
}
