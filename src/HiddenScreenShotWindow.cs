/*
 * Covers the whole virtual screen with a borderless, topmost, almost invisible window so mouse
 * input goes to a selection control instead of the desktop. SetType must run first: it creates
 * AktiveControl, and every mouse handler does nothing while that is null. On mouse up, a 30 ms
 * DispatcherTimer does the capture on its next tick. It copies the screen pixels under the
 * selection with GDI+ and stores them as a BitmapImage in ScreenShotImage. In screenshot mode a
 * quick-save control then replaces the selection and offers save, clipboard, print, share, editor
 * and close; in any other mode the window closes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Interop;
using Forms = System.Windows.Forms;
using System.Windows.Threading;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Point = System.Windows.Point;
using Brushes = System.Windows.Media.Brushes;

namespace Sniptool
{
	public class HiddenScreenShotWindow : Window
	{
		/// <summary>
		/// Window bounds computed in Loaded; OnRender and the quick-save area use them as well.
		/// </summary>
		private double N_Width;
		private double N_Height;
		private double N_Left;
		private double N_Top;
		
		public Bitmap SaveBild { get; set; }
		public ScreenShotMoveTool AktiveControl;
		/// <summary>
		/// Set by MouseUp to tell timer_Tick to capture; it starts false.
		/// </summary>
		public bool Screenshot { get; private set; }
		public ScreenShot_Type Aktive_ScreenshotType { get; set; }
		
		private Quick_Save_Control Save_Control;
		private Grid BG_Grid = new Grid();
		private BildschirmLupe Lupe_Control;
		private DispatcherTimer timer;
		
		public HiddenScreenShotWindow()
		{
			// Setting WindowStyle to None before AllowsTransparency matters, because WPF rejects
			// transparency on a window with any other style.
			RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
			
			this.WindowStyle = WindowStyle.None;
			this.BorderThickness = new Thickness(0);
			this.Background = Brushes.Transparent;
			this.ResizeMode = ResizeMode.NoResize;
			this.Topmost = true;
			this.ShowInTaskbar = true;
			this.AllowsTransparency = true;
			this.Cursor = Cursors.Cross;
			Focus();
			
			this.KeyDown += HiddenScreenShotWindow_KeyDown;
			this.Loaded += HiddenScreenShotWindow_Loaded;
		}
		
		private void HiddenScreenShotWindow_KeyDown(object sender, KeyEventArgs e)
		{
			// The arrow keys nudge the cursor by one pixel, and only while the magnifier setting
			// is on.
			if(Einstellungen.Show_Lupe)
			{
				// SetCursorPos takes screen pixels, not this window's units.
				Point screen = PointToScreen(Mouse.GetPosition(this));
				if(e.Key == Key.Left)
				{
					Declarations.SetCursorPos((int)screen.X -1, (int)screen.Y);
				}

				if(e.Key == Key.Right)
				{
					Declarations.SetCursorPos((int)screen.X + 1, (int)screen.Y);
				}

				if(e.Key == Key.Up)
				{
					Declarations.SetCursorPos((int)screen.X, (int)screen.Y -1);
				}
				
				if(e.Key == Key.Down)
				{
					Declarations.SetCursorPos((int)screen.X, (int)screen.Y +1);
				}				
			}
			
		}
		
		private void HiddenScreenShotWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Example: with one monitor and WinScale_X 1.25, a 1920-wide virtual screen gives an
			// N_Width of 2400.
			double Win_Scale = Einstellungen.WinScale_X; //Scaling oder ein Bildschirm
			
			if(Forms.Screen.AllScreens.Length > 1)
			{
				Win_Scale = 2; //mehrere Bildschrimse = andere Maximierung
			}
			
			N_Width = SystemParameters.VirtualScreenWidth * Win_Scale;
			N_Height = SystemParameters.VirtualScreenHeight * Win_Scale;
			// Left uses the X factor and Top uses the Y factor, while width and height both use
			// Win_Scale.
			N_Left = SystemParameters.VirtualScreenLeft * Einstellungen.WinScale_X;
			N_Top = SystemParameters.VirtualScreenTop * Einstellungen.WinScale_Y;
			
			// The HWND only exists once the window is loaded, which is why sizing happens here and
			// not in the constructor.
			IntPtr hWnd = ((HwndSource)PresentationSource.FromVisual(this)).Handle;
			
			uint SWP_SHOWWINDOW = 0x0040;
			uint SWP_NOCOPYBITS = 0x0100;
			uint SWP_NOSENDCHANGING = 0x0400;
			
			// SetWindowPos places the window directly through Win32, outside WPF layout. A zero
			// insert-after handle with no SWP_NOZORDER moves it to the top of the z-order.
			Declarations.SetWindowPos(hWnd,IntPtr.Zero,(int)N_Left, (int)N_Top, (int)N_Width, (int)N_Height,SWP_NOCOPYBITS | SWP_NOSENDCHANGING | SWP_SHOWWINDOW);
			
			// BG_Grid becomes the window content and hosts the selection and quick-save controls.
			AddChild(BG_Grid);
			
			this.MouseDown += HiddenScreenShotWindow_MouseDown;
			this.MouseMove += HiddenScreenShotWindow_MouseMove;
			this.MouseUp += HiddenScreenShotWindow_MouseUp;
			
			Screenshot = false;
			
			// Created stopped; MouseUp starts it after a selection is finished.
			timer = new DispatcherTimer();
			timer.Interval = new TimeSpan(0,0,0,0,30);
			timer.Tick +=timer_Tick;
			
			// Forces OnRender to redraw the overlay at the new bounds.
			InvalidateVisual();
			UpdateLayout();
		}
		
		private void Add_Quick_Save(Rect pos, BitmapImage screenshot)
		{
			// The quick-save control gets the full window area and the selection rectangle, so it
			// can position itself next to the capture.
			Save_Control = new Quick_Save_Control(screenshot, new Rect(0,0,N_Width,N_Height));
			Save_Control.Set_Position(pos, AktiveControl);
			
			BG_Grid.Children.Add(Save_Control);
			
			// Clearing AktiveControl makes the mouse handlers ignore input from now on.
			BG_Grid.Children.Remove(AktiveControl);
			AktiveControl = null;
			
			this.Cursor = Cursors.Arrow;
			
			Save_Control.BTN_CLOSE.MouseDown += (a,e) => {this.Close();};
			Save_Control.BTN_EDITOR.MouseDown += BTN_EDITOR_MouseDown;
			Save_Control.BTN_Print.MouseDown += BTN_Print_MouseDown;
			Save_Control.BTN_CLIPBOARD_QUICK.MouseDown += BTN_CLIPBOARD_QUICK_MouseDown;
			Save_Control.BTN_SAVE.MouseDown += BTN_SAVE_MouseDown;
			Save_Control.BTN_SHOW_SHARE.MouseDown += BTN_SHOW_SHARE_MouseDown;
		}
		
		private void BTN_SAVE_MouseDown(object sender, MouseButtonEventArgs e)
		{
			SaveFileDialog save = new SaveFileDialog();
			// FilterIndex is 1-based: index 1 is PNG and index 2 is JPG.
			save.Filter = "(*.png) |*.png |(*.jpg) |*.jpg";
			if(save.ShowDialog() == true)
			{
				try
				{
					if(save.FileName == string.Empty) {return;}
					
					// Encodes the WPF image as PNG into memory and loads that into a GDI+ Bitmap,
					// so Bitmap.Save can write the chosen format.
					var enc = new PngBitmapEncoder();
					enc.Frames.Add(BitmapFrame.Create(ScreenShotImage));
					MemoryStream memStream = new MemoryStream();
					enc.Save(memStream);
					Bitmap screenshot_bitmap = new Bitmap(memStream);
					
					if(save.FilterIndex == 1)
					{
						screenshot_bitmap.Save(save.FileName,System.Drawing.Imaging.ImageFormat.Png);
					}
					
					if(save.FilterIndex == 2)
					{
						screenshot_bitmap.Save(save.FileName,System.Drawing.Imaging.ImageFormat.Jpeg);
					}
					
					screenshot_bitmap.Dispose();
					memStream.Close();
					// Closes only after a successful save; an exception shows a message box and
					// leaves the window open.
					this.Close();
				}
				catch (Exception ex) {MessageBox.Show(this, ex.Message);}
			}
		}
		
		private void BTN_CLIPBOARD_QUICK_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Any failure is swallowed and the window stays open.
				Clipboard.SetImage(ScreenShotImage);
				this.Close();
			}
			catch (Exception) {}
		}
		
		private void BTN_Print_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var enc = new PngBitmapEncoder();
				enc.Frames.Add(BitmapFrame.Create(ScreenShotImage));
				MemoryStream memStream = new MemoryStream();
				enc.Save(memStream);
				Bitmap screenshot_bitmap = new Bitmap(memStream);
				
				// Dropping Topmost lets the preview dialog appear above this full-screen window.
				this.Topmost = false;
				
				Save_Image_Helper.ShowPrintPreview(screenshot_bitmap);
				memStream.Close();
			}
			catch (Exception ex) {MessageBox.Show(this, ex.Message);}
		}		
		
		private void BTN_SHOW_SHARE_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var enc = new PngBitmapEncoder();
				enc.Frames.Add(BitmapFrame.Create(ScreenShotImage));
				MemoryStream memStream = new MemoryStream();
				enc.Save(memStream);
				Bitmap screenshot_bitmap = new Bitmap(memStream);
				
				this.Topmost = false;
				
				Save_Image_Helper.ShowEditorPreview(screenshot_bitmap);
				memStream.Close();
			}
			catch (Exception) {}
		}		
		
		private void BTN_EDITOR_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Records editor mode in the shared settings before closing.
			Einstellungen.Aktive_Mode = Einstellungen.Mode.EditorMode;
			
			this.Close();
		}
		
		public void SetType(ScreenShot_Type type)
		{
			Aktive_ScreenshotType = type;
			
			
			// GanzerBildschirm has no case, so no selection control is created for it.
			switch(type)
			{
			case ScreenShot_Type.Rechteck:
				AktiveControl = new Region_Select();
				BG_Grid.Children.Add(AktiveControl);
				
				if(Einstellungen.Show_Lupe)
				{
					// The magnifier is attached only for rectangle selection.
					Lupe_Control = new BildschirmLupe(8);
					AktiveControl.Children.Add(Lupe_Control);
				}
				break;
				
			case ScreenShot_Type.Frei:
				AktiveControl = new Free_Hand_Select();
				BG_Grid.Children.Add(AktiveControl);
				break;
			case ScreenShot_Type.Fenster:
				AktiveControl = new Window_Select();
				BG_Grid.Children.Add(AktiveControl);
				break;
			}
		}
		
		#region Timer
		/// <summary>
		/// Every case returns, so the while loop body runs at most once per tick. The capture
		/// therefore happens on the first tick after MouseUp, not inside the mouse handler.
		/// </summary>
		void timer_Tick(object sender, EventArgs e)
		{
			InvalidateVisual();
			
			while(Screenshot)
			{
				switch(Aktive_ScreenshotType)
				{
				case ScreenShot_Type.Rechteck:
					Select_Region_ScreenShot(AktiveControl.get_Pos());
					timer.Stop();
					if(Einstellungen.Aktive_Mode == Einstellungen.Mode.ScreenShotMode)
					{
						Add_Quick_Save(AktiveControl.get_Pos(),ScreenShotImage);
					}
					else {Close();}
					return;
					
				case ScreenShot_Type.Frei:
					// Freehand capture needs the outline points as well as their bounding
					// rectangle.
					Select_Freehand_ScreenShot(AktiveControl.Points, AktiveControl.get_Pos());
					timer.Stop();
					
					if(Einstellungen.Aktive_Mode == Einstellungen.Mode.ScreenShotMode)
					{
						Add_Quick_Save(AktiveControl.get_Pos(),ScreenShotImage);
					}
					else {Close();}
					return;
					
				case ScreenShot_Type.Fenster:
					Select_Region_ScreenShot(AktiveControl.get_Pos());
					timer.Stop();
					
					if(Einstellungen.Aktive_Mode == Einstellungen.Mode.ScreenShotMode)
					{
						Add_Quick_Save(AktiveControl.get_Pos(),ScreenShotImage);
					}
					else {Close();}
					return;
					
				default:
					return;
				}
			}
		}
		#endregion
		/// <summary>
		/// Set by the capture methods and read by every quick-save button handler.
		/// </summary>
		public BitmapImage ScreenShotImage { get; private set; }
		
		#region ScreenShot Regions AND Freehand
		public void Select_Region_ScreenShot(Rect loc)
		{
			// Only the size is scaled; X and Y stay in window units because PointToScreen converts
			// them later. Example: 200x100 at scale 1.5 becomes 300x150, and the minimum-size
			// check runs on that scaled size.
			loc = new Rect(loc.X,loc.Y, loc.Width * Einstellungen.WinScale_X, loc.Height * Einstellungen.WinScale_Y);
			if (loc.Width < 5 || loc.Height <5) return;
			
			const int outlineBorderWidth = 2;
			// The image is cropped by 1 pixel on each side, leaving out the selection outline.
			// Example: 300x150 captured from (X+1, Y+1) gives 298x148.
			int ImgWidth = (int)loc.Width -outlineBorderWidth;
			int ImgHeight = (int)loc.Height -outlineBorderWidth;
			MemoryStream mem = new MemoryStream();
			
			using (Bitmap bitmap = new Bitmap(ImgWidth,ImgHeight))
			{
				
				Graphics g = Graphics.FromImage(bitmap);
				Point screen_pos = this.PointToScreen(new Point(loc.X+1,loc.Y+1));
				g.CopyFromScreen((int)screen_pos.X,(int)screen_pos.Y, 0, 0, bitmap.Size, CopyPixelOperation.SourceCopy); //Screenshot
				g.SmoothingMode = SmoothingMode.HighQuality; //Best Quality
				g.CompositingQuality = CompositingQuality.HighQuality;
				g.Dispose();
				bitmap.Save(mem, System.Drawing.Imaging.ImageFormat.Png);
			}
			// Rewinds the stream so the decoder reads the PNG from its start.
			mem.Position = 0;
			
			BitmapImage screenshot = new BitmapImage();
			screenshot.BeginInit();
			// OnLoad decodes the whole stream during EndInit, so the stream can be closed right
			// after.
			screenshot.CacheOption = BitmapCacheOption.OnLoad;
			
			screenshot.DecodePixelWidth = ImgWidth;
			screenshot.DecodePixelHeight = ImgHeight;
			
			screenshot.StreamSource = mem;
			screenshot.EndInit();
			
			mem.Close();
			ScreenShotImage = screenshot;
		}
		
		public void Select_Freehand_ScreenShot(List<Point> polyPoints,Rect loc)
		{
			// Fewer than four points returns early and leaves ScreenShotImage unchanged.
			if(polyPoints.Count <= 3) {return;}
			
			loc = new Rect(loc.X,loc.Y, loc.Width * Einstellungen.WinScale_X, loc.Height * Einstellungen.WinScale_Y);

			MemoryStream mem = new MemoryStream();
			
			System.Drawing.Point[] myPoints = new System.Drawing.Point[polyPoints.Count];
			
			for(int i = 0; i < polyPoints.Count; i++)
			{
				// Moves each point into the bitmap's space relative to the selection's top-left
				// corner, then scales it. Example: point (150,80) with loc (100,50) at scale 1.25
				// gives (62.5,37.5), truncated to (62,37).
				double X = (polyPoints[i].X - loc.Left) * Einstellungen.WinScale_X;
				double Y = (polyPoints[i].Y - loc.Top) * Einstellungen.WinScale_Y;
				
				myPoints[i] = new System.Drawing.Point((int)X,(int)Y);
			}
			
			GraphicsPath Polygon = new GraphicsPath();
			Polygon.AddPolygon(myPoints);
			
			int ImgWidth = 0;
			int ImgHeight = 0;
			
			using (Bitmap bitmap = new Bitmap((int)loc.Width,(int)loc.Height))
			{
				
				Graphics g = Graphics.FromImage(bitmap);
				Point screen_pos = this.PointToScreen(new Point(loc.X,loc.Y));
				g.CopyFromScreen((int)screen_pos.X,(int)screen_pos.Y, 0, 0, bitmap.Size, CopyPixelOperation.SourceCopy); //Screenshot
				g.SetClip(Polygon, CombineMode.Replace);
				g.SmoothingMode = SmoothingMode.HighQuality; //Best Quality
				g.CompositingQuality = CompositingQuality.HighQuality;

				// A new 32-bit ARGB bitmap starts out transparent, so pixels outside the polygon
				// stay transparent in the PNG.
				using (Bitmap dest = new Bitmap(bitmap.Width, bitmap.Height))
				{
					Graphics dc = Graphics.FromImage(dest);
					dc.SetClip(Polygon, CombineMode.Replace);
					// The clip limits the copy to pixels inside the polygon.
					dc.DrawImageUnscaled(bitmap, 0, 0);
					
					dest.Save(mem,System.Drawing.Imaging.ImageFormat.Png);
					
					// The size is read before the bitmaps are disposed.
					ImgWidth = dest.Width;
					ImgHeight = dest.Height;
					
					g.Dispose();
					dc.Dispose();
					bitmap.Dispose();
					dest.Dispose();
				}
				
			}
			mem.Position = 0;
			BitmapImage screenshot = new BitmapImage();
			screenshot.BeginInit();
			screenshot.CacheOption = BitmapCacheOption.OnLoad;
			screenshot.DecodePixelWidth = ImgWidth;
			screenshot.DecodePixelHeight = ImgHeight;
			
			screenshot.StreamSource = mem;
			screenshot.EndInit();
			
			mem.Close();
			ScreenShotImage = screenshot;
		}
		#endregion
		
		#region Mouse Events
		///MouseUp
		private void HiddenScreenShotWindow_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if(AktiveControl == null) {return;}
			// This is the same 5-unit minimum as the capture methods, but tested before scaling.
			if (AktiveControl.get_Pos().Width < 5 || AktiveControl.get_Pos().Height < 5) {return;}
			// A freehand outline needs more than three points, as Select_Freehand_ScreenShot does.
			if (Aktive_ScreenshotType == ScreenShot_Type.Frei && AktiveControl.Points.Count <= 3) {return;}
			// Removes the magnifier so it is gone from the screen before the pixels are copied.
			if(Lupe_Control != null)
			{
				Lupe_Control.Stop_Lupe();
				AktiveControl.Children.Remove(Lupe_Control);
				Lupe_Control = null;
			}
			
			// Lets the control finish its selection, and updates its layout, before the timer is
			// armed.
			AktiveControl.Screen_MouseUp(sender, e);

			AktiveControl.UpdateLayout();
			timer.Start();
			Screenshot = true;
		}
		
		public void Beenden()
		{
			if(Lupe_Control != null)
			{
				Lupe_Control.Stop_Lupe();
				BG_Grid.Children.Remove(Lupe_Control);
				Lupe_Control = null;
			}
			
			timer.Stop();
		}
		
		///MouseMove
		private void HiddenScreenShotWindow_MouseMove(object sender, MouseEventArgs e)
		{
			// Moves are ignored once the quick-save control has replaced the selection.
			if(AktiveControl == null) {return;}
			
			if(Lupe_Control != null)
			{
				Lupe_Control.Update_Zoom(e.GetPosition(this));
			}
			
			AktiveControl.Screen_MouseMove(sender, e);
		}
		
		///MouseDown
		private void HiddenScreenShotWindow_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if(AktiveControl == null) {return;}
			
			AktiveControl.Screen_MouseDown(sender, e);
		}
		#endregion
		
		#region OnRender
		protected override void OnRender(DrawingContext drawingContext)
		{
			// An opacity of 0.005 keeps the overlay visually invisible but not fully transparent,
			// so the layered window receives clicks instead of passing them through to the windows
			// below.
			drawingContext.PushOpacity(0.005);
			drawingContext.DrawRectangle(Brushes.White, null, new Rect(N_Left, N_Top, N_Width, N_Height));
		}
		#endregion
		/// <summary>
		/// SetType and timer_Tick have no handling for GanzerBildschirm.
		/// </summary>
		public enum ScreenShot_Type
		{
			Rechteck,
			Frei,
			Fenster,
			GanzerBildschirm
		}
	}
}
