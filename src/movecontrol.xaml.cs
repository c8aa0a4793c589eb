/*
 * Implements a WPF user control that sits on a Canvas as one editable element: a screenshot image,
 * a text box with four arrow handles, or a rectangle that pixelates, blurs or fills over the
 * canvas beneath it. Its position is held as two corner points that Update_Position turns into
 * Aktive_Rectangle, the Canvas offset and the control's size, so every move, resize or crop writes
 * the points first and then calls Update_Position. The hosting canvas forwards its mouse events to
 * Mouse_Down, Mouse_Move and Mouse_Up. The grip and arrow handlers only set drag flags, Mouse_Move
 * acts on those flags, and Mouse_Up clears them. Set_Aktive switches the selected look, and the
 * Add_* methods decide which kind of element the control becomes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Sniptool
{
	/// <summary>
	/// Interaktionslogik für MoveControl.xaml
	/// </summary>
	public partial class MoveControl : UserControl
	{
		public int Control_ID { get; set; }

		//Position des Rectangles in der BG _grid 
		public Point point_1 { get; set; } //Obere linke Ecke
		public Point point_2 { get; set; } //Untere rechte Ecke

		/// <summary>
		/// Rebuilt only in Update_Position and the three Add_* initialisers, so after changing
		/// point_1 or point_2 directly, Update_Position must run before this value is current.
		/// </summary>
		public Rect Aktive_Rectangle { get; private set; } //Das in point_1 und point_2 enthaltene Rechteck

		/// <summary>
		/// Cursor position inside the control at the moment a move starts, set by
		/// Control_MouseDown. Mouse_Move subtracts it so the grabbed spot stays under the cursor:
		/// grabbed at (30,20), cursor at canvas (130,220) gives point_1 = (100,200).
		/// </summary>
		private Point cursor_Abstand;

		/// <summary>
		/// Corner-resize flags. Allow_Greifer_Move lets a grip set its flag only while all four are
		/// false, so at most one is true, and Mouse_Up clears them.
		/// </summary>
		private bool left_top;
		private bool left_bottom;
		private bool right_top;
		private bool right_bottom;
		/// <summary>
		/// Set by a press on the control body outside every grip; Mouse_Move moves the whole
		/// control only while it is true.
		/// </summary>
		private bool move;
		public int Z_Index { get; set; }

		/// <summary>
		/// Selection state, written only by Set_Aktive and by Add_Image, which sets it briefly so
		/// the following Set_Aktive(false) does not return early.
		/// </summary>
		public bool isAktive { get; private set; }
		public bool is_Visible { get; set; } //Wird das Control in der BG_Grid gezeichnet oder nicht
		public bool Image_Control { get; set; }
		public System.Windows.Controls.Image AktiveImage { get; set; }
		public BitmapImage Original_Image { get; set; }
		/// <summary>
		/// Result of all crops so far; Original_Image stays the uncropped source that Zurücksetzen
		/// restores.
		/// </summary>
		public BitmapImage Edit_Image { get; set; }
		public bool Filter { get; set; }
		public bool Cropped { get; set; }
		/// <summary>
		/// Opacity applied to AktiveImage by Set_Transparent; starts at 1.0, fully opaque.
		/// </summary>
		public double Transparent { get; set; }
		public bool Shadow { get; set; }
		public bool Glow { get; set; }
		/// <summary>
		/// Built by Set_Shadow or Set_Glow and only attached to the image when Add_Effect runs.
		/// </summary>
		private Effect AktiveEffect;

		/// <summary>
		/// The value "++" marks an empty comment throughout this class: the comment strip is hidden
		/// for it and shown for any other text.
		/// </summary>
		public string Comment_Text { get; set; }

		public bool Text_Control { get; set; }
		public string Aktive_Text { get; set; }
		public FontFamily Aktive_Font { get; set; }
		public int Font_Size { get; set; }
		public TextAlignment Aktive_aligment { get; set; }
		public Brush Text_BackGroundColor { get; set; }
		public Brush Text_ForeGroundColor { get; set; }
		/// <summary>
		/// Arrow handle positions in this control's own coordinates, taken from
		/// e.GetPosition(this). Get_Points converts them to canvas coordinates.
		/// </summary>
		public Point Left_Arrow_Point { get; set; }
		public Point Top_Arrow_Point { get; set; }
		public Point Right_Arrow_Point { get; set; }
		public Point Bottom_Arrow_Point { get; set; }
		private bool Move_Left_Arrow;
		private bool Move_Top_Arrow;
		private bool Move_Right_Arrow;
		private bool Move_Bottom_Arrow;

		/// <summary>
		/// Divided by 10 in Update_Pixel_Image: 50 gives 5-pixel blocks when pixelating, and a
		/// decode size divided by 5 when blurring.
		/// </summary>
		public int Pixel_Blur_Scale { get; set; }
		public bool Pixel_Control { get; set; }
		public bool Blur_Control { get; set; }
		public bool Overlay_Control { get; set; }

		public Cut_Control Cut_Control;
	
		/// <summary>
		/// Size when the element was created. Zurücksetzen restores it around the current centre.
		/// </summary>
		public Size Orig_Rectangle { get; private set; }
		/// <summary>
		/// Size after the latest crop, taken from Cut_Control.New_Size.
		/// </summary>
		public Size Cut_Rectangle { get; set; }

		/// <summary>
		/// Snapshot of Aktive_Rectangle taken at the end of every Mouse_Up.
		/// </summary>
		public Rect Old_Rectangle;

		/// <summary>
		/// The grip and border stroke width comes from Win32_Helper.DPI_Down_Scale. The comment
		/// starts as the "++" empty marker, and the control starts visible and hit-testable.
		/// </summary>
		public MoveControl()
		{
			InitializeComponent();

			MouseMove += MoveControl_MouseMove;
			MouseLeave += MoveControl_MouseLeave;
			AktiveImage = new System.Windows.Controls.Image();
			Original_Image = new BitmapImage();
			Edit_Image = new BitmapImage();

			Transparent = 1.0;

			RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
			RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);

			Control_ID = this.GetHashCode();

			Gr_Border.StrokeThickness = Win32_Helper.DPI_Down_Scale;
			Gr_Border_White.StrokeThickness = Win32_Helper.DPI_Down_Scale;

			Comment_Text = "++";

			Show_Control(true);
		}

		/// <summary>
		/// Unhooks handlers, drops the images and nulls the named parts. Most methods here
		/// dereference those parts, so the instance must not be used after this call.
		/// </summary>
		public void Clear()
		{
			if (AktiveImage != null && AktiveImage.Source != null)
			{
				AktiveImage.Source = null;
			}
			AktiveImage = null;
			Original_Image = null;			
			Edit_Image = null;
			Text_BackGroundColor = null;
			Text_ForeGroundColor = null;
			Cut_Control = null;

			MouseMove -= MoveControl_MouseMove;
			MouseLeave -= MoveControl_MouseLeave;

			Gr_Border = null;
			Gr_Border_White = null;

			Gr_LinksOben = null;
			Gr_RechtsOben = null;
			Gr_LinksUnten = null;
			Gr_RechtsUnten = null;

			Arrow_Left_Control = null;
			Arrow_Right_Control = null;
			Arrow_Top_Control = null;
			Arrow_Bottom_Control = null;

			Gr_Text = null;

			Gr_Comment = null;
			txt_Comment = null;

			Control = null;
			
			this.Content = null;
			this.Width = 0;
			this.Height = 0;

			this.UpdateLayout();
		}

		public void Set_Text(string _aktive_text)
		{
			Gr_Text.Text = _aktive_text;
			Aktive_Text = _aktive_text;
		}

		/// <summary>
		/// Any text other than "++" shows the comment strip. "++" hides it only while the control
		/// is not selected, because a selected image keeps the strip visible for editing.
		/// </summary>
		public void Set_Comment(string _comment_text)
		{
			txt_Comment.Text = _comment_text;
			Comment_Text = _comment_text;

			if (txt_Comment.Text.Trim() != "++")
			{
				Gr_Comment.Visibility = Visibility.Visible;
			}
			else
			{
				if (!isAktive)
				{
					Gr_Comment.Visibility = Visibility.Hidden;
				}				
			}
		}

		public void Set_Font(FontFamily _aktive_font)
		{
			Gr_Text.FontFamily = _aktive_font;
			Aktive_Font = _aktive_font;
		}

		public void Set_Font_Size(int _font_size)
		{
			Gr_Text.FontSize = _font_size;
			Font_Size = _font_size;
		}

		public void Set_Text_Alignment(TextAlignment _aktive_alignment)
		{
			Gr_Text.TextAlignment = _aktive_alignment;
			Aktive_aligment = _aktive_alignment;
		}

		/// <summary>
		/// The same brush also fills the four arrow ellipses, and Text_BG.Update is redrawn with it
		/// so the background shape matches.
		/// </summary>
		public void Set_Text_BackgroundColor(Brush _text_backgroundColor)
		{
			Text_BackGroundColor = _text_backgroundColor;
			Gr_Text.Background = _text_backgroundColor;

			Arrow_Left_Control_Ellipse.Fill = _text_backgroundColor;
			Arrow_Top_Control_Ellipse.Fill = _text_backgroundColor;
			Arrow_Right_Control_Ellipse.Fill = _text_backgroundColor;
			Arrow_Bottom_Control_Ellipse.Fill = _text_backgroundColor;

			Text_BG.Update(Aktive_Rectangle, Left_Arrow_Point, Right_Arrow_Point, Top_Arrow_Point, Bottom_Arrow_Point, Text_BackGroundColor);
		}

		public void Set_text_ForegroundColor(Brush _text_foregroundColor)
		{
			Gr_Text.Foreground = _text_foregroundColor;
			Text_ForeGroundColor = _text_foregroundColor;
		}

		/// <summary>
		/// Hit testing is switched off together with visibility so a hidden control does not
		/// swallow clicks meant for the canvas.
		/// </summary>
		public void Show_Control(bool show_control)
		{
			is_Visible = show_control;

			if (show_control)
			{
				Visibility = Visibility.Visible;
				IsHitTestVisible = true;
			}
			else
			{
				Visibility = Visibility.Hidden;
				IsHitTestVisible = false;
			}
		}

		/// <summary>
		/// Call after Set_Shadow or Set_Glow. If either flag is still true, the effect they built
		/// is attached; otherwise the stored effect is cleared and removed from the image.
		/// </summary>
		public void Add_Effect()
		{
			if (Shadow == true || Glow == true)
			{
				AktiveImage.Effect = AktiveEffect;
			}
			else
			{
				AktiveEffect = null;
				AktiveImage.Effect = AktiveEffect;
			}			
		}

		/// <summary>
		/// Acts only when Shadow is already true. It builds a frozen drop shadow and clears Glow,
		/// so shadow and glow never apply together.
		/// </summary>
		public void Set_Shadow()
		{
			if (Shadow)
			{
				DropShadowEffect Shadow_Effect = new DropShadowEffect();
				Shadow_Effect.RenderingBias = RenderingBias.Performance;
				Shadow_Effect.Freeze();

				Shadow = true;
				AktiveEffect = Shadow_Effect;
				Glow = false;
			}
		}

		internal void Set_Transparent()
		{
			AktiveImage.Opacity = Transparent;
		}

		public void Set_Glow()
		{
			if (Glow)
			{
				DropShadowEffect Glow_Effect = new DropShadowEffect();
				// A depth of 0 puts the shadow directly under the image, so with a blur radius of
				// 10 it shows as an even halo.
				Glow_Effect.ShadowDepth = 0;
				Glow_Effect.BlurRadius = 10;
				Glow_Effect.RenderingBias = RenderingBias.Performance;
				Glow_Effect.Freeze();

				Glow = true;
				AktiveEffect = Glow_Effect;
				Shadow = false;
			}
		}

		/// <summary>
		/// Truncates the current rectangle to whole pixels and re-renders the effect region at the
		/// new scale.
		/// </summary>
		public void Set_Pixel_Blur_Scale_Value(int wert)
		{
			Pixel_Blur_Scale = wert;

			int px, py, width, height;

			px = (int)(Aktive_Rectangle.X);
			py = (int)(Aktive_Rectangle.Y);
			width = (int)(Aktive_Rectangle.Width);
			height = (int)Aktive_Rectangle.Height;

			Update_Pixel_Image(px, py, width, height);
		}

		/// <summary>
		/// Effect regions show their border only on hover while unselected; this hides it again
		/// when the cursor leaves.
		/// </summary>
		private void MoveControl_MouseLeave(object sender, MouseEventArgs e)
		{
			if (!isAktive)
			{
				if (Pixel_Control || Blur_Control || Overlay_Control)
				{
					Gr_Border.Visibility = Visibility.Hidden;
					Gr_Border_White.Visibility = Visibility.Hidden;
				}
			}
		}

		private void MoveControl_MouseMove(object sender, MouseEventArgs e)
		{
			if (!isAktive)
			{
				if (Pixel_Control || Blur_Control || Overlay_Control)
				{
					Gr_Border.Visibility = Visibility.Visible;
					Gr_Border_White.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// A left press whose point does not hit this control deselects it.
		/// </summary>
		public void Mouse_Down(Canvas BG_Grid, MouseButtonEventArgs e)
		{			
			if (Mouse.LeftButton == MouseButtonState.Pressed && IsHitTestVisible && VisualTreeHelper.HitTest(this, e.GetPosition(this)) == null)
			{				
				Set_Aktive(false);				
			}
		}
		
		/// <summary>
		/// Ends every drag. All corner, move and arrow flags are reset, so the next press starts a
		/// fresh gesture.
		/// </summary>
		public void Mouse_Up(Canvas BG_Grid, MouseButtonEventArgs e)
		{			
			move = false;
			left_top = false;
			left_bottom = false;
			right_top = false;
			right_bottom = false;

			Move_Left_Arrow = false;
			Move_Top_Arrow = false;
			Move_Right_Arrow = false;
			Move_Bottom_Arrow = false;

			AktiveImage.Stretch = Stretch.Fill;
			Cursor = Cursors.Arrow;
			
			// Corner drags switch the image to Stretch.Uniform, so it can be smaller than the
			// dragged rectangle. The rectangle is snapped to the image's rendered bounds, measured
			// from the last layout pass, so a resize keeps the aspect ratio. Effect regions skip
			// this because their image is cleared while dragging.
			if (AktiveImage != null && AktiveImage.Source != null && this != null && !Pixel_Control && !Blur_Control && !Overlay_Control)
			{
				Rect BitmapRect = AktiveImage.TransformToAncestor(BG_Grid).TransformBounds(new Rect(AktiveImage.RenderSize));

				point_1 = new Point(BitmapRect.X, BitmapRect.Y);
				point_2 = new Point(BitmapRect.X + BitmapRect.Width, BitmapRect.Y + BitmapRect.Height);

				Update_Position();
			}

			// When a text element has been deselected, the text box loses focusability and the
			// canvas takes focus, so further keystrokes no longer edit it.
			if (Text_Control && !isAktive)
			{
				Gr_Text.Focusable = false;
				BG_Grid.Focus();
			}
			
			Old_Rectangle = Aktive_Rectangle;

			this.InvalidateVisual();
			this.UpdateLayout();
		}
		
		/// <summary>
		/// Returns six canvas-space points: the top-left corner, the bottom-right corner and the
		/// left, top, right and bottom arrow points. For an image with a real comment, the
		/// bottom-right Y is extended by the comment height plus the negated bottom margin of
		/// txt_Comment.
		/// </summary>
		public List<Point> Get_Points()
		{
			Update_Position();

			Point start_point = point_1;
			Point end_point = point_2;

			if (txt_Comment.Text != "++" && Image_Control)
			{
				end_point = new Point(point_2.X, point_2.Y + txt_Comment.RenderSize.Height + (txt_Comment.Margin.Bottom * -1));
			}

			List<Point> pointS = new List<Point>
			{
				start_point,
				end_point,

				TranslatePoint(Left_Arrow_Point, Parent as Canvas),
				TranslatePoint(Top_Arrow_Point, Parent as Canvas),
				TranslatePoint(Right_Arrow_Point, Parent as Canvas),
				TranslatePoint(Bottom_Arrow_Point, Parent as Canvas)
			};

			return pointS;
		}

		/// <summary>
		/// Does nothing while a crop is in progress or the control is not selected. Corner drags
		/// apply only to non-text elements, because text elements size themselves from their text
		/// box.
		/// </summary>
		public void Mouse_Move(Canvas BG_Grid, MouseEventArgs e)
		{
			if (Cropped)
			{
				return;
			}

			if (!isAktive)
			{
				return;
			}

			if (!Text_Control)
			{
				// Each corner rewrites only the coordinates it owns. Top-right takes Y into
				// point_1 and X into point_2, so the opposite corner stays fixed.
				if (left_top == true)
				{
					point_1 = e.GetPosition(BG_Grid);
					Cursor = Cursors.SizeNWSE;
					Update_Position();
					move = false;
					AktiveImage.Stretch = Stretch.Uniform;
				}

				if (right_top == true)
				{
					point_1 = new Point(point_1.X, e.GetPosition(BG_Grid).Y);
					point_2 = new Point(e.GetPosition(BG_Grid).X, point_2.Y);
					Cursor = Cursors.SizeNESW;
					Update_Position();
					move = false;
					AktiveImage.Stretch = Stretch.Uniform;
				}

				if (left_bottom == true)
				{
					point_1 = new Point(e.GetPosition(BG_Grid).X, point_1.Y);
					point_2 = new Point(point_2.X, e.GetPosition(BG_Grid).Y);
					Cursor = Cursors.SizeNESW;
					Update_Position();
					move = false;
					AktiveImage.Stretch = Stretch.Uniform;
				}

				if (right_bottom == true)
				{
					point_2 = e.GetPosition(BG_Grid);
					Cursor = Cursors.SizeNWSE;
					Update_Position();
					move = false;
					AktiveImage.Stretch = Stretch.Uniform;
				}
			}

			#region Move Control
						
			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				// A body move runs only when no corner or arrow drag is active. The size is taken
				// from the current rectangle: offset (30,20) with the cursor at (130,220) and a
				// 200×100 rectangle gives points (100,200) and (300,300).
				if (move == true && !left_top && !right_top && !left_bottom && !right_bottom && !Move_Left_Arrow && !Move_Top_Arrow && !Move_Right_Arrow && !Move_Bottom_Arrow)
				{
					double x, y;

					x = e.GetPosition(BG_Grid).X - cursor_Abstand.X;
					y = e.GetPosition(BG_Grid).Y - cursor_Abstand.Y;
										
					point_1 = new Point(x, y);
					
					double y2, x2;

					x2 = point_1.X + Aktive_Rectangle.Width;
					y2 = point_1.Y + Aktive_Rectangle.Height;
					
					point_2 = new Point(x2, y2);

					Update_Position();

					Cursor = Cursors.SizeAll;
				}
			}

			#endregion

			#region Move Arrows

			// Arrow points follow the cursor in control coordinates, and the text background shape
			// is redrawn after each change.
			if (Text_Control)
			{
				if (Move_Left_Arrow)
				{
					Left_Arrow_Point = e.GetPosition(this);
					this.InvalidateVisual();
					Text_BG.Update(Aktive_Rectangle, Left_Arrow_Point, Right_Arrow_Point, Top_Arrow_Point, Bottom_Arrow_Point, Text_BackGroundColor);
				}

				if (Move_Top_Arrow)
				{
					Top_Arrow_Point = e.GetPosition(this);
					this.InvalidateVisual();
					Text_BG.Update(Aktive_Rectangle, Left_Arrow_Point, Right_Arrow_Point, Top_Arrow_Point, Bottom_Arrow_Point, Text_BackGroundColor);
				}

				if (Move_Right_Arrow)
				{
					Right_Arrow_Point = e.GetPosition(this);
					this.InvalidateVisual();
					Text_BG.Update(Aktive_Rectangle, Left_Arrow_Point, Right_Arrow_Point, Top_Arrow_Point, Bottom_Arrow_Point, Text_BackGroundColor);
				}

				if (Move_Bottom_Arrow)
				{
					Bottom_Arrow_Point = e.GetPosition(this);
					this.InvalidateVisual();
					Text_BG.Update(Aktive_Rectangle, Left_Arrow_Point, Right_Arrow_Point, Top_Arrow_Point, Bottom_Arrow_Point, Text_BackGroundColor);
				}
			}
			
			#endregion

			// The sampled image belongs to the old rectangle, so it is dropped while the region is
			// dragged and stays empty until Update_Pixel_Image runs again.
			if (Pixel_Control && Mouse.LeftButton == MouseButtonState.Pressed)
			{
				AktiveImage.Source = null;			
			}

			if (Blur_Control && Mouse.LeftButton == MouseButtonState.Pressed)
			{
				AktiveImage.Source = null;
			}

			if (Overlay_Control && Mouse.LeftButton == MouseButtonState.Pressed)
			{
				AktiveImage.Source = null;
			}
		}

		#region Greifer Events

		private void Gr_LinksOben_MouseMove(object sender, MouseEventArgs e)
		{
			// The grip is ignored while the cursor shows SizeAll, so a grip swept over during a
			// body move does not start a resize.
			if (Mouse.LeftButton == MouseButtonState.Pressed && Cursor != Cursors.SizeAll)
			{
				if (Allow_Greifer_Move())
				{					
					left_top = true;					
				}
			}
		}

		private void Gr_RechtsOben_MouseMove(object sender, MouseEventArgs e)
		{
			if (Mouse.LeftButton == MouseButtonState.Pressed && Cursor != Cursors.SizeAll)
			{
				if (Allow_Greifer_Move())
				{
					right_top = true;					
				}
			}
		}

		private void Gr_LinksUnten_MouseMove(object sender, MouseEventArgs e)
		{
			if (Mouse.LeftButton == MouseButtonState.Pressed && Cursor != Cursors.SizeAll)
			{
				if (Allow_Greifer_Move())
				{
					left_bottom = true;					
				}
			}
		}

		private void Gr_RechtsUnten_MouseMove(object sender, MouseEventArgs e)
		{
			if (Mouse.LeftButton == MouseButtonState.Pressed && Cursor != Cursors.SizeAll)
			{
				if (Allow_Greifer_Move())
				{
					right_bottom = true;					
				}
			}
		}

		/// <summary>
		/// True only when no corner flag is set, so once one corner is being dragged no other grip
		/// can take over.
		/// </summary>
		private bool Allow_Greifer_Move()
		{
			if (!left_top && !right_top && !left_bottom && !right_bottom)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion
		
		/// <summary>
		/// Rounds both points to two decimals, then builds a Rect from them, which normalises
		/// swapped corners: point_1 (100,100) and point_2 (80,150) give X 80, width 20. The layout
		/// pass is then forced so RenderSize and transforms are current as soon as this returns.
		/// </summary>
		public void Update_Position()
		{
			point_1 = new Point(Math.Round(point_1.X, 2), Math.Round(point_1.Y, 2));
			point_2 = new Point(Math.Round(point_2.X, 2), Math.Round(point_2.Y, 2));

			Aktive_Rectangle = new Rect(point_1, point_2);

			Canvas.SetLeft(this, Aktive_Rectangle.Left);
			Canvas.SetTop(this, Aktive_Rectangle.Top);

			Width = Aktive_Rectangle.Width;
			Height = Aktive_Rectangle.Height;

			Text_BG.Update(Aktive_Rectangle, Left_Arrow_Point, Right_Arrow_Point, Top_Arrow_Point, Bottom_Arrow_Point, Text_BackGroundColor);

			this.Measure(Aktive_Rectangle.Size);
			this.Arrange(new Rect(Aktive_Rectangle.Left, Aktive_Rectangle.Top, Aktive_Rectangle.Width, Aktive_Rectangle.Height));

			this.UpdateLayout();
		}

		/// <summary>
		/// Keeps the top-left corner fixed and moves only point_2.
		/// </summary>
		public void Set_Size(double w, double h)
		{
			point_2 = new Point(point_1.X + w, point_1.Y + h);

			Update_Position();						
		}

		/// <summary>
		/// A null image is ignored. The initial rectangle uses the image's Source width and height,
		/// so it matches the image's natural size on the canvas.
		/// </summary>
		public void Add_Image(BitmapImage screenshot_img, double left, double top)
		{
			if (screenshot_img == null)
			{
				return;
			}

			AktiveImage = new System.Windows.Controls.Image
			{
				Source = screenshot_img
			};

			Image_Control = true;

			Original_Image = screenshot_img;
			Edit_Image = screenshot_img; //Nach zuschneiden brauch ich original sonst qualität kein

			Control.Children.Add(AktiveImage);
						
			point_1 = new Point(left, top);
			point_2 = new Point(point_1.X + AktiveImage.Source.Width, point_1.Y + AktiveImage.Source.Height);

			Aktive_Rectangle = new Rect(point_1, point_2);

			Orig_Rectangle = new Size(Aktive_Rectangle.Width, Aktive_Rectangle.Height);
			Cut_Rectangle = Orig_Rectangle;

			Update_Position();
			
			Text_Control = false;

			// Set_Aktive(false) returns early when isAktive is already false, so it is set true
			// here to force the hide branch to run and hide the grips.
			isAktive = true;
			Set_Aktive(false);

			AktiveImage.SnapsToDevicePixels = true;
			AktiveImage.UseLayoutRounding = true; 
			AktiveImage.Stretch = Stretch.Fill;
			AktiveImage.InvalidateVisual();
			AktiveImage.UpdateLayout();
		}

		/// <summary>
		/// Also called when no crop is in progress, for example from every Set_Aktive(false). It
		/// always leaves Cropped false.
		/// </summary>
		public void Deaktivate_Cut_Image()
		{
			Control.Children.Remove(Cut_Control);
			Cut_Control = null;
			Cropped = false;
		}

		/// <summary>
		/// Cropped must already be true. Otherwise, or when Cut_Control.Can_Cut refuses, any crop
		/// state is torn down. While cropping, the grips and borders are hidden so only the crop
		/// overlay is shown.
		/// </summary>
		public void Aktivate_Cut_Image()
		{
			if (!Cropped)
			{
				Deaktivate_Cut_Image();
				return;
			}
						
			Cut_Control = new Cut_Control(Parent as Canvas, this);
			
			if (!Cut_Control.Can_Cut())
			{
				Deaktivate_Cut_Image();
				return;
			}
			
			Gr_LinksOben.Visibility = Visibility.Hidden;
			Gr_RechtsOben.Visibility = Visibility.Hidden;
			Gr_LinksUnten.Visibility = Visibility.Hidden;
			Gr_RechtsUnten.Visibility = Visibility.Hidden;
			Gr_Border.Visibility = Visibility.Hidden;
			Gr_Border_White.Visibility = Visibility.Hidden;
			Control.Children.Add(Cut_Control);
		}
			
		/// <summary>
		/// Get_Cut_Image takes an Image control, so the displayed source is cropped first. Then
		/// Edit_Image is put into AktiveImage temporarily, cropped the same way, and the displayed
		/// crop is restored. The control is then moved to the crop's canvas bounds.
		/// </summary>
		public void Cut_AktiveImage()
		{
			AktiveImage.Source = Cut_Control.Get_Cut_Image(AktiveImage).Source;			

			ImageSource ist_Image = AktiveImage.Source;
			AktiveImage.Source = Edit_Image;
			BitmapImage new_Edit_Image = Cut_Control.Get_Cut_Image(AktiveImage).Source as BitmapImage;			
			AktiveImage.Source = ist_Image;

			Edit_Image = new_Edit_Image;

			ist_Image = null;
			new_Edit_Image = null;

			Rect BitmapRect = AktiveImage.TransformToAncestor(Parent as Canvas).TransformBounds(Cut_Control.New_Size);

			point_1 = new Point(BitmapRect.X, BitmapRect.Y);
			point_2 = new Point(BitmapRect.X + BitmapRect.Width, BitmapRect.Y + BitmapRect.Height);

			Cut_Rectangle = new Size(Cut_Control.New_Size.Width, Cut_Control.New_Size.Height);
			
			Set_Transparent();

			Update_Position();
						
			Deaktivate_Cut_Image();
			// Set_Aktive(true) returns early if the control is already selected.
			Set_Aktive(true);
		}

		/// <summary>
		/// A text element starts as a 200×40 rectangle with a 100-wide red bold text box.
		/// Gr_Text_SizeChanged then fits the control to the text.
		/// </summary>
		public void Add_Text(Point pos)
		{
			Text_Control = true;

			point_1 = new Point(pos.X, pos.Y);
			point_2 = new Point(pos.X + 200, pos.Y + 40);

			Aktive_Rectangle = new Rect(point_1, point_2);
			Set_Aktive(true);
			
			// The box grabs keyboard focus once it is loaded, so typing can begin right after
			// creation.
			Gr_Text.Loaded += (a, b) =>
			{
				Keyboard.Focus(this);
				Gr_Text.Focus();
			};
			Gr_Text.Width = 100;
			Gr_Text.VerticalContentAlignment = VerticalAlignment.Center;
			Gr_Text.Foreground = Brushes.Red;
			Gr_Text.FontWeight = FontWeights.Bold;
		
			Orig_Rectangle = new Size(Aktive_Rectangle.Width, Aktive_Rectangle.Height);
			
			Update_Position();

			// A double click makes the text editable again, with the caret at the end, after
			// Set_Aktive(false) has made it read-only.
			MouseDoubleClick += (a, b) =>
			{
				Gr_Text.IsHitTestVisible = true;
				Gr_Text.Focusable = true;
				Gr_Text.IsReadOnly = false;
				Gr_Text.Select(Gr_Text.Text.Length, 0);
				Gr_Text.Focus();
			};

			Text_BG.Update(Aktive_Rectangle, Left_Arrow_Point, Right_Arrow_Point, Top_Arrow_Point, Bottom_Arrow_Point, Text_BackGroundColor);
		}

		public void Add_Effect_Image(bool pixel, bool blur, bool overlay, Rect pos)
		{

			Pixel_Control = true;

			point_1 = new Point(pos.X, pos.Y);
			point_2 = new Point(pos.X + pos.Width, pos.Y + pos.Height);

			Aktive_Rectangle = new Rect(point_1, point_2);

			AktiveImage = new System.Windows.Controls.Image();
			AktiveImage.SnapsToDevicePixels = true;
			AktiveImage.Stretch = Stretch.Fill;
			Control.Children.Add(AktiveImage);
			
			Update_Position();
			
			Text_Control = false;
			Gr_Text.Visibility = Visibility.Hidden;

			// The three flags choose what Update_Pixel_Image does: pixelate, blur by
			// low-resolution decode, or fill with one colour.
			Pixel_Control = pixel;
			Blur_Control = blur;
			Overlay_Control = overlay;

			Set_Aktive(true);
		}

		/// <summary>
		/// Regions 5 pixels or smaller in either direction are left unchanged. Otherwise the canvas
		/// under the rectangle is drawn into a bitmap through a VisualBrush. The viewbox is shifted
		/// by the editor's scroll offsets, so it samples what is visible under the control.
		/// </summary>
		public void Update_Pixel_Image(int px, int py, int width, int height)
		{				
			if (width <= 5 || height <= 5)
			{
				return;
			}

			Canvas bg = Parent as Canvas;

			System.Drawing.Rectangle ScreenArea = new System.Drawing.Rectangle(0, 0, width, height);
			int pixel_size = Pixel_Blur_Scale / 10;

			DrawingVisual dv = new DrawingVisual();
			using (var dc = dv.RenderOpen())
			{				
				VisualBrush vb = new VisualBrush(bg);
				
				vb.ViewboxUnits = BrushMappingMode.Absolute;
				vb.Viewbox = new Rect((Aktive_Rectangle.X - Windows_Helper.editor_win.Scroll_Bar.ContentHorizontalOffset), (Aktive_Rectangle.Y - Windows_Helper.editor_win.Scroll_Bar.VerticalOffset), Aktive_Rectangle.Width, Aktive_Rectangle.Height);
				dc.DrawRectangle(vb, null, new Rect(new Point(0, 0), new Size(Aktive_Rectangle.Width, Aktive_Rectangle.Height)));
			}

			RenderTargetBitmap renderBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
			renderBitmap.Render(dv);
			renderBitmap.Freeze();

			MemoryStream ms = new MemoryStream();
			PngBitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
			encoder.Save(ms);
			// The rendered frame goes through a PNG stream into a System.Drawing bitmap because
			// GetPixel and SetPixel are only available on that type. The bitmap reads from ms, so
			// the stream stays open until the bitmap is disposed.
			System.Drawing.Bitmap Sector = new System.Drawing.Bitmap(ms);
	
			#region Pixelate

			if (Pixel_Control)
			{
				// For each pixel_size block, one pixel is sampled near the block's far corner and
				// copied over the block. The offset is pulled inward at the edge: with width 23
				// and block size 5, the block at x=20 samples x=22.
				for (int x = ScreenArea.X; x < ScreenArea.X + ScreenArea.Width; x += pixel_size)
				{
					if (x >= width)
					{
						break;
					}

					for (int y = ScreenArea.Top; y < ScreenArea.Top + ScreenArea.Height; y += pixel_size)
					{
						if (y >= height)
						{
							break;
						}

						int count_x = pixel_size;
						int count_y = pixel_size;

						while (x + count_x >= width)
						{
							count_x--;
						}

						while (y + count_y >= height)
						{
							count_y--;
						}

						System.Drawing.Color pixel = Sector.GetPixel(x + count_x, y + count_y);

						for (int nx = x; nx < (x + pixel_size); nx++)
						{
							if (nx >= width)
							{
								break;
							}

							for (int ny = y; ny < (y + pixel_size); ny++)
							{
								if (ny >= height)
								{
									break;
								}

								Sector.SetPixel(nx, ny, pixel);
							}
						}
					}
				}
			}
			#endregion

			#region Overlay

			if (Overlay_Control == true)
			{
				// The fill colour is the top-left pixel of the sampled area.
				System.Drawing.Color Fill_color = Sector.GetPixel(0, 0);
				
				using (System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(Sector))
				{
					System.Drawing.Brush brush = new System.Drawing.SolidBrush(Fill_color);
					graph.FillRectangle(brush, new System.Drawing.RectangleF(0, 0, Sector.Width, Sector.Height));

					brush.Dispose();
					brush = null;
					graph.Dispose();
				}
			}
			#endregion

			MemoryStream stream = new MemoryStream();
			Sector.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
			stream.Position = 0;

			BitmapImage bitmap = new BitmapImage();
			bitmap.BeginInit();

			#region Blur

			// The PNG is decoded at reduced resolution and Stretch.Fill scales it back up, which
			// gives the blur: width 200 at scale 50 decodes to 40 pixels.
			if (Blur_Control == true)
			{
				int decodesize = Pixel_Blur_Scale / 10;

				bitmap.DecodePixelWidth = width / decodesize;
				bitmap.DecodePixelHeight = height / decodesize;
			}
			#endregion

			// OnLoad reads the whole stream during EndInit, so the stream can be disposed right
			// after.
			bitmap.CacheOption = BitmapCacheOption.OnLoad;
			bitmap.StreamSource = stream;
			bitmap.EndInit(); //Sollte die bitmap reinwerfen
			bitmap.Freeze();

			stream.Dispose();
			stream.Close();
			stream = null;

			AktiveImage.Source = bitmap;

			Sector.Dispose();
			Sector = null;
			ms.Dispose();
			ms.Close();
			ms = null;
			bitmap = null;
		}

		private void Control_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// A press starts a body move only if it lands on none of the four grips, so grip
			// presses stay resizes.
			if (VisualTreeHelper.HitTest(Gr_LinksOben, e.GetPosition(this)) == null && VisualTreeHelper.HitTest(Gr_RechtsOben, e.GetPosition(this)) == null && VisualTreeHelper.HitTest(Gr_LinksUnten, e.GetPosition(this)) == null && VisualTreeHelper.HitTest(Gr_RechtsUnten, e.GetPosition(this)) == null)
			{
				move = true;
				cursor_Abstand = e.GetPosition(this);
			}
		}

		/// <summary>
		/// Both branches return early when the state already matches. Selecting shows grips and
		/// borders. Text elements then show their arrows and hide the comment, and images show an
		/// editable comment strip.
		/// </summary>
		public void Set_Aktive(bool aktive)
		{
			if (aktive == true)
			{
				if (isAktive == true) return;

				Gr_LinksOben.Visibility = Visibility.Visible;
				Gr_RechtsOben.Visibility = Visibility.Visible;
				Gr_LinksUnten.Visibility = Visibility.Visible;
				Gr_RechtsUnten.Visibility = Visibility.Visible;
				Gr_Border.Visibility = Visibility.Visible;
				Gr_Border_White.Visibility = Visibility.Visible;

				if (Text_Control)
				{
					Gr_Text.Visibility = Visibility.Visible;

					Arrow_Left_Control.Visibility = Visibility.Visible;
					Arrow_Top_Control.Visibility = Visibility.Visible;
					Arrow_Right_Control.Visibility = Visibility.Visible;
					Arrow_Bottom_Control.Visibility = Visibility.Visible;

					Gr_Comment.Visibility = Visibility.Hidden;
					Gr_Comment.Focusable = false;
				}
				else
				{
					Arrow_Left_Control.Visibility = Visibility.Hidden;
					Arrow_Top_Control.Visibility = Visibility.Hidden;
					Arrow_Right_Control.Visibility = Visibility.Hidden;
					Arrow_Bottom_Control.Visibility = Visibility.Hidden;

					if (Image_Control)
					{
						Gr_Comment.Visibility = Visibility.Visible;
						txt_Comment.IsHitTestVisible = true;
						txt_Comment.Focusable = true;
						txt_Comment.IsReadOnly = false;
					}
				}

				isAktive = true;
				Focus();
			}
			else
			{
				// Deselecting hides all handles and makes the comment and text read-only. Any crop
				// in progress is also dropped through Deaktivate_Cut_Image.
				if (isAktive == false) return;

				Gr_LinksOben.Visibility = Visibility.Hidden;
				Gr_RechtsOben.Visibility = Visibility.Hidden;
				Gr_LinksUnten.Visibility = Visibility.Hidden;
				Gr_RechtsUnten.Visibility = Visibility.Hidden;
				Gr_Border.Visibility = Visibility.Hidden;
				Gr_Border_White.Visibility = Visibility.Hidden;

				Arrow_Left_Control.Visibility = Visibility.Hidden;
				Arrow_Top_Control.Visibility = Visibility.Hidden;
				Arrow_Right_Control.Visibility = Visibility.Hidden;
				Arrow_Bottom_Control.Visibility = Visibility.Hidden;
				
				if (txt_Comment.Text.Trim() == "++")
				{
					Gr_Comment.Visibility = Visibility.Hidden;
				}
				
				txt_Comment.IsHitTestVisible = false;
				txt_Comment.Focusable = false;
				txt_Comment.IsReadOnly = true;
				txt_Comment.SelectAll();
				txt_Comment.SelectionStart = txt_Comment.Text.Length;
				
				if (!Text_Control)
				{
					Gr_Text.Visibility = Visibility.Hidden;
				}
				else
				{
					Gr_Text.IsHitTestVisible = false;
					Gr_Text.Focusable = false;
					Gr_Text.IsReadOnly = true;
					Gr_Text.SelectAll();
					Gr_Text.SelectionStart = Gr_Text.Text.Length;
					Gr_Text.InvalidateMeasure();
					Gr_Text.UpdateLayout();
					Focus();
				}

				isAktive = false;
				Deaktivate_Cut_Image();
			}
		}

		/// <summary>
		/// Restores the original image and crop size, clears filter, effects, opacity and comment,
		/// and resizes to Orig_Rectangle around the current centre. Set_Shadow and Set_Glow do
		/// nothing with their flags false, so Add_Effect is what removes the effect. Example: a
		/// 100×50 rectangle at (0,0) with an original size of 200×100 becomes (-50,-25) to
		/// (150,75).
		/// </summary>
		public void Zurücksetzen()
		{			
			AktiveImage.Source = Original_Image;
			Edit_Image = Original_Image;			
			Cut_Rectangle = Orig_Rectangle;

			Filter = false;
			Shadow = false;
			Set_Shadow();
			Glow = false;
			Set_Glow();
			Add_Effect();

			Transparent = 1;
			Set_Transparent();

			Deaktivate_Cut_Image();
			Set_Comment("++");

			Point old_center = new Point(point_1.X + (Aktive_Rectangle.Width / 2), point_1.Y + (Aktive_Rectangle.Height / 2));
			point_1 = new Point(old_center.X - (Orig_Rectangle.Width / 2), old_center.Y - (Orig_Rectangle.Height / 2));
			point_2 = new Point(point_1.X + Orig_Rectangle.Width, point_1.Y + Orig_Rectangle.Height);

			Update_Position();

			this.UpdateLayout();			
		}
		
		/// <summary>
		/// A left press starts dragging this arrow. A press with any other button resets the arrow
		/// point to (0,0) and redraws the background. The three handlers that follow work the same
		/// way.
		/// </summary>
		private void Arrow_Left_Control_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				Move_Left_Arrow = true;
			}
			else
			{
				Left_Arrow_Point = new Point(0, 0);
				this.InvalidateVisual();
				Text_BG.Update(Aktive_Rectangle, Left_Arrow_Point, Right_Arrow_Point, Top_Arrow_Point, Bottom_Arrow_Point, Text_BackGroundColor);
			}
		}

		private void Arrow_Top_Control_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				Move_Top_Arrow = true;
			}
			else
			{
				Top_Arrow_Point = new Point(0, 0);
				this.InvalidateVisual();
				Text_BG.Update(Aktive_Rectangle, Left_Arrow_Point, Right_Arrow_Point, Top_Arrow_Point, Bottom_Arrow_Point, Text_BackGroundColor);
			}
		}

		private void Arrow_Right_Control_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				Move_Right_Arrow = true;
			}
			else
			{
				Right_Arrow_Point = new Point(0, 0);
				this.InvalidateVisual();
				Text_BG.Update(Aktive_Rectangle, Left_Arrow_Point, Right_Arrow_Point, Top_Arrow_Point, Bottom_Arrow_Point, Text_BackGroundColor);
			}
		}

		private void Arrow_Bottom_Control_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				Move_Bottom_Arrow = true;
			}
			else
			{
				Bottom_Arrow_Point = new Point(0, 0);
				this.InvalidateVisual();
				Text_BG.Update(Aktive_Rectangle, Left_Arrow_Point, Right_Arrow_Point, Top_Arrow_Point, Bottom_Arrow_Point, Text_BackGroundColor);
			}
		}

		/// <summary>
		/// An empty box keeps a fixed width of 100 so it stays clickable. With text, NaN lets it
		/// size to its content.
		/// </summary>
		private void Gr_Text_TextChanged(object sender, TextChangedEventArgs e)
		{
			Aktive_Text = Gr_Text.Text;

			if (Gr_Text.Text.Length == 0)
			{
				Gr_Text.Width = 100; 
			}
			else
			{
				Gr_Text.Width = Double.NaN;
			}			
		}

		/// <summary>
		/// The control follows the text box size plus a 21-unit margin: a 150×30 box gives a 171×51
		/// control, with point_1 fixed.
		/// </summary>
		private void Gr_Text_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (Text_Control)
			{
				Size aktive_Huller_Size = new Size(Gr_Text.RenderSize.Width, Gr_Text.RenderSize.Height);

				double rand = 21.0;
				point_2 = new Point(point_1.X + aktive_Huller_Size.Width + rand, point_1.Y + aktive_Huller_Size.Height + rand);
				Update_Position();
			}
		}

		/// <summary>
		/// Blank text and "[None]" become the "++" marker and select it, so the next keystroke
		/// replaces it. "[Date]", "[Time]", "[Date-Time]" and, when one is set, "[Watermark]" are
		/// replaced by their value. Replacing the text raises this handler again, and the new text
		/// then just passes through.
		/// </summary>
		private void txt_Comment_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (txt_Comment.Text.Trim() == string.Empty || txt_Comment.Text.Trim() == "[None]" || txt_Comment.Text == "++")
			{
				txt_Comment.Text = "++";
				txt_Comment.Select(0, 2);
			}
			else if (txt_Comment.Text.Trim() == "[Date]")
			{
				txt_Comment.Text = DateTime.Now.ToShortDateString();
			}
			else if (txt_Comment.Text.Trim() == "[Time]")
			{
				txt_Comment.Text = DateTime.Now.ToLongTimeString();
			}
			else if (txt_Comment.Text.Trim() == "[Date-Time]")
			{
				txt_Comment.Text = DateTime.Now.ToString();
			}
			else if (txt_Comment.Text.Trim() == "[Watermark]" && Einstellungen.Save_Watermark != null)
			{
				txt_Comment.Text = Einstellungen.Save_Watermark.Text;
			}

			Comment_Text = txt_Comment.Text;
		}

		private void Gr_Comment_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			Size txt_Comment_Size = new Size(txt_Comment.RenderSize.Width, txt_Comment.RenderSize.Height);
			// A negative bottom margin equal to the comment height places the comment strip just
			// below the control's bounds.
			Gr_Comment.Margin = new Thickness(0, 0, 0, -txt_Comment_Size.Height);
		}

		private void txt_Comment_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (!txt_Comment.IsFocused)
			{
				txt_Comment.Focus();
			}
		}

		/// <summary>
		/// The text is selected and then the caret is moved to the end.
		/// </summary>
		private void txt_Comment_GotFocus(object sender, RoutedEventArgs e)
		{
			txt_Comment.SelectAll();
			txt_Comment.Select(0, txt_Comment.Text.Length);
			txt_Comment.SelectionStart = txt_Comment.Text.Length;
		}
	}
}
