/*
 * Shows a screenshot selection over a translucent white overlay and places a draggable toolbar of
 * action buttons beside it. The constructor stores the image and overlay size, applies theme
 * colors and hooks the control-wide mouse-move handler. Set_Position must be called next: it
 * builds a shape filled with the screenshot and chooses where the toolbar sits. Dragging runs
 * through shared fields: a press on Move_Grid records the grab offset and sets the move flag, and
 * the control's mouse-move handler repositions the toolbar while the left button is held. Clear
 * releases the image stream, the shapes and that handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Sniptool
{
    /// <summary>
    /// Interaktionslogik für Quick_Save_Control.xaml
    /// </summary>
    public partial class Quick_Save_Control : UserControl
    {
        /// <summary>
        /// Opacity pushed in OnRender for the white overlay, so 0.8 lets a fifth of what lies
        /// behind show through.
        /// </summary>
        private double Opacity_BG = 0.8d;
        //Property
        BitmapImage ScreenShotImage = null;
        /// <summary>
        /// Created and frozen in Set_Position and used as the Fill of whichever selection shape is
        /// built there.
        /// </summary>
        ImageBrush BG_Brush = null;
        /// <summary>
        /// Set_Position creates only one of this and Rectangle_Select, depending on the selection
        /// tool's type.
        /// </summary>
        System.Windows.Shapes.Path Path_Select = null;
        System.Windows.Shapes.Rectangle Rectangle_Select = null;
        /// <summary>
        /// Only Width and Height are used, as the size of the overlay drawn in OnRender.
        /// </summary>
        Rect Area_Size = Rect.Empty;
        /// <summary>
        /// True from a press on Move_Grid until release on it; together with the left button state
        /// it allows dragging.
        /// </summary>
        bool move = false;
        /// <summary>
        /// Speichert den letzten Punkt der MouseEvt.s - Bewegen - | Default 0,0
        /// </summary>
        Point Move_Point = new Point(0, 0);

        //Methoden

        public Quick_Save_Control(BitmapImage screenshot, Rect Area_Size)
        {
            InitializeComponent();
            ScreenShotImage = screenshot;
            this.Area_Size = Area_Size;
            this.MouseMove += Quick_Save_Control_MouseMove;
            this.Set_BackGround(Einstellungen.Theme_BackgroundColor, Einstellungen.ButtonForegroundColor);
            // Nearest-neighbour scaling, pixel snapping and layout rounding keep screenshot pixels
            // sharp instead of blurred.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);
            this.SnapsToDevicePixels = true;
            UseLayoutRounding = true;
        }

        public void Clear()
        {
            this.BG_Brush = null;
            if (ScreenShotImage != null && ScreenShotImage.StreamSource != null)
            {
                // The stream behind the bitmap is disposed before the reference is dropped, so the
                // image cannot be decoded from it again.
                this.ScreenShotImage.StreamSource.Dispose();
                this.ScreenShotImage.StreamSource.Close();
            }
            this.ScreenShotImage = null;
            if (Path_Select != null) { Path_Select.Data = null; Path_Select.Fill = null; Path_Select = null; }
            if (Rectangle_Select != null) { Rectangle_Select.Fill = null; Rectangle_Select = null; }
            BG_Canvas.Children.Clear();
            // Unhooks the handler that the constructor attached.
            this.MouseMove -= Quick_Save_Control_MouseMove;
            this.Background = null;
            this.Content = null;
        }

        /// <summary>
        /// Each toolbar button, the toolbar grid, the tooltip and the move grid get bg_color; the
        /// labels take their text color from Einstellungen rather than fg_color.
        /// </summary>
        public void Set_BackGround(Brush bg_color, Brush fg_color)
        {
            this.GR_Save_Control.Background = bg_color;
            this.BTN_CLIPBOARD_QUICK.Set_BackGround(bg_color, fg_color);
            this.BTN_SAVE.Set_BackGround(bg_color, fg_color);
            this.BTN_Print.Set_BackGround(bg_color, fg_color);
            this.BTN_EDITOR.Set_BackGround(bg_color, fg_color);
            this.BTN_CLOSE.Set_BackGround(bg_color, fg_color);
            this.BTN_SHOW_SHARE.Set_BackGround(bg_color, fg_color);
            this.BTN_UPLOAD.Set_BackGround(bg_color, fg_color);
            this.lbl_ToolTip.Foreground = Einstellungen.TextForeGroundColor;
            this.lbl_ToolTip.Background = bg_color;
            this.lbl_Info_Pos.Foreground = Einstellungen.TextForeGroundColor;
            this.Move_Grid.Fill = bg_color;
        }

        public void Set_Position(Rect pos, ScreenShotMoveTool type)
        {
            this.BG_Brush = new ImageBrush(this.ScreenShotImage);
            this.BG_Brush.Stretch = Stretch.None;
            this.BG_Brush.Freeze();

            Rect rect;
            // Exact type comparison: a subclass of Free_Hand_Select would take the rectangle
            // branch.
            if (type.GetType() == typeof(Free_Hand_Select))
            {
                Free_Hand_Select free_hand = type as Free_Hand_Select;

                Path_Select = new System.Windows.Shapes.Path();
                this.Path_Select.Data = free_hand.streamGeometry;
                Path_Select.HorizontalAlignment = HorizontalAlignment.Left;
                Path_Select.VerticalAlignment = VerticalAlignment.Top;
                Path_Select.Stroke = this.GR_Save_Control.Background;
                Path_Select.Fill = this.BG_Brush;
                Path_Select.StrokeThickness = 4 * Einstellungen.Windows_Scale_Factor;
                Path_Select.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.NearestNeighbor);
                Canvas.SetZIndex(Path_Select, -1);
                BG_Canvas.Children.Add(Path_Select);
                // Here the bounds come from the drawn geometry, but pos.Y is still used below for
                // the vertical start and end positions.
                rect = Path_Select.Data.Bounds;
            }
            else
            {
                Rectangle_Select = new System.Windows.Shapes.Rectangle();
                Rectangle_Select.HorizontalAlignment = HorizontalAlignment.Left;
                Rectangle_Select.VerticalAlignment = VerticalAlignment.Top;
                Rectangle_Select.Stroke = this.GR_Save_Control.Background;
                Rectangle_Select.Fill = this.BG_Brush;
                // Fixed at 4, unlike the freehand path whose stroke is multiplied by the Windows
                // scale factor.
                Rectangle_Select.StrokeThickness = 4;
                Rectangle_Select.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.NearestNeighbor);
                Rectangle_Select.Width = pos.Width;
                Rectangle_Select.Height = pos.Height;
                Canvas.SetLeft(Rectangle_Select, pos.X);
                Canvas.SetTop(Rectangle_Select, pos.Y);
                Canvas.SetZIndex(Rectangle_Select, -1);
                BG_Canvas.Children.Add(Rectangle_Select);
                // Reads back the values just set, so rect equals pos in this branch.
                rect = new Rect(Canvas.GetLeft(Rectangle_Select), Canvas.GetTop(Rectangle_Select), Rectangle_Select.Width, Rectangle_Select.Height);
            }

            // Only Width and Height of this are compared below; its Left and Top are ignored.
            Rect desktopSize = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);

            int Distance_Selection_Y = 100;
            int Distance_Start_Y = 100;

            // Example: rect X 300, width 200, toolbar width 400 gives a centered left edge of 300
            // + 100 - 200 = 200.
            double Set_Pos_X_Center = rect.X + (rect.Width / 2) - GR_Save_Control.Width / 2;
            double Set_Pos_X_Start = rect.X;
            double Set_Pos_X_End = (rect.X + rect.Width) - GR_Save_Control.Width;

            double Set_Pos_Y_Center = rect.Y + (rect.Height / 2) - GR_Save_Control.Height / 2;
            double Set_Pos_Y_Start = pos.Y;
            double Set_Pos_Y_End = pos.Y + rect.Height;

            double Result_X = 0;
            double Result_Y = 0;
            Point Set_Pos = new Point(0, 0);
            // Selections wider than the toolbar always get it centered; otherwise it aligns to the
            // selection's left edge if centering crosses the left edge of 0, or to its right edge
            // if it passes the desktop width.
            if (rect.Width > GR_Save_Control.Width)
            {
                Result_X = Set_Pos_X_Center;
            }
            else if (Set_Pos_X_Center < 0)
            {
                Result_X = Set_Pos_X_Start;
            }
            else if (Set_Pos_X_Center + GR_Save_Control.Width > desktopSize.Width)
            {
                Result_X = Set_Pos_X_End;
            }
            else
            {
                Result_X = Set_Pos_X_Center;
            }

            // A selection starting more than 100 below the top gets the toolbar 100 above pos.Y,
            // e.g. pos.Y 250 gives a top of 150; otherwise the toolbar goes beneath the selection.
            if (rect.Y > Distance_Start_Y)
            {
                Result_Y = Set_Pos_Y_Start;
                Set_Pos = new Point(Result_X, Result_Y - Distance_Selection_Y);
            }
            else
            {
                Result_Y = Set_Pos_Y_End;
                // Example: desktop height 1080, rect Y 50 and height 1000 ends at 1050, past 980;
                // if its width is under twice the toolbar width, the toolbar moves to the vertical
                // center instead.
                if (rect.Y + rect.Height > desktopSize.Height - Distance_Start_Y && rect.Width < GR_Save_Control.Width * 2)
                {
                    Result_Y = Set_Pos_Y_Center;
                }
                Set_Pos = new Point(Result_X, Result_Y);
                // Selections ending within 100 of the desktop bottom also shift the toolbar up by
                // 100.
                if (rect.Y + rect.Height > desktopSize.Height - Distance_Start_Y)
                {
                    Set_Pos = new Point(Result_X, Result_Y - Distance_Selection_Y);
                }
            }

            //Set pos
            Canvas.SetLeft(GR_Save_Control, Set_Pos.X);
            Canvas.SetTop(GR_Save_Control, Set_Pos.Y);
            // Shows the selection in units multiplied by the WinScale factors, rounded to whole
            // numbers by the "#0" format.
            lbl_Info_Pos.Content = "X: " + (rect.X * Einstellungen.WinScale_X).ToString("#0") + " Y: " + (rect.Y * Einstellungen.WinScale_Y).ToString("#0") + "  -  W: " + (rect.Width * Einstellungen.WinScale_X).ToString("#0") + " H: " + (rect.Height * Einstellungen.WinScale_Y).ToString("#0");
        }

        private void Quick_Save_Control_MouseMove(object sender, MouseEventArgs e)
        {
            // The live button check stops dragging once the button is up, even if the release
            // happened outside Move_Grid and move is still true.
            if (move && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // Subtracts the grab point, recorded relative to Move_Grid, from the cursor
                // position in this control and uses the result as the toolbar's canvas position.
                Point pos = new Point((e.GetPosition(this).X - Move_Point.X), (e.GetPosition(this).Y - Move_Point.Y));
                Canvas.SetLeft(GR_Save_Control, pos.X);
                Canvas.SetTop(GR_Save_Control, pos.Y);
            }
        }

        private void Move_Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            move = true;
            this.Move_Point = e.GetPosition(Move_Grid);
            this.Cursor = Cursors.ScrollAll;
        }

        private void Move_Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            move = false;
            // Resets the grab offset so the next drag starts from a fresh press.
            this.Move_Point = new Point(0, 0);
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

        private void BTN_MouseMove(object sender, MouseEventArgs e)
        {
            Button_GR btn = sender as Button_GR;
            // Each button's hint text comes from its Tag; a button with no Tag would throw here.
            lbl_ToolTip.Content = btn.Tag.ToString();
        }

        private void BTN_MouseLeave(object sender, MouseEventArgs e)
        {
            // Placeholder text shown whenever no button is hovered.
            lbl_ToolTip.Content = "---";
        }

        /// <summary>
        /// Draws the white overlay over the whole area at Opacity_BG beneath the child elements;
        /// base rendering is not called.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.PushOpacity(Opacity_BG);
            drawingContext.DrawRectangle(Brushes.White, null, new Rect(0, 0, Area_Size.Width, Area_Size.Height));
        }
    }
}
