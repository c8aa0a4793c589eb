/*
 * Full-screen overlay that lets the user pick a screen area and turns it into a screenshot or a
 * screen recording. After loading, the selection handlers are attached either at once (live mode)
 * or after a 400 ms timer has captured the whole screen as a still backdrop; full-screen mode
 * skips selection. A mouse-up after a large enough selection sets Screenshot and starts a 100 ms
 * timer whose tick copies the region, free-hand shape or window into ScreenShotImage. It then
 * opens an autosave window, a quick-save toolbar or a recording control. Screenshot_Finished ends
 * the session, and Clear then detaches the handlers and timers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;

namespace Sniptool {
    public partial class Screen_BG_Windows : Window {
        /// <summary>
        /// Capture mode set through SetType. timer_Tick switches on it to pick the capture method,
        /// and Static_timer_Tick and the Loaded handler treat GanzerBildschirm specially by
        /// skipping user selection.
        /// </summary>
        public enum ScreenShot_Type {
            Rechteck,
            Frei,
            Fenster,
            GanzerBildschirm,
            Record
        }

        /// <summary>
        /// Raised, always with null arguments, when the session is over. That happens after a save,
        /// a clipboard copy, close, an editor request, a recording stop or cancel, or opening the
        /// autosave window. It is also raised directly after capture when no quick-save step
        /// applies.
        /// </summary>
        public event EventHandler Screenshot_Finished;

        /// <summary>
        /// Selection control created by SetType and added to BG_Grid. Mouse events are forwarded to
        /// it, and its get_Pos() supplies the capture rectangle. It is set to null once the
        /// quick-save toolbar replaces it, which makes the mouse handlers return early.
        /// </summary>
        public ScreenShotMoveTool AktiveControl;
        private Quick_Save_Control Save_Control =  null;
        private Record_Control Rec_Control =  null;
        private Autosave_Window Win_AutoSave =  null;
        private Share_Window Win_Share = null;
        /// <summary>
        /// Scratch stream shared by the capture methods and the button handlers; each of them
        /// replaces it with a new MemoryStream before use.
        /// </summary>
        private MemoryStream ms;
        /// <summary>
        /// GDI+ copy of ScreenShotImage, rebuilt through a PNG round trip whenever the save, print,
        /// share or upload button needs a System.Drawing.Bitmap.
        /// </summary>
        private Bitmap _saveBitmap;

        /// <summary>
        /// Holds the backdrop captured by Static_timer_Tick while the user selects, then the
        /// selected capture once timer_Tick runs. It is fully decoded and frozen, so drawing it
        /// does not need its source stream.
        /// </summary>
        public BitmapImage ScreenShotImage { get; private set; }

        /// <summary>
        /// 100 ms capture timer. It is started by MouseUp or by the full-screen path, and each
        /// capture branch of timer_Tick stops it again.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// 400 ms timer that delays the start of selection, or the full-screen capture, after the
        /// window loads. Every path through its tick stops it, so it fires once.
        /// </summary>
        private DispatcherTimer static_timer;
        /// <summary>
        /// Ends the start flash: its first tick clears ScreenAnimation.
        /// </summary>
        private DispatcherTimer animation_timer;
        /// <summary>
        /// Set true when the capture timer is started; timer_Tick does work only while it is true.
        /// </summary>
        public bool Screenshot { get; private set; }

        private Brush BG_Brush;
        /// <summary>
        /// Path returned by Rec_Control.Save_Record. It is deleted on cancel and handed to
        /// Autosave_Window on stop.
        /// </summary>
        private string record_output_File;
        public ScreenShot_Type Aktive_ScreenshotType { get; set; }

        protected virtual void OnScreenshot_Finished(EventArgs e) {
            Screenshot_Finished?.Invoke(this, e);
        }

        /// <summary>
        /// True while OnRender draws the start flash; cleared by the first animation timer tick.
        /// </summary>
        private bool ScreenAnimation = true;

        /// <summary>
        /// Builds a borderless, transparent, topmost overlay with a cross cursor that spans the
        /// whole virtual screen. It creates the three timers without starting them; the Loaded
        /// handler starts them.
        /// </summary>
        public Screen_BG_Windows() {
            InitializeComponent();
            Loaded += Screen_BG_Windows_Loaded;

            // Nearest-neighbor scaling plus layout rounding and pixel snapping keep the still
            // backdrop sharp, without smoothing between pixels when it is drawn.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            UseLayoutRounding = true;
            SnapsToDevicePixels = true;

            WindowStyle = WindowStyle.None;
            BorderThickness = new Thickness(0);
            Background = BG_Brush;
            ResizeMode = ResizeMode.NoResize;
            Title = "Screenshot Window";
            Topmost = true;
            ShowInTaskbar = false;
            // AllowsTransparency works only together with WindowStyle.None, set above. It lets
            // OnRender's low-opacity fills show the desktop through the window.
            AllowsTransparency = true;
            Cursor = System.Windows.Input.Cursors.Cross;

            // VirtualScreen values are in device-independent units and cover every monitor. The
            // origin can therefore be negative when a monitor sits left of or above the primary
            // one.
            Left = SystemParameters.VirtualScreenLeft;
            Top = SystemParameters.VirtualScreenTop;

            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;
            Screenshot = false;

            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            timer.Tick += timer_Tick;

            static_timer = new DispatcherTimer();
            static_timer.Interval = new TimeSpan(0, 0, 0, 0, 400);
            static_timer.Tick += Static_timer_Tick;

            animation_timer = new DispatcherTimer();
            animation_timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            animation_timer.Tick += Animation_timer_Tick;

            // Opaque white. OnRender draws it at 50% opacity for the start flash and at 0.005 as a
            // near-invisible fill.
            BG_Brush = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            BG_Brush.Freeze();
        }

        /// <summary>
        /// Fires 400 ms after loading, unless live mode attached the handlers instead. Full-screen
        /// mode goes straight to capture. The other modes first capture the whole window into
        /// ScreenShotImage, which OnRender draws as a still backdrop when LiveShot is off, and then
        /// attach the selection handlers. If an image already exists, or anything throws, the timer
        /// is only stopped, so the handlers may stay detached.
        /// </summary>
        private void Static_timer_Tick(object sender, EventArgs e) {
            if (ScreenShotImage == null) {
                try {
                    switch (Aktive_ScreenshotType) {
                        case ScreenShot_Type.GanzerBildschirm:
                            // Skips selection: setting Screenshot and starting the capture timer
                            // lets timer_Tick capture the screen in its GanzerBildschirm branch.
                            Screenshot = true;
                            if (timer != null) {
                                timer.Start();
                            }
                            static_timer.Stop();
                            static_timer.IsEnabled = false;

                            break;
                        default:
                            // Window Width and Height are in DIPs; Select_Region_ScreenShot scales
                            // them to pixels.
                            Select_Region_ScreenShot(new Rect(0, 0, Width, Height));
                            InvalidateVisual();

                            // AktiveControl must already exist here, so SetType has to be called
                            // before the window loads.
                            AktiveControl.Window_Move = true;

                            // Shows the magnifier and, if it is active, moves its zoom to the
                            // current cursor position in screen coordinates before any mouse move
                            // arrives.
                            Einstellungen.BildschirmLupe.Show_Lupe_Animation();
                            if (Einstellungen.BildschirmLupe.Is_Working) {
                                Einstellungen.BildschirmLupe.Update_Zoom(
                                    PointToScreen(System.Windows.Input.Mouse.GetPosition(this)));
                            }

                            // The handlers are attached only now, after the backdrop capture, so
                            // mouse input before this tick does nothing.
                            MouseDown += Screen_BG_Windows_MouseDown;
                            MouseMove += Screen_BG_Windows_MouseMove;
                            MouseUp += Screen_BG_Windows_MouseUp;

                            KeyDown += Screen_BG_Windows_KeyDown;

                            static_timer.Stop();
                            static_timer.IsEnabled = false;

                            break;
                    }
                } catch (Exception ex) {
                    static_timer.Stop();
                    static_timer.IsEnabled = false;
                }

            } else {
                static_timer.Stop();
                static_timer.IsEnabled = false;
            }
        }

        /// <summary>
        /// Runs once the window is shown. It takes focus so arrow keys reach KeyDown and starts the
        /// optional flash. It then either attaches the selection handlers at once (LiveShot, except
        /// full-screen) or starts the 400 ms timer.
        /// </summary>
        private void Screen_BG_Windows_Loaded(object sender, RoutedEventArgs e) {
            Focus();
            Activate();

            InvalidateVisual();
            if (Einstellungen.Screenshot_Start_Animation) {
                ScreenAnimation = true;
                animation_timer.Start();
            }

            if (Einstellungen.LiveShot) {
                if (Aktive_ScreenshotType != ScreenShot_Type.GanzerBildschirm) {
                    Start_Live_Shot();
                } else {
                    // In live full-screen mode the cursor is hidden, and the capture still waits
                    // for the 400 ms timer.
                    Cursor = System.Windows.Input.Cursors.None;
                    static_timer.Start();
                }
            } else {
                static_timer.Start();
            }
            
        }

        /// <summary>
        /// Clearing ScreenAnimation and invalidating makes OnRender fall through to its next case.
        /// Since the flag was just cleared, the timer always stops on this first tick.
        /// </summary>
        private void Animation_timer_Tick(object sender, EventArgs e) {
            ScreenAnimation = false;
            InvalidateVisual();

            if (!ScreenAnimation) {
                animation_timer.Stop();
            }
        }

        /// <summary>
        /// LiveShot path. It does the same handler setup as Static_timer_Tick but without the
        /// backdrop capture, so the user selects over the live screen, which OnRender covers only
        /// with a 0.005-opacity fill.
        /// </summary>
        private void Start_Live_Shot() {
            AktiveControl.Window_Move = true;

            Einstellungen.BildschirmLupe.Show_Lupe_Animation();
            if (Einstellungen.BildschirmLupe.Is_Working) {
                Einstellungen.BildschirmLupe.Update_Zoom(PointToScreen(System.Windows.Input.Mouse.GetPosition(this)));
            }


            MouseDown += Screen_BG_Windows_MouseDown;
            MouseMove += Screen_BG_Windows_MouseMove;
            MouseUp += Screen_BG_Windows_MouseUp;

            KeyDown += Screen_BG_Windows_KeyDown;
        }

        /// <summary>
        /// Tears the window down after use. It detaches the mouse, key and Loaded handlers and
        /// clears and unhooks the quick-save and recording controls. It then stops and nulls all
        /// three timers and releases the image stream and the grid. Call it once: afterwards the
        /// timers are null and the window cannot start another capture.
        /// </summary>
        public void Clear() {
            MouseDown -= Screen_BG_Windows_MouseDown;
            MouseMove -= Screen_BG_Windows_MouseMove;
            MouseUp -= Screen_BG_Windows_MouseUp;

            KeyDown -= Screen_BG_Windows_KeyDown;

            Loaded -= Screen_BG_Windows_Loaded;

            AktiveControl = null;
            if (Save_Control != null) {
                Save_Control.Clear();

                Save_Control.BTN_CLOSE.MouseDown -= BTN_CLOSE_MouseDown;
                Save_Control.BTN_EDITOR.MouseDown -= BTN_EDITOR_MouseDown;
                Save_Control.BTN_Print.MouseDown -= BTN_Print_MouseDown;
                Save_Control.BTN_CLIPBOARD_QUICK.MouseDown -= BTN_CLIPBOARD_QUICK_MouseDown;
                Save_Control.BTN_SAVE.MouseDown -= BTN_SAVE_MouseDown;
                Save_Control.BTN_SHOW_SHARE.MouseDown -= BTN_SHOW_SHARE_MouseDown;
                Save_Control.BTN_UPLOAD.MouseDown -= BTN_UPLOAD_MouseDown;
            }
            Save_Control = null;

            if (Rec_Control != null) {
                Rec_Control.Clear();

                Rec_Control.BTN_STOP.MouseDown -= BTN_STOP_MouseDown;
                Rec_Control.BTN_CANCEL.MouseDown -= BTN_CANCEL_MouseDown;

            }
            Rec_Control = null;


            timer.Stop();
            timer.Tick -= timer_Tick;
            timer.IsEnabled = false;
            timer = null;

            static_timer.Stop();
            static_timer.Tick -= Static_timer_Tick;
            static_timer.IsEnabled = false;
            static_timer = null;

            animation_timer.Stop();
            animation_timer.Tick -= Animation_timer_Tick;
            animation_timer.IsEnabled = false;
            animation_timer = null;


            // Releases the stream behind the current image, if the BitmapImage still holds one.
            if (ScreenShotImage != null) {
                if (ScreenShotImage.StreamSource != null) {
                    ScreenShotImage.StreamSource.Dispose();
                    ScreenShotImage.StreamSource.Close();
                }
            }

            ScreenShotImage = null;

            BG_Brush = null;

            // Empties the grid, then drops it and the window content.
            BG_Grid.Children.Clear();
            BG_Grid = null;
            Content = null;
        }

        /// <summary>
        /// Auto-save path: hands the capture to an Autosave_Window and raises Screenshot_Finished
        /// right away, so the session ends while that window stays open.
        /// </summary>
        private void Add_Autosave_Window(BitmapImage screenshot) {
            Win_AutoSave = new Autosave_Window(screenshot);
            Win_AutoSave .Show();

            Screenshot_Finished?.Invoke(this, null);
        }

        /// <summary>
        /// Starts recording the selected area. It builds the recording control with the window's
        /// local and screen rectangles and gets the output path from Save_Record. It converts pos
        /// to screen pixels for Record_Helper, starts the control's timer and then calls
        /// Win32_Helper.Show_Window with false.
        /// </summary>
        private void Add_Record_Control(Rect pos) {
            Rec_Control = new Record_Control(new Rect(0, 0, Width, Height), new Rect(Left, Top, Width, Height));
            // Set_Position receives AktiveControl, which is still in place at this point.
            Rec_Control.Set_Position(pos,AktiveControl);

            Rec_Control.Show();

            Rec_Control.BTN_STOP.MouseDown += BTN_STOP_MouseDown;
            Rec_Control.BTN_CANCEL.MouseDown += BTN_CANCEL_MouseDown;


            record_output_File = Rec_Control.Save_Record();

            // The origin goes through PointToScreen, and the width and height are scaled by the
            // DPI factors. Example: a 400 × 300 selection with WinScale 1.5 records 600 × 450
            // pixels, truncated to int.
            Point pxp = PointToScreen(new Point(pos.X, pos.Y));
            pos = new Rect(pxp.X, pxp.Y, pos.Width * Einstellungen.WinScale_X, pos.Height * Einstellungen.WinScale_Y);

            Record_Helper.Start_Record((int)pos.X, (int) pos.Y, (int)pos.Width, (int)pos.Height,record_output_File);
            Rec_Control.Start_Timer();

            Win32_Helper.Show_Window(false, this);
        }

        /// <summary>
        /// Cancel ends the recording and closes the control. It deletes the partial output file if
        /// it exists, then ends the session without an autosave window.
        /// </summary>
        private void BTN_CANCEL_MouseDown(object sender, MouseButtonEventArgs e) {
            Record_Helper.Stop_Record();
            Rec_Control.Clear();
            Rec_Control.Close();
            Rec_Control = null;

            if (File.Exists(record_output_File)) {
                File.Delete(record_output_File);
            }

            OnScreenshot_Finished(null);
        }

        /// <summary>
        /// Stop keeps the recorded file and offers it through an Autosave_Window before ending the
        /// session.
        /// </summary>
        private void BTN_STOP_MouseDown(object sender, MouseButtonEventArgs e) {
            Record_Helper.Stop_Record();

            Rec_Control.Clear();
            Rec_Control.Close();
            Rec_Control = null;

            Win_AutoSave = new Autosave_Window(record_output_File);
            Win_AutoSave.Show();
            OnScreenshot_Finished(null);
        }

        /// <summary>
        /// Quick-save path. It places the toolbar beside the selection, swaps it in for the
        /// selection control in the grid, restores the arrow cursor and wires its seven buttons.
        /// Set_Position gets AktiveControl before it is removed and nulled. Nulling it makes the
        /// still-attached mouse handlers ignore further input.
        /// </summary>
        private void Add_Quick_Save(Rect pos, BitmapImage screenshot) {
            Save_Control = new Quick_Save_Control(screenshot,new Rect(0,0,Width,Height));
            Save_Control.Set_Position(pos,AktiveControl);
            BG_Grid.Children.Add(Save_Control);
            BG_Grid.Children.Remove(AktiveControl);
            AktiveControl = null;

            Cursor = System.Windows.Input.Cursors.Arrow;

            Save_Control.BTN_CLOSE.MouseDown += BTN_CLOSE_MouseDown;
            Save_Control.BTN_EDITOR.MouseDown += BTN_EDITOR_MouseDown;
            Save_Control.BTN_Print.MouseDown += BTN_Print_MouseDown;
            Save_Control.BTN_CLIPBOARD_QUICK.MouseDown += BTN_CLIPBOARD_QUICK_MouseDown;
            Save_Control.BTN_SAVE.MouseDown += BTN_SAVE_MouseDown;
            Save_Control.BTN_SHOW_SHARE.MouseDown += BTN_SHOW_SHARE_MouseDown;
            Save_Control.BTN_UPLOAD.MouseDown += BTN_UPLOAD_MouseDown;
        }

        private void BTN_CLOSE_MouseDown(object sender, MouseButtonEventArgs e) {
            Screenshot_Finished?.Invoke(this, null);
        }

        /// <summary>
        /// Saves the capture in the format picked by the dialog's 1-based FilterIndex: 1 PNG, 2
        /// JPEG at quality 100, 3 GIF, 4 BMP, 5 TIFF. The WPF image is first encoded to PNG in
        /// memory and reopened as a GDI+ Bitmap, which does the writing. On cancel nothing happens.
        /// On error the message is shown and the overlay stays open.
        /// </summary>
        private void BTN_SAVE_MouseDown(object sender, MouseButtonEventArgs e) {
            var dialog = new SaveFileDialog();

            dialog.Filter = "PNG (*.png)|*.PNG|JPEG (*.jpg)|*.JPG|GIF (*.gif)|*.GIF|BMP (*.bmp)|*.BMP|TIFF (*.tiff)|*.TIFF";
            // Preselects the format used last time.
            dialog.FilterIndex = Einstellungen.FilterIndex;

            if (dialog.ShowDialog() == true) {
                try {
                    if (dialog.FileName == string.Empty)
                        return;

                    ms = new MemoryStream();
                    // PNG is lossless, so the in-memory round trip keeps the captured pixels
                    // unchanged before the final encoding.
                    PngBitmapEncoder enc = new PngBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(ScreenShotImage));
                    enc.Save(ms);

                    _saveBitmap = new Bitmap(ms);

                    if (dialog.FilterIndex == 1) {
                        _saveBitmap.Save(dialog.FileName, ImageFormat.Png);
                    }

                    if (dialog.FilterIndex == 2) {
                        // First throws InvalidOperationException if no codec matches; the catch
                        // below reports it.
                        var jpgEncoder = ImageCodecInfo.GetImageEncoders()
                            .First(c => c.FormatID == ImageFormat.Jpeg.Guid);

                        // Quality 100 is the highest JPEG quality setting, so the JPEG loses as
                        // little detail as the encoder allows.
                        var encoderParameters = new EncoderParameters(1) {
                            Param = new[] {
                                    new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L)
                            }
                        };

                        _saveBitmap.Save(dialog.FileName, jpgEncoder, encoderParameters);
                    }

                    if (dialog.FilterIndex == 3) {
                        _saveBitmap.Save(dialog.FileName, ImageFormat.Gif);
                    }
                    if (dialog.FilterIndex == 4) {
                        _saveBitmap.Save(dialog.FileName, ImageFormat.Bmp);
                    }
                    if (dialog.FilterIndex == 5) {
                        _saveBitmap.Save(dialog.FileName, ImageFormat.Tiff);
                    }

                    _saveBitmap.Dispose();
                    _saveBitmap = null;
                    ms.Dispose();
                    ms.Close();

                    // Stored only after a successful save, so a failed save leaves the preselected
                    // format unchanged.
                    Einstellungen.FilterIndex = dialog.FilterIndex;

                    Screenshot_Finished?.Invoke(this, null);
                } catch (Exception ex) {
                    MessageBox.Show(this, ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies the frozen WPF image to the clipboard. Screenshot_Finished is raised only if that
        /// succeeds; failures are ignored and the toolbar stays open.
        /// </summary>
        private void BTN_CLIPBOARD_QUICK_MouseDown(object sender, MouseButtonEventArgs e) {
            try {
                Clipboard.SetImage(ScreenShotImage);
                Screenshot_Finished?.Invoke(this, null);
            } catch (Exception ex) {
            }
        }

        /// <summary>
        /// Builds the same GDI+ copy as the save button and passes it to
        /// Save_Image_Helper.ShowPrintPreview. Topmost is cleared first so other windows can come
        /// in front of the full-screen overlay. The session is not ended here, and errors are
        /// ignored.
        /// </summary>
        private void BTN_Print_MouseDown(object sender, MouseButtonEventArgs e) {
            try {
                ms = new MemoryStream();

                PngBitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(ScreenShotImage));
                enc.Save(ms);

                _saveBitmap = new Bitmap(ms);

                Topmost = false;
                Save_Image_Helper.ShowPrintPreview(_saveBitmap);
                ms.Dispose();
                ms.Close();
            } catch (Exception ex) {
            }
        }

        /// <summary>
        /// Uses the same GDI+ copy as printing, passed to Save_Image_Helper.ShowEditorPreview with
        /// the overlay no longer topmost. Errors are ignored.
        /// </summary>
        private void BTN_SHOW_SHARE_MouseDown(object sender, MouseButtonEventArgs e) {
            try {
                ms = new MemoryStream();

                PngBitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(ScreenShotImage));
                enc.Save(ms);

                _saveBitmap = new Bitmap(ms);

                Topmost = false;
                Save_Image_Helper.ShowEditorPreview(_saveBitmap);
                ms.Dispose();
                ms.Close();
                
            } catch (Exception ex) {
            }
        }

        /// <summary>
        /// Opens Share_Window modally, owned by and centered on this overlay, with the GDI+ copy
        /// and the ImgGur icon type. ShowDialog blocks until it closes, and only then is the stream
        /// released. Errors appear in a message box.
        /// </summary>
        private void BTN_UPLOAD_MouseDown(object sender, MouseButtonEventArgs e) {
            try {
                ms = new MemoryStream();

                PngBitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(ScreenShotImage));
                enc.Save(ms);

                _saveBitmap = new Bitmap(ms);

                Topmost = false;
                Win_Share = new Share_Window(_saveBitmap, Share_Window.IconType.ImgGur);
                Win_Share.Owner = this;
                Win_Share.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                Win_Share.ShowDialog();
                ms.Dispose();
                ms.Close();

            } catch (Exception ex) {
                MessageBox.Show(this, ex.Message);
            }
        }

        /// <summary>
        /// Sets the shared Open_With_Editor flag before ending the session. timer_Tick reads the
        /// same flag and skips the quick-save step while it is set.
        /// </summary>
        private void BTN_EDITOR_MouseDown(object sender, MouseButtonEventArgs e) {
            Einstellungen.Open_With_Editor = true;

            Screenshot_Finished?.Invoke(this, null);
        }

        /// <summary>
        /// Creates the selection control for the mode and adds it to BG_Grid. Rechteck,
        /// GanzerBildschirm and Record all use Region_Select. Fenster gets the window's Left and
        /// Top. This must run before the window loads, since the Loaded handler and
        /// Static_timer_Tick use AktiveControl.
        /// </summary>
        public void SetType(ScreenShot_Type type) {
            Aktive_ScreenshotType = type;
            switch (type) {
                case ScreenShot_Type.Rechteck:
                    AktiveControl = new Region_Select();
                    BG_Grid.Children.Add(AktiveControl);
                    break;
                case ScreenShot_Type.Frei:
                    AktiveControl = new Free_Hand_Select();
                    BG_Grid.Children.Add(AktiveControl);
                    break;
                case ScreenShot_Type.Fenster:
                    AktiveControl = new Window_Select(Left, Top);
                    BG_Grid.Children.Add(AktiveControl);
                    break;
                case ScreenShot_Type.GanzerBildschirm:
                    AktiveControl = new Region_Select();
                    BG_Grid.Children.Add(AktiveControl);
                    break;
                case ScreenShot_Type.Record:
                    AktiveControl = new Region_Select();
                    BG_Grid.Children.Add(AktiveControl);
                    break;
            }
        }

        /// <summary>
        /// Runs the capture after selection ends. Every branch returns, so the while body runs at
        /// most once per tick. Because this runs on a later tick rather than inside MouseUp, the
        /// layout change that removed the selection control can be rendered before the screen is
        /// copied. In ScreenShotMode or TrayMode without Open_With_Editor, the result goes to the
        /// autosave window or the toolbar. Otherwise Screenshot_Finished is raised at once.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e) {
            while (Screenshot) {
                switch (Aktive_ScreenshotType) {
                    case ScreenShot_Type.Rechteck:
                        Select_Region_ScreenShot(AktiveControl.get_Pos());

                        timer.Stop();
                        // The return skips Screenshot_Finished here; Add_Autosave_Window or one of
                        // the toolbar buttons raises it later.
                        if (!Einstellungen.Open_With_Editor) {
                            if (Einstellungen.Aktive_Mode == Einstellungen.Mode.ScreenShotMode ||
                                Einstellungen.Aktive_Mode == Einstellungen.Mode.TrayMode) {
                                if (Einstellungen.Auto_QuickShot_Save) {
                                    Add_Autosave_Window(ScreenShotImage);
                                } else {
                                    Add_Quick_Save(AktiveControl.get_Pos(), ScreenShotImage);
                                }
                                return;
                            }
                        }
                        Screenshot_Finished?.Invoke(this, null);
                
                        return;
                    case ScreenShot_Type.Frei:
                        // The free-hand points and the selection rectangle are passed together;
                        // the capture makes the points relative to the rectangle's top-left
                        // corner.
                        Select_Freehand_ScreenShot(AktiveControl.Points, AktiveControl.get_Pos());

                        timer.Stop();
                        if (!Einstellungen.Open_With_Editor) {
                            if (Einstellungen.Aktive_Mode == Einstellungen.Mode.ScreenShotMode ||
                                Einstellungen.Aktive_Mode == Einstellungen.Mode.TrayMode) {
                                if (Einstellungen.Auto_QuickShot_Save) {
                                    Add_Autosave_Window(ScreenShotImage);
                                } else {
                                    Add_Quick_Save(AktiveControl.get_Pos(), ScreenShotImage);
                                }
                                return;
                            }
                        }
                        Screenshot_Finished?.Invoke(this, null);

                        return;
                    case ScreenShot_Type.Fenster:
                        // Shrinks the window rectangle by one unit on every side before capture.
                        // Example: (100, 50, 300, 200) becomes (101, 51, 298, 198). The quick-save
                        // toolbar is still placed with the unshrunk rectangle.
                        double x = AktiveControl.get_Pos().X + 1;
                        double y = AktiveControl.get_Pos().Y + 1;
                        double w = AktiveControl.get_Pos().Width - 2;
                        double h = AktiveControl.get_Pos().Height - 2;

                        Rect reg = new Rect(x, y, w, h);

                        Select_Region_ScreenShot(reg);

                        timer.Stop();
                        if (!Einstellungen.Open_With_Editor) {
                            if (Einstellungen.Aktive_Mode == Einstellungen.Mode.ScreenShotMode ||
                                Einstellungen.Aktive_Mode == Einstellungen.Mode.TrayMode) {
                                if (Einstellungen.Auto_QuickShot_Save) {
                                    Add_Autosave_Window(ScreenShotImage);
                                } else {
                                    Add_Quick_Save(AktiveControl.get_Pos(), ScreenShotImage);
                                }
                                return;
                            }
                        }
                        Screenshot_Finished?.Invoke(this, null);

                        return;
                    case ScreenShot_Type.GanzerBildschirm:
                        // Full-screen capture sets the selection to the overlay's own Left and
                        // Top, with its size minus one.
                        AktiveControl.set_Pos(new Rect(Left, Top, Width - 1, Height - 1));
                        Select_Region_ScreenShot(AktiveControl.get_Pos());
                        timer.Stop();
                        if (!Einstellungen.Open_With_Editor) {
                            if (Einstellungen.Aktive_Mode == Einstellungen.Mode.ScreenShotMode ||
                                Einstellungen.Aktive_Mode == Einstellungen.Mode.TrayMode) {
                                if (Einstellungen.Auto_QuickShot_Save) {
                                    Add_Autosave_Window(ScreenShotImage);
                                } else {
                                    Add_Quick_Save(AktiveControl.get_Pos(), ScreenShotImage);
                                }
                                return;
                            }
                        }
                        Screenshot_Finished?.Invoke(this, null);

                        return;
                    case ScreenShot_Type.Record:
                        // Captures the selected area first, then starts recording the same area.
                        Select_Region_ScreenShot(AktiveControl.get_Pos());
                        timer.Stop();
                        Add_Record_Control(AktiveControl.get_Pos());
                        return;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Copies a window-relative rectangle from the screen into ScreenShotImage. The size is
        /// multiplied by WinScale_X/Y to get pixels, and the origin is converted with
        /// PointToScreen. Example: (10, 20, 200, 100) at scale 1.5 gives a 300 × 150 bitmap. If the
        /// scaled size is under 5 pixels in either direction, it returns and ScreenShotImage keeps
        /// its old value.
        /// </summary>
        public void Select_Region_ScreenShot(Rect loc) {

            loc = new Rect(loc.X, loc.Y, loc.Width * Einstellungen.WinScale_X, loc.Height * Einstellungen.WinScale_Y);
            if (loc.Width < 5 || loc.Height < 5) {
                return;
            }

            ms = new System.IO.MemoryStream();
            int iWidth = (int) loc.Width;
            int iHeight = (int) loc.Height;

            using (var bitmap = new Bitmap(iWidth, iHeight)) {
                // CopyFromScreen fills the whole bitmap starting at the screen point, so it
                // includes whatever this overlay currently draws there.
                var g = System.Drawing.Graphics.FromImage(bitmap);
                var p = PointToScreen(new Point(loc.X, loc.Y));
                g.CopyFromScreen(new System.Drawing.Point((int) p.X, (int) p.Y), new System.Drawing.Point(0, 0),
                    bitmap.Size, CopyPixelOperation.SourceCopy);
                // Optional 2-pixel gray frame along the bitmap edges. The pen is centered on the
                // edge, so part of its width falls outside the bitmap.
                if (Einstellungen.ScreenShot_Border) { 
                    using (var border_pen = new System.Drawing.Pen(System.Drawing.Brushes.Gray, 2)) {
                        g.DrawRectangle(border_pen, new Rectangle(0, 0, bitmap.Size.Width, bitmap.Size.Height));
                    }
                }
               
                // Stored as PNG in memory and rewound so BitmapImage reads from the start.
                bitmap.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                bitmap.Dispose();
                g.Flush();
                g.Dispose();
                g = null;
            }

            // Releases the stream still attached to the previous image before that image is
            // replaced.
            if (ScreenShotImage != null) {
                if (ScreenShotImage.StreamSource != null) {
                    ScreenShotImage.StreamSource.Dispose();
                    ScreenShotImage.StreamSource.Close();
                }
            }

            ScreenShotImage = new BitmapImage();
            ScreenShotImage.BeginInit();
            // OnLoad decodes the whole stream during EndInit, so the stream can be disposed right
            // after. Freeze makes the image immutable and usable from other threads.
            ScreenShotImage.CacheOption = BitmapCacheOption.OnLoad;
            // The decode size equals the bitmap size, so no rescaling happens.
            ScreenShotImage.DecodePixelWidth = (int) loc.Width;
            ScreenShotImage.DecodePixelHeight = (int) loc.Height;
            ScreenShotImage.StreamSource = ms;
            ScreenShotImage.EndInit();
            ScreenShotImage.Freeze();

            ms.Dispose();
            ms.Close();
            ms = null;
        }

        /// <summary>
        /// Captures the bounding rectangle the same way as Select_Region_ScreenShot, then keeps
        /// only the pixels inside the free-hand polygon, leaving the rest transparent. It needs
        /// more than three points and a rectangle of at least 5 × 5 before scaling. Otherwise it
        /// returns and ScreenShotImage is unchanged.
        /// </summary>
        public void Select_Freehand_ScreenShot(List<Point> polyPoints, Rect loc) {
            if (polyPoints.Count <= 3) {
                return;
            }

            if (loc.Width < 5 || loc.Height < 5) {
                return;
            }

            loc = new Rect(loc.X, loc.Y, loc.Width * Einstellungen.WinScale_X, loc.Height * Einstellungen.WinScale_Y);

            // Points are made relative to the rectangle's top-left and scaled to pixels. Example:
            // scale 1.25, loc.Left 100 and a point at X 180 give (180 − 100) × 1.25 = 100. The
            // rescale above changes only the size, not loc.Left or loc.Top.
            System.Drawing.Point[] drawPoints = new System.Drawing.Point[polyPoints.Count];
            for (int i = 0; i < polyPoints.Count; i++) {
                var x = (polyPoints[i].X - loc.Left) * Einstellungen.WinScale_X;
                var y = (polyPoints[i].Y - loc.Top) * Einstellungen.WinScale_Y;

                drawPoints[i] = new System.Drawing.Point((int) x, (int) y);
            }
            

            ms = new System.IO.MemoryStream();

            // The polygon path is used both as the clip and, when enabled, as the border outline.
            var gp = new GraphicsPath();
            gp.AddPolygon(drawPoints);
            using (var img = new Bitmap((int)loc.Width, (int)loc.Height)) {
                var scrGraphics = System.Drawing.Graphics.FromImage(img);
                var p = PointToScreen(new Point(loc.X, loc.Y));
                scrGraphics.CopyFromScreen(new System.Drawing.Point((int)p.X, (int)p.Y), new System.Drawing.Point(0, 0), img.Size, System.Drawing.CopyPixelOperation.SourceCopy);

                scrGraphics.SetClip(gp, System.Drawing.Drawing2D.CombineMode.Replace);

                // The second bitmap starts transparent. Drawing the screen copy through the
                // polygon clip leaves everything outside the shape transparent, and PNG keeps that
                // alpha.
                var bitmap = new Bitmap(img.Width, img.Height);
                var g = System.Drawing.Graphics.FromImage(bitmap);
                g.SetClip(gp, System.Drawing.Drawing2D.CombineMode.Replace);
                g.DrawImageUnscaled(img, 0, 0);
                if (Einstellungen.ScreenShot_Border) {
                    using (var border_pen = new System.Drawing.Pen(System.Drawing.Brushes.Gray, 2)) {
                        g.DrawPath(border_pen, gp);
                    }
                }
              

                bitmap.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                var iWidth = bitmap.Width;
                var iHeight = bitmap.Height;
                scrGraphics.Flush();
                scrGraphics.Dispose();
                scrGraphics = null;

                g.Flush();
                g.Dispose();
                g = null;

                img.Dispose();
                bitmap.Dispose();

                // Same OnLoad and Freeze setup as the region capture, using the clipped bitmap's
                // size.
                ScreenShotImage = new BitmapImage();
                ScreenShotImage.BeginInit();
                ScreenShotImage.CacheOption = BitmapCacheOption.OnLoad;
                ScreenShotImage.DecodePixelWidth = iWidth;
                ScreenShotImage.DecodePixelHeight = iHeight;
                ScreenShotImage.StreamSource = ms;
                ScreenShotImage.EndInit();
                ScreenShotImage.Freeze();

                ms.Dispose();
                ms.Close();
                ms = null;
            }

            gp.Dispose();
            gp = null;
        }

        /// <summary>
        /// Ends a selection. It ignores the release while no control exists or the selection is
        /// under 5 units either way, so a click without dragging keeps the overlay waiting.
        /// Otherwise it stops the magnifier, lets the control finish, removes it from the grid and
        /// starts the capture timer.
        /// </summary>
        private void Screen_BG_Windows_MouseUp(object sender, MouseButtonEventArgs e) {
            if (AktiveControl == null)
                return;
            if (AktiveControl.get_Pos().Width < 5 || AktiveControl.get_Pos().Height < 5) {
                return;
            }
            Einstellungen.BildschirmLupe.Stop_Lupe();

            AktiveControl.Screen_MouseUp(sender,e);
            AktiveControl.UpdateLayout();

            BG_Grid.Children.Remove(AktiveControl);
            InvalidateVisual();
            UpdateLayout();

            // Setting Screenshot just after Start is enough: the tick cannot run before this
            // handler returns, because both run on the dispatcher thread.
            timer.Start();
            Screenshot = true;
        }

        /// <summary>
        /// Keeps the magnifier on the cursor, in screen coordinates, and forwards the move to the
        /// selection control.
        /// </summary>
        private void Screen_BG_Windows_MouseMove(object sender, MouseEventArgs e) {
            if (AktiveControl == null)
                return;

            if (Einstellungen.BildschirmLupe.Is_Working) {
                Einstellungen.BildschirmLupe.Update_Zoom(
                    PointToScreen(e.GetPosition(this)));
            }

            AktiveControl.Screen_MouseMove(sender, e);
        }

        private void Screen_BG_Windows_MouseDown(object sender, MouseButtonEventArgs e) {
            if (AktiveControl == null)
                return;

            AktiveControl.Screen_MouseDown(sender,e);
        }

        /// <summary>
        /// Arrow keys pass the cursor position, moved by one pixel, to Declarations.SetCursorPos.
        /// This applies only when Show_Lupe is on and the scale factor is exactly 1.0. Example:
        /// with the cursor at (400, 300), Left gives (399, 300).
        /// </summary>
        private void Screen_BG_Windows_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (Einstellungen.Show_Lupe && Einstellungen.Windows_Scale_Factor == 1.0) {
                Point pxp = PointToScreen(System.Windows.Input.Mouse.GetPosition(this));
                double x = pxp.X;
                double y = pxp.Y;

                if (e.Key == System.Windows.Input.Key.Left) {
                    Declarations.SetCursorPos((int)x - 1, (int)y);
                }
                if (e.Key == System.Windows.Input.Key.Right) {
                    Declarations.SetCursorPos((int)x + 1, (int)y);
                }
                if (e.Key == System.Windows.Input.Key.Up) {
                    Declarations.SetCursorPos((int)x, (int)y - 1);
                }
                if (e.Key == System.Windows.Input.Key.Down) {
                    Declarations.SetCursorPos((int)x, (int)y + 1);
                }
            }
        }

        /// <summary>
        /// Picks one fill per frame; the first match wins. Recording draws at opacity 0, so the
        /// overlay is fully clear. The start flash draws white at 50%. Live mode draws white at
        /// 0.005: almost invisible, but not fully transparent, so the layered window still takes
        /// mouse input. Otherwise the still backdrop is stretched over the window, or the 0.005
        /// fill is used if no image exists yet.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext) {
            if (Rec_Control != null) {
                drawingContext.PushOpacity(0.0);
                drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, Width, Height));

            } else if (Einstellungen.Screenshot_Start_Animation && ScreenAnimation) {
                drawingContext.PushOpacity(0.5);
                drawingContext.DrawRectangle(BG_Brush, null, new Rect(0, 0, Width, Height));
            } else if (Einstellungen.LiveShot) {
                drawingContext.PushOpacity(0.005);
                drawingContext.DrawRectangle(BG_Brush, null, new Rect(0, 0, Width, Height));
            } else {
                if (ScreenShotImage != null) {
                    drawingContext.DrawImage(ScreenShotImage, new Rect(0, 0, Width, Height));
                } else {
                    drawingContext.PushOpacity(0.005);
                    drawingContext.DrawRectangle(BG_Brush, null, new Rect(0, 0, Width, Height));
                }
            }
        }
    }
}
