/*
 * Moves a group of MoveControl and DrawTools items together while keeping their relative layout.
 * Mouse_Down_ALL records each item's offset from the press point through Get_Abstand, which also
 * sets Verschieben. Mouse_Move_ALL then calls Move_All_TO_POINT, which places every item at the
 * cursor plus its stored offset, and Mouse_Up_ALL clears the offsets and the flag. Get_Rect gives
 * the group's bounding box. The position-list methods and Set_New_Positions save and restore
 * placements, and both rely on the item lists keeping the same order.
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
     class Move_All
    {

        public DrawTools Single_DrawTool { get; private set; }
        List<MoveControl> Controls = new List<MoveControl>();
        List<DrawTools> Tools = new List<DrawTools>();
        Point Abstand_Verschieben;
        /// <summary>
        /// Each list holds one offset per item, by index, in the same order as Controls and Tools,
        /// measured from the anchor point given to Get_Abstand.
        /// </summary>
        public List< Point> Abstand_Controls = new List<Point>(), Abstand_Tools = new List<Point>();
        public bool Verschieben { get; set; }
        public int ID { get; private set; }
        /// <summary>
        /// Mouse_Down_ALL is ignored while this is true. Mouse_Move_ALL sets it and
        /// Move_All_TO_POINT clears it when it finishes.
        /// </summary>
        private bool ismove=false;
        public bool Single_Move = false;
        double old_x, old_y;
        /// <summary>
        /// The lists are kept as given, not copied, so items the caller adds or removes afterwards
        /// are seen here.
        /// </summary>
        public Move_All(List<MoveControl> controls, List<DrawTools> tools)
        {            
            Controls = controls;
            Tools = tools;

            ID = this.GetHashCode();

        }
        /// <summary>
        /// Single-tool mode leaves Controls empty and turns on the hit-test check in
        /// Mouse_Down_ALL.
        /// </summary>
        public Move_All(DrawTools tool)
        {
            Tools = new List<DrawTools>();
            Tools.Add(tool);
            Single_DrawTool = tool;
            Single_Move = true;
        }
        /// <summary>
        /// The bounding box covers the points of visible controls and the size points of visible
        /// tools that return non-null. With no points it returns an empty rectangle at the origin.
        /// </summary>
        public Rect Get_Rect()
        {
            List<Point> all_tools = new List<Point>();
            foreach (var item in Controls)
            {                
                if (item.is_Visible == true)
                {
                    all_tools.AddRange(item.Get_Points());
                }

            }
            foreach (var item in Tools)
            {
                if (item.getSize() != null && item.is_Visible == true)
                {
                    all_tools.AddRange(item.getSize());
                }
                
            }
            if (all_tools.Count == 0)
            {
                return new Rect(0, 0, 0, 0);
            }
            // Min and max come from sorting by X and then by Y. For example, the points (-5,10)
            // and (40,3) give min_x -5, max_x 40, min_y 3 and max_y 10.
            all_tools = all_tools.OrderBy(a => a.X).ToList();
            double min_x = all_tools[0].X;
            double max_x = all_tools[all_tools.Count - 1].X;
            all_tools = all_tools.OrderBy(a => a.Y).ToList();
            double min_y = all_tools[0].Y;
            double max_y = all_tools[all_tools.Count - 1].Y;

            // Only the minimums are clamped at 0, so the example above becomes Rect(0,3,40,7).
            min_x = min_x < 0 ? 0 : min_x;
            min_y = min_y < 0 ? 0 : min_y;

            Point point_1 = new Point(min_x, min_y);
            Point point_2 = new Point(max_x, max_y);
            return new Rect(point_1, point_2);
        }
        /// <summary>
        /// The returned X and Y are the center of the box, not its corner, and the size is kept.
        /// For example, (10,20,100,40) becomes (60,40,100,40).
        /// </summary>
        public Rect Get_CenterPoint()
        {
            Rect rect = Get_Rect();
            Point middle_Point = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);

            return new Rect(middle_Point.X, middle_Point.Y, rect.Width, rect.Height);
        }
        public void Mouse_Move_ALL(Canvas drawarea, MouseEventArgs e)
        {
            if (Verschieben==false)
            {
                return;
            }
        ismove = true;
           
            Move_All_TO_POINT(e.GetPosition(drawarea));
        }
        /// <summary>
        /// Loops run to the saved lists' counts and index the item lists with the same i, so the
        /// item lists must be at least as long and in the same order as when the positions were
        /// taken. Tools get back only their X and Y.
        /// </summary>
        public static void Set_New_Positions(List<MoveControl> Controls, List<Rect> Controls_Old_Position, List<DrawTools> Tools, List<Rect> DrawTools_Old_Position)
        {
            for (int i = 0; i < Controls_Old_Position.Count; i++)
            {
                Controls[i].point_1 = new Point(Controls_Old_Position[i].X, Controls_Old_Position[i].Y);
                Controls[i].point_2 = new Point(Controls[i].point_1.X + Controls_Old_Position[i].Width, Controls[i].point_1.Y + Controls_Old_Position[i].Height);
                Controls[i].Update_Position();
            }
            for (int i = 0; i < DrawTools_Old_Position.Count; i++)
            {
                Tools[i].Update_Position(DrawTools_Old_Position[i].X, DrawTools_Old_Position[i].Y);
            }
        }
        public List<Rect> Get_Controls_Positions()
        {
            List <Rect> ret = new List<Rect>();
            for (int i = 0; i < Controls.Count; i++)
            {
                ret.Add(new Rect(Controls[i].point_1, Controls[i].point_2));
            }
            return ret;
        }
        public List<Rect> Get_DrawTools_Positions()
        {
            List<Rect> ret = new List<Rect>();
            for (int i = 0; i < Tools.Count; i++)
            {
                ret.Add(new Rect(Tools[i].pos_X, Tools[i].pos_Y,Tools[i].RenderSize.Width, Tools[i].RenderSize.Height));
            }
            return ret;
        }
        /// <summary>
        /// Get_Abstand appends to the offset lists without clearing them, and Move_All_TO_POINT
        /// reads them from index 0. So offsets recorded first stay in effect until Zurücksetzen
        /// clears them.
        /// </summary>
        public void Get_Abstand(Point aktive_point)
        {
            this.Abstand_Verschieben = aktive_point;
            foreach (var item in Controls)
            {
                // The rectangle spanned by the two points gives the absolute distance, and the
                // sign is restored from which side the anchor lies on. For example, anchor
                // (100,50) and item (30,80) give (-70,30).
                Rect distance = new Rect(new Point(Canvas.GetLeft(item), Canvas.GetTop(item)), Abstand_Verschieben);
                double abstandx = Abstand_Verschieben.X > Canvas.GetLeft(item) ? -distance.Width : distance.Width;
                double abstandy = Abstand_Verschieben.Y > Canvas.GetTop(item) ? -distance.Height : distance.Height;
                Abstand_Controls.Add(new Point(abstandx, abstandy));
            }
            foreach (var item in Tools)
            {
                Rect distance = new Rect(new Point(Canvas.GetLeft(item), Canvas.GetTop(item)), Abstand_Verschieben);
                double abstandx = Abstand_Verschieben.X > Canvas.GetLeft(item) ? -distance.Width : distance.Width;
                double abstandy = Abstand_Verschieben.Y > Canvas.GetTop(item) ? -distance.Height : distance.Height;
                Abstand_Tools.Add(new Point(abstandx, abstandy));
            }
            Verschieben = true;
        }
        /// <summary>
        /// Only each control's point_1 is truncated toward zero: 12.7 becomes 12 and -3.4 becomes
        /// -3. point_2 and the tools stay as they are.
        /// </summary>
        public Rect SnapToPixel()
        {
            for (int i = 0; i < Controls.Count; i++)
            {
                Controls[i].point_1 = new Point((int)Controls[i].point_1.X, (int)Controls[i].point_1.Y);
                Controls[i].Update_Position();
            }         
            return Get_Rect();
        }
        /// <summary>
        /// save=true remembers the current top-left and moves the group so its box starts at the
        /// margin (setting scaled by DPI, rounded up); save=false moves it back to the
        /// remembered corner. Call with true before false.
        /// </summary>
        public  Rect NormalisizeToInt(bool save)
        {
            // For example, Abstand 5 at a scale of 1.25 gives 6.25, which rounds up to 7.
            int margin = (int)Math.Ceiling(Einstellungen.Abstand * Win32_Helper.DPI_Up_Scale);
            if (save == true)
            {
                old_x = Get_Rect().X;
                old_y = Get_Rect().Y;
                Get_Abstand(new Point(Get_Rect().X,Get_Rect().Y));
                Move_All_TO_POINT(new Point(margin, margin));
            }
            else
            {
                // The offsets saved by the true call are still at the front of the lists, because
                // nothing here clears them. Those are the ones Move_All_TO_POINT uses to bring the
                // items back.
                Get_Abstand(new Point(0, 0));
                Move_All_TO_POINT(new Point(old_x, old_y));
            }

            return Get_Rect();
        }
        public void Move_All_TO_POINT(Point move_point)
        {
            // With no offsets recorded, they are taken from the origin, so each offset is the
            // item's absolute position added to move_point.
            if (Abstand_Controls.Count==0)
            {
                Get_Abstand(new Point(0, 0));
            }
            for (int i = 0; i < Controls.Count; i++)
            {
                Controls[i].point_1 = new Point(move_point.X + Abstand_Controls[i].X, move_point.Y + Abstand_Controls[i].Y);
                // point_2 is rebuilt from the control's own Aktive_Rectangle size, so moving never
                // resizes a control.
                double posx = Controls[i].point_1.X + Controls[i].Aktive_Rectangle.Width;
                double posy = Controls[i].point_1.Y + Controls[i].Aktive_Rectangle.Height;
                Controls[i].point_2 = new Point(posx, posy);
                Controls[i].Update_Position();
            }
            for (int i = 0; i < Tools.Count; i++)
            {
                Tools[i].Update_Position(move_point.X + Abstand_Tools[i].X, move_point.Y + Abstand_Tools[i].Y);

            }
            ismove = false;

        }
        public void Mouse_Down_ALL(Canvas drawarea, MouseButtonEventArgs e)
        {
            
            if (ismove == true)
            {
                return;
            }
            // Updating the layout first makes the hit test use current positions.
            drawarea.UpdateLayout();
           
            // In single mode, a press that misses the tool's visuals records no offsets, so
            // Verschieben stays false and no drag starts.
            if (Tools.Count == 1 && VisualTreeHelper.HitTest(Tools[0], e.GetPosition(Tools[0])) == null && Single_Move == true)
            {
              
                return;
            }
          

            Get_Abstand(e.GetPosition(drawarea));
        }
        public void Mouse_Up_ALL(Canvas drawarea, MouseButtonEventArgs e)
        {
            Zurücksetzen();
        }
        /// <summary>
        /// This ends a drag. Mouse moves stop having an effect, and the next Get_Abstand starts
        /// from empty lists.
        /// </summary>
        public void Zurücksetzen()
        {
            Verschieben = false;
            Abstand_Verschieben = new Point(0, 0);
            Abstand_Controls.Clear();
            Abstand_Tools.Clear();

        }
    }
}
