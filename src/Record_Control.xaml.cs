/*
 * Covers the given screen rectangle with a transparent, topmost window, frames the recorded area
 * with a dashed red rectangle and places a small toolbar with an elapsed-time label and stop and
 * cancel buttons beside it. The constructor sets up the window and a one-second DispatcherTimer
 * paired with a Stopwatch; Start_Timer starts both and each tick copies the stopwatch time into
 * the label. Set_Position adds the frame and chooses a toolbar spot, after which the 20-pixel left
 * column of the toolbar drags it around. Save_Record only builds a path for the video. Clear nulls
 * the timer, the stopwatch and the content, so it must be the last call.
 */

using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Sniptool
{
    public partial class Record_Control : Window
    {
        /// <summary>
        /// Raised through OnErrorReport, which always passes this window as sender, whatever sender
        /// it was given.
        /// </summary>
        public event EventHandler ErrorReport;
        private ImageBrush BG_Brush;
        private Rectangle Rectangle_Select;
        private Rect Area_Size; //Größe des Bildes das gescreenot wird
        private double Opacity_BG;
        private bool move;
        private Point Move_Point;
        private DispatcherTimer timer;
        private Stopwatch watch;

        protected virtual void OnErrorReport(object sender, EventArgs e)
        {
            if (ErrorReport != null)
            {
                ErrorReport(this, e);
            }
        }

        /// <summary>
        /// Area_Size feeds the toolbar placement and OnRender, while Screen_Size only sets the
        /// window bounds.
        /// </summary>
        public Record_Control(Rect Area_Size, Rect Screen_Size)
        {
            //Init 
            InitializeComponent();
            this.Area_Size = Area_Size;
            this.MouseMove += Record_Control_MouseMove;

            // Must follow InitializeComponent, because it sets the toolbar, buttons and label
            // created there.
            Set_BackGround(Einstellungen.Theme_BackgroundColor, Einstellungen.ButtonForegroundColor);

            //Crisp Rendering
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            UseLayoutRounding = true;
            SnapsToDevicePixels = true;

            //Window Style
            WindowStyle = WindowStyle.None;
            BorderThickness = new Thickness(0);
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            Title = "";
            Topmost = true;
            ShowInTaskbar = false;
            AllowsTransparency = true;
            Cursor = Cursors.Cross;
            //Größe und Pos
            Left = Screen_Size.Left;
            Top = Screen_Size.Top;
            Width = Screen_Size.Width;
            Height = Screen_Size.Height;

            //Timer
            timer = new DispatcherTimer();
            // The tick only refreshes the label; the Stopwatch holds the real elapsed time, so
            // late ticks cannot add drift.
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += Timer_Tick;

            watch = new Stopwatch();

            lbl_Info_Pos.Content = "00:00:00";
        }

        //Callback

        private void Timer_Tick(object sender, EventArgs e)
        {
            var ts = watch.Elapsed;
            // Only the first three arguments are used, so 1 h 2 min 3.5 s shows as 01:02:03.
            string currentTime = string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
            lbl_Info_Pos.Content = currentTime;
        }

        //Operator

        public void Start_Timer()
        {
            timer.Start();
            watch.Start();
        }
        public string Save_Record()
        {
            // Builds a Records folder, then a subfolder named by the current culture's short date,
            // and returns a .mp4 path with the random part of GetRandomFileName; no file is
            // created here.
            var recordFolder = Einstellungen.History_Folder + "/Records";

            if (!Directory.Exists(recordFolder))
                Directory.CreateDirectory(recordFolder);

            string folderpath = Einstellungen.History_Folder + "/Records/" + DateTime.Now.ToShortDateString();

            if (!Directory.Exists(folderpath))
                Directory.CreateDirectory(folderpath);

            string filename = folderpath + "/" + System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName()) + ".mp4";

            return filename;
        }
        /// <summary>
        /// Detaches the drag handler, stops the timer and stopwatch and removes the window content;
        /// Start_Timer and Set_Position cannot be used after this.
        /// </summary>
        public void Clear()
        {
            BG_Brush = null;

            Rectangle_Select = null;

            BG_Canvas.Children.Clear();
            MouseMove -= Record_Control_MouseMove;

            timer.Stop();
            timer = null;

            watch.Stop();
            watch = null;

            this.Content = null;
        }
        public void Set_BackGround(Brush bg_color, Brush fg_color)
        {
            GR_Save_Control.Background = bg_color;
            BTN_CANCEL.Set_BackGround(bg_color, fg_color);
            BTN_STOP.Set_BackGround(bg_color, fg_color);
            lbl_Info_Pos.Foreground = Einstellungen.TextForeGroundColor;
        }
        /// <summary>
        /// Each call adds another frame to the canvas without removing an earlier one.
        /// </summary>
        public void Set_Position(Rect pos, ScreenShotMoveTool type)
        {
            //Rectangle
            Rectangle_Select = new Rectangle();
            Rectangle_Select.HorizontalAlignment = HorizontalAlignment.Left;
            Rectangle_Select.VerticalAlignment = VerticalAlignment.Top;
            Rectangle_Select.Stroke = Brushes.Red;
            Rectangle_Select.StrokeDashArray = new DoubleCollection() { 5 };
            Rectangle_Select.Fill = BG_Brush;
            Rectangle_Select.StrokeThickness = 1;

            //Größenoffset
            pos = new Rect(pos.X - 2, pos.Y - 2, pos.Width + 4, pos.Height + 4);

            //Größe des Rechtecks änder
            Rectangle_Select.Width = pos.Width;
            Rectangle_Select.Height = pos.Height;

            //Set Pos of Rect
            Canvas.SetLeft(Rectangle_Select, pos.X);
            Canvas.SetTop(Rectangle_Select, pos.Y);
            //Schicht setzen
            Panel.SetZIndex(Rectangle_Select, -1);
            // ZIndex -1 keeps the frame behind the toolbar, and turning hit testing off lets
            // clicks pass through it.
            BG_Canvas.Children.Add(Rectangle_Select);
            Rectangle_Select.IsHitTestVisible = false;

            //Pos ugrundlegung des Zieles
            Rect zielpos = new Rect(Canvas.GetLeft(Rectangle_Select), Canvas.GetTop(Rectangle_Select), Rectangle_Select.Width, Rectangle_Select.Height);

            //Pos überprüfung 
            Rect screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                                   SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);

            int height = (int)GR_Save_Control.Height;
            int width = (int)GR_Save_Control.Width;

            // By default the toolbar sits under the frame, aligned with its left edge.
            double posx = zielpos.X;
            double posy = zielpos.Y + zielpos.Height;

            // With too little room below, the toolbar moves above the frame: screen height 1080,
            // frame Y 500, height 560 gives posy 1060, then 500 - 40 = 460.
            if (posy + height > screen.Height && zielpos.Y > height) //Rechteck unterhalb des Bildschirms
            {
                posy = zielpos.Y - height;
            }
            // Catches a frame that reaches the bottom and starts within 40 pixels of the top,
            // leaving no room above or below; a frame Y of exactly 40 matches neither case.
            if (posy + height > screen.Height && zielpos.Y < height) //Rechtecte ist unten rechts außerhalb des Bildschirms
            {
                // Places the toolbar to the left of the frame so it ends at the frame's left edge,
                // across its lowest 40 pixels; to the right when Area_Size leaves 220 pixels;
                // otherwise inside the frame's bottom-right corner.
                if (posx > width) //Links vom Element ist platz
                {
                    posy -= height;
                    posx -= width;
                }
                else if (Area_Size.Width - (posx + zielpos.Width) > width) //Rechtchts
                {
                    posy -= height;
                    posx += zielpos.Width;
                }
                else //Unterm Element
                {
                    posy -= height;
                    posx = posx + zielpos.Width - width;
                }
            }
            //Position ermitteln 
            Canvas.SetLeft(GR_Save_Control, posx);
            Canvas.SetTop(GR_Save_Control, posy);
        }

        //UI-Callback

        private void Record_Control_MouseMove(object sender, MouseEventArgs e)
        {
            // Handled on the whole window so dragging goes on when the cursor leaves the narrow
            // handle; subtracting the grab offset keeps the grabbed point under the cursor.
            if (move && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                Point new_pos = new Point((e.GetPosition(this).X) - Move_Point.X, (e.GetPosition(this).Y) - Move_Point.Y);

                Canvas.SetLeft(GR_Save_Control, new_pos.X);
                Canvas.SetTop(GR_Save_Control, new_pos.Y);
            }
        }
        private void Move_Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //Move On
            move = true;
            // Offset of the cursor inside the toolbar, e.g. (8,15) when grabbed near the handle's
            // middle.
            Move_Point = e.GetPosition(GR_Save_Control);
            Cursor = Cursors.ScrollAll;
        }
        private void Move_Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            //Off
            move = false;
            Move_Point = new Point(0, 0);
            Cursor = Cursors.Arrow;
        }
        private void Move_Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
        }
        private void Move_Grid_MouseMove(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.ScrollAll;
        }

        //Overrided CallBacks       

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Fills the Area_Size region with a transparent brush at Opacity_BG opacity; nothing
            // visible is drawn over the area.
            drawingContext.PushOpacity(Opacity_BG);
            drawingContext.DrawRectangle(Brushes.Transparent, null,
                new Rect(0, 0, Area_Size.Width, Area_Size.Height));
        }
    }
}
