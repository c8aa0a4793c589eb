/*
 * The freehand tools: Marker (a wide, translucent stroke), Pen (a solid stroke) and Spray (dots
 * scattered around the cursor). Points are collected while the left button is down; on release
 * Finish_DrawTool unhooks the mouse handlers and records the tool for undo, as DrawForms does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Sniptool
{
    public class TextMarker : DrawTools
    {
        /// <summary>
        /// One generator serves every spray burst of this tool, so consecutive bursts draw from one
        /// sequence.
        /// </summary>
        private readonly Random random = new Random();

        public TextMarker(DrawType type, Brush color, int size, Size area)
        {
            AktiveType = type;
            Pen_Color = color;
            // The pen width is the requested size times the DPI down-scale factor: size 10 at a
            // factor of 0.8 gives 8. The padding in getSize and the spray radius both use this
            // scaled value.
            Pen_Size = size * Win32_Helper.DPI_Down_Scale;
            Brush stroke = color;
            if (type == DrawType.TextMarker)
            {
                // The marker strokes with a half-opacity copy, so the caller's brush keeps its own
                // opacity; Clone also gives a brush that can be changed when the original is
                // frozen.
                stroke = color.Clone();
                stroke.Opacity = 0.5;
            }
            Stift = new Pen(stroke, Pen_Size) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
            Stift.Freeze();
            Size = area;
            isFinisched = false;

            MouseDown += TextMarker_MouseDown;
            MouseMove += TextMarker_MouseMove;
            MouseUp += TextMarker_MouseUp;
            MouseLeave += TextMarker_MouseLeave;

            // Invisible but not null, so the whole area takes part in hit testing.
            Background_Color = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            Background_Color.Freeze();
            // UndoRedo matches recorded states to live tools by this ID.
            DrawTool_ID = this.GetHashCode();
        }

        private void TextMarker_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!isFinisched && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                move = true;
                Add_Point(e.GetPosition(this));
            }
        }

        private void TextMarker_MouseMove(object sender, MouseEventArgs e)
        {
            // move is set only by a press on this tool, so dragging in from elsewhere adds no
            // points.
            if (move && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                Add_Point(e.GetPosition(this));
            }
            // Redraws on every move, whether or not a point was added, so the crosshair follows
            // the cursor.
            InvalidateVisual();
        }

        private void TextMarker_MouseLeave(object sender, MouseEventArgs e)
        {
            first = false;
            InvalidateVisual();
        }

        private void TextMarker_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button release ends the stroke.
            if (e.LeftButton != MouseButtonState.Released)
                return;
            Finish_DrawTool();
        }

        private void Add_Point(Point point)
        {
            if (AktiveType != DrawType.Spray)
            {
                pos.Add(point);
                return;
            }
            // The spray scatters a few dots inside a circle of the tool's size.
            for (int i = 0; i < 8; i++)
            {
                double angle = random.NextDouble() * 2 * Math.PI;
                // Taking the square root spreads the dots evenly over the disc's area; with the
                // raw value they would crowd the centre. A draw of 0.25 gives a radius of half of
                // Pen_Size.
                double radius = Math.Sqrt(random.NextDouble()) * Pen_Size;
                pos.Add(new Point(point.X + radius * Math.Cos(angle), point.Y + radius * Math.Sin(angle)));
            }
        }

        public override void Finish_DrawTool()
        {
            // A release before anything was drawn leaves the tool waiting.
            if (pos.Count == 0)
                return;
            isFinisched = true;
            move = false;
            InvalidateVisual();
            MouseMove -= TextMarker_MouseMove;
            MouseUp -= TextMarker_MouseUp;
            MouseDown -= TextMarker_MouseDown;
            MouseLeave -= TextMarker_MouseLeave;
            // The tool is recorded twice: hidden as First_Insert, then shown as Add_DrawTool. An
            // undo past the add restores the hidden state, and UndoRedo_Manager steps on over it.
            Show_DrawTool(false);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.First_Insert);
            Show_DrawTool(true);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Add_DrawTool);
        }

        /// <summary>
        /// Returns the padded bounding box in canvas coordinates and stores its size. With points
        /// spanning x 10 to 50, Pen_Size 6 and a canvas left of 100, the corners' x values are 107
        /// and 153 and Rect_Width is 46.
        /// </summary>
        public override List<Point> getSize()
        {
            if (pos.Count == 0)
                return null;
            double left = Canvas.GetLeft(this);
            double top = Canvas.GetTop(this);
            // Spray dots are drawn with radius 1, so they are padded by 1 instead of by half the
            // pen.
            double half = AktiveType == DrawType.Spray ? 1 : Pen_Size / 2;
            Point point1 = new Point(pos.Min(p => p.X) - half + left, pos.Min(p => p.Y) - half + top);
            Point point2 = new Point(pos.Max(p => p.X) + half + left, pos.Max(p => p.Y) + half + top);
            Rect_Width = point2.X - point1.X;
            Rect_Height = point2.Y - point1.Y;
            return new List<Point> { point1, point2 };
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            DrawEingabe(drawingContext);
            if (pos.Count > 0)
            {
                if (AktiveType == DrawType.Spray)
                {
                    foreach (Point dot in pos)
                    {
                        drawingContext.DrawEllipse(Stift.Brush, null, dot, 1, 1);
                    }
                }
                else
                {
                    StreamGeometry line = new StreamGeometry();
                    using (StreamGeometryContext ctx = line.Open())
                    {
                        ctx.BeginFigure(pos[0], false, false);
                        // A single point is repeated so the figure still has a segment to stroke.
                        ctx.PolyLineTo(pos.Count > 1 ? pos.Skip(1).ToList() : new List<Point> { pos[0] }, true, true);
                    }
                    drawingContext.DrawGeometry(null, Stift, line);
                }
                Set_Drawtool_Shadow();
            }
            if (!isFinisched)
                Fadenkreuz_Cursor(drawingContext);
        }
    }
}
