/*
 * Draws a callout-style background: a rounded rectangle filling the control's render size, plus up
 * to four triangular pointers, all filled with one brush and no outline. The owner calls Update
 * with the active rectangle, four arrow tips and the brush. Update stores them and invalidates the
 * visual, so WPF calls OnRender again and rebuilds the shapes. The drop shadow is applied only
 * once, in the constructor, so changing Einstellungen.DrawToolsShadow later does not affect
 * controls that already exist.
 */
using System.Windows;
using System.Windows.Controls;
using Sniptool;
using System.Windows.Media;

namespace Sniptool
{
    class MoveControl_BG:Grid
    {
        /// <summary>
        /// Only its Width and Height are read, to find the common base point of the pointers. Its X
        /// and Y are ignored.
        /// </summary>
        Rect Aktive_Rectangle = new Rect();

        /// <summary>
        /// A tip left at (0,0), which is also the value before the first Update, means "no pointer
        /// on this side", and OnRender skips that triangle.
        /// </summary>
        Point Left_Arrow_Point = new Point(), Top_Arrow_Point = new Point(),Right_Arrow_Point = new Point(),Bottom_Arrow_Point = new Point();
        Brush Text_BackGroundColor;

        public MoveControl_BG()
        {
            
            if (Einstellungen.DrawToolsShadow==true)
            {
                this.Effect = Einstellungen.myDropShadowEffect;
            }
        }

        /// <summary>
        /// Every argument replaces the stored value. InvalidateVisual is required because these are
        /// plain fields, not dependency properties, so changing them would not trigger a re-render
        /// by itself.
        /// </summary>
        public void Update(Rect Aktive_Rectangle, Point Left_Arrow_Point, Point Right_Arrow_Point,Point Top_Arrow_Point,Point Bottom_Arrow_Point,Brush Text_BackGroundColor)
        {
            this.Aktive_Rectangle = Aktive_Rectangle;
            this.Left_Arrow_Point = Left_Arrow_Point;
            this.Top_Arrow_Point = Top_Arrow_Point;
            this.Right_Arrow_Point = Right_Arrow_Point;
            this.Bottom_Arrow_Point = Bottom_Arrow_Point;
            this.Text_BackGroundColor = Text_BackGroundColor;
            InvalidateVisual();

        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The center is in local coordinates, taken from the rectangle's size truncated to
            // whole pixels. For example, a 101×50 rectangle gives (50,25).
            Point center = new Point((int)(Aktive_Rectangle.Width / 2), (int)(Aktive_Rectangle.Height / 2));
            StreamGeometry Left_Geometry = new StreamGeometry();
            // Each triangle starts at the center, runs to a point one third along the edge, then
            // to the tip, then to the two-thirds point, and closes back to the center. For
            // example, with a render height of 90, the left base points are (0,30) and (0,60).
            using (StreamGeometryContext sgc = Left_Geometry.Open())
            {
                sgc.BeginFigure(center, true, true);
                PointCollection points = new PointCollection();
                double size = RenderSize.Height / 3;
                points.Add(new Point(0, size));
                points.Add(Left_Arrow_Point);
                points.Add(new Point(0, RenderSize.Height - size));
                sgc.PolyLineTo(points, true, true);
            }

            StreamGeometry Top_Geometry = new StreamGeometry();
            using (StreamGeometryContext sgc = Top_Geometry.Open())
            {
                sgc.BeginFigure(center, true, true);
                PointCollection points = new PointCollection();
                double size = RenderSize.Width / 3;
                points.Add(new Point(size, 0));
                points.Add(Top_Arrow_Point);
                points.Add(new Point(RenderSize.Width - size, 0));
                sgc.PolyLineTo(points, true, true);
            }

            StreamGeometry Right_Geometry = new StreamGeometry();
            using (StreamGeometryContext sgc = Right_Geometry.Open())
            {
                sgc.BeginFigure(center, true, true);
                PointCollection points = new PointCollection();
                double size = RenderSize.Height / 3;
                points.Add(new Point(RenderSize.Width, size));
                points.Add(Right_Arrow_Point);
                points.Add(new Point(RenderSize.Width, RenderSize.Height - size));
                sgc.PolyLineTo(points, true, true);
            }

            StreamGeometry Bottom_Geometry = new StreamGeometry();
            using (StreamGeometryContext sgc = Bottom_Geometry.Open())
            {
                sgc.BeginFigure(center, true, true);
                PointCollection points = new PointCollection();
                double size = RenderSize.Width / 3;
                points.Add(new Point(size, RenderSize.Height));
                points.Add(Bottom_Arrow_Point);
                points.Add(new Point(RenderSize.Width - size, RenderSize.Height));
                sgc.PolyLineTo(points, true, true);
            }

            // The geometries are always built, but each one is drawn only when its tip differs
            // from (0,0). Before the first Update the brush is null, so nothing visible is
            // painted.
            if (Left_Arrow_Point!= new Point(0,0))
            {
                drawingContext.DrawGeometry(Text_BackGroundColor, null, Left_Geometry);
            }

            if (Top_Arrow_Point != new Point(0, 0))
            {
                drawingContext.DrawGeometry(Text_BackGroundColor, null, Top_Geometry);
            }

            if (Right_Arrow_Point != new Point(0, 0))
            {
                drawingContext.DrawGeometry(Text_BackGroundColor, null, Right_Geometry);
            }

            if (Bottom_Arrow_Point != new Point(0, 0))
            {
                drawingContext.DrawGeometry(Text_BackGroundColor, null, Bottom_Geometry);
            }

            // The rounded body with corner radius 10 is drawn last, so it covers the parts of each
            // triangle that fall inside it and only the pointer tips stay visible.
            drawingContext.DrawRoundedRectangle(Text_BackGroundColor, null, new Rect(0, 0, RenderSize.Width, RenderSize.Height), 10, 10);
        }
    }
}
