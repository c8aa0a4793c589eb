/*
 * Places a numbered circle marker that follows the mouse until a button is released, then fixes it
 * there and records it for undo. The number starts one above Einstellungen.Last_Number, can be
 * changed with digit and arrow keys through Set_Number, and is written back to Last_Number on
 * release so the next marker continues counting. OnRender draws either an outlined circle with
 * colored text or a filled circle with white text, and getSize reports the circle's bounds in
 * canvas coordinates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Sniptool
{
    class DrawNumber : DrawTools
    {
        private FormattedText txt = null;
        private String Text;
        private Rect bg_rect;
        /// <summary>
        /// bg_rect is Drawtool_Diameter wide and the ellipse radius is half of that.
        /// </summary>
        private double Drawtool_Diameter = 25;
        public DrawNumber(DrawType type, Brush color, double pensize, Size size)
        {
            AktiveType = type;
            Pen_Color = color;
            Pen_Size = pensize;
            Stift = new Pen(Pen_Color, Pen_Size);
            Stift.Freeze();
            Size = size;
            // Unlike DrawForms, the pen size is used without DPI scaling, and the diameter is five
            // pen widths, e.g. pen 4 gives a 20-unit circle.
            Drawtool_Diameter = pensize * 5;
            isFinisched = false;
           
            // If Last_Number is 3, this marker shows 4.
            Number = Einstellungen.Last_Number + 1;

    
            MouseMove += DrawNumber_MouseMove;
            MouseDown += DrawNumber_MouseDown;
            MouseUp += DrawNumber_MouseUp;
            MouseLeave += DrawNumber_MouseLeave;
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);

            Background_Color = new SolidColorBrush(Color.FromArgb(1 / 255, 0, 0, 0));
            Background_Color.Freeze();
            Background_Pen = new Pen(Background_Color, Stift.Thickness + 8);
            Background_Pen.Freeze();
            DrawTool_ID = this.GetHashCode();
            Set_Drawtool_Shadow();
        }

        /// <summary>
        /// Digit keys set the number directly and Up and Down step it; any key whose name does not
        /// reduce to a number, e.g. A, makes Convert.ToInt16 throw, and the empty catch leaves the
        /// number unchanged.
        /// </summary>
        public void Set_Number(Key nmr)
        {
            try
            {
                // Key.D7 becomes "D7" and then "7", and Key.NumPad3 becomes "3".
                String tstr = nmr.ToString();
                if (tstr.Contains("NumPad"))
                    tstr = tstr.Replace("NumPad", string.Empty);
                if (tstr.Contains("D"))
                    tstr = tstr.Replace("D", string.Empty);

                // Up and Down skip the conversion, since "Down" with its D removed would become
                // "own" and fail to convert.
                switch (nmr)
                {
                    case (Key.Up): break;
                    case (Key.Down): break;
                    default:
                        {
                            Number = Convert.ToInt16(tstr);
                            break;
                        }
                }
 
                if (nmr == Key.Up)
                    Number++;
                // Down stops at 0, so the number never goes negative through this key.
                if (nmr == Key.Down)
                    if (Number > 0)
                        Number--;
                Text = Number.ToString();
                InvalidateVisual();
            }
            catch (Exception)
            {

            }
        }

        private void DrawNumber_MouseLeave(object sender, MouseEventArgs e)
        {
            first = false;
            InvalidateVisual();
        }

        private void DrawNumber_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A marker that was never moved onto the surface stays at (0,0) and does not advance
            // the shared counter.
            if (Center_Point != new Point(0, 0))
                Einstellungen.Last_Number = Number;
            Finish_DrawTool();
        }

        public override void Finish_DrawTool()
        {
            // Without a mouse move the marker has no position, so it is neither finished nor
            // recorded.
            if (Center_Point == new Point(0, 0))
                return;

            isFinisched = true;
            InvalidateVisual();
            //Events Lösche
            MouseMove -= DrawNumber_MouseMove;
            MouseUp -= DrawNumber_MouseUp;
            MouseDown -= DrawNumber_MouseDown;
            MouseLeave -= DrawNumber_MouseLeave;
            //Zeichenelement in die Undo Liste speichern
            Show_DrawTool(false);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.First_Insert);
            Show_DrawTool(true);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Add_DrawTool);
        }

        private void DrawNumber_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// MouseMove Event wird benutzt um das objekt zu Zeichnen
        private void DrawNumber_MouseMove(object sender, MouseEventArgs e)
        {

            // The marker follows the mouse only until it is finished; mouse down does nothing, so
            // the position is fixed on release.
            if (!isFinisched)
            {
                Center_Point = e.GetPosition(this);
                InvalidateVisual();
                first = true;
                
            }  

        }

        /// <summary>
        /// The circle's bounds in canvas coordinates, widened by half a pen on each side; e.g.
        /// center (50,50), diameter 20, pen 4 and canvas offset (0,0) give (38,38) and (72,72).
        /// </summary>
        public override List<Point> getSize()
        {

            //Größe des Items.
            double Item_PosX = Canvas.GetLeft(this);
            double Item_PosY = Canvas.GetTop(this);           
            Point Point1 = new Point(bg_rect.X + Item_PosX - Pen_Size / 2, bg_rect.Y + Item_PosY - Pen_Size / 2);
            Point Point2 = new Point(bg_rect.X + Item_PosX + bg_rect.Width + Pen_Size / 2, bg_rect.Y + Item_PosY + bg_rect.Height + Pen_Size / 2);
            List<Point> PointList = new List<Point>();
            PointList.Add(Point1);
            PointList.Add(Point2);
            return PointList;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            DrawEingabe(drawingContext);
            // Until the first mouse move there is no position, so only DrawEingabe draws anything.
            if (Center_Point == new Point(0, 0))
                return;
            Text = Number.ToString();
            
            if (AktiveType == DrawType.Number)
            {
                // bg_rect is rebuilt on every render, so getSize always reflects the latest center
                // and diameter.
                bg_rect = new Rect(Center_Point.X - Drawtool_Diameter / 2, Center_Point.Y - Drawtool_Diameter / 2, Drawtool_Diameter, Drawtool_Diameter);
                drawingContext.DrawEllipse(Brushes.White, new Pen(Stift.Brush, 2), Center_Point, bg_rect.Width / 2, bg_rect.Height / 2);
                // Text height is half the diameter, and it is centered by subtracting half its
                // measured width and height from the center.
                txt = new FormattedText(Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), Drawtool_Diameter / 2, Stift.Brush);
                txt.SetFontWeight(FontWeights.Bold);
                drawingContext.DrawText(txt, new Point((Center_Point.X - txt.Width / 2), (Center_Point.Y - txt.Height / 2)));
            }

            // The filled variant swaps the colors: the circle takes the pen brush and the text is
            // white.
            if (AktiveType == DrawType.FillNumber)
            {

                bg_rect = new Rect(Center_Point.X - Drawtool_Diameter / 2, Center_Point.Y - Drawtool_Diameter / 2, Drawtool_Diameter, Drawtool_Diameter);
                drawingContext.DrawEllipse(Stift.Brush, null, Center_Point, bg_rect.Width / 2, bg_rect.Height / 2);
                txt = new FormattedText(Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("ArialBlack"), Drawtool_Diameter / 2, Brushes.White);
                txt.SetFontWeight(FontWeights.Bold);
                drawingContext.DrawText(txt, new Point((Center_Point.X - txt.Width / 2), (Center_Point.Y - txt.Height / 2)));
            }
            // Any AktiveType other than Number or FillNumber draws no marker.
        }
    }
}
