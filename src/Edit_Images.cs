/*
 * Makes new frozen WPF bitmaps from existing ones by free or quarter-turn rotation, by mirroring,
 * or by loading a file, and provides a control for dragging out a rectangular area. Each image
 * method ends the same way: the result is PNG-encoded into a MemoryStream, decoded into a
 * BitmapImage with OnLoad caching so the stream can be closed right after EndInit, and frozen.
 * Rotate_Center_Position resizes nothing; it moves a MoveControl so its box centers on a point.
 * Eingabe_Control tracks a left-button drag through fields shared by its mouse handlers and
 * OnRender, then stores the area in PositionSize and raises IsFinished.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.IO;
using System.Windows;

namespace Sniptool
{
    static class Edit_Images
    {
        /// <summary>
        /// Rotates by any angle in degrees onto a canvas just large enough to hold the rotated
        /// image, so no corner is clipped.
        /// </summary>
        static BitmapImage RotateImage_Free(BitmapImage image, int rot)
        {
            //convert type
            double tran_x;
            double tran_y;
            double w = (int)image.Width;
            double h = (int)image.Height;

            var angleInRadians = rot * (Math.PI / 180);
            var cosine = Math.Abs(Math.Cos(angleInRadians));
            var sine = Math.Abs(Math.Sin(angleInRadians));

            // The bounding box of a w by h rectangle turned by the angle. Example: w=200, h=100,
            // rot=90 gives sine 1 and cosine about 0, so the target is 100 by 200.
            double targetWidth = Math.Abs(h * sine) + Math.Abs(w * cosine);
            double targetHeight = Math.Abs(w * sine) + Math.Abs(h * cosine);

            // The image is drawn into a target-sized rect, so these factors shrink it back to its
            // own size. In the example tx=2 and ty=0.5, turning the 100x200 rect back into
            // 200x100.
            var tx = w / targetWidth;
            var ty = h / targetHeight;

            //big image = smal thx;
            //small imange = big thx
            tran_x = ((float)targetWidth - w) / 2;
            // Offsets that center the unrotated image in the target: (100-200)/2=-50 and
            // (200-100)/2=50, placing it at (-50,50)-(150,150) around the target center (50,100).
            tran_y = ((float)targetHeight - h) / 2;


            var rotationPoint = new System.Windows.Point(targetWidth / 2, targetHeight / 2);
            var matrix = new System.Windows.Media.Matrix();
            // Matrix calls append, so points are scaled first, then moved, then turned about the
            // target center; in the example the 200x100 image turns into exactly the 100x200 box.
            matrix.Scale(tx, ty);
            matrix.Translate(tran_x, tran_y);
            matrix.RotateAt(rot, rotationPoint.X, rotationPoint.Y);

            var visual = new DrawingVisual();
            using (var drawingContext = visual.RenderOpen())
            {
                drawingContext.PushTransform(new MatrixTransform(matrix));
                drawingContext.DrawImage(image, new Rect(0, 0, targetWidth, targetHeight));
            }

            // Rounding to two decimals keeps floating noise from the trig out of the pixel size;
            // the rendered pixel size is the DIP size times DPI_Up_Scale, at Win32_Helper.DPI.
            targetWidth = Math.Round(targetWidth, 2) * Win32_Helper.DPI_Up_Scale;
            targetHeight = Math.Round(targetHeight, 2) * Win32_Helper.DPI_Up_Scale;


            var tgt = new RenderTargetBitmap((int)(targetWidth), (int)(targetHeight), Win32_Helper.DPI, Win32_Helper.DPI, PixelFormats.Default);
            tgt.Render(visual);
            var stream = new MemoryStream();
            var encoder = new PngBitmapEncoder
            {
                Frames = { BitmapFrame.Create(tgt) }
            };
            encoder.Save(stream);
            stream.Position = 0;
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // OnLoad reads the whole stream during EndInit, which is what lets the stream be
            // closed below without losing the image.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = stream;
            bitmapImage.EndInit();
            bitmapImage.Freeze();
            stream.Close();
            stream.Dispose();
            stream = null;
            tgt = null;
            return bitmapImage;
        }
        /// <summary>
        /// Turns the image a quarter turn by re-decoding it with the decoder's Rotation option, so
        /// width and height swap in the result.
        /// </summary>
        public static BitmapImage RotateImage(BitmapImage image)
        {
            var stream = new MemoryStream();
            var encoder = new PngBitmapEncoder
            {
                Frames = { BitmapFrame.Create(image) }
            };
            encoder.Save(stream);
            stream.Position = 0;

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = stream;
            // Rotation only takes effect when set between BeginInit and EndInit, before the source
            // is decoded.
            bitmapImage.Rotation = Rotation.Rotate90;
            bitmapImage.EndInit();
            bitmapImage.Freeze();


            stream.Close();
            stream.Dispose();
            stream = null;

            image = null;

            return bitmapImage;
        }
        /// <summary>
        /// Keeps the control's width and height and centers its box on centerPoint. Example: points
        /// (0,0) and (40,20) with center (100,100) become (80,90) and (120,110). Rect normalizes
        /// the two points, so their order does not matter.
        /// </summary>
        public static void Rotate_Center_Position(MoveControl AktiveControl, System.Windows.Point centerPoint)
        {
            Rect bounds = new Rect(AktiveControl.point_1, AktiveControl.point_2);
            AktiveControl.point_1 = new System.Windows.Point(centerPoint.X - bounds.Width / 2, centerPoint.Y - bounds.Height / 2);
            AktiveControl.point_2 = new System.Windows.Point(AktiveControl.point_1.X + bounds.Width, AktiveControl.point_1.Y + bounds.Height);
            AktiveControl.Update_Position();
        }
        /// <summary>
        /// Mirrors the image by scale factors x and y; for example x=-1, y=1 mirrors left to right
        /// and x=1, y=-1 top to bottom. The TransformedBitmap is then baked into a plain
        /// BitmapImage through a PNG round trip.
        /// </summary>
        public static BitmapImage Flip(BitmapImage image, int x, int y)
        {
            var tb = new TransformedBitmap();

            tb.BeginInit();
            tb.Source = image;
            tb.Transform = new ScaleTransform(x, y);
            tb.EndInit();


            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(tb));
            MemoryStream stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = stream;
            bitmapImage.EndInit();
            bitmapImage.Freeze();


            stream.Dispose();
            stream.Close();
            stream = null;


            tb.Freeze();

            tb = null;
            image = null;
            return bitmapImage;
        }
        /// <summary>
        /// Loads an image file through System.Drawing and converts it into a frozen WPF BitmapImage
        /// of the same pixel size. An empty path returns null without touching the file system.
        /// </summary>
        public static BitmapImage Import_Image(string path)
        {
            if (path == string.Empty)
            {
                return null;
            }
            var memoryStream = new MemoryStream();
            Bitmap bitmap;

            bitmap = new Bitmap(path);
            // At 96 DPI a WPF image's size in device-independent units equals its pixel count, so
            // the imported image is not shrunk or enlarged by the file's own DPI.
            bitmap.SetResolution(96, 96);

            // Redrawing into a fresh Bitmap of the same size gives a 32-bit ARGB copy that is
            // independent of the loaded file, which is then PNG-encoded for WPF.
            var temp_bit = new Bitmap(bitmap.Width, bitmap.Height);
            using (Graphics graph = Graphics.FromImage(temp_bit))
            {
                graph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                graph.DrawImage(bitmap, new System.Drawing.Rectangle(0, 0, temp_bit.Width, temp_bit.Height));
            }


            temp_bit.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
            memoryStream.Position = 0;

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = memoryStream;
            // Decoding at the original pixel size keeps the WPF image the same dimensions as the
            // source bitmap.
            bitmapImage.DecodePixelWidth = bitmap.Width;
            bitmapImage.DecodePixelHeight = bitmap.Height;
            bitmapImage.EndInit();
            bitmapImage.Freeze();

            memoryStream.Close();
            memoryStream.Dispose();
            memoryStream = null;

            temp_bit.Dispose();
            temp_bit = null;
            bitmap.Dispose();
            bitmap = null;
            return bitmapImage;
        }
    }
    /// <summary>
    /// Rubber-band selection surface: mouse down sets pos_1, moves update pos_2 while move is set,
    /// and mouse up turns the two points into PositionSize.
    /// </summary>
    class Eingabe_Control : UserControl
    {
        public event EventHandler IsFinished;
        protected virtual void OnIsFinished(EventArgs e)
        {
            if (IsFinished != null)
                IsFinished(this, e);
        }
        public System.Windows.Rect PositionSize { get; set; }
        public Eingabe_Control()
        {
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
            Margin = new Thickness(0, 50, 17, 70);
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
            Cursor = System.Windows.Input.Cursors.Cross;
            MouseDown += new System.Windows.Input.MouseButtonEventHandler(Eingabe_Control_MouseDown);
            MouseMove += new System.Windows.Input.MouseEventHandler(Eingabe_Control_MouseMove);
            MouseUp += new System.Windows.Input.MouseButtonEventHandler(Eingabe_Control_MouseUp);
        }

        private void Eingabe_Control_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only the release of a left-button drag that started here finishes an area.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left || move == false)
                return;
            move = false;
            InvalidateVisual();
            pos_2 = e.GetPosition(this);
            // Rect built from two points normalizes them, so dragging up or left still gives a
            // positive width and height. The points are reset afterwards so no stale rectangle is
            // drawn.
            PositionSize = new Rect(pos_1, pos_2);
            pos_1 = new System.Windows.Point(0, 0);
            pos_2 = new System.Windows.Point(0, 0);
            InvalidateVisual();

            // Raised directly with a null sender and null args, not through OnIsFinished, so
            // subscribers must read PositionSize from the control they hold.
            if (IsFinished != null)
                IsFinished(null, null);
        }
        private void Eingabe_Control_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                if (move == true)
                {
                    pos_2 = new System.Windows.Point(e.GetPosition(this).X, e.GetPosition(this).Y);
                    InvalidateVisual();
                }
            }
        }
        private void Eingabe_Control_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                move = true;
                pos_1 = new System.Windows.Point(e.GetPosition(this).X, e.GetPosition(this).Y);
            }
        }
        System.Windows.Point pos_1;
        System.Windows.Point pos_2;
        bool move;
        protected override void OnRender(DrawingContext drawingContext)
        {
            VisualEdgeMode = EdgeMode.Aliased;
            // A transparent fill over the whole render size makes empty parts of the control
            // hit-testable, so mouse events reach it anywhere in its area.
            drawingContext.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, new Rect(0, 0, RenderSize.Width, RenderSize.Height));

            int posx_1 = (int)pos_1.X;
            int posy_1 = (int)pos_1.Y;
            int posx_2 = (int)pos_2.X;
            int posy_2 = (int)pos_2.Y;

            if (move)
            {
                // Coordinates are cut to whole units and drawn with aliased edges, so the
                // selection outline stays sharp; the pen width is Win32_Helper.DPI_Down_Scale.
                Rect area = new Rect(new System.Windows.Point(posx_1, posy_1), new System.Windows.Point(posx_2, posy_2));
                drawingContext.DrawRectangle(null, new System.Windows.Media.Pen(System.Windows.Media.Brushes.Gray, Win32_Helper.DPI_Down_Scale), area);
            }
        }
    }
}
