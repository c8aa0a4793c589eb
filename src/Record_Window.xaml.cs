/*
 * Shows a full-screen transparent overlay that frames a chosen screen area with a dashed border
 * and a control panel, while Record_Helper records that area to an .mp4 file. The constructor
 * sizes the window to the virtual screen, builds the frame through Set_Position and starts
 * recording once Loaded fires. Saving stops the recording; in GIF mode it hands the path to
 * Record_Helper for conversion and polls the converter every 50 ms, deleting the .mp4 and closing
 * once it exits. Cancelling stops the recording, deletes the file and closes. Three dispatcher
 * timers and a stopwatch are shared state, and Clear stops and nulls them, so nothing that uses
 * them may run after it.
 */
using System.Windows;
using System;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Input;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using System.Diagnostics;

namespace Sniptool
{
    /// <summary>
    /// Interaction logic for Record_Window.xaml
    /// </summary>
    public partial class Record_Window : Window
    {
        /// <summary>
        /// The capture is written as .mp4 in both cases, because Get_Save_String always ends the
        /// path in .mp4; GIF only adds a conversion step after saving.
        /// </summary>
        public enum Record_Type
        {
            Record_MPEG = 0,
            Record_GIF = 1
        }
        private ImageBrush BG_Brush;
        private Rectangle Rectangle_Select;
        private Rectangle Rectangle_BG;
        /// <summary>
        /// Screen area to record, in window coordinates; the window's origin is the virtual
        /// screen's top-left corner.
        /// </summary>
        private Rect Area_Size;
        private double Opacity_BG;
        /// <summary>
        /// True from a mouse-down on the move grip until its mouse-up; Record_Window_MouseMove
        /// drags the panel only while this is set and the left button is down.
        /// </summary>
        private bool move = false;
        /// <summary>
        /// Grab point inside GR_Save_Control, subtracted from the cursor position so the panel
        /// keeps the same point under the cursor while dragged.
        /// </summary>
        private Point Move_Point;
        private DispatcherTimer timer;
        private Stopwatch watch;
        private DispatcherTimer Convert_GIF_timer;
        private DispatcherTimer animation_timer;
        /// <summary>
        /// Flipped on each animation tick so the dash offset alternates between 0 and 5, which
        /// makes the border appear to march.
        /// </summary>
        private bool dash = false;
        /// <summary>
        /// Starts as the .mp4 path, is replaced by whatever Start_Gif_Convert returns in GIF mode,
        /// and is emptied when cancelling deletes the file.
        /// </summary>
        public string Save_Record_String { get; private set; }
        public Record_Type Active_Record_Type;


        #region EVENTS
        public event EventHandler ErrorReport;
        protected virtual void OnErrorReport(object sender, EventArgs e)
        {

            if (ErrorReport != null)
            {
                ErrorReport(this, e);
            }
        }
        #endregion

        public Record_Window(Rect Area_Size, Record_Type _Type)
        {
            InitializeComponent();
            this.Area_Size = Area_Size;
            Active_Record_Type = _Type;

            // Dragging is tracked on the whole window, not only on the grip, so the panel keeps
            // following after the cursor leaves the grip.
            MouseMove += Record_Window_MouseMove;
            Set_BackGround(Einstellungen.Theme_BackgroundColor, Einstellungen.ButtonForegroundColor);
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            UseLayoutRounding = true;
            SnapsToDevicePixels = true;

            WindowStyle = WindowStyle.None;
            BorderThickness = new Thickness(0);
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            Title = Einstellungen.Title;
            Topmost = true;
            ShowInTaskbar = false;
            // With WindowStyle.None and a transparent background, this lets the desktop show
            // through everywhere except the frame and the panel; WPF requires this combination and
            // requires it before the window is shown.
            AllowsTransparency = true;
            this.Cursor = Cursors.Cross;

            // Covering the whole virtual screen lets the frame and panel sit on any monitor.
            Left = SystemParameters.VirtualScreenLeft;
            Top = SystemParameters.VirtualScreenTop;
            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;

            lbl_Info_Pos.Content = "00:00:00";

            #region TIMERS AND WATCH
            // Timer for the elapsed time display.
            this.timer = new DispatcherTimer();
            // One-second ticks suffice because the label shows whole seconds only.
            this.timer.Interval = new TimeSpan(0, 0, 1); ;
            this.timer.Tick += Timer_Tick;

            //Color animation Timer
            this.animation_timer = new DispatcherTimer();
            this.animation_timer.Interval = new TimeSpan(0, 0, 0, 0, 150); ;
            this.animation_timer.Tick += Animation_timer_Tick;

            // Convert timer
            this.Convert_GIF_timer = new DispatcherTimer();
            // Polls the converter instead of waiting for it, which keeps the UI thread free.
            this.Convert_GIF_timer.Interval = new TimeSpan(0, 0, 0, 0, 50); ;
            this.Convert_GIF_timer.Tick += Convert_GIF_timer_Tick;

            // Stopwatch for measuring the recording time.
            this.watch = new System.Diagnostics.Stopwatch();
            #endregion
            Set_Position(Area_Size);
            Loaded += delegate
            {
               
                // Recording waits for Loaded, so the window and frame exist before Record_Helper
                // starts capturing.
                Start_Record();
            };

        }

