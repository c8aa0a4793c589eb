/*
 * A placeable stamp tool: while unfinished it follows the mouse, drawing the configured stamp
 * image centred on the pointer with a crosshair, and a mouse release fixes it in place. Mouse
 * moves update Center_Point and trigger a re-render, and OnRender rebuilds bg_rect from that
 * point. Finish_DrawTool detaches the move and release handlers and records two undo changes.
 * getSize reads bg_rect, so it reports the bounds from the most recent render.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Controls;
using Path = System.Windows.Shapes.Path;
using Block = System.Windows.Documents.Block;
using Point = System.Windows.Point;

namespace Sniptool
{
    //Stempel zeichen
    class DrawStamp : DrawTools
    {
        Rect bg_rect;
        /// <summary>
        /// Fully transparent, frozen background brush that DrawEingabe paints, so the tool receives
        /// mouse events before anything is stamped, which a null brush would not allow.
        /// </summary>
        public DrawStamp(DrawType type, Size size)
        {
            AktiveType = type;
            isFinisched = false;
            this.Size = size;
            Pen_Color = Brushes.Transparent;

            MouseMove += DrawStamp_MouseMove;
            MouseDown += DrawStamp_MouseDown;
            MouseUp += DrawStamp_MouseUp;
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            Background_Color = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
            Background_Color.Freeze();
            DrawTool_ID = this.GetHashCode();
        }

        private void DrawStamp_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isFinisched)
            {
                // Setting first switches DrawEingabe from the full-size input area to a 200x200
                // patch around the pointer.
                Center_Point = e.GetPosition(this);
                InvalidateVisual();
                this.first = true;
            }
        }

        private void DrawStamp_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void DrawStamp_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Finish_DrawTool();
        }

        public override void Finish_DrawTool()
        {
            // (0,0) means the mouse never moved. A release before any move commits nothing and
            // keeps the handlers attached, so a later release can still finish.
            if (this.Center_Point == new Point(0, 0))
            {
                return;
            }
            isFinisched = true;
            InvalidateVisual();

            // Detaching these freezes Center_Point, and further releases cannot record duplicate
            // undo changes.
            MouseMove -= DrawStamp_MouseMove;
            MouseUp -= DrawStamp_MouseUp;
            // The tool is hidden while the First_Insert change is added and visible again for the
            // Add_DrawTool change.
            Show_DrawTool(false);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.First_Insert);
            Show_DrawTool(true);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Add_DrawTool);
        }

        public override List<Point> getSize()
        {
            double x = Canvas.GetLeft(this);
            double y = Canvas.GetTop(this);

            // Bounds are bg_rect shifted by the canvas offset, and they also set Rect_Width and
            // Rect_Height as a side effect.
            Point point = new Point(x + bg_rect.X, y + bg_rect.Y);
            Point point2 = new Point(x +bg_rect.X + bg_rect.Width, y +bg_rect.Y + bg_rect.Height);
            Rect rect = new Rect(point, point2);

            Rect_Width = rect.Width;
            Rect_Height = rect.Height;
            return new List<Point>() { point, point2 };
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Drawn first so the transparent input area lies under the stamp.
            DrawEingabe(drawingContext);
            if (this.Center_Point == new Point(0, 0))
            {
                return;
            }

            if (AktiveType == DrawType.Stamp)
            {
                // Centre minus half the image size, truncated to whole pixels. Centre (100.6, 50)
                // with a 31x20 image gives left 85 and top 40.
                bg_rect = new Rect((int)(Center_Point.X - Einstellungen.Stamp_Image.Width / 2), (int)(Center_Point.Y - Einstellungen.Stamp_Image.Height / 2),
                    Einstellungen.Stamp_Image.Width, Einstellungen.Stamp_Image.Height);
                drawingContext.DrawImage(Einstellungen.Stamp_Image, bg_rect);
            }

            if (!isFinisched)
            {
                // The crosshair is only drawn while the stamp can still move.
                Fadenkreuz_Cursor(drawingContext);
            }
        }
    }
}
