/*
 * Turns a mouse drag into one finished shape: a line, arrow, double arrow, outlined, filled or
 * translucent rectangle, or ellipse, chosen by AktiveType. Mouse down fixes pos_rect_1, mouse move
 * tracks pos_rect_2 while the left button is held, and every change calls InvalidateVisual so
 * OnRender redraws the current shape with a crosshair. Mouse up calls Finish_DrawTool, which
 * unhooks the mouse handlers so the shape is frozen and records it for undo. The finished shape keeps
 * its pens, so it can be redrawn any number of times.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Sniptool
{
    public class DrawForms : DrawTools
    {
        /// <summary>
        /// Shapes are drawn in this element's own coordinates, and Stift is frozen because its
        /// brush and thickness never change after construction.
        /// </summary>
        public DrawForms(DrawType type, Brush color, double pensize, Size size)
        {
            AktiveType = type;
            Pen_Color = color;
            // Only the pen thickness is multiplied by Win32_Helper.DPI_Down_Scale; the drag points
            // are not scaled.
            Pen_Size = pensize * Win32_Helper.DPI_Down_Scale;
            Stift = new Pen(Pen_Color, Pen_Size);
            Stift.Freeze();
            Size = size;
            isFinisched = false;

            MouseDown += DrawArrow_MouseDown;
            MouseMove += DrawArrow_MouseMove;
            MouseUp += DrawArrow_MouseUp;
            MouseLeave += DrawArrow_MouseLeave;
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);

            // 1 / 255 is integer division, so the alpha is 0 and the brush is invisible; being
            // non-null, it still takes part in WPF hit testing.
            Background_Color = new SolidColorBrush(Color.FromArgb(1 / 255, 0, 0, 0));
            Background_Color.Freeze();
            // The invisible pen is 8 units wider than Stift, adding 4 units on each side of a
            // finished stroke to the area that reacts to the mouse.
            Background_Pen = new Pen(Background_Color, Stift.Thickness + 8);
            Background_Pen.Freeze();
            DrawTool_ID = this.GetHashCode();

        }

        /// <summary>
        /// Clearing first makes OnRender set it again on the next redraw, while the tool is still
        /// unfinished.
        /// </summary>
        private void DrawArrow_MouseLeave(object sender, MouseEventArgs e)
        {
            first = false;
            InvalidateVisual();
        }

        private void DrawArrow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Fires only on release of the left button; releasing another button leaves the drag
            // open.
            if (e.LeftButton != MouseButtonState.Released)
                return;

            Finish_DrawTool();
        }

        public override void Finish_DrawTool()
        {
            // A click without a drag leaves both points equal, so nothing is finished or recorded
            // and the tool keeps waiting for a real drag.
            if (pos_rect_1 == pos_rect_2)
                return;
            isFinisched = true;
            move = false;
            InvalidateVisual();
            //Events Lösche
            MouseMove -= DrawArrow_MouseMove;
            // With the handlers removed, later mouse input can no longer move pos_rect_1 or
            // pos_rect_2 of a finished shape.
            MouseUp -= DrawArrow_MouseUp;
            MouseDown -= DrawArrow_MouseDown;
            MouseLeave -= DrawArrow_MouseLeave;
            //Zeichenelement in die Undo Liste speichern
            Show_DrawTool(false);
            // Two changes are recorded in order: first with the tool hidden as First_Insert, then
            // with it shown as Add_DrawTool.
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.First_Insert);
            Show_DrawTool(true);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Add_DrawTool);
        }

        /// MouseMove Event wird benutzt um das objekt zu Zeichnen
        private void DrawArrow_MouseMove(object sender, MouseEventArgs e)
        {
            // Before the first mouse down both points are (0,0), so a move only redraws the
            // crosshair and does not start a shape.
            if (pos_rect_1 != new Point (0, 0))
            {
                // Coordinates are cut to whole units by the int casts, e.g. (12.7, 30.2) becomes
                // (12, 30).
                if (move && Mouse.LeftButton == MouseButtonState.Pressed)
                    pos_rect_2 = new Point((int)e.GetPosition(this).X, (int)e.GetPosition(this).Y);
            }
           
            InvalidateVisual();
        }
        
        private void DrawArrow_MouseDown(object sender, MouseButtonEventArgs e)
        { 
            // Once finished, a new mouse down cannot restart the shape.
            if (!isFinisched)
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    // Both points start at the click, so the shape has zero size until the first
                    // move with the button held.
                    pos_rect_1 = new Point((int)e.GetPosition(this).X, (int)e.GetPosition(this).Y);
                    pos_rect_2 = new Point((int)e.GetPosition(this).X, (int)e.GetPosition(this).Y);
                    move = true;
                }
        }

        /// Zeichterung des Pfeilkopfes
        private StreamGeometry Draw_Arrow(Point Position)
        {
            // The head is five pen widths long but at most 30 units, e.g. thickness 4 gives 20 and
            // thickness 8 gives 40, capped at 30.
            double laenge = Stift.Thickness * 5;
            if (laenge >= 30)
                laenge = 30;
            // Unrotated, the tip is at Position with its barbs D and E up-left of it, so the head
            // points down-right at 45 degrees; Arrow_Rotation turns it from there.
            Point A = Position;
            Point B = new Point(A.X + Stift.Thickness / 2, A.Y);
            Point C = new Point(A.X, A.Y + Stift.Thickness / 2);

            Point D = new Point(Position.X - laenge, Position.Y - 5);
            Point E = new Point(Position.X - 5, Position.Y - laenge);

            StreamGeometry geo = new StreamGeometry();

            using (StreamGeometryContext ctx = geo.Open())
            {
                // B and C sit half a pen width right of and below the tip, so the filled shape B,
                // C, D, E covers the round end cap of the line.
                ctx.BeginFigure(B, true /* is filled */, true /* is closed; in this case it doesn't matter */ );

                var pts = new PointCollection { C, D, E };
                ctx.PolyLineTo(pts, true , true);
            }
            geo.Freeze();
            return geo;
        }

         ///Winkel des Pfeilkopfes
        private double Arrow_Rotation()
        {
            // Rect makes width and height non-negative, so the atan result is always between 0 and
            // 90 degrees and the branches below pick the quadrant.
            Rect rect_1 = new Rect(pos_rect_1, pos_rect_2);
            double Rotation = System.Math.Atan(rect_1.Height / rect_1.Width);
            Rotation = Rotation * 180 / System.Math.PI;

            // Each branch turns the drag direction into an angle clockwise from the positive X
            // axis and subtracts the head's built-in 45 degrees, e.g. from (0,0) to (10,-10): 45
            // degrees, right and up gives -45 - 45 = -90, turning the head from down-right to
            // up-right.
            if (pos_rect_2.X > pos_rect_1.X)
                if (pos_rect_2.Y < pos_rect_1.Y)
                {
                    Rotation *= -1;
                    Rotation -= 45;
                }
            if (pos_rect_2.X > pos_rect_1.X)
                if (pos_rect_2.Y > pos_rect_1.Y)
                {
                    Rotation *= 1;
                    Rotation -= 45;
                }
            if (pos_rect_2.X < pos_rect_1.X)
                if (pos_rect_2.Y > pos_rect_1.Y)
                {
                    Rotation *= -1;
                    Rotation += 135;
                }
            if (pos_rect_2.X < pos_rect_1.X)
                if (pos_rect_2.Y < pos_rect_1.Y)
                {
                    Rotation *= 1;
                    Rotation += 135;
                }
            // For a vertical drag the width is 0, so the division gives infinity and atan gives 90
            // degrees; upward this yields 225, which with the built-in 45 points straight up.
            if (pos_rect_2.X == pos_rect_1.X)
                if (pos_rect_2.Y < pos_rect_1.Y)
                {
                    Rotation *= 1;
                    Rotation += 135;
                }
            if (pos_rect_2.X == pos_rect_1.X)
                if (pos_rect_2.Y > pos_rect_1.Y)
                {
                    Rotation *= -1;
                    Rotation += 135;
                }
            if (pos_rect_2.X < pos_rect_1.X)
                if (pos_rect_2.Y == pos_rect_1.Y)
                {
                    Rotation *= 1;
                    Rotation += 135;
                }
            if (pos_rect_2.X > pos_rect_1.X)
                if (pos_rect_2.Y == pos_rect_1.Y)
                {
                    Rotation *= -1;
                    Rotation -= 45;
                }
            return Rotation;
        }

        /// <summary>
        /// Returns the two drag points in the parent canvas's coordinates and stores the absolute
        /// width and height in Rect_Width and Rect_Height; e.g. canvas offset (100, 50) with points
        /// (10,20) and (40,5) gives (110,70) and (140,55), width 30, height 15.
        /// </summary>
        public override List<Point> getSize()
        {

            //Größe des Items. in der Liste ist "Arrow_Pos" die Mindest größe "Item_Pos" die Postition des Canvas
            double Item_PosX = Canvas.GetLeft(this);
            double Item_PosY = Canvas.GetTop(this);

            double Arrow_PosX = (int)Math.Round(pos_rect_1.X, 2);
            double Arrow_PosX2 = (int)Math.Round(pos_rect_2.X, 2);
            double Arrow_PosY = (int)Math.Round(pos_rect_1.Y, 2);
            double Arrow_PosY2 = (int)Math.Round(pos_rect_2.Y, 2);

            Point Point1 = new Point(Arrow_PosX + Item_PosX, Arrow_PosY + Item_PosY);
            Point Point2 = new Point(Arrow_PosX2 + Item_PosX, Arrow_PosY2 + Item_PosY);

            var rect = new Rect(Point1, Point2);
            Rect_Width = rect.Width;
            Rect_Height = rect.Height;
            List<Point> PointList = new List<Point>();
            PointList.Add(Point1);
            PointList.Add(Point2);
            return PointList;
        }

        ///Zeichnet die Linie
        private void Draw_Line(DrawingContext drawingContext)
        {
            // kleiner Kreis am Startpunkt
            drawingContext.DrawEllipse(Stift.Brush, null, pos_rect_1, Stift.Thickness / 2, Stift.Thickness / 2);
            //Transparente Umrandung zeichnen
            if (isFinisched)
                drawingContext.DrawLine(new Pen(Background_Color, Stift.Thickness + 8), pos_rect_1, pos_rect_2);            
            //Linie Zeichnen
            drawingContext.DrawLine(Stift, pos_rect_1, pos_rect_2);
            // kleiner Kreis am Endpunkt
            drawingContext.DrawEllipse(Stift.Brush, null, pos_rect_2, Stift.Thickness / 2, Stift.Thickness / 2);
            // The end circles, with a radius of half the pen width, round off both ends of the
            // line, and the wide invisible stroke is drawn only once the line is finished.
            Set_Drawtool_Shadow();
        }

        ///Zeichnet einen Pfeilkopf
        private void Draw_Arrow(DrawingContext drawingContext)
        {
            // kleiner Kreis am Startpunkt
            drawingContext.DrawEllipse(Stift.Brush, null, pos_rect_1, Stift.Thickness / 2, Stift.Thickness / 2);
            // Linie Zeichnen
            drawingContext.DrawLine(Stift, pos_rect_1, pos_rect_2);
            // Pfeilkopf um den Endpunkt drehen
            drawingContext.PushTransform(new RotateTransform(Arrow_Rotation(), pos_rect_2.X, pos_rect_2.Y));
            // Pfeilkopf Zeichnen
            drawingContext.DrawGeometry(Stift.Brush, null, Draw_Arrow(pos_rect_2));
            //Rotation wieder löschen
            drawingContext.Pop();
            // kleiner Kreis am Endpunkt
            drawingContext.DrawEllipse(Stift.Brush, null, pos_rect_2, Stift.Thickness / 2, Stift.Thickness / 2);
            // The rotation is pushed around the end point and popped before the end circle, so
            // only the head is turned.
            Set_Drawtool_Shadow();
        }

        //Doppelpfeil zeichnen
        private void Draw_Double_Arrow(DrawingContext drawingContext)
        {
            // kleiner Kreis am Startpunkt
            drawingContext.DrawEllipse(Stift.Brush, null, pos_rect_1, Stift.Thickness / 2, Stift.Thickness / 2);
            // Linie Zeichnen
            drawingContext.DrawLine(Stift, pos_rect_1, pos_rect_2);
            // Pfeilkopf um den Endpunkt drehen
            drawingContext.PushTransform(new RotateTransform(Arrow_Rotation(), pos_rect_2.X, pos_rect_2.Y));
            // Pfeilkopf Zeichnen
            drawingContext.DrawGeometry(Stift.Brush, null, Draw_Arrow(pos_rect_2));
            //Rotation wieder löschen
            drawingContext.Pop();
            // Pfeilkopf um den Startpunkt drehen
            drawingContext.PushTransform(new RotateTransform(Arrow_Rotation()+180, pos_rect_1.X, pos_rect_1.Y));
            // Pfeilkopf Zeichnen
            drawingContext.DrawGeometry(Stift.Brush, null, Draw_Arrow(pos_rect_1));
            //Rotation wieder löschen
            drawingContext.Pop();
            
            // kleiner Kreis am Endpunkt
            drawingContext.DrawEllipse(Stift.Brush, null, pos_rect_2, Stift.Thickness / 2, Stift.Thickness / 2);
            // The head at the start point is turned a further 180 degrees so that it points back
            // along the line.
            Set_Drawtool_Shadow();
        }

        //Rechteck als vollfarbe Zeichnen
        private void Draw_FillRectangle(DrawingContext drawingContext)
        {          
            // Aliased edges keep the filled area's borders sharp instead of blended; no invisible
            // wide stroke is drawn, because the fill itself covers the whole dragged area.
            this.VisualEdgeMode = EdgeMode.Aliased;
            drawingContext.DrawRectangle(Stift.Brush, null, new Rect(pos_rect_1, pos_rect_2));
            Set_Drawtool_Shadow();
        }

        //Rechteck transparent Zeichnen
        private void Draw_Transparent_Rectangle(DrawingContext drawingContext)
        {
            this.VisualEdgeMode = EdgeMode.Aliased;
            // The 15 percent opacity applies to the fill; the outline below is drawn after Pop at
            // full opacity.
            drawingContext.PushOpacity(0.15);
            drawingContext.DrawRectangle(Stift.Brush, null, new Rect(pos_rect_1, pos_rect_2));
            drawingContext.Pop();
            Rect rect_1 = new Rect(pos_rect_1, pos_rect_2);

            double pensize = Pen_Size / 2;
            // The outline is drawn only when the area is wider and taller than the pen, so the
            // inset width and height below stay positive.
            if (rect_1.Width > Stift.Thickness && rect_1.Height > Stift.Thickness)
            {
                // The rectangle is inset by half a pen on each side so that the centered stroke
                // stays inside the dragged area, e.g. a 100 by 60 drag with pen 4 gives a 96 by 56
                // rectangle starting 2 units in.
                drawingContext.DrawRectangle(null, Stift, new Rect(rect_1.X + pensize, rect_1.Y + pensize, (int)(rect_1.Width - pensize* 2), (int)(rect_1.Height - pensize * 2)));
            }                 
        }

        //Rechteck Zeichnen
        private void Draw_Rectangle(DrawingContext drawingContext)
        {
            // Once finished, the invisible wide stroke follows the dragged outer rectangle, not
            // the inset one, so the hit area reaches 4 units past the dragged edge plus the pen.
            this.VisualEdgeMode = EdgeMode.Aliased;
            if (isFinisched)
                drawingContext.DrawRectangle(null, new Pen(Background_Color, Stift.Thickness + 8), new Rect(pos_rect_1, pos_rect_2));
            Rect rect_1 = new Rect(pos_rect_1, pos_rect_2);
            
            // A drag no larger than the pen width draws no outline, but the invisible stroke is
            // still added once finished.
            double pensize = Pen_Size / 2;
            if (rect_1.Width > Stift.Thickness && rect_1.Height > Stift.Thickness)
                drawingContext.DrawRectangle(null, Stift, new Rect(rect_1.X + pensize, rect_1.Y + pensize, (int)(rect_1.Width - pensize * 2), (int)(rect_1.Height - pensize * 2)));
            Set_Drawtool_Shadow();
        }

        //Kreis Zeichnen
        private void Draw_Ellipse(DrawingContext drawingContext)
        {
          
            // Unlike the rectangles, the ellipse is not inset: its stroke is centered on the
            // dragged bounds, so half a pen width lies outside them, e.g. a 40 by 20 drag gives
            // radii 20 and 10 around its center.
            Rect rect_1 = new Rect(pos_rect_1, pos_rect_2);
            Point middlepoint = new Point(rect_1.X + rect_1.Width / 2, rect_1.Y + rect_1.Height / 2);
            if (isFinisched)
                drawingContext.DrawEllipse(null, new Pen(Background_Color, Stift.Thickness + 8), middlepoint, rect_1.Width / 2, rect_1.Height / 2);
            drawingContext.DrawEllipse(null, Stift, middlepoint, rect_1.Width / 2, rect_1.Height / 2);
            Set_Drawtool_Shadow();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            DrawEingabe(drawingContext);
            // Nothing is drawn only when both points are still (0,0); any other state, even a
            // zero-size drag away from the origin, goes to the shape methods.
            if (pos_rect_1 != new Point(0, 0) || pos_rect_1 != pos_rect_2)
            {

                switch (AktiveType)
                {
                    case DrawType.Rectangle:

                        Draw_Rectangle(drawingContext);
                        break;

                    case DrawType.FillRectangle:

                        Draw_FillRectangle(drawingContext);
                        break;

                    case DrawType.TransparentRectangle:
                        
                        Draw_Transparent_Rectangle(drawingContext);
                        break;

                    case DrawType.Line:

                        Draw_Line(drawingContext);
                        break;

                    case DrawType.Arrow:

                        Draw_Arrow(drawingContext);
                        break;

                    case DrawType.Double_Arrow:

                        Draw_Double_Arrow(drawingContext);
                        break;

                    case DrawType.Ellipse:

                        Draw_Ellipse(drawingContext);
                        break;

                    default:
                        break;
                }
            }
            // The crosshair is drawn only while the shape is still being placed.
            if (!isFinisched)
            {
                Fadenkreuz_Cursor(drawingContext);               
                first = true;
            }
        }
    }
}
