/*
 * Shows a captured screen selection in a transparent, topmost overlay that spans the whole virtual
 * screen, with a toolbar of actions for the image. The constructor builds the window and picks the
 * background. In live mode a dimming colour lets the desktop show through. Otherwise a still
 * background image is shown, dimmed by the canvas above it. Set_Position then adds a shape filled
 * with the screenshot and places the toolbar near it, and the toolbar can be dragged by Move_Grid.
 * Each toolbar button hands ScreenShotImage to a helper, and Clear drops the window's references
 * and handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Sniptool
{
    public partial class Quick_Save_Window : Window
    {
        /// <summary>
        /// The captured image that every toolbar action passes on; Clear disposes its stream.
        /// </summary>
        private BitmapImage ScreenShotImage;
        /// <summary>
        /// BG_Brush fills the selection shape and is only built in Set_Position; BG_Image is the
        /// still background, only built when LiveShot is false.
        /// </summary>
        private ImageBrush BG_Brush, BG_Image;
        /// <summary>
        /// Black at alpha 100 of 255, used to dim everything around the selection.
        /// </summary>
        private Brush BG_Color;

        /// <summary>
        /// Set_Position creates Path_Select for a point list, or Rectangle_Select otherwise.
        /// </summary>
        private Path Path_Select;
        private Rectangle Rectangle_Select;

        /// <summary>
        /// Set on a mouse down on Move_Grid and cleared on mouse up; the window's MouseMove drags
        /// the toolbar only while it is true.
        /// </summary>
        private bool move;
        /// <summary>
        /// Grab offset inside Move_Grid, subtracted from the cursor so the toolbar does not jump to
        /// the pointer.
        /// </summary>
        private Point Move_Point;
        /// <summary>
        /// Closes the window 300 ms after it starts; only started in clipboard-only mode.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer close_timer;

        /// <summary>
        /// Position and size text of the selection, restored in the label when the pointer leaves a
        /// button.
        /// </summary>
        private string Screen_Position;

        public Quick_Save_Window(BitmapImage screenshot, BitmapImage bg_img, bool only_Clipboard)
        {
            this.InitializeComponent();

            this.ScreenShotImage = screenshot;
            BorderThickness = new Thickness(0);
            WindowStyle = WindowStyle.None;
            Background = Brushes.Transparent;
            AllowsTransparency = true;
            Topmost = true;
            Title = Einstellungen.Title;
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;

            // The casts to int drop any fraction, and on monitors left of or above the primary one
            // Left and Top can be negative.
            this.Left = (int)SystemParameters.VirtualScreenLeft;
            this.Top = (int)SystemParameters.VirtualScreenTop;
            this.Width = (int)SystemParameters.VirtualScreenWidth;
            this.Height = (int)SystemParameters.VirtualScreenHeight;

            this.MouseMove += Quick_Save_Window_MouseMove;
            this.PreviewKeyDown += Quick_Save_Window_PreviewKeyDown;
            this.Loaded += Quick_Save_Window_Loaded;

            // Nearest-neighbour scaling keeps screenshot pixels hard-edged instead of blurred if
            // any scaling occurs.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);

            SnapsToDevicePixels = true;
            UseLayoutRounding = true;

            BG_Color = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0));
            // Frozen brushes are read-only and cheaper to render.
            BG_Color.Freeze();

            if (Einstellungen.LiveShot == false)
            {
                BG_Image = new ImageBrush(bg_img);
                // Stretch.None keeps the background image at its own size instead of scaling it to
                // the window.
                BG_Image.Stretch = Stretch.None;
                BG_Image.Freeze();
            }

            this.close_timer = new System.Windows.Threading.DispatcherTimer();
            this.close_timer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            this.close_timer.Tick += Close_timer_Tick;


            // Clipboard-only mode hides the toolbar and copies the image at once, then the timer
            // closes the window 300 ms later, so the selection flashes briefly.
            if (only_Clipboard)
            {
                GR_Save_Control.Visibility = Visibility.Hidden;
                this.close_timer.Start();
                Save_Image_Helper.Save_Image_To_Clipboard(null, ScreenShotImage);
            }

            this.Change_Color_Design(Einstellungen.Theme_BackgroundColor, Einstellungen.ButtonForegroundColor, Einstellungen.ButtonActiveForegroundColor);
            // In live mode the window background is the dim colour, and AllowsTransparency lets
            // the real desktop show through it; otherwise the image is the window background and
            // the canvas on top carries the dim.
            if (Einstellungen.LiveShot)
            {
                this.Background = BG_Color;
                return;
            }
            else
            {
                this.Background = BG_Image;
                BG_Canvas.Background = BG_Color;
            }
        }

        private void Quick_Save_Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Close_timer_Tick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// PreviewKeyDown sees Escape before any child control can handle it, so Escape always
        /// closes the overlay.
        /// </summary>
        private void Quick_Save_Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }


        #region Dispose
        /// <summary>
        /// Empties the window and releases its brushes, shapes, timer and handlers; BG_Canvas and
        /// close_timer are null afterwards, so Set_Position must not run after it.
        /// </summary>
        public void Clear()
        {
            BG_Brush = null;
            BG_Image = null;
            BG_Color = null;


            // The screenshot is only released when it was loaded from a stream; without a
            // StreamSource the field is left as is.
            if (ScreenShotImage != null && ScreenShotImage.StreamSource != null)
            {
                ScreenShotImage.StreamSource.Dispose();
                ScreenShotImage.StreamSource.Close();
                ScreenShotImage = null;
            }

            if (Path_Select != null)
            {
                Path_Select.Data = null;
                Path_Select.Fill = null;
                Path_Select = null;
            }

            if (Rectangle_Select != null)
            {
                Rectangle_Select.Fill = null;
                Rectangle_Select = null;
            }


            // The timer is stopped and unhooked so a pending tick cannot call Close on a cleared
            // window.
            this.close_timer.Stop();
            this.close_timer.IsEnabled = false;
            this.close_timer.Tick -= Close_timer_Tick;
            this.close_timer = null;

            this.MouseMove -= Quick_Save_Window_MouseMove;
            this.PreviewKeyDown -= Quick_Save_Window_PreviewKeyDown;

            this.BG_Canvas.Children.Clear();
            this.BG_Canvas = null;
            this.Background = null;
            this.Content = null;
            this.Width = 0;
            this.Height = 0;
            this.InvalidateVisual();
        }
        #endregion

        #region Design
        /// <summary>
        /// Color paints the toolbar, shadow grid, drag grip and border, and ForeGround goes to the
        /// buttons and the hint label.
        /// </summary>
        private void Change_Color_Design(System.Windows.Media.Brush Color, System.Windows.Media.Brush ForeGround, System.Windows.Media.Brush Aktivate)
        {
            GR_Save_Control.Background = Color;
            BG_Grid_Shadow_Grid.Background = Color;
            BTN_CLIPBOARD_QUICK.Set_BackGround(Color, ForeGround);
            BTN_SAVE.Set_BackGround(Color, ForeGround);
            BTN_Print.Set_BackGround(Color, ForeGround);
            BTN_EDITOR.Set_BackGround(Color, ForeGround);
            BTN_CLOSE.Set_BackGround(Color, ForeGround);

            BTN_SHOW_SHARE.Set_BackGround(Color, ForeGround);
            BTN_UPLOAD.Set_BackGround(Color, ForeGround);
            BTN_SEND_TO_OTHER.Set_BackGround(Color, ForeGround);
            lbl_ToolTip.Foreground = ForeGround;

            Move_Grid.Fill = Color;
            Border.Stroke = Color;
        }
        #endregion

        #region Pos
        /// <summary>
        /// With a non-empty point list the selection is that polygon and pos is ignored; otherwise
        /// pos is the rectangle. The toolbar is then placed relative to the selection's bounds.
        /// </summary>
        public void Set_Position(Rect pos, List<Point> points)
        {
            this.BG_Brush = new ImageBrush(ScreenShotImage);
            BG_Brush.Stretch = Stretch.None;
            BG_Brush.Freeze();

            Rect bounds;
            if (points != null && points.Count != 0)
            {
                StreamGeometry geometry = new StreamGeometry();
                // EvenOdd leaves areas unfilled where a self-crossing outline overlaps itself; the
                // figure starts at points[0] and the loop also draws to points[0], adding a
                // zero-length segment.
                geometry.FillRule = FillRule.EvenOdd;

                using (StreamGeometryContext ctx = geometry.Open())
                {
                    ctx.BeginFigure(points[0], true, true);
                    for (int i = 0; i < points.Count; i++)
                    {
                        ctx.LineTo(points[i], true, false);
                    }
                }
                geometry.Freeze();

                Path_Select = new System.Windows.Shapes.Path();
                Path_Select.Data = geometry;
                Path_Select.HorizontalAlignment = HorizontalAlignment.Left;
                Path_Select.VerticalAlignment = VerticalAlignment.Top;

                Path_Select.Stroke = Einstellungen.ButtonActiveForegroundColor;
                Path_Select.Fill = BG_Brush;
                Path_Select.StrokeThickness = 0;
                Path_Select.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.NearestNeighbor);
                // ZIndex -1 keeps the selection below the toolbar on the canvas.
                Panel.SetZIndex(Path_Select, -1);

                BG_Canvas.Children.Add(Path_Select);
                // Smallest box around all points, e.g. (10,20), (110,20) and (60,80) give X 10, Y
                // 20, width 100 and height 60.
                bounds = Path_Select.Data.Bounds;
            }
            else
            {
                Rectangle_Select = new System.Windows.Shapes.Rectangle();
                Rectangle_Select.HorizontalAlignment = HorizontalAlignment.Left;
                Rectangle_Select.VerticalAlignment = VerticalAlignment.Top;

                Rectangle_Select.Stroke = Einstellungen.ButtonActiveForegroundColor;
                Rectangle_Select.Fill = BG_Brush;
                Rectangle_Select.StrokeThickness = 0;
                Rectangle_Select.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.NearestNeighbor);

                Rectangle_Select.Width = pos.Width;
                Rectangle_Select.Height = pos.Height;

                Canvas.SetLeft(Rectangle_Select, pos.X);
                Canvas.SetTop(Rectangle_Select, pos.Y);
                Panel.SetZIndex(Rectangle_Select, -1);

                BG_Canvas.Children.Add(Rectangle_Select);

                // Read back from the rectangle, so it equals pos.
                bounds = new Rect(Canvas.GetLeft(Rectangle_Select), Canvas.GetTop(Rectangle_Select), Rectangle_Select.Width, Rectangle_Select.Height);

            }

            // The allowed area is the virtual screen in WPF units.
            Rect Allowed_Rect = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            int toolbar_height = (int)GR_Save_Control.Height;
            // A selection whose top is more than 100 units down leaves room for the toolbar above
            // it.
            int Distance = 100;

            // Left_C centres the toolbar on the selection, Left_Min aligns their left edges and
            // Left_Max aligns their right edges.
            double Left_C = (bounds.X + (bounds.Width / 2)) - (GR_Save_Control.Width / 2);
            double Left_Min = bounds.X;
            double Left_Max = (bounds.X + bounds.Width) - GR_Save_Control.Width;

            double Center_Control = bounds.Y + (bounds.Height / 2) - (GR_Save_Control.Height / 2);
            double Pos_Start_Top = bounds.Y;
            double Pos_Start_Bottom = bounds.Y + bounds.Height;

            double Pos_Left = 0;
            double Pos_Top = 0;
            Point Pos = new Point(0, 0);
            // A selection wider than the toolbar always gets the toolbar centred on it. Example:
            // bounds.X 200, bounds.Width 600, toolbar 400 gives 200 + 300 - 200 = 300.
            if (bounds.Width > GR_Save_Control.Width)
            {
                Pos_Left = Left_C;
            }
            else if (Left_C < 0)
            {
                // A narrow selection near the left edge: X 50, width 100 and toolbar 400 give
                // Left_C 50 + 50 - 200 = -100, so the toolbar starts at 50.
                Pos_Left = Left_Min;
            }
            else if (Left_C + GR_Save_Control.Width > Allowed_Rect.Width)
            {
                // A narrow selection near the right edge: screen 1920, X 1800, width 100 and
                // toolbar 400 give Left_C 1650, and 1650 + 400 > 1920, so Left_Max 1900 - 400 =
                // 1500 is used.
                Pos_Left = Left_Max;
            }
            else
            {
                Pos_Left = Left_C;
            }


            if (bounds.Y > Distance)
            {
                // Toolbar sits just above the selection: top 300 with toolbar height 40 gives 260.
                Pos_Top = Pos_Start_Top;
                Pos = new Point(Pos_Left, Pos_Top - toolbar_height);
            }
            else
            {
                // The selection is within 100 units of the top, so the toolbar goes under its
                // bottom edge.
                Pos_Top = Pos_Start_Bottom;


                if (bounds.Y + bounds.Height > Allowed_Rect.Height - Distance && bounds.Width < GR_Save_Control.Width * 2)
                {
                    // When the selection also reaches the bottom 100 units and is narrower than
                    // twice the toolbar, the toolbar is centred vertically on it.
                    Pos_Top = Center_Control;
                }

                Pos = new Point(Pos_Left, Pos_Top);

                if (bounds.Y + bounds.Height > Allowed_Rect.Height - Distance)
                {
                    // Near the bottom the toolbar is lifted by its height: screen 1080, Y 50 and
                    // height 1000 give bottom 1050 > 980, so with width 1200 and toolbar 400 the
                    // top is 1050 - 40 = 1010, inside the selection.
                    Pos = new Point(Pos_Left, Pos_Top - toolbar_height);

                }
            }

            Canvas.SetLeft(GR_Save_Control, Pos.X);
            Canvas.SetTop(GR_Save_Control, Pos.Y);

            // Bounds are scaled by Win32_Helper.DPI_Up_Scale, and "#0" rounds to whole numbers.
            Screen_Position = "X: " + (bounds.X * Win32_Helper.DPI_Up_Scale).ToString("#0")
                + " Y: " + (bounds.Y * Win32_Helper.DPI_Up_Scale).ToString("#0")
                + "  -  W: " + (bounds.Width * Win32_Helper.DPI_Up_Scale).ToString("#0") + " H: " + (bounds.Height * Win32_Helper.DPI_Up_Scale).ToString("#0");
            this.lbl_ToolTip.Content = Screen_Position;
        }


        /// <summary>
        /// The window, not Move_Grid, handles the drag, so it continues when the pointer leaves the
        /// grip. Checking the left button stops dragging after a release outside the grip, where
        /// Move_Grid_MouseUp does not fire.
        /// </summary>
        private void Quick_Save_Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (move == true && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                Point Pos_Mov = new Point((e.GetPosition(this).X - Move_Point.X), (e.GetPosition(this).Y - Move_Point.Y));
                Canvas.SetLeft(GR_Save_Control, Pos_Mov.X);
                Canvas.SetTop(GR_Save_Control, Pos_Mov.Y);
            }
        }
        #endregion

        #region Move_Grid Event

        private void Move_Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            move = true;
            // Relative to Move_Grid; Quick_Save_Window_MouseMove subtracts it from the cursor to
            // get the toolbar's new top-left.
            Move_Point = e.GetPosition(Move_Grid);
            this.Cursor = Cursors.ScrollAll;
        }

        private void Move_Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            move = false;
            Move_Point = new Point(0, 0);
            this.Cursor = Cursors.Arrow;
        }

        private void Move_Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        private void Move_Grid_MouseMove(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.ScrollAll;
        }

        #endregion

        #region Button Events

        /// <summary>
        /// Each button's Tag holds its hint text, shown in the label while the pointer is over it.
        /// </summary>
        private void BTN_MouseMove(object sender, MouseEventArgs e)
        {
            Button_GR Control = sender as Button_GR;
            this.lbl_ToolTip.Content = Control.Tag.ToString();
        }

        private void BTN_MouseLeave(object sender, MouseEventArgs e)
        {
            this.lbl_ToolTip.Content = Screen_Position;
        }

        /// <summary>
        /// Copies the image, then closes the overlay.
        /// </summary>
        private void BTN_CLIPBOARD_QUICK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Save_Image_Helper.Save_Image_To_Clipboard(null, ScreenShotImage);
            Close();
        }

        /// <summary>
        /// The overlay stays open after the save dialog, so further actions remain possible.
        /// </summary>
        private void BTN_SAVE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Save_Image_Helper.Save_Image_Dialog(null, ScreenShotImage);
        }

        private void BTN_Print_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Topmost is cleared so the print preview can appear above the overlay, which stays
            // open.
            this.Topmost = false;
            Save_Image_Helper.ShowPrintPreview(null, ScreenShotImage);
        }

        private void BTN_UPLOAD_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Passes this window to the share helper and leaves the overlay open.
            Save_Image_Helper.ShareImage(null, ScreenShotImage, this);
        }

        private void BTN_SHOW_SHARE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Topmost is cleared before the helper opens its window, then the overlay closes.
            this.Topmost = false;
            Save_Image_Helper.ShowEditorPreview(null, ScreenShotImage);
            Close();
        }

        private void BTN_SEND_TO_OTHER_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Topmost is cleared before the open-with dialog is shown, then the overlay closes.
            this.Topmost = false;
            Save_Image_Helper.Open_With_Dialog(null, ScreenShotImage);
            Close();
        }

        private void BTN_CLOSE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void BTN_EDITOR_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Switches to editor mode and hands the image to the editor window before closing.
            Windows_Helper.Set_Aktive_Window_Mode(Windows_Helper.Window_Mode.Editor);
            Windows_Helper.editor_win.Add_Image_Control(ScreenShotImage, null);
            Close();
        }

        #endregion
    }
}
