/*
 * User control that marks a rectangular region with a moving dashed outline and can play a short
 * fade on its Animation overlay. Update_Position places and sizes it from a Rect. Any rect other
 * than an all-zero one shows it and starts a 150 ms timer that keeps the outline moving.
 * Start_Animation runs a separate 5 ms timer that raises the overlay's opacity step by step until
 * it reaches 1, then resets it and raises ChangeCompleted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Sniptool {
    public partial class Save_Rectangle : UserControl {
        DispatcherTimer timer;
        DispatcherTimer timer_animation;
        /// <summary>
        /// Fade progress of the Animation overlay, counting up from 0 in steps of 0.1 and reset to
        /// 0 when a fade ends.
        /// </summary>
        double transparent;
        /// <summary>
        /// Toggled on each animation tick to pick which of the two dash offsets Save_Rect_1 gets.
        /// </summary>
        bool dash;

        /// <summary>
        /// Raised once per fade, after the overlay has been reset to fully transparent.
        /// </summary>
        public event EventHandler ChangeCompleted;
        protected virtual void OnChangeCompleted(EventArgs e) {
            ChangeCompleted?.Invoke(this, e);
        }

        public Save_Rectangle() {
            InitializeComponent();

            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 5);
            timer.Tick += timer_Tick;

            timer_animation = new DispatcherTimer();
            timer_animation.Interval = new TimeSpan(0, 0, 0, 0, 150);
            timer_animation.Tick += Timer_animation_Tick;

            Animation.Opacity = 0;
            Animation.Background = Einstellungen.Theme_BackgroundColor;

            this.SnapsToDevicePixels = true;
            this.UseLayoutRounding = true;

            Save_Rect_1.SnapsToDevicePixels = true;
            Save_Rect_1.UseLayoutRounding = true;
            Save_Rect_1.StrokeThickness = Win32_Helper.DPI_Down_Scale;

            Save_Rect_2.SnapsToDevicePixels = true;
            Save_Rect_2.UseLayoutRounding = true;
            Save_Rect_2.StrokeThickness = Win32_Helper.DPI_Down_Scale;
        }

        private void Timer_animation_Tick(object sender, EventArgs e) {
            dash = !dash;
            // Switching the offset between 5 and 0 shifts the dash pattern, so the outline appears
            // to march.
            if (dash) Save_Rect_1.StrokeDashOffset = 5;
            else Save_Rect_1.StrokeDashOffset = 0;
        }

        public void Start_Animation() {
            timer.Start();
        }

        public void Update_Position(Rect _rect) {
            this.Margin = new Thickness(_rect.Left, _rect.Top, 0, 0);
            this.Width = _rect.Width;
            this.Height = _rect.Height;
            
            BG_Grid.Width = this.Width;
            BG_Grid.Height = this.Height;

            lbl_info.Width = 150;

            // Only an all-zero rect hides the control, so an empty rect with a nonzero origin
            // still shows it.
            if (_rect != new Rect(0, 0, 0, 0)) { this.Visibility = Visibility.Visible; timer_animation.Start(); }
            else { this.Visibility = Visibility.Collapsed; timer_animation.Stop(); }
        }

        private void timer_Tick(object sender, EventArgs e) {
            if (transparent >= 1) {
                transparent = 0;
                Animation.Opacity = 0;
                Animation.InvalidateVisual();
                BG_Grid.InvalidateVisual();
                // Counter and opacity are reset before the event is raised, so a handler can call
                // Start_Animation to fade again from 0.
                timer.Stop();

                OnChangeCompleted(e);
            } else {
                transparent += 0.1;
                Animation.Opacity = transparent;
                Animation.InvalidateVisual();
                BG_Grid.InvalidateVisual();
            }
        }
    }
}