        #region EVENTS

      
        private void Convert_GIF_timer_Tick(object sender, EventArgs e)
        {

            // The intermediate .mp4 path comes from swapping ".gif" for ".mp4", e.g. "abc.gif"
            // becomes "abc.mp4"; Replace swaps every occurrence in the path, not just the
            // extension.
            if(Record_Helper.proc.HasExited == true)
            {
                File.Delete(Save_Record_String.Replace(".gif", ".mp4"));
                Close();
            }
        }

        private void Animation_timer_Tick(object sender, EventArgs e)
        {
            dash = !dash;
            if (dash == true)
            {
                Rectangle_Select.StrokeDashOffset = 5;
            }
            else
            {
                Rectangle_Select.StrokeDashOffset = 0;
            }
        }

        private void BTN_SAVE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Recording is stopped first so the finished .mp4 is what the converter receives.
            Save_Record();
            if (Active_Record_Type== Record_Type.Record_GIF)
            {
                Save_Record_String= Record_Helper.Start_Gif_Convert(Save_Record_String);
                Convert_GIF_timer.Start();
                lbl_Info_Pos.Content = "GIF ...";
                // Both buttons are disabled and the clock stops; in GIF mode the window closes
                // only from Convert_GIF_timer_Tick.
                BTN_CANCEL.IsEnabled = false;
                BTN_SAVE.IsEnabled = false;
                timer.Stop();
    
            }
            else 
            {
                Close();
            }
        }
        private void BTN_CANCEL_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Cancel_Record();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {

            TimeSpan ts = watch.Elapsed;

            // Only hours, minutes and seconds are printed; the fourth argument has no placeholder
            // and String.Format ignores it. For 65.7 seconds this gives "00:01:05".
            String currentTime = String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
            lbl_Info_Pos.Content = currentTime;

          





        }

        #endregion

        #region METHODS
        public void Start_Record()
        {
            timer.Start();
            watch.Start();
            animation_timer.Start();
            // The path is created before capture starts so that save and cancel can find the file.
            Save_Record_String = Get_Save_String();
            Record_Helper.Start_Record(Area_Size.X, Area_Size.Y, Area_Size.Width, Area_Size.Height, Save_Record_String);


        }


        public void Save_Record()
        {
            
                Record_Helper.Stop_Record();
            
        }

        public void Cancel_Record()
        {
                Record_Helper.Stop_Record();
            // If no file exists, Save_Record_String keeps its path and nothing is deleted.
            if (File.Exists(Save_Record_String))
            {
                File.Delete(Save_Record_String);
                Save_Record_String = string.Empty;
            }
            Close();

        }

