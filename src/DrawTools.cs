/*
 * A shared base element for the drawing tools. It holds their common state: canvas position,
 * bounds, centre point, colours, pen, type and the finished and visible flags. Subclasses override
 * getSize and Finish_DrawTool, and they call DrawEingabe and Fadenkreuz_Cursor from their own
 * rendering. Update_Position and Show_DrawTool keep stored fields and element properties in step.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System;
using System.Windows.Media.Effects;

namespace Sniptool
{
    //Base class for the drawing tools
    public class DrawTools : UIElement
    {
        public List<Point> pos = new List<Point>();
        /// <summary>
        /// Each instance loads its own copy of the crosshair cursor image.
        /// </summary>
        public BitmapImage Cursor_Fadenkreuz = new BitmapImage(new Uri("pack://application:,,,/Editor/Images/cursor.png", UriKind.RelativeOrAbsolute));

        public enum DrawType
        {
            TextMarker,
            Spray,
            Pen,
            Rectangle,
            FillRectangle,
            TransparentRectangle,
            Line,
            Arrow,
            Double_Arrow,
            Ellipse,
            Number,
            FillNumber,
            Stamp
        }

        public int DrawTool_ID { get; set; }

        public Pen Stift;
        public double pos_X { get; set; }

        public double pos_Y { get; set; }

        public Point pos_rect_1 { get; set; }

        public Point pos_rect_2 { get; set; }

        public Size Size;

        public double Rect_Width { get; set; }

        public double Rect_Height { get; set; }

        public Point Center_Point { get; set; }

        public bool is_Visible { get; set; }

        public bool isFinisched { get; set; }

        public Brush Background_Color;

        public Pen Background_Pen;

        public Brush Pen_Color { get; set; }

        public double Pen_Size { get; set; }

        public int Number { get; set; }

        public bool first;
        public bool move;

        public DrawType AktiveType { get; set; }

        // Every tool starts at canvas position 0, so Move_All and the exports can offset it.
        public DrawTools()
        {
            Canvas.SetLeft(this, 0);
            Canvas.SetTop(this, 0);
        }

        /// <summary>
        /// Tools that do not override this return null, so callers must allow for it.
        /// </summary>
        public virtual List<Point> getSize()
        {
            return null;
        }

        /// <summary>
        /// Only sets the effect when enabled and never clears an effect already set.
        /// </summary>
        public void Set_Drawtool_Shadow()
        {
            if (Einstellungen.DrawToolsShadow)
            {
                Effect = Einstellungen.myDropShadowEffect;
            }
        }

        public virtual void Finish_DrawTool()
        {

        }

        /// <summary>
        /// A 21x21 image shifted by 10, so its middle pixel sits on the pointer. A pointer at
        /// (50,50) gives the rect (40,40)-(61,61).
        /// </summary>
        public virtual void Fadenkreuz_Cursor(DrawingContext drawingContext)
        {
            Point pos = Mouse.GetPosition(this);
            drawingContext.DrawImage(Cursor_Fadenkreuz, new Rect(pos.X - 10, pos.Y - 10, 21, 21));
        }

        /// <summary>
        /// Before the first mouse move, the background covers the whole Size so any point can start
        /// the tool. After it, a 200x200 square centred on the pointer is used. Once finished,
        /// nothing is drawn.
        /// </summary>
        public virtual void DrawEingabe(DrawingContext drawingContext)
        {
            if (!isFinisched && !first)
            {
                drawingContext.DrawRectangle(Background_Color, null, new Rect(0, 0, Size.Width , Size.Height));
            }
            else if (!isFinisched)
            {
                Point pos = Mouse.GetPosition(this);
                Rect rect = new Rect(pos.X - 100, pos.Y - 100, 200, 200);
                drawingContext.DrawRectangle(Background_Color, null, rect);
            }
        }

        /// <summary>
        /// Stores the offset and applies it as the Canvas Left and Top values in one step.
        /// </summary>
        public void Update_Position(double x, double y)
        {
            pos_X = x;
            pos_Y = y;
            Canvas.SetLeft(this, pos_X);
            Canvas.SetTop(this, pos_Y);
        }

        /// <summary>
        /// Hidden keeps the element's layout space. Disabling hit testing stops a hidden tool from
        /// taking mouse input.
        /// </summary>
        public void Show_DrawTool(bool show_drawtool)
        {
            is_Visible = show_drawtool;
            if (is_Visible == true)
            {
                this.Visibility = System.Windows.Visibility.Visible;
                this.IsHitTestVisible = true;
            }
            else if (is_Visible == false)
            {
                this.Visibility = System.Windows.Visibility.Hidden;
                this.IsHitTestVisible = false;
            }
        }
    }
}
