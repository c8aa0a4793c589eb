/*
 * Runs one screen capture on an overlay that spans every monitor and shows the desktop bitmap
 * taken just before the window was built, or a nearly transparent brush when LiveShot is on. Mouse
 * input goes to a Screenshot_Select_Control and, if enabled, to a BildschirmLupe magnifier.
 * Releasing the mouse, pressing Escape or, for FullScreen, the first render leads to Finish.
 * Finish converts the selection from window units to device pixels, cuts those pixels out and
 * stores the results in the public properties. It then raises ScreenShot_Finished, so handlers
 * read Screenshot_IMAGE and the other results inside that event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Sniptool
{
    /// <summary>
    /// The capture overlay: a borderless, topmost window over the whole virtual screen that shows
    /// the desktop captured just before, lets the user select an area with a
    /// Screenshot_Select_Control and cuts the selected pixels out of the desktop image.
    /// </summary>
    public class BG_ScreenShotWindow : Window
    {
        public event EventHandler ScreenShot_Finished;

        /// <summary>
        /// Stays null when Finish ran with an empty or fully out-of-window selection, so
        /// subscribers use it to tell a cancel from a capture.
        /// </summary>
        public BitmapImage Screenshot_IMAGE { get; private set; }
        /// <summary>
        /// In window units, not pixels, and set only on a successful capture; otherwise it keeps
        /// this zero rectangle.
        /// </summary>
        public Rect Screenshot_RECTANGLE { get; private set; } = new Rect(0, 0, 0, 0);
        /// <summary>
        /// Filled only for FreeHand selections; null for every other type and on cancel.
        /// </summary>
        public List<Point> Screenshot_POINTS { get; private set; }
        /// <summary>
        /// Read once in the constructor, so Make_ScreenShot_Helper must hold the desktop capture
        /// before the window is created.
        /// </summary>
        public BitmapImage Background_img { get; private set; }
        public bool Is_Record { get; }

        private readonly Screenshot_Select_Control.Select_Type select_type;
        private Canvas BG_Canvas = new Canvas();
        private Screenshot_Select_Control select_control;
        private BildschirmLupe lupe;
        /// <summary>
        /// Guards Finish so ScreenShot_Finished is raised at most once, for example when Escape
        /// follows a completed mouse release.
        /// </summary>
        private bool finished;

        public BG_ScreenShotWindow(Screenshot_Select_Control.Select_Type type)
        {
            select_type = type;
            // Only the two record entries use this selection type.
            Is_Record = type == Screenshot_Select_Control.Select_Type.Rect_And_NormalWindow;
            Background_img = Make_ScreenShot_Helper.Rect_ScreenShot_image;

            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            AllowsTransparency = true;
            ShowInTaskbar = false;
            Topmost = true;
            Title = Einstellungen.Title;
            Cursor = Cursors.Cross;
            // The virtual screen covers all monitors, so Left and Top can be negative when a
            // monitor sits left of or above the primary one.
            Left = SystemParameters.VirtualScreenLeft;
            Top = SystemParameters.VirtualScreenTop;
            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);

            // With LiveShot the live desktop shows through; an alpha of zero would let the mouse
            // input pass through the window, so a trace is kept.
            if (Einstellungen.LiveShot)
            {
                Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
            }
            else
            {
                // Fill stretches the full-resolution bitmap onto the window's device-independent
                // size, so each desktop pixel lands back on its own screen pixel.
                Background = new ImageBrush(Background_img) { Stretch = Stretch.Fill };
            }
            Content = BG_Canvas;

            if (type == Screenshot_Select_Control.Select_Type.FullScreen)
            {
                // BeginInvoke defers Finish until after the render handler. The early return means
                // FullScreen never creates select_control or attaches the mouse and key handlers.
                ContentRendered += (a, b) => Dispatcher.BeginInvoke(new Action(() => Finish(new Rect(0, 0, Width, Height), null)));
                return;
            }

            select_control = new Screenshot_Select_Control(type);
            BG_Canvas.Children.Add(select_control);
            if (Einstellungen.Show_Lupe)
            {
                lupe = new BildschirmLupe(10);
                BG_Canvas.Children.Add(lupe);
                lupe.Start_Lupe(Background_img);
                lupe.Show_Lupe_Animation();
                // The wheel delta resizes the magnifier around the current cursor position.
                MouseWheel += (a, b) => lupe.Update_Size(b.GetPosition(BG_Canvas), b.Delta);
            }
            // All positions are taken relative to BG_Canvas, the window's content, so selections
            // are in the window coordinates that Finish clips against.
            MouseLeftButtonDown += (a, b) => select_control.Shot_Control_MouseDown(a, b.GetPosition(BG_Canvas));
            MouseMove += BG_ScreenShotWindow_MouseMove;
            MouseLeftButtonUp += BG_ScreenShotWindow_MouseLeftButtonUp;
            PreviewKeyDown += BG_ScreenShotWindow_PreviewKeyDown;
        }

        private void BG_ScreenShotWindow_MouseMove(object sender, MouseEventArgs e)
        {
            Point pos = e.GetPosition(BG_Canvas);
            select_control.Shot_Control_MouseMove(sender, pos);
            lupe?.Update_Zoom(pos);
        }

        private void BG_ScreenShotWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point pos = e.GetPosition(BG_Canvas);
            select_control.Shot_Control_MouseUp(sender, pos);
            // Read at once: the next move may pick a window under the cursor again.
            Rect selection = select_control.Get_Final_Rectangle();
            List<Point> points = null;
            if (select_type == Screenshot_Select_Control.Select_Type.FreeHand)
            {
                // Fewer than three points cannot enclose an area, so the release is ignored and
                // the overlay stays open for another try.
                if (select_control.Path_Points.Count < 3)
                {
                    return;
                }
                points = select_control.Path_Points.ToList();
                // The bounds are rebuilt from the points: (10,10), (50,20), (30,60) give a 40x50
                // rectangle at (10,10).
                selection = new Rect(points[0], points[0]);
                points.ForEach(p => selection.Union(p));
            }
            // A stray click or tiny drag, under 5 units either way, is ignored rather than treated
            // as a cancel.
            if (selection.Width < 5 || selection.Height < 5)
            {
                return;
            }
            Finish(selection, points);
        }

        private void BG_ScreenShotWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Finish(Rect.Empty, null);
                return;
            }
            // With the magnifier the arrow keys move the cursor by one pixel.
            if (lupe == null)
            {
                return;
            }
            // PointToScreen yields device pixels, the unit SetCursorPos works in.
            Point screen = PointToScreen(Mouse.GetPosition(this));
            // Any other key leaves dx and dy at 0, so nothing moves and the key is left unhandled.
            int dx = e.Key == Key.Left ? -1 : e.Key == Key.Right ? 1 : 0;
            int dy = e.Key == Key.Up ? -1 : e.Key == Key.Down ? 1 : 0;
            if (dx != 0 || dy != 0)
            {
                Declarations.SetCursorPos((int)screen.X + dx, (int)screen.Y + dy);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Cuts the selection out of the desktop and raises ScreenShot_Finished once. An empty
        /// selection is a cancel.
        /// </summary>
        private void Finish(Rect selection, List<Point> points)
        {
            if (finished)
            {
                return;
            }
            finished = true;
            lupe?.Stop_Lupe();
            if (!selection.IsEmpty)
            {
                // Clipping to the window means a selection lying wholly outside it becomes Empty
                // and is then handled like a cancel.
                selection.Intersect(new Rect(0, 0, Width, Height));
            }
            if (!selection.IsEmpty && selection.Width > 0 && selection.Height > 0)
            {
                // ffmpeg would film the overlay, and with LiveShot the live desktop is taken now.
                if (Is_Record || Einstellungen.LiveShot)
                {
                    Win32_Helper.Show_Window(false, this);
                }
                // Without LiveShot the cut comes from the frozen desktop shown as background.
                BitmapSource desktop = Background_img;
                if (Einstellungen.LiveShot)
                {
                    // The window is hidden first, so this fresh capture of its own area shows the
                    // live desktop without the overlay.
                    Make_ScreenShot_Helper.Generate_Rect_Screenshot(new Rect(Left, Top, Width, Height));
                    desktop = Make_ScreenShot_Helper.Rect_ScreenShot_image;
                }
                BitmapImage image = Cut_Image(desktop, selection, points);
                if (Einstellungen.Watermark_ScreenShot && !Is_Record)
                {
                    // If Add_Watermark returns null, the plain image is kept. Recordings are never
                    // watermarked.
                    image = Create_Image_With_Watermark.Add_Watermark(image) ?? image;
                }
                Screenshot_IMAGE = image;
                Screenshot_RECTANGLE = selection;
                Screenshot_POINTS = points;
            }
            // Raised for both capture and cancel; the result properties tell them apart.
            ScreenShot_Finished?.Invoke(this, EventArgs.Empty);
        }

        private static BitmapImage Cut_Image(BitmapSource desktop, Rect selection, List<Point> points)
        {
            double scale = Win32_Helper.DPI_Up_Scale;
            // Window units become device pixels. At scale 1.5 a 200x100 selection at (100,40)
            // gives a 300x150 bitmap read from pixel (150,60). Math.Max keeps each side at least 1
            // pixel.
            int pixel_width = Math.Max(1, (int)Math.Round(selection.Width * scale));
            int pixel_height = Math.Max(1, (int)Math.Round(selection.Height * scale));
            Int32Rect source = new Int32Rect((int)Math.Round(selection.X * scale), (int)Math.Round(selection.Y * scale), 0, 0);
            // Clamps the source to the bitmap's right and bottom edges, so rounding at the border
            // cannot read past the desktop image. Any shortfall stays transparent in the larger
            // output bitmap.
            source.Width = Math.Min(pixel_width, desktop.PixelWidth - source.X);
            source.Height = Math.Min(pixel_height, desktop.PixelHeight - source.Y);

            Geometry outline = null;
            if (points != null)
            {
                // The closed polygon through the freehand points uses EvenOdd, so regions where
                // the path crosses itself alternate between in and out. The transform shifts the
                // outline from window coordinates to the cut image's origin.
                outline = new PathGeometry(new[] { new PathFigure(points[0], points.Skip(1).Select(p => (PathSegment)new LineSegment(p, true)), true) }) { FillRule = FillRule.EvenOdd };
                outline.Transform = new TranslateTransform(-selection.X, -selection.Y);
            }
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                if (outline != null)
                {
                    // Pixels outside the outline stay transparent.
                    dc.PushClip(outline);
                }
                // The pixel size is divided by scale again, because drawing happens in
                // device-independent units.
                dc.DrawImage(new CroppedBitmap(desktop, source), new Rect(0, 0, source.Width / scale, source.Height / scale));
                if (outline != null)
                {
                    // The clip is popped before the border, so the border stroke is not cut off by
                    // the outline it traces.
                    dc.Pop();
                }
                if (Einstellungen.ScreenShot_Border)
                {
                    Pen border = new Pen(Brushes.Gray, 2);
                    // The 1-unit inset keeps the 2-wide pen, which is centred on its path, fully
                    // inside the image: for width w it covers 0 to 2 and w-2 to w.
                    dc.DrawGeometry(null, border, outline ?? new RectangleGeometry(new Rect(1, 1, selection.Width - 2, selection.Height - 2)));
                }
            }
            // Pbgra32 keeps alpha, so the area outside a freehand outline remains transparent.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(pixel_width, pixel_height, Win32_Helper.DPI, Win32_Helper.DPI, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return Make_ScreenShot_Helper.To_BitmapImage(bitmap);
        }

        /// <summary>
        /// Releases the child controls and the desktop bitmap after the result has been read.
        /// Screenshot_IMAGE, Screenshot_RECTANGLE and Screenshot_POINTS are left in place.
        /// </summary>
        public void Clear()
        {
            MouseMove -= BG_ScreenShotWindow_MouseMove;
            MouseLeftButtonUp -= BG_ScreenShotWindow_MouseLeftButtonUp;
            PreviewKeyDown -= BG_ScreenShotWindow_PreviewKeyDown;
            select_control?.Clear();
            lupe?.Clear();
            BG_Canvas.Children.Clear();
            Background = null;
            Background_img = null;
        }
    }
}