        public string Get_Save_String()
        {
            // Folders are created on demand: Records, then one subfolder named by the current
            // culture's short date string.
            string Record_Folder = Einstellungen.Sniptool_Folder + "/Records";
            if (!Directory.Exists(Record_Folder))
            {
                Directory.CreateDirectory(Record_Folder);
            }
            string Record_Folder_Day = Einstellungen.Sniptool_Folder + "/Records/" + DateTime.Now.ToShortDateString();
            if (!Directory.Exists(Record_Folder_Day))
            {
                Directory.CreateDirectory(Record_Folder_Day);
            }


            // GetRandomFileName returns a random name with an extension; the extension is stripped
            // and ".mp4" is appended.
            string name = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName ());
            return Record_Folder_Day + "/" + name +".mp4";
        }

        public void Clear()
        {

            // Unhooks handlers, stops and nulls every timer and the stopwatch, empties the canvas
            // and shrinks the window to zero, so any later tick, mouse move or Set_Position call
            // would meet null fields.
            BG_Brush = null;
            Rectangle_Select = null;
            MouseMove -= Record_Window_MouseMove;
            timer.Stop();
            timer.IsEnabled = false;
            timer.Tick -= Timer_Tick;
            timer = null;
            animation_timer.Stop();
            animation_timer.IsEnabled = false;
            animation_timer.Tick -= Animation_timer_Tick;
            animation_timer = null;
            Convert_GIF_timer.Stop();
            Convert_GIF_timer.IsEnabled = false;
            Convert_GIF_timer.Tick -= Convert_GIF_timer_Tick;
            Convert_GIF_timer = null;
            watch.Stop();
            watch = null;
            BG_Canvas.Children.Clear();
            BG_Canvas = null;
            Content = null;
            Width = 0;
            Height = 0;
            UpdateLayout();





        }

        public void Set_BackGround(Brush bg_color, Brush fg_color)
        {
            GR_Save_Control.Background = bg_color;
            // The record button stays red whatever the theme.
            BTN_Record.Set_BackGround(Brushes.Red, Brushes.Red);
            BTN_CANCEL.Set_BackGround(bg_color, fg_color);
            BTN_SAVE.Set_BackGround(bg_color, fg_color);
            lbl_Info_Pos.Foreground = Einstellungen.TextForeGroundColor;
            BG_Rect.Stroke = Einstellungen.ButtonActiveForegroundColor;
        }

        public void Set_Position(Rect pos)
        {
            // Two rectangles share the same bounds: a red dashed one drawn over a solid white one,
            // so the gaps between dashes show white.
            Rectangle_Select = new Rectangle();
            Rectangle_Select.HorizontalAlignment = HorizontalAlignment.Left;
            Rectangle_Select.VerticalAlignment = VerticalAlignment.Top;
            Rectangle_Select.Stroke = Brushes.Red;
            Rectangle_Select.StrokeDashArray = new DoubleCollection { 5 };
            Rectangle_Select.Fill = BG_Brush;
            // Border thickness is scaled by the DPI factor so it stays about two device pixels.
            Rectangle_Select.StrokeThickness = 2 * Win32_Helper.DPI_Down_Scale;

            Rectangle_BG = new Rectangle();
            Rectangle_BG.HorizontalAlignment = HorizontalAlignment.Left;
            Rectangle_BG.VerticalAlignment = VerticalAlignment.Top;
            Rectangle_BG.Stroke = Brushes.White;
            Rectangle_BG.Fill = BG_Brush;
            Rectangle_BG.StrokeThickness = 2 * Win32_Helper.DPI_Down_Scale;


            Rect _pos;
            double offset = 3 * Win32_Helper.DPI_Up_Scale;
            // Grows the area by offset on every side so the border sits outside the recorded
            // pixels. With offset 3, the area (100,100,200,150) becomes (97,97,206,156).
            pos = new Rect(pos.X - offset, pos.Y - offset, pos.Width + offset * 2, pos.Height + offset * 2);
            Rectangle_Select.Width = pos.Width;
            Rectangle_Select.Height = pos.Height;
            Canvas.SetLeft(Rectangle_Select, pos.X);
            Canvas.SetTop(Rectangle_Select, pos.Y);

            Rectangle_BG.Width = pos.Width;
            Rectangle_BG.Height = pos.Height;
            Canvas.SetLeft(Rectangle_BG, pos.X );
            Canvas.SetTop(Rectangle_BG, pos.Y);

            // Negative Z indices keep the white rectangle under the red one and both below any
            // child with the default index 0.
            Panel.SetZIndex(Rectangle_BG, -2);
            Panel.SetZIndex(Rectangle_Select, -1);

            BG_Canvas.Children.Add(Rectangle_BG);
            BG_Canvas.Children.Add(Rectangle_Select);

            // Neither rectangle takes mouse input.
            Rectangle_BG.IsHitTestVisible = false;
            Rectangle_Select.IsHitTestVisible = false;

            _pos = new Rect(Canvas.GetLeft(Rectangle_Select), Canvas.GetTop(Rectangle_Select), Rectangle_Select.Width, Rectangle_Select.Height);


            Rect Virtual_Screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            int height = (int)GR_Save_Control.Height;
            int width = (int)GR_Save_Control.Width;

            // The panel goes just under the frame by default, aligned to its left edge.
            double left = _pos.X;
            double top = _pos.Y + _pos.Height;

            // If the panel would run off the bottom and fits above the frame, it moves above. With
            // screen height 1080, panel height 40 and a frame at y 900 with height 170, top is
            // 1070; 1110 exceeds 1080 and 900 exceeds 40, so top becomes 860.
            if (top + height > Virtual_Screen.Height)
            {
                if (_pos.Y > height)
                {
                    top = _pos.Y - height;
                }
            }

            // Still off the bottom only when the frame starts less than one panel height from the
            // top. The panel is then raised by its height and placed left of the frame if there is
            // room, else right of it, else inside its right edge.
            if (top + height > Virtual_Screen.Height)
            {
                
                if(_pos.Y < height)
                {
                    
                    if(left > width)
                    {
                        top -= height;
                        left = left - width;
                    }else if ((Virtual_Screen.Width- (left+ _pos.Width))> width)
                    {
                        top -= height;
                        left = left + _pos.Width;
                    }
                    else
                    {
                        top -= height;
                        left = left + _pos.Width- width;
                    }

                }
            }


            Canvas.SetLeft(GR_Save_Control, left);
            Canvas.SetTop(GR_Save_Control, top);
        }
        private void Record_Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (move == true && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // The panel's top-left corner becomes the cursor position minus the grab point.
                Point dif = new Point(e.GetPosition(this).X - Move_Point.X, e.GetPosition(this).Y - Move_Point.Y);
                Canvas.SetLeft(GR_Save_Control, dif.X);
                Canvas.SetTop(GR_Save_Control, dif.Y);
            }
        }
        private void Move_Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            move = true;
            Move_Point = e.GetPosition(GR_Save_Control);
            Cursor = Cursors.ScrollAll;
        }


        private void Move_Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            move = false;
            // Clearing the grab point means a stale offset is not reused by the next drag.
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


        protected override void OnRender(DrawingContext drawingContext)
        {
            // The transparent rectangle spans Area_Size's width and height from the window origin,
            // drawn under the Opacity_BG opacity.
            drawingContext.PushOpacity(Opacity_BG);
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, Area_Size.Width, Area_Size.Height));
        }
        #endregion
    }
}
