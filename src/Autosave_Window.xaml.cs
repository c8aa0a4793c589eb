/*
 * Shows a small borderless, topmost notification window in the bottom-right corner of the primary
 * screen. It either shows a given save path or, given a screenshot, saves it as a PNG under a
 * dated AutoSave folder, copies it to the clipboard and shows a scaled preview. Both constructors
 * end in Start_Animation, where a one-second timer counts down. The window fades out on the second
 * tick and raises ScreenShot_Finished on the third. Mouse movement over the window pauses this,
 * leaving restarts it, and clicking opens the path shown in the label. Clear tears the window down
 * and must come last, since it nulls the timer that Start_Close uses.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.Windows.Media.Animation;

namespace Sniptool
{
    public partial class Autosave_Window : Window
    {
        /// <summary>
        /// Created in Start_Animation, so it is null until a constructor has finished and again
        /// after Clear.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Set by mouse movement and read on the next tick, which then stops the timer, so the
        /// pause takes effect up to one second later.
        /// </summary>
        private bool stop_close;
        /// <summary>
        /// Ticks counted since the last Start_Close: 2 starts the fade, 3 raises
        /// ScreenShot_Finished.
        /// </summary>
        private int seconds_to_close;

        public event EventHandler ScreenShot_Finished;

        protected virtual void OnScreenShot_Finished(EventArgs e)
        {
            // Raised from Timer_Tick with null event args; the window does not close itself, so a
            // subscriber is expected to react.
            ScreenShot_Finished?.Invoke(this, e);
        }

        #region Region Init window 
        private void Init_Window()
        {
            InitializeComponent();
            // All window commands are bound, but ResizeMode is NoResize, so the CanExecute
            // handlers below keep maximize, minimize and restore disabled and only close can run.
            CommandBindings.Add(new CommandBinding(
                SystemCommands.CloseWindowCommand,
                OnCloseWindow));
            CommandBindings.Add(new CommandBinding(
                SystemCommands.MaximizeWindowCommand,
                OnMaximizeWindow,
                OnCanResizeWindow));
            CommandBindings.Add(new CommandBinding(
                SystemCommands.MinimizeWindowCommand,
                OnMinimizeWindow,
                OnCanMinimizeWindow));
            CommandBindings.Add(new CommandBinding(
                SystemCommands.RestoreWindowCommand,
                OnRestoreWindow,
                OnCanResizeWindow));
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            this.UseLayoutRounding = true;
            this.SnapsToDevicePixels = true;
            // WPF allows AllowsTransparency only with WindowStyle None, so the style is set to
            // None before transparency is turned on.
            this.WindowStyle = System.Windows.WindowStyle.None;
            this.BorderThickness = new Thickness(0);
            this.Background = Brushes.Transparent;
            this.ResizeMode = System.Windows.ResizeMode.NoResize;
            this.Title = Sniptool.Einstellungen.Title;
            this.Topmost = true;
            ShowInTaskbar = false;
            this.AllowsTransparency = true;
            this.Cursor = System.Windows.Input.Cursors.Hand;
            Change_Color_Design(Sniptool.Einstellungen.Theme_BackgroundColor, Sniptool.Einstellungen.TextForeGroundColor, Sniptool.Einstellungen.ButtonActiveForegroundColor);
        }

        /// <summary>
        /// The four App.Current.Resources keys are application-wide, so every element that uses
        /// them through dynamic resources in any window changes colour too, not just this one.
        /// </summary>
        private void Change_Color_Design(Brush Color, Brush ForeGround, Brush Aktivate)
        {
            lbl_Path.Background = Color;
            lbl_Path.Foreground = ForeGround;
            BG_Grid.Background = Color;
            App.Current.Resources["WindowBackgroundColorBrush"] = Color;
            App.Current.Resources["ForegroundColorBrush"] = ForeGround;
            App.Current.Resources["BlueColorBrush"] = Aktivate;
            App.Current.Resources["HighlightColorBrush"] = Aktivate;
        }
        #endregion

        #region Region contructos
        public Autosave_Window(string save_file_path)
        {
            Init_Window();
            Width = 450;
            Height = 100;
            // Anchors the window near the primary screen's bottom-right corner, 5 pixels from the
            // right edge and 45 from the bottom.
            Left = SystemParameters.PrimaryScreenWidth - Width - 5;
            Top = SystemParameters.PrimaryScreenHeight - Height - 45;
            lbl_Path.Content = save_file_path;
            Start_Animation();
        }

        public Autosave_Window(BitmapImage screenshot)
        {
            Init_Window();
            // Largest side of the preview in pixels; height_lbl_path is extra height kept for the
            // path label under the image.
            int GES_Max_Size = 450;
            int height_lbl_path = 50;
            double scale = 1;
            if (screenshot.Width > screenshot.Height)
            {
                // screenshot.Width is a double, so this division is not integer division. For a
                // 900x300 image, scale is 450/900 = 0.5.
                scale = screenshot.Width > GES_Max_Size ? GES_Max_Size / screenshot.Width : 1;
            }
            else
            {
                scale = screenshot.Height > GES_Max_Size ? GES_Max_Size / screenshot.Height : 1;
            }
            // Margins are added before scaling, so for a 300x900 image (scale 0.5) Width is (300 +
            // left + right margin) * 0.5 and Height is (900 + top + bottom margin) * 0.5 + 50.
            Width = (screenshot.Width + Prev_Image.Margin.Left + Prev_Image.Margin.Right) * scale;
            Height = (screenshot.Height + Prev_Image.Margin.Top + Prev_Image.Margin.Bottom) * scale + height_lbl_path;
            Left = SystemParameters.PrimaryScreenWidth - Width - 5;
            Top = SystemParameters.PrimaryScreenHeight - Height - 45;
            // When scaling shrank the window below the image width, the image is stretched to fill
            // the smaller area; otherwise it is shown at its own size.
            if (screenshot.Width > Width)
            {
                Prev_Image.Stretch = System.Windows.Media.Stretch.UniformToFill;
            }
            else
            {
                Prev_Image.Stretch = System.Windows.Media.Stretch.None;
            }
            Prev_Image.Source = screenshot;
            string AutoSave_folder = System.IO.Path.Combine(Einstellungen.Sniptool_Folder, "AutoSave");
            if (!Directory.Exists(AutoSave_folder))
            {
                Directory.CreateDirectory(AutoSave_folder);
            }
            // The folder name comes from the current culture's short date, so all screenshots from
            // one day go into the same subfolder.
            string folder = AutoSave_folder + "/" + DateTime.Now.ToShortDateString();
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // Path.GetRandomFileName already returns a name with its own extension, so ".png" is
            // added after it.
            string file_name = folder + "/" + Path.GetRandomFileName() + ".png";
            var fileStream = new FileStream(file_name, FileMode.Create);
            var pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(screenshot));
            pngEncoder.Save(fileStream);
            pngEncoder.Frames.Clear();
            fileStream.Dispose();
            fileStream.Close();
            // Clears the clipboard, then puts the screenshot on it, so it can be pasted right
            // after saving.
            System.Windows.Clipboard.Clear();
            System.Windows.Clipboard.SetImage(screenshot);
            screenshot.StreamSource.Dispose();
            screenshot = null;
            // The label now holds the full saved path, which the click handlers pass to
            // Process.Start.
            lbl_Path.Content = file_name;
            Start_Animation();
        }
        #endregion

        #region Region Events
        /// <summary>
        /// Start_Animation also attaches this handler to the window's MouseDown, so a click
        /// anywhere on the window opens the path. Any exception is swallowed, for example when the
        /// file was moved.
        /// </summary>
        private void Prev_Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(lbl_Path.Content.ToString());
            }
            catch (Exception)
            {
            }
        }
        private void lbl_Path_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(lbl_Path.Content.ToString());
            }
            catch (Exception)
            {
            }
        }
        #endregion
        
        #region Region Animations
        /// <summary>
        /// Only the constructors call this, once each. It creates the timer, starts the countdown
        /// and attaches the mouse handlers that Clear later detaches.
        /// </summary>
        private void Start_Animation()
        {
            this.timer = new DispatcherTimer();
            this.timer.Interval = new TimeSpan(0, 0, 1); //Ruft alle 1 Sekunde den Tick auf 
            Start_Close();
            this.MouseMove += new MouseEventHandler(Autosave_Window_MouseMove);
            this.MouseLeave += new MouseEventHandler(Autosave_Window_MouseLeave);
            this.MouseDown += Prev_Image_MouseDown;
        }

        private void Autosave_Window_MouseLeave(object sender, MouseEventArgs e)
        {
            Start_Close();
        }

        private void Autosave_Window_MouseMove(object sender, MouseEventArgs e)
        {
            Stop_Close();
        }

        private void Stop_Close()
        {
            stop_close = true;
            Start_Opacity_Animation(1);
        }

        /// <summary>
        /// The handler is removed before it is added, so calling this again on each mouse leave
        /// never makes Timer_Tick run more than once per tick.
        /// </summary>
        private void Start_Close()
        {
            stop_close = false;
            seconds_to_close = 0;
            this.timer.Tick -= this.Timer_Tick;
            this.timer.Tick += this.Timer_Tick;
            this.timer.Start();
        }

        /// <summary>
        /// After the event on tick 3 the timer keeps running, but later counts match neither
        /// branch, so nothing more happens until Start_Close or Clear.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            seconds_to_close++;
            if (stop_close)
            {
                this.timer.Stop();
                seconds_to_close = 0;
            }
            else
            {
                if (seconds_to_close == 2)
                {
                    Start_Opacity_Animation(0);
                }
                if (seconds_to_close == 3)
                {
                    this.OnScreenShot_Finished(null);
                }
            }
        }
        /// <summary>
        /// Stops the timer, detaches the handlers and drops the preview and grid so the window's
        /// visuals can be released, then forces a blocking, compacting full collection and waits
        /// for finalizers. Afterwards the window cannot be used again, because timer, Prev_Image
        /// and BG_Grid are null.
        /// </summary>
        public void Clear()
        {
            this.timer.Stop();
            this.timer.IsEnabled = false;
            this.timer.Tick -= this.Timer_Tick;
            this.timer = null;
            Prev_Image.Source = null;
            Prev_Image = null;
            // A new delegate still removes the earlier one, because delegates with the same target
            // and method are equal.
            this.MouseMove -= new MouseEventHandler(Autosave_Window_MouseMove);
            this.MouseLeave -= new MouseEventHandler(Autosave_Window_MouseLeave);
            this.MouseDown -= Prev_Image_MouseDown;
            BG_Grid.Children.Clear();
            BG_Grid = null;
            Content = null;
            this.InvalidateVisual();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Animates from the current opacity to the target over one second, so the fade to 0
        /// started on tick 2 ends around tick 3. A new call replaces a running animation, which
        /// lets Stop_Close reverse a fade already in progress.
        /// </summary>
        private void Start_Opacity_Animation(int opacity)
        {
            DoubleAnimation myDoubleAnimation = new DoubleAnimation(opacity, new Duration(new TimeSpan(0, 0, 1)));
            BeginAnimation(Window.OpacityProperty, myDoubleAnimation);
        }
        #endregion


        #region Region Button Clicks
        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // With ResizeMode NoResize, which Init_Window sets, this is always false.
            e.CanExecute = (this.ResizeMode == ResizeMode.CanResize || this.ResizeMode == ResizeMode.CanResizeWithGrip);
        }

        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (this.ResizeMode != ResizeMode.NoResize);
        }

        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }
  
        #endregion
    }
}
