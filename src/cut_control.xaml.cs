/*
 * Lays a resizable crop rectangle over a picture and, on request, returns the part of the picture
 * it encloses. The rectangle is kept as four insets from the edges of the area taken from the
 * MoveControl at construction. Mouse events on the background canvas change those insets, and the
 * handle grids only set flags that say which edges follow the mouse until the button is released.
 * After every move the insets are clamped, then turned into this control's margin and into the
 * sizes of four dark strips around it. Get_Cut_Image reads the same insets and the laid-out size
 * to crop the picture in device pixels.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Sniptool
{
    /// <summary>
    /// Interaktionslogik für cut_control.xaml
    /// </summary>
    public partial class Cut_Control : UserControl
    {
        /// <summary>
        /// The smallest width and height the crop may have. The constructor sets it to 35, and
        /// CheckBorder and Can_Cut compare against it.
        /// </summary>
        public int Min_Size { get; private set; }


        #region Variables
        /// <summary>
        /// Background canvas whose MouseDown, MouseMove and MouseUp drive every drag. All insets
        /// are measured in its coordinates.
        /// </summary>
        private Canvas BG_Grid;
        private MoveControl Control;

        
        /// <summary>
        /// Each flag makes the matching inset follow the mouse in BG_Grid_MouseMove. The handles
        /// set them, move_Free marks a new rectangle drawn from a click on the background, and
        /// BG_Grid_MouseUp clears them all.
        /// </summary>
        private bool move_left, move_top, move_right, move_bottom, move_Free;


        /// <summary>
        /// Point where a free drag began; the side of it the mouse is on decides which edges move.
        /// </summary>
        private Point Start_Point;
        /// <summary>
        /// Distances from the edges of Aktive_Size to the crop's edges, so the crop is
        /// Aktive_Size.Width - LEFT_Pos - RIGHT_Pos wide. CheckBorder never leaves them negative.
        /// </summary>
        private double LEFT_Pos, TOP_Pos, RIGHT_Pos, BOTTOM_Pos;

        /// <summary>
        /// Area that can be cropped, fixed at construction from the MoveControl's canvas position
        /// and size.
        /// </summary>
        private Rect Aktive_Size;
        /// <summary>
        /// Crop rectangle in unscaled units, written by Get_Cut_Image just before cropping.
        /// </summary>
        public Rect New_Size;

        #endregion
        public Cut_Control(Canvas bg, MoveControl contr)
        {
            InitializeComponent();
            this.BG_Button.Fill = Einstellungen.Theme_BackgroundColor;
            this.BTN_CUT.Set_BackGround(Einstellungen.Theme_BackgroundColor, Einstellungen.ButtonForegroundColor);
            // Canvas.GetLeft and GetTop return NaN when no position was set, and NaN would then
            // run through all inset arithmetic.
            Aktive_Size = new Rect(Canvas.GetLeft(contr), Canvas.GetTop(contr), contr.Width, contr.Height);
            Control = contr;
            BG_Grid = bg;
            BG_Grid.MouseDown += BG_Grid_MouseDown;
            BG_Grid.MouseMove += BG_Grid_MouseMove;
            BG_Grid.MouseUp += BG_Grid_MouseUp;

            // Setern handles
            this.Left_GR.MouseDown += Left_GR_MouseDown;
            this.Right_GR.MouseDown += Right_GR_MouseDown;
            this.Top_GR.MouseDown += Top_GR_MouseDown;
            this.Bottom_GR.MouseDown += Bottom_GR_MouseDown;

            this.Left_GR.MouseUp += (a, b) => { move_left = false; };
            this.Top_GR.MouseUp += (a, b) => { move_top = false; };
            this.Right_GR.MouseUp += (a, b) => { move_right = false; };
            this.Bottom_GR.MouseUp += (a, b) => { move_bottom = false; };

            // Corner handles set two flags at once, so both adjoining edges follow the mouse.
            this.Top_Left_GR.MouseDown += Top_Left_GR_MouseDown;
            this.Top_Right_GR.MouseDown += Top_Right_GR_MouseDown;
            this.Bottom_Left_GR.MouseDown += Bottom_Left_GR_MouseDown;
            this.Bottom_Right_GR.MouseDown += Bottom_Right_GR_MouseDown;

            this.Top_Left_GR.MouseUp += (a, b) => { move_left = false; move_top = false; };
            this.Top_Right_GR.MouseUp += (a, b) => { move_right = false; move_top = false; };
            this.Bottom_Left_GR.MouseUp += (a, b) => { move_left = false; move_bottom = false; };
            this.Bottom_Right_GR.MouseUp += (a, b) => { move_right = false; move_bottom = false; };

            this.Min_Size = 35;
        }

        private void BG_Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clearing move_Free first means the check below only tests the handle flags. If a
            // handle press has already set one, no free rectangle is started.
            move_Free = false;
            Start_Point = new Point(0, 0);
            if (Mouse.LeftButton == MouseButtonState.Pressed && move_left == false &&
                      move_top == false && move_right == false &&
                      move_bottom == false && move_Free == false)
            {
                // All four insets are taken from the click point, so the crop collapses to zero
                // size there. With Aktive_Size at (0,0,800,600) and a click at (100,50), the
                // insets become 100, 50, 700 and 550.
                Start_Point = new Point(e.GetPosition(BG_Grid).X, e.GetPosition(BG_Grid).Y);
                LEFT_Pos = e.GetPosition(BG_Grid).X - Aktive_Size.Left;
                TOP_Pos = e.GetPosition(BG_Grid).Y - Aktive_Size.Top;
                RIGHT_Pos = (Aktive_Size.Left + Aktive_Size.Width) - e.GetPosition(BG_Grid).X;
                BOTTOM_Pos = (Aktive_Size.Top + Aktive_Size.Height) - e.GetPosition(BG_Grid).Y;
                
                move_Free = true;
            }
        }

        /// <summary>
        /// Returns false when the width or height of Aktive_Size is under Min_Size: 30 by 200 gives
        /// false, and 35 by 35 gives true. The current crop insets are not looked at.
        /// </summary>
        public bool Can_Cut()
        {
            if (Aktive_Size.Width < Min_Size || Aktive_Size.Height < Min_Size)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Ends every drag, whichever handle or free drag started it.
        /// </summary>
        private void BG_Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            move_left = false; 
            move_top = false; 
            move_right = false; 
            move_bottom = false;
            move_Free = false;
            Start_Point = new Point(0, 0);
        }

        /// <summary>
        /// Corner and edge handles only set flags; the actual movement happens in
        /// BG_Grid_MouseMove.
        /// </summary>
        private void Top_Left_GR_MouseDown(object sender, MouseButtonEventArgs e)
        {
            move_left = true;
            move_top = true;
            move_Free = false;
        }
        private void Top_Right_GR_MouseDown(object sender, MouseButtonEventArgs e)
        {
            move_right = true;
            move_top = true;
            move_Free = false;
        }
        private void Bottom_Right_GR_MouseDown(object sender, MouseButtonEventArgs e)
        {
            move_right = true;
            move_bottom = true;
            move_Free = false;
        }
        private void Bottom_Left_GR_MouseDown(object sender, MouseButtonEventArgs e)
        {
            move_left = true;
            move_bottom = true;
            move_Free = false;
        }
        private void Bottom_GR_MouseDown(object sender, MouseButtonEventArgs e)
        {
            move_bottom = true;
            move_Free = false;
        }
        private void Top_GR_MouseDown(object sender, MouseButtonEventArgs e)
        {
            move_top = true;
            move_Free = false;
        }
        private void Right_GR_MouseDown(object sender, MouseButtonEventArgs e)
        {
            move_right = true;
            move_Free = false;
        }
        private void Left_GR_MouseDown(object sender, MouseButtonEventArgs e)
        {
            move_left = true;
            move_Free = false;
        }

        private void BG_Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // In free mode, the edges on the far side of Start_Point follow the mouse and the near
            // edges stay where the drag began. Dragging right and down grows the rectangle from
            // its right and bottom edges, and crossing back past the start switches to the left or
            // top edge.
            if (move_Free == true && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (e.GetPosition(BG_Grid).X > Start_Point.X)
                {
                    move_right = true;
                    move_left = false;
                }
                else
                {
                    move_right = false;
                    move_left = true;
                }
                if (e.GetPosition(BG_Grid).Y > Start_Point.Y)
                {
                    move_bottom = true;
                    move_top = false;
                }
                else
                {
                    move_bottom = false;
                    move_top = true;
                }
            }
            // Each moving edge's inset is recomputed from the mouse position. On an area at Left 0
            // and 800 wide, mouse X 250 gives LEFT_Pos 250, and mouse X 600 gives RIGHT_Pos 800 -
            // 600 = 200.
            if (move_left == true && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                LEFT_Pos = e.GetPosition(BG_Grid).X - Aktive_Size.Left;
            }
            if (move_top == true && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                TOP_Pos = e.GetPosition(BG_Grid).Y - Aktive_Size.Top;
            }
            if (move_right == true && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                RIGHT_Pos = (Aktive_Size.Left + Aktive_Size.Width) - e.GetPosition(BG_Grid).X;
            }
            if (move_bottom == true && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                BOTTOM_Pos = (Aktive_Size.Top + Aktive_Size.Height) - e.GetPosition(BG_Grid).Y;
            }
            // Clamping must run before the insets are applied. Otherwise a handle drag could
            // shrink the crop below Min_Size, or the strips could get negative widths, which WPF
            // rejects.
            CheckBorder();
            // The strips use negative margins to draw outside this control. The left and right
            // strips also reach up by TOP_Pos and down by BOTTOM_Pos so they cover the corners,
            // while the top and bottom strips span only the crop's width.
            this.Side_Left.Margin = new Thickness(-LEFT_Pos, -TOP_Pos, 0, -BOTTOM_Pos);
            this.Side_Left.Width = LEFT_Pos;

            this.Side_Right.Margin = new Thickness(0, -TOP_Pos, -RIGHT_Pos, -BOTTOM_Pos);
            this.Side_Right.Width = RIGHT_Pos;

            this.Side_Top.Margin = new Thickness(0, -TOP_Pos, 0, 0);
            this.Side_Top.Height = TOP_Pos;

            this.Side_Bottom.Margin = new Thickness(0, 0, 0, -BOTTOM_Pos);
            this.Side_Bottom.Height = BOTTOM_Pos;

            // The margin shrinks this control to the crop. UpdateLayout refreshes RenderSize at
            // once, and CheckBorder and Get_Cut_Image read it later.
            this.Margin = new Thickness(LEFT_Pos, TOP_Pos, RIGHT_Pos, BOTTOM_Pos);
            this.UpdateLayout();


        }

        public Image Get_Cut_Image(Image cut_img)
        {
            // Full opacity and a fresh layout before rendering, so the bitmap is drawn from the
            // image at full strength and at its current size.
            cut_img.Opacity = 1;
            cut_img.UpdateLayout();
            // The crop origin comes from the insets and its size from the last layout pass.
            New_Size = new Rect(LEFT_Pos, TOP_Pos, this.RenderSize.Width, this.RenderSize.Height);

            

            MemoryStream ms = new MemoryStream();

            // The bitmap size is the image's layout size times DPI_Up_Scale, so it holds device
            // pixels rather than layout units.
            RenderTargetBitmap render_bmp = new RenderTargetBitmap((int)(cut_img.ActualWidth * Win32_Helper.DPI_Up_Scale), (int)(cut_img.ActualHeight * Win32_Helper.DPI_Up_Scale), Win32_Helper.DPI, Win32_Helper.DPI, PixelFormats.Default);
            render_bmp.Render(cut_img);
            // The caller's image loses its source once it has been rendered.
            cut_img.Source = null;
            // Round-trips through PNG to get a System.Drawing.Bitmap that GDI+ can crop.
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(render_bmp));
            encoder.Save(ms);

            // The bitmap reads from ms, so the stream stays open until the crop is drawn.
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(ms);

            // The crop rectangle is scaled to the same device pixels and truncated to whole
            // pixels. With DPI_Up_Scale 1.5, LEFT_Pos 100 and a crop 201 wide, x is 150 and width
            // is 301.
            int x = (int)(New_Size.Left * Win32_Helper.DPI_Up_Scale);
            int y = (int)(New_Size.Top * Win32_Helper.DPI_Up_Scale);
            int width = (int)(New_Size.Width * Win32_Helper.DPI_Up_Scale);
            int height = (int)(New_Size.Height * Win32_Helper.DPI_Up_Scale);
            System.Drawing.Bitmap cutBMP = new System.Drawing.Bitmap(width, height);

            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(cutBMP))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                // Source and destination rectangles have the same size, so pixels are copied one
                // to one without scaling.
                g.DrawImage(bmp, new System.Drawing.Rectangle(0, 0, width, height),
                                 x, y, width, height, System.Drawing.GraphicsUnit.Pixel);
            }
            bmp.Dispose();
            ms.Dispose();
            ms.Close();
            
            ms = new MemoryStream();
            cutBMP.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Position = 0;
            BitmapImage cutImg = new BitmapImage();
            cutImg.BeginInit();
            // OnLoad decodes the whole stream during EndInit, which is why the stream can be
            // closed right after. Freeze makes the image read-only so it can be shared across
            // threads.
            cutImg.CacheOption = BitmapCacheOption.OnLoad;
            cutImg.StreamSource = ms;
            cutImg.EndInit();
            cutImg.Freeze();
            ms.Close();
            ms.Dispose();
            ms = null;
            cutBMP.Dispose();


            // Returns a new Image element rather than reusing the caller's.
            return new Image { Source = cutImg };
        }
        

        private void CheckBorder()
        {
            // When a handle drag leaves the width at or under Min_Size, the moving edge is pushed
            // back so exactly Min_Size remains. On an 800-wide area with RIGHT_Pos 300, a left
            // edge dragged to 480 is reset to 800 - (300 + 35) = 465.
            if (Aktive_Size.Width - (LEFT_Pos + RIGHT_Pos) <= Min_Size)
            {
                if (move_left == true && move_Free == false) LEFT_Pos = Aktive_Size.Width - (RIGHT_Pos + Min_Size);
                if (move_right == true && move_Free == false) RIGHT_Pos =  Aktive_Size.Width - (LEFT_Pos + Min_Size);
                // A free drag is not clamped; the cut button is hidden instead while the rectangle
                // is too small.
                if (move_Free == true)
                {
                    Show_Cut_Button(false);
                }
            }
                
            if (Aktive_Size.Height - (TOP_Pos + BOTTOM_Pos) <= Min_Size)
            {
                if (move_top == true && move_Free == false) TOP_Pos = Aktive_Size.Height - (BOTTOM_Pos + Min_Size);
                if (move_bottom == true && move_Free == false) BOTTOM_Pos = Aktive_Size.Height - (TOP_Pos + Min_Size);
                if (move_Free == true)
                {
                    Show_Cut_Button(false);
                }
            }
                

            // Negative insets come from the mouse leaving the area. Cutting them to zero keeps the
            // crop inside Aktive_Size and the strip sizes valid.
            if (LEFT_Pos < 0) LEFT_Pos = 0;
            if (RIGHT_Pos < 0) RIGHT_Pos = 0;
            if (TOP_Pos < 0) TOP_Pos = 0;
            if (BOTTOM_Pos < 0) BOTTOM_Pos = 0;
            // RenderSize still holds the size from the previous layout, because the new margin is
            // applied only after this method returns. The button therefore shows once the last
            // laid-out crop is over Min_Size in both directions.
            if (this.RenderSize.Width > Min_Size)
            {
                if (this.RenderSize.Height > Min_Size)
                {
                    Show_Cut_Button(true);
                }
            }

        }

        /// <summary>
        /// The cut button and its background rectangle are always toggled together. Hidden keeps
        /// their layout space.
        /// </summary>
        private void Show_Cut_Button(bool show)
        {
            if (show == true)
            {
                this.BTN_CUT.Visibility = Visibility.Visible;
                this.BG_Button.Visibility = Visibility.Visible;
            }
            else
            {
                this.BTN_CUT.Visibility = Visibility.Hidden;
                this.BG_Button.Visibility = Visibility.Hidden;
            }
        }
    }
}
