/*
 * A WPF overlay that lets the user pick a screenshot region in one of three ways: drag a
 * rectangle, draw a freehand outline, or hover over a window whose frame was read through Win32
 * calls. The constructor builds the coordinate label and two-layer frame and path shapes. Once the
 * control is loaded, it collects the visible windows into List_Rect, smallest first. The caller
 * passes mouse points to the public Shot_Control_* methods, and moves go through
 * Select_Active_Rect. That method either redraws the drag rectangle or path, or hit-tests
 * List_Rect, updating Aktive_Rect and the label. Get_Final_Rectangle returns the result, and Clear
 * tears everything down and must be the last call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Text;
using System.Windows.Shapes;
using System.Windows.Interop;
using static Sniptool.Win32_Helper;
using Point = System.Windows.Point;
using Brushes = System.Windows.Media.Brushes;
using System.Windows.Threading;

namespace Sniptool
{
    /// <summary>
    /// Interaktionslogik für Screenshot_Select_Control.xaml
    /// </summary>
    public partial class Screenshot_Select_Control : Grid
    {
        /// <summary>
        /// Modes fixed at construction. The two Rect_And_* modes snap to the hovered window until a
        /// drag starts, then draw a rectangle; the NormalWindow variant loads no child windows.
        /// Window only hovers, Rectangle reacts only while the button is down, and FreeHand records
        /// a path. FullScreen gets no handling in the mouse methods here.
        /// </summary>
        public enum Select_Type
        {
            Rect_And_ChilWindow = 0,
            Rect_And_NormalWindow = 1,
            Window = 2,
            Rectangle = 3,
            FreeHand = 4,
            FullScreen = 5
        }
        public Select_Type Selection_Type { get; set; }

        /// <summary>
        /// Class-name substrings of windows that are never offered as hover targets; matched by
        /// Allow_Window.
        /// </summary>
        List<string> Window_List = new List<string>();
        /// <summary>
        /// Candidate window frames in this control's coordinates, filled on Loaded and sorted by
        /// area ascending.
        /// </summary>
        List<Window_Rect> List_Rect = new List<Window_Rect>();
        public List<Point> Path_Points = new List<Point>();
        public Point Rect_Pos_1 { get; set; }
        public Point Rect_Pos_2 { get; set; }
        /// <summary>
        /// Last window frame applied; Update_Active_Window_Position skips a frame that is this same
        /// object, so moving within one window does not reset the shapes on every move.
        /// </summary>
        Window_Rect old_pos = new Window_Rect(new Rect(0, 0, 0, 0), 0, "");
        /// <summary>
        /// rect_b is the white frame beneath and rect_a the colored one on top that the timer
        /// animates; both always receive the same bounds.
        /// </summary>
        Rectangle rect_a, rect_b;
        /// <summary>
        /// Current selection in control units; an all-zero Rect means nothing is selected and hides
        /// the label.
        /// </summary>
        Rect Aktive_Rect = new Rect(0, 0, 0, 0);
        Rect Cursor_Position;
        /// <summary>
        /// Scratch list for the hit test in Select_Active_Rect, emptied once a window is picked.
        /// </summary>
        List<Window_Rect> active_rect = new List<Window_Rect>();
        DoubleAnimation Anim_X = new DoubleAnimation();
        DoubleAnimation Anim_Y = new DoubleAnimation();
        DoubleAnimation Anim_Width = new DoubleAnimation();
        DoubleAnimation Anim_Height = new DoubleAnimation();
        double move_animation_speed = 150;
        /// <summary>
        /// Shared buffer that Load_Window_Rect hands to GetClassName, with its capacity of 100 as
        /// the limit.
        /// </summary>
        StringBuilder className = new StringBuilder(100);
        DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Set once a pressed move has drawn a drag rectangle or path; it stops window snapping and
        /// is reset only by a rejected MouseUp.
        /// </summary>
        bool Allow_Draw;
        Path path_a, path_b;
        StreamGeometry geometry;
        Label show_label;
        bool _dash = true;
        int line_animation_speed = 350;
        /// <summary>
        /// Serves as dash length, gap length and timer shift alike, so each tick moves the dashes
        /// by exactly one length.
        /// </summary>
        double line_dash_Offset = 5;
        /// <summary>
        /// Minimum width and height of an accepted selection; anything smaller turns the label red.
        /// </summary>
        int min_Size = 5;

        //Konstruktor
        public Screenshot_Select_Control(Select_Type _select_type)
        {
            InitializeComponent();

            // Vermeide zu starkes Antialiasing, aber verhindere Pixelfehler bei Interpolation des Bitmaps
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
            RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);

            Selection_Type = _select_type;

            // Hit testing is off so input reaches the element below; positions arrive through the
            // public Shot_Control_* methods instead.
            this.IsHitTestVisible = false;
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            Update_PositionRect(new Rect(0, 0, 0, 0));


            Window_List.Add("ApplicationFrameInputSinkWindow");
            Window_List.Add("ApplicationFrameTitleBarWindow");
            Window_List.Add("Windows.UI.Core.CoreWindow");
            Window_List.Add("Sniptool");

            show_label = new System.Windows.Controls.Label();
            show_label.Width = 200;
            show_label.Height = 20;
            show_label.Padding = new Thickness(5, 0, 5, 0);
            show_label.BorderThickness = new Thickness(1);
            show_label.BorderBrush = Brushes.Gray;
            show_label.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(150, 255, 255, 255));
            show_label.Foreground = Brushes.Black;
            show_label.FontSize = 12;
            show_label.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            show_label.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;

            // The label is built in every case but only shown when the setting is on; the code
            // below still positions and fills it.
            if (Einstellungen.Show_Coordinates)
            {
                BG_GRID.Children.Add(show_label);
            }

            Show_Rect_Select();
            Show_Path_Select();

            // The window scan waits for Loaded because PointFromScreen, used in Load_Window_Rect,
            // needs the control connected to a presentation source, which it is not yet inside the
            // constructor.
            this.Loaded += (a, b) =>
            {
                foreach (IntPtr window in Win32_Helper.GetChildWindows(Win32_Helper.FindWindow("", null)))
                {
                    Load_Windows(window, true);
                }

                Comparer<Size> by_area = Comparer<Size>.Create((s1, s2) => (s1.Width * s1.Height).CompareTo(s2.Width * s2.Height));

                // Smallest area first: a 100x50 window (5000) comes before an 80x80 one (6400).
                List_Rect = List_Rect.OrderBy(p => p.Size, by_area).ToList();
            };

            timer.Interval = new TimeSpan(0, 0, 0, 0, line_animation_speed);
            timer.Tick += Timer_Tick;
            // Without animation the timer never runs, and the frames keep solid strokes with a
            // faint white fill instead.
            if(Einstellungen.Select_Animation)
                timer.Start();

            // Aktive_Rect is still all zero here, so this call hides the label.
            Update_Anzeige(Aktive_Rect, "");
        }


        /// <summary>
        /// Places this control on its parent Canvas and sets its size.
        /// </summary>
        private void Update_PositionRect(Rect _pos)
        {
            Canvas.SetLeft(this, _pos.Left);
            Canvas.SetTop(this, _pos.Top);
            this.Width = _pos.Width;
            this.Height = _pos.Height;
            this.InvalidateVisual();
        }

        /// <summary>
        /// Stops and detaches the timer, then empties and nulls every list, shape and child.
        /// Afterwards no other member may be called, since the methods here would meet null fields.
        /// </summary>
        public void Clear()
        {
            timer.Stop();
            timer.IsEnabled = false;
            timer.Tick -= Timer_Tick;
            timer = null;

            List_Rect.Clear();
            List_Rect = null;

            Path_Points.Clear();
            Path_Points = null;

            geometry = null;

            active_rect.Clear();
            active_rect = null;

            rect_a = null;
            rect_b = null;
            path_a = null;
            path_b = null;

            Anim_X = null;
            Anim_Y = null;
            Anim_Width = null;
            Anim_Height = null;

            Window_List.Clear();
            Window_List = null;

            show_label = null;

            this.BG_GRID.Children.Clear();
            this.BG_GRID = null;
            this.Children.Clear();

            this.Width = 0;
            this.Height = 0;
            this.InvalidateVisual();
        }

        /// <summary>
        /// Ends a drag. A selection narrower or lower than min_Size is discarded and its state
        /// reset; for example, a 4x200 drag fails because 4 &lt; 5. After an accepted selection
        /// Allow_Draw stays true, so later moves no longer snap to windows.
        /// </summary>
        public void Shot_Control_MouseUp(object sender, Point e)
        {
            if (this != null)
            {
                if (Aktive_Rect.Width < min_Size || Aktive_Rect.Height < min_Size)
                {
                    Aktive_Rect = new Rect(0, 0, 0, 0);
                    Rect_Pos_1 = new Point(0, 0);
                    Rect_Pos_2 = new Point(0, 0);
                    Path_Points.Clear();
                    show_label.Foreground = Brushes.Red;
                    Allow_Draw = false;
                    return;
                }

                // Fewer than three points cannot enclose an area, so a freehand selection is
                // refused. Rectangle and window modes never fill Path_Points.
                if (Selection_Type == Select_Type.FreeHand && Path_Points.Count < 3)
                {
                    Path_Points.Clear();
                    show_label.Foreground = Brushes.Red;
                    Allow_Draw = false;
                    return;
                }
                else
                {
                    show_label.Foreground = Brushes.Black;
                }
            }
        }
        /// <summary>
        /// Only stores the anchor corner; nothing is drawn until a move with the button pressed.
        /// </summary>
        public void Shot_Control_MouseDown(object sender, Point e)
        {
            if (this != null)
                Rect_Pos_1 = e;
        }
        public void Shot_Control_MouseMove(object sender, Point e)
        {
            if (this != null)
            {
                // Each pressed move appends a point and rebuilds the whole outline from all
                // recorded points.
                if (Selection_Type == Select_Type.FreeHand && Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    Path_Points.Add(e);
                    Select_Active_Rect(e);
                    Allow_Draw = true;
                }

                // Allow_Draw is set after the call, so the first pressed move still runs the
                // window hit test, and the dragged rectangle appears from the next move on.
                if (Selection_Type == Select_Type.Rectangle && Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    Rect_Pos_2 = e;
                    Select_Active_Rect(e);
                    Allow_Draw = true;
                }

                if (Selection_Type == Select_Type.Window)
                {
                    Select_Active_Rect(e);
                }

                // Before a drag the hovered window is tracked. Once the button is pressed, the
                // drag rectangle replaces it, and with Allow_Draw set hover tracking stops.
                if (Selection_Type == Select_Type.Rect_And_ChilWindow || Selection_Type == Select_Type.Rect_And_NormalWindow)
                {
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        Rect_Pos_2 = e;
                        Select_Active_Rect(e);
                        Allow_Draw = true;
                    }
                    if (!Allow_Draw)
                    {
                        Select_Active_Rect(e);
                    }
                }
            }
        }

        /// <summary>
        /// Flips the dash offset of the two colored shapes between 0 and line_dash_Offset on each
        /// tick.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // A Clear that ran after this was queued has dropped the shapes.
                if (rect_a == null)
                    return;
                _dash = !_dash;
                if (_dash)
                {
                    rect_a.StrokeDashOffset = 0;
                    path_b.StrokeDashOffset = 0;
                }
                else
                {
                    rect_a.StrokeDashOffset = line_dash_Offset;
                    path_b.StrokeDashOffset = line_dash_Offset;
                }
            }));
        }

        //Sucht den Aktiven Fensterrahmen, der aktuell bei der Maus ist
        public void Select_Active_Rect(Point e)
        {
            // With no selection yet, the label is placed at the cursor with a zero-size rect, so
            // its text shows red.
            if (Aktive_Rect == new Rect(0, 0, 0, 0))
            {
                Update_Anzeige(new Rect(e.X, e.Y, 0, 0), "");
            }

            if (Selection_Type == Select_Type.FreeHand)
            {
                Update_Path_Select_Position();
                return;
            }
            if (Selection_Type == Select_Type.Rectangle || Selection_Type == Select_Type.Rect_And_ChilWindow || Selection_Type == Select_Type.Rect_And_NormalWindow)
            {
                if (Allow_Draw)
                {
                    // Rect(Point, Point) spans both corners in any order, so dragging up or to the
                    // left works as well.
                    Update_Active_Window_Position(new Window_Rect(new Rect(Rect_Pos_1, Rect_Pos_2), 0, string.Empty));
                    return;
                }
            }

            //Wenn die Fensterliste leer ist, dann wird abgebrochen
            if (List_Rect.Count == 0)
                return;

            //Sucht nach Fenstern die den Punkt überlappen, der der Mousercursor hat
            Cursor_Position = new Rect(e.X, e.Y, 1, 1);
            // Collects every window frame that intersects a 1x1 rect at the cursor.
            foreach (var s in List_Rect)
            {
                if (Cursor_Position.IntersectsWith(s.Rect))
                {
                    active_rect.Add(s);
                }
            }

            if (active_rect.Count == 0)
                return;

            //sucht nach dem höchstem Z-Index
            int Z = active_rect.Max(c => c.Z_Index);

            //Sucht das Kleinste Fenster mit dem höchsten Z-Index
            Comparer<Size> by_area = Comparer<Size>.Create((s1, s2) => (s1.Width * s1.Height).CompareTo(s2.Width * s2.Height));

            // The smallest hit window whose Z_Index equals the maximum is taken. Child windows
            // carry their parent's value, so a child inside the window with the highest value wins
            // over the window itself. E.g. hits Z 3/area 2000, Z 3/area 90000 and Z 1/area 500
            // pick the 2000 one.
            active_rect = active_rect.OrderBy(b => b.Size, by_area).ToList();

            foreach (var s in active_rect)
            {
                if (s.Z_Index >= Z)
                {
                    Update_Active_Window_Position(s);
                    old_pos = s;
                    // The loop always finds a match, since Z is the maximum of this same list, so
                    // the list is emptied for the next call.
                    active_rect.Clear();
                    break;
                }
            }
        }

        #region Show and Update Select Rect

        /// <summary>
        /// Builds the rectangle frame as two layers: white underneath, the configured color on top,
        /// both Select_Size thick scaled by DPI_Down_Scale. The colored layer is dashed only when
        /// animation is on; otherwise the white layer gets a faint fill.
        /// </summary>
        private void Show_Rect_Select()
        {
            rect_b = new Rectangle();
            rect_b.Stroke = Brushes.White;
            rect_b.Stroke.Freeze();
            rect_b.StrokeThickness = Einstellungen.Select_Size * DPI_Down_Scale;
            if (!Einstellungen.Select_Animation)
            {
                rect_b.Fill = new SolidColorBrush(Color.FromArgb(20, 255, 255, 255));
            }
            rect_b.IsHitTestVisible = false;
            rect_b.SnapsToDevicePixels = true;
            rect_b.UseLayoutRounding = true;
            this.BG_GRID.Children.Add(rect_b);

            rect_a = new Rectangle();
            // Select_Color is parsed as a color string by ColorConverter; a string it cannot parse
            // throws here.
            rect_a.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Einstellungen.Select_Color));
            rect_a.Stroke.Freeze();
            if (Einstellungen.Select_Animation)
            {
                rect_a.StrokeDashArray = new DoubleCollection() { line_dash_Offset, line_dash_Offset, line_dash_Offset };
            }
            rect_a.StrokeThickness = Einstellungen.Select_Size * DPI_Down_Scale;
            rect_a.IsHitTestVisible = false;
            rect_a.SnapsToDevicePixels = true;
            rect_a.UseLayoutRounding = true;
            this.BG_GRID.Children.Add(rect_a);
        }

        /// <summary>
        /// Same two-layer setup for the freehand path, except that path_b carries the color and the
        /// dashes.
        /// </summary>
        private void Show_Path_Select()
        {
            path_a = new Path();
            path_a.Stroke = Brushes.White;
            path_a.Stroke.Freeze();
            path_a.StrokeThickness = Einstellungen.Select_Size * DPI_Down_Scale;
            if (!Einstellungen.Select_Animation)
            {
                path_a.Fill = new SolidColorBrush(Color.FromArgb(20, 255, 255, 255));
            }
            path_a.IsHitTestVisible = false;
            path_a.SnapsToDevicePixels = true;
            path_a.UseLayoutRounding = true;
            this.BG_GRID.Children.Add(path_a);

            path_b = new Path();
            path_b.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Einstellungen.Select_Color));
            path_b.Stroke.Freeze();
            if (Einstellungen.Select_Animation)
            {
                path_b.StrokeDashArray = new DoubleCollection() { line_dash_Offset, line_dash_Offset, line_dash_Offset };
            }
            path_b.StrokeThickness = Einstellungen.Select_Size * DPI_Down_Scale;
            path_b.IsHitTestVisible = false;
            path_b.SnapsToDevicePixels = true;
            path_b.UseLayoutRounding = true;
            this.BG_GRID.Children.Add(path_b);
        }
        /// <summary>
        /// Rebuilds the freehand outline from all recorded points and takes Aktive_Rect from the
        /// geometry bounds; it does nothing while no point exists.
        /// </summary>
        private void Update_Path_Select_Position()
        {
            if (this.Path_Points.Count == 0)
                return;

            geometry = new StreamGeometry();

            // FillRule muss auf EvenOdd gesetzt werden, damit Segmente die sich schneiden nicht gefüllt werden
            // Wird das Segment geschlossen siehe unten auf True setzen
            geometry.FillRule = FillRule.EvenOdd;

            using (StreamGeometryContext ctx = geometry.Open())
            {
                // isFilled and isClosed are true, so the last point joins back to the first. The
                // loop starts at index 0, so the first segment has zero length.
                ctx.BeginFigure(Path_Points[0], true, true);

                for (int i = 0; i < Path_Points.Count; i++)
                {
                    ctx.LineTo(Path_Points[i], true, false);
                }
            }

            path_a.Data = geometry;
            path_b.Data = geometry;
            path_a.InvalidateVisual();
            path_b.InvalidateVisual();

            // Bounds of the points: (10,20), (60,25) and (30,80) give X 10, Y 20, W 50, H 60.
            Aktive_Rect = new Rect(geometry.Bounds.X, geometry.Bounds.Y, geometry.Bounds.Width, geometry.Bounds.Height);

            Update_Anzeige(Aktive_Rect, "");
        }
        private void Update_Active_Window_Position(Window_Rect rect)
        {
            // The dragged rectangle is a new object on every call, so it always passes this check.
            if (ReferenceEquals(rect, old_pos))
            {
                return;
            }

            Canvas.SetLeft(rect_a, rect.X);
            Canvas.SetTop(rect_a, rect.Y);
            rect_a.Width = rect.Width;
            rect_a.Height = rect.Height;

            Canvas.SetLeft(rect_b, rect.X);
            Canvas.SetTop(rect_b, rect.Y);
            rect_b.Width = rect.Width;
            rect_b.Height = rect.Height;

            Aktive_Rect = rect.Rect;
            Update_Anzeige(Aktive_Rect, rect.ClassName);
        }
        public void Set_Aktive_Rect(Rect _rect)
        {
            // Replaces the selection without moving the frames or refreshing the label.
            Aktive_Rect = _rect;
        }

        /// <summary>
        /// The parameter shadows the field, so the label shows the rect passed in, which during
        /// hover can differ from the stored selection.
        /// </summary>
        private void Update_Anzeige(Rect Aktive_Rect, string classname)
        {
            if(Aktive_Rect == new Rect(0, 0, 0, 0))
            {
                show_label.Visibility = Visibility.Hidden;
            }
            else
            {
                show_label.Visibility = Visibility.Visible;
            }

            double Offset = 10;

            // Near the right edge the label aligns to the rect's right side: X 1800, W 300 and
            // VirtualScreenWidth 1920 give 1800+200 > 1920, so x = 1800+300-200-10 = 1890;
            // otherwise x = X+10.
            double x = Aktive_Rect.X + show_label.Width > SystemParameters.VirtualScreenWidth ? (Aktive_Rect.X + Aktive_Rect.Width - show_label.Width) - Offset : Aktive_Rect.X + Offset;
            // The label sits 10 above the rect unless that goes above 0, in which case it moves 10
            // inside: Y 15 gives 15-20-10 = -15, so y = 25.
            double y = Aktive_Rect.Y - show_label.Height - Offset < 0 ? Aktive_Rect.Y + Offset : Aktive_Rect.Y - show_label.Height - Offset;
            Canvas.SetLeft(show_label, x);
            Canvas.SetTop(show_label, y);

            if (Aktive_Rect.Width < min_Size || Aktive_Rect.Height < min_Size)
            {
                show_label.Foreground = Brushes.Red;
            }
            else
            {
                show_label.Foreground = Brushes.Black;
            }

            // Values are multiplied by DPI_Up_Scale, with positions shifted by the virtual screen
            // origin, and "#0" rounds them to whole numbers: X 100, VirtualScreenLeft 0 and scale
            // 1.5 show "X: 150".
            show_label.Content = "X: " + ((Aktive_Rect.X * Win32_Helper.DPI_Up_Scale) + (SystemParameters.VirtualScreenLeft * Win32_Helper.DPI_Up_Scale)).ToString("#0") +
                                 "  Y: " + ((Aktive_Rect.Y * Win32_Helper.DPI_Up_Scale) + (SystemParameters.VirtualScreenTop * Win32_Helper.DPI_Up_Scale)).ToString("#0") +
                                 " | W: " + ((Aktive_Rect.Width * Win32_Helper.DPI_Up_Scale)).ToString("#0") +
                                 "  H: " + ((Aktive_Rect.Height * Win32_Helper.DPI_Up_Scale)).ToString("#0");
        }

        #endregion

        //Gibt das Aktive Fenster zurück
        public Rect Get_Final_Rectangle()
        {
            // In control units, unscaled; all zero before any selection and after a rejected
            // MouseUp.
            return Aktive_Rect;
        }
        //Gibt zurück ob Screenshots mit dem Fensternamen erlaubt sind
        private bool Allow_Window(string window_class)
        {
            // Substring test: a class name containing any listed entry is refused, e.g.
            // "Windows.UI.Core.CoreWindow" matches its own entry. With an empty list the result is
            // true.
            bool allowed = true;
            foreach (var s in Window_List)
            {
                if (window_class.Contains(s))
                {
                    allowed = false;
                    break;
                }
                else
                {
                    allowed = true;
                }
            }
            return allowed;
        }

        //Sucht nach allen Fenstern und schreibt sie in die Liste
        public void Load_Windows(IntPtr window, bool child_window)
        {
            // Stays 0 when the window fails the checks below, and its children then inherit 0.
            int Zorder = 0;

            if (Win32_Helper.IsWindowVisible(window) && !Win32_Helper.IsIconic(window) && !Win32_Helper.IsInvisibleWin10BackgroundAppWindow(window))
            {
                Win32_Helper.GetWindowZOrder(window, out Zorder);
                Load_Window_Rect(window, Zorder, false);
            }

            // These modes take top-level windows only.
            if (Selection_Type == Select_Type.Window || Selection_Type == Select_Type.Rect_And_NormalWindow)
                return;

            //Schaut nach Fenster in einem Fenster wie z.B. den Chrome Browser (Anderungen auf den Hauptsteuerelementen)
            foreach (IntPtr child in Win32_Helper.GetChildWindows(window))
            {
                // Children skip the background-app test and get the parent's Z value.
                if (Win32_Helper.IsWindowVisible(child) && !Win32_Helper.IsIconic(child))
                {
                    Load_Window_Rect(child, Zorder, true);
                }
            }
        }
        /// <summary>
        /// Reads the class name and skips refused classes. It takes the frame in screen pixels,
        /// maps both corners into this control's coordinates, and keeps the frame if both sides are
        /// at least 30.
        /// </summary>
        public void Load_Window_Rect(IntPtr window, int index, bool child)
        {
            Win32_Helper.GetClassName(window, className, className.Capacity);

            if (Allow_Window(className.ToString()))
            {
                Win32_Helper.RECT rec;
                rec = new Win32_Helper.RECT();
                // Top-level windows use DWM extended frame bounds, which leave out the invisible
                // resize border and shadow that GetWindowRect includes; child windows use
                // GetWindowRect.
                if (child)
                {
                    Win32_Helper.GetWindowRect(window, out rec);
                }
                else
                {
                    Win32_Helper.DwmGetWindowAttribute(window, Win32_Helper.DwmWindowAttribute.DWMWA_EXTENDED_FRAME_BOUNDS, out rec, System.Runtime.InteropServices.Marshal.SizeOf(typeof(Win32_Helper.RECT)));
                }

                // RECT carries right and bottom edges, which give the second corner of the
                // rectangle.
                Point Point1 = new Point(rec.Left, rec.Top);
                Point Point2 = new Point(rec.Right, rec.Bottom);

                // PointFromScreen maps screen pixels into this control's units, which also takes
                // DPI scaling into account.
                Point1 = PointFromScreen(Point1);
                Point2 = PointFromScreen(Point2);

                Window_Rect win_rect = new Window_Rect(new Rect(Point1, Point2), index, className.ToString());

                // A frame of 25x400 is dropped because 25 < 30.
                if (win_rect.Width < 30 || win_rect.Height < 30)
                    return;

                List_Rect.Add(win_rect);
            }
        }
    }
}
