/*
 * Shows a magnifier beside the cursor that enlarges a still screenshot into a grid of coloured
 * squares. Start_Lupe turns the screenshot into a GDI+ bitmap and starts a background worker. The
 * worker repeatedly samples a block around the last cursor position, paints each sampled pixel as
 * a square with grid lines and stores the frame as PNG bytes. A DispatcherTimer on the UI thread
 * turns the latest bytes into the fill of Lupe_Border. Update_Zoom supplies the cursor position
 * the worker reads and moves the control on its Canvas; Clear ends the worker and releases the
 * bitmaps.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Threading;

namespace Sniptool
{
    /// <summary>
    /// Interaktionslogik für BildschirmLupe.xaml
    /// </summary>
    public partial class BildschirmLupe : Grid
    {
        /// <summary>
        /// Set in Start_Lupe and cleared only in Clear; it is the sole condition of the worker
        /// loop.
        /// </summary>
        public bool Is_Working { get; private set; }

        private ImageBrush brs;
        private BitmapImage img;
        /// <summary>
        /// Output of each frame: the sampled block enlarged so that every sample pixel becomes a
        /// PixelSize square.
        /// </summary>
        private Bitmap Screen_Bitmap;
        /// <summary>
        /// The sampled block of the screenshot, PixelSize*3 pixels square, redrawn around the
        /// cursor on each frame.
        /// </summary>
        private Bitmap Zoom_Bitmap;
        /// <summary>
        /// Latest frame as PNG bytes. The worker replaces the whole array and the timer reads it
        /// without the lock, so each tick sees either the previous or the new frame. It stays null
        /// until the first frame, and Show_Zoom_Image skips null.
        /// </summary>
        Byte[] Image_Source;
        private int PixelSize;
        private int delay;
        /// <summary>
        /// Cursor position written by Update_Zoom on the UI thread and read by the worker when it
        /// samples the next frame.
        /// </summary>
        private double x;
        private double y;
        /// <summary>
        /// Gap between the cursor and the magnifier near a screen edge; abstand_X and abstand_Y
        /// hold the offset Update_Zoom chooses per axis.
        /// </summary>
        private double abstand = 20;
        private double abstand_X;
        private double abstand_Y;
        private BackgroundWorker work;
        private System.Drawing.Brush Line_Brush;
        private System.Drawing.Pen Line_Pen;
        private DoubleAnimation opacityAnimation;
        private MemoryStream ms;
        /// <summary>
        /// Copy of the screenshot given to Start_Lupe; every frame samples this still image, not
        /// the live screen.
        /// </summary>
        private Bitmap BG_Screen;
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Held by the worker for each whole frame, and by Start_Lupe and Clear while they replace
        /// or end it.
        /// </summary>
        private readonly object Frame_Lock = new object();

        /// <summary>
        /// PixelSize is both the enlargement factor and the side of each square in the grid. The
        /// render options ask WPF for fast scaling and a cached bitmap of the control, whose fill
        /// changes every tick.
        /// </summary>
        public BildschirmLupe(int PixelSize)
        {
            InitializeComponent();
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
            RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);
            RenderOptions.SetCachingHint(this, CachingHint.Cache);
            RenderOptions.SetCacheInvalidationThresholdMinimum(this, 0.5);
            RenderOptions.SetCacheInvalidationThresholdMaximum(this, 2.0);
            RenderOptions.SetBitmapScalingMode(Lupe_Border, BitmapScalingMode.LowQuality);
            RenderOptions.SetEdgeMode(Lupe_Border, EdgeMode.Unspecified);
            RenderOptions.SetCachingHint(Lupe_Border, CachingHint.Cache);
            RenderOptions.SetCacheInvalidationThresholdMinimum(Lupe_Border, 0.5);
            RenderOptions.SetCacheInvalidationThresholdMaximum(Lupe_Border, 2.0);

            Line_Brush = System.Drawing.Brushes.LightGray;
            Line_Pen = new System.Drawing.Pen(Line_Brush, 0.1F);

            // Starts transparent, hidden and out of hit testing, so mouse input reaches what lies
            // under it; Update_Zoom makes it visible and Show_Lupe_Animation fades it in.
            Opacity = 0;
            Background = System.Windows.Media.Brushes.Transparent;
            IsHitTestVisible = false;
            Focusable = false;
            IsEnabled = false;
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
            BG_Grid.IsHitTestVisible = false;
            BG_Grid.IsEnabled = false;
            Visibility = Visibility.Hidden;

            this.PixelSize = PixelSize;
            int amount = 3;

            // With PixelSize 10 and amount 3, Zoom_Bitmap is 30 by 30 and Screen_Bitmap is
            // 10*10*3+10 = 310 pixels square, so the 30 squares of 10 pixels fill 300 of the 310.
            Screen_Bitmap = new Bitmap((PixelSize * PixelSize * amount) + PixelSize, (PixelSize * PixelSize * amount) + PixelSize);
            Zoom_Bitmap = new Bitmap(PixelSize * amount, PixelSize * amount);

            Width = Screen_Bitmap.Width;
            Height = Screen_Bitmap.Height;

            // The displayed size is the saved magnifier size; the brush uses Stretch.None, so this
            // size crops the centred grid instead of scaling it.
            Width = Einstellungen.Magnifier_Size;
            Height = Einstellungen.Magnifier_Size;

            Lupe_Border.StrokeThickness = 2;
            Lupe_Border.Stroke = System.Windows.Media.Brushes.Gray;

            // One enlarged square, centred: with 30 samples the cursor sample is index 15, whose
            // square spans 150 to 160 and is centred at 155, the middle of the 310-pixel grid.
            Center_Point_Grid.Width = PixelSize;
            Center_Point_Grid.Height = PixelSize;
            Center_Point_Grid.HorizontalAlignment = HorizontalAlignment.Center;
            Center_Point_Grid.VerticalAlignment = VerticalAlignment.Center;

            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
            // One delay serves as both the worker sleep and the timer interval, so frames are
            // built and shown about every 30 ms.
            delay = 30;
            work = new BackgroundWorker();
            work.WorkerSupportsCancellation = true;

            timer.Interval = new TimeSpan(0, 0, 0, 0, delay);

        }

        /// <summary>
        /// Fades in over 0.4 s only from full transparency, so calls while visible or already
        /// fading do not restart the fade.
        /// </summary>
        public void Show_Lupe_Animation()
        {
            if (Opacity == 0)
            {
                opacityAnimation = new DoubleAnimation();
                opacityAnimation.To = 1;
                opacityAnimation.Duration = TimeSpan.FromSeconds(0.4);
                BeginAnimation(OpacityProperty, opacityAnimation);
            }
        }

        public void Start_Lupe(BitmapImage bg_image)
        {
            // The WPF image is re-encoded as PNG so that GDI+ can read it as a Bitmap, since the
            // pixel grid is built with System.Drawing.
            // The frame lock keeps a running worker off BG_Screen and the shared stream field
            // while they are replaced.
            lock (Frame_Lock)
            {
                // The stream field is reused here and in each frame; it is only valid inside this
                // block.
                using (ms = new MemoryStream())
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add((BitmapFrame.Create(bg_image)));
                    encoder.Save(ms);


                    encoder.Frames.Clear();
                    // bg_image must have a StreamSource, since it is disposed here once the PNG
                    // holds the pixels.
                    bg_image.StreamSource.Dispose();
                    bg_image = null;

                    // A copy, because the worker draws BG_Screen long after this stream is closed.
                    using (Bitmap decoded = new Bitmap(ms))
                    {
                        BG_Screen = new Bitmap(decoded);
                    }
                    ms.Flush();
                    ms.Close();
                    ms.Dispose();
                }
            }



            // Handlers are added on each call and removed only in Clear.
            work.DoWork += Work_DoWork;
            timer.Tick += timer_Tick;

            // A zero-length animation to 0 replaces any running fade, so each session starts fully
            // transparent and hidden until Show_Lupe_Animation runs.
            opacityAnimation = new DoubleAnimation();
            opacityAnimation.To = 0;
            opacityAnimation.Duration = TimeSpan.FromSeconds(0);
            BeginAnimation(OpacityProperty, opacityAnimation);
            Opacity = 0;

            Visibility = Visibility.Hidden;
            InvalidateVisual();
            // Is_Working must be set before the worker starts, because Work_DoWork runs its loop
            // only while it is true. After Stop_Lupe the worker is still running and goes on.
            Is_Working = true;
            // RunWorkerAsync throws while the worker is busy, so a worker still looping after
            // Stop_Lupe is reused.
            if (!work.IsBusy)
                work.RunWorkerAsync();
            timer.Start();
            timer.IsEnabled = true;
        }

        /// <summary>
        /// Only the display stops: the timer no longer ticks, so Lupe_Border keeps the last frame.
        /// Work_DoWork does not read CancellationPending.
        /// </summary>
        public void Stop_Lupe()
        {
            timer.Stop();
            timer.IsEnabled = false;
            work.CancelAsync();
        }
        /// <summary>
        /// Start_Lupe must have run first, because BG_Screen and ms are disposed without a null
        /// check. Afterwards timer, work and BG_Grid are null, so this instance is not started
        /// again.
        /// </summary>
        public void Clear()
        {
            timer.Stop();
            timer.IsEnabled = false;
            timer.Tick -= timer_Tick;
            timer = null;

            // Setting Is_Working to false is what actually ends the worker loop in Work_DoWork. It
            // is set under the frame lock, so no frame is being drawn when the bitmaps go below.
            lock (Frame_Lock)
            {
                Is_Working = false;
            }
            work.CancelAsync();

            work.DoWork -= Work_DoWork;
            work.Dispose();
            work = null;

            Image_Source = null;
            brs = null;
            img = null;

            Screen_Bitmap.Dispose();
            Screen_Bitmap = null;

            Zoom_Bitmap.Dispose();

            BG_Screen.Dispose();
            BG_Screen = null;
            ms.Dispose();
            ms.Close();

            BG_Grid.Children.Clear();
            BG_Grid = null;

            opacityAnimation = null;
            Width = 0;
            Height = 0;

            InvalidateVisual();



        }


        /// <summary>
        /// Runs on a thread-pool thread. Is_Working is checked again inside the lock, so if Clear
        /// cleared it between the loop test and the lock, no frame is drawn on disposed bitmaps.
        /// The sleep is outside the lock so that Start_Lupe and Clear can take it between frames.
        /// </summary>
        private void Work_DoWork(object sender, DoWorkEventArgs e)
        {
            while (Is_Working)
            {
                lock (Frame_Lock)
                {
                    if (Is_Working)
                        Generate_Zoom_Image();
                }
                System.Threading.Thread.Sleep(delay);
            }
            // Marks the run as cancelled for the BackgroundWorker.
            if (!Is_Working)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Runs on the UI thread every delay ms; if the worker is slower, the same frame is decoded
        /// again.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            Show_Zoom_Image(Image_Source);
        }

        /// <summary>
        /// delta is a wheel step. ±120 changes the size by 10, growing only while below 240 and
        /// shrinking only while above 90, so from 100 the range is 90 to 240. Other deltas keep the
        /// size but still save it and reposition. Example: 230 grows to 240, and further steps up
        /// leave it at 240.
        /// </summary>
        public void Update_Size(System.Windows.Point position, int delta)
        {


            double step = 0;
            if (delta == 120 && Width < 240)
            {
                step = 10;
            }
            else if (delta == -120 && Width > 90)
            {
                step = -10;
            }

            double newWidth = Width + step;
            double newHeight = Height + step;
            if (newWidth < 100)
            {
                Visibility = Visibility.Hidden;
            }
            else
            {
                Visibility = Visibility.Visible;
            }


            Width = newWidth;
            Height = newHeight;
            // Saved so that the next magnifier starts at this size.
            Einstellungen.Magnifier_Size = Width;
            Lupe_Border.InvalidateVisual();
            Update_Zoom(position);


        }

        /// <summary>
        /// Moves the control with the cursor and records the position for the worker's next frame.
        /// </summary>
        public void Update_Zoom(System.Windows.Point position)
        {

            if (Visibility == Visibility.Hidden)
            {
                Visibility = Visibility.Visible;
            }

            x = position.X;
            y = position.Y;

            double zentrum_x = x;
            double zentrum_y = y;

            // Edge zones are 300 units scaled by DPI_Down_Scale. Near the right edge the magnifier
            // is placed left of the cursor by abstand + Width, and near the left edge abstand to
            // the right. Elsewhere the offset is 0 and its top-left corner sits at the cursor.
            // Example with scale 1, screen 0 to 1920 and Width 150: at x = 1700 (> 1620), pos_X =
            // 1700 - 170 = 1530. If both zones apply, the later left-edge test wins. The vertical
            // axis works the same way.
            double image_pixel = 300 * Win32_Helper.DPI_Down_Scale;
            // The virtual screen spans all monitors and can start at negative coordinates;
            // width_pixel and height_pixel are its right and bottom edges, not sizes.
            int pixel_x = (int)(System.Windows.SystemParameters.VirtualScreenLeft * Win32_Helper.DPI_Down_Scale);
            int pixel_y = (int)(System.Windows.SystemParameters.VirtualScreenTop * Win32_Helper.DPI_Down_Scale);
            int width_pixel = (int)(System.Windows.SystemParameters.VirtualScreenWidth * Win32_Helper.DPI_Down_Scale) + pixel_x;
            int height_pixel = (int)(System.Windows.SystemParameters.VirtualScreenHeight * Win32_Helper.DPI_Down_Scale) + pixel_y;


            double right_limit = width_pixel - image_pixel;
            double left_limit = pixel_x + image_pixel;
            double top_limit = pixel_y + image_pixel;
            double bottom_limit = height_pixel - image_pixel;


            abstand_X = 0;
            abstand_Y = 0;
            if (zentrum_x > right_limit)
            {
                abstand_X = (abstand + this.Width) * -1;
            }
            if (zentrum_x < left_limit)
            {
                abstand_X = abstand;
            }
            if (zentrum_y > bottom_limit)
            {
                abstand_Y = (abstand + Height) * -1;
            }
            if (zentrum_y < top_limit)
            {
                abstand_Y = abstand;
            }


            double pos_X = zentrum_x + abstand_X;
            double pos_Y = zentrum_y + abstand_Y;

            Canvas.SetLeft(this, pos_X);
            Canvas.SetTop(this, pos_Y);

            // Shows the position multiplied by DPI_Up_Scale, rounded to whole numbers by the "#0"
            // format.
            lbl_Anzeige.Content = "X: " + (zentrum_x * Win32_Helper.DPI_Up_Scale).ToString("#0") + "  Y: " + (zentrum_y * Win32_Helper.DPI_Up_Scale).ToString("#0");
        }

        /// <summary>
        /// Called by the worker with Frame_Lock held. It samples the screenshot into Zoom_Bitmap,
        /// enlarges the sample into Screen_Bitmap and publishes the result as PNG bytes.
        /// </summary>
        private void Generate_Zoom_Image()
        {

            using (System.Drawing.Graphics zoom_graphics = System.Drawing.Graphics.FromImage(Zoom_Bitmap))
            {
                zoom_graphics.Clear(System.Drawing.Color.White);
                zoom_graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                // Drawing the desktop shifted by the cursor minus half the sample size centres the
                // cursor in the sampled block.
                int dst_x = -(int)(x - (Zoom_Bitmap.Width / 2));
                int dst_y = -(int)(y - (Zoom_Bitmap.Height / 2));
                // The screenshot is drawn scaled by DPI_Down_Scale, so it matches the units of x
                // and y. Example with a 30-pixel sample and the cursor at (500, 400): dst_x =
                // -(500 - 15) = -485, so scaled screenshot columns 485 to 514 land in the sample.
                int dst_width = (int)(BG_Screen.Width * Win32_Helper.DPI_Down_Scale);
                int dst_height = (int)(BG_Screen.Height * Win32_Helper.DPI_Down_Scale);
                System.Drawing.RectangleF dst_rect = new System.Drawing.RectangleF(dst_x, dst_y, dst_width, dst_height);
                System.Drawing.RectangleF src_rect = new System.Drawing.RectangleF(0, 0, BG_Screen.Width, BG_Screen.Height);
                zoom_graphics.DrawImage(BG_Screen, dst_rect, src_rect, System.Drawing.GraphicsUnit.Pixel);



                using (System.Drawing.Graphics grid_graphics = System.Drawing.Graphics.FromImage(Screen_Bitmap))
                {
                    grid_graphics.Clear(System.Drawing.Color.White);
                    grid_graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                    // Inside these loops x and y are sample indices and hide the cursor fields.
                    // Each sample pixel is filled as a PixelSize square, with a new brush per
                    // pixel because the colour changes.
                    for (int x = 0; x < Zoom_Bitmap.Width; x++)
                    {
                        for (int y = 0; y < Zoom_Bitmap.Height; y++)
                        {
                            System.Drawing.Brush col = new SolidBrush(Zoom_Bitmap.GetPixel(x, y));

                            grid_graphics.FillRectangle(col, new System.Drawing.RectangleF(x * PixelSize, y * PixelSize, PixelSize, PixelSize));
                            col.Dispose();
                            col = null;
                            // Grid lines span 0 to 300: one horizontal line per row inside the
                            // inner loop, and one vertical line per column after it.
                            grid_graphics.DrawLine(Line_Pen, new System.Drawing.Point(0, y * PixelSize), new System.Drawing.Point(300, y * PixelSize));
                        }
                        grid_graphics.DrawLine(Line_Pen, new System.Drawing.Point(x * PixelSize, 0), new System.Drawing.Point(x * PixelSize, 300));
                    }
                }
            }
            // Encoding to PNG bytes gives the UI thread an independent copy, so it never reads
            // Screen_Bitmap while the next frame is drawn into it.
            using (ms = new MemoryStream())
            {
                Screen_Bitmap.Save(ms, ImageFormat.Png);
                Image_Source = ms.ToArray();
                ms.Position = 0;
                ms.Flush();
                ms.Close();
                ms.Dispose();
            }
        }

        /// <summary>
        /// OnLoad decodes the whole stream in EndInit, so the stream can be closed at the end;
        /// freezing the image and the brush makes them read-only. Stretch.None shows the grid at
        /// its own size, centred in Lupe_Border.
        /// </summary>
        private void Show_Zoom_Image(Byte[] source)
        {
            if (source == null) return;
            img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.StreamSource = new MemoryStream(source, true);
            img.EndInit();
            img.Freeze();

            brs = new ImageBrush(img);
            brs.Stretch = Stretch.None;
            brs.Freeze();
            Lupe_Border.Fill = brs;

            source = null;
            img.StreamSource.Close();
            img.StreamSource.Dispose();
            img = null;
        }
    }
}
