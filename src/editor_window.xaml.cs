/*
 * Runs the screenshot editor. Images, text, stickers and pixel, blur or overlay areas become
 * MoveControl items on BG_Grid, and pen, shape, number and stamp strokes become DrawTools items;
 * both kinds are kept in lists shared with Z_Index_Helper. Most actions first call ZeichnenBeenden
 * to drop unfinished strokes and deselect everything. They then change one item, rebuild the
 * effect areas through the Update_PixelBlur_Visible and Update_PixelBlur_UpdateImage pair, and
 * record a change type in UndoRedo_Manager. Exports measure the visible items with
 * Update_ScreenBG_Area, render the grid into _saveBitmap in Save_Final_Image and pass it to a
 * helper.
 */
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Bitmap = System.Drawing.Bitmap;
namespace Sniptool
{
    public partial class Editor_Window
    {
        /// <summary>
        /// Every stroke placed on BG_Grid, finished or still being drawn; ZeichnenBeenden prunes
        /// the unfinished ones. Z_Index_Helper holds this same list instance, so code that replaces
        /// the list must point the helper at the new one, as Clear_DrawArea does.
        /// </summary>
        private List<DrawTools> DrawTools_List = new List<DrawTools>();
        /// <summary>
        /// Every MoveControl on BG_Grid, including those hidden by Remove_Aktive_Image, which only
        /// sets is_Visible to false. It is shared with Z_Index_Helper in the same way as
        /// DrawTools_List.
        /// </summary>
        private List<MoveControl> Controls_List = new List<MoveControl>();
        /// <summary>
        /// Non-null while a move is in progress: Move_All sets it for all items, and
        /// NewDraw_MouseDown sets it for one finished stroke. The BG_Grid mouse handlers forward
        /// their events to it, and ZeichnenBeenden drops it.
        /// </summary>
        private Move_All Verschieben;
        /// <summary>
        /// Selection input shown on BGBackground for the pixel, blur, overlay and copy tools; it is
        /// null while no selection is open. Its PositionSize is in view coordinates, so the Add_*
        /// methods add the scroll offsets to get grid coordinates.
        /// </summary>
        private Eingabe_Control Eingabe_PixelBlur;
        /// <summary>
        /// Currently selected control, or null. The image edit handlers below read it without a
        /// null test; they are reached through the image edit panel, which only
        /// Aktive_Control_MouseDown shows, and it sets this field first.
        /// </summary>
        private MoveControl Aktive_Control;
        /// <summary>
        /// Grid position for the picture made by the copy tool. Add_Image_Control uses it instead
        /// of its own placement while Copy_Control is true.
        /// </summary>
        private Point Copy_position = new Point(0, 0);
        /// <summary>
        /// Loaded once in the constructor. Editor_Window_Closing writes the current tool, text and
        /// background choices back into it before saving.
        /// </summary>
        private Editor_Settings Editor_Settings;
        /// <summary>
        /// Stroke that currently receives the mouse; null while no drawing tool is armed. Key
        /// presses are forwarded to it when it is one of the two number tools.
        /// </summary>
        private DrawTools Aktive_Drawtool;
        /// <summary>
        /// Type, color and size of the last armed tool, kept in these three fields so
        /// BG_Grid_MouseUp can arm a new stroke of the same kind as soon as the current one is
        /// finished.
        /// </summary>
        private Brush Aktive_Drawtool_Color;
        private int Aktive_Drawtool_Size;
        private DrawTools.DrawType Aktive_Drawtool_Type;
        /// <summary>
        /// Last export render, owned by this window. Save_Final_Image disposes the previous render
        /// before making a new one, and Save_Project disposes it after writing the preview. It
        /// stays null when rendering throws.
        /// </summary>
        private Bitmap _saveBitmap;
        /// <summary>
        /// Bounding box of the visible items in grid coordinates. The all-zero rect means nothing
        /// has been measured or there is nothing to export. The export buttons test for it, and
        /// ShowPreviewSave resets the box to that value when the preview frame is hidden.
        /// </summary>
        private Rect Finish_Image_Size;
        /// <summary>
        /// True between BTN_ADD_TEXT_MouseDown and the next click on the grid, which places a text
        /// control at that point.
        /// </summary>
        private bool Set_Text_Control;
        /// <summary>
        /// Size_Changed is set by Editor_Window_SizeChanged and State_Changed by OnStateChanged.
        /// change_timer consumes them, and whichever branch recenters clears both flags.
        /// </summary>
        private bool Size_Changed;
        private bool State_Changed;
        /// <summary>
        /// Ticks every 20 ms. It is started from LayoutUpdated and stopped after a recenter or in
        /// Clear.
        /// </summary>
        private DispatcherTimer change_timer;
        /// <summary>
        /// True only inside the copy timer's tick, around its call to Add_Image_Control. During
        /// that call the new picture is placed at Copy_position and Aktive_Control is kept, so the
        /// tick can then select it.
        /// </summary>
        private bool Copy_Control;

        /// <summary>
        /// Holds the sticker dialog only while BTN_ADD_STICKER_MouseDown runs; Add_Image_Control
        /// reads its category during that time.
        /// </summary>
        private Sticker_Explorer Win_Sticker_Explorer;
        /// <summary>
        /// Set each time the history dialog opens, and released after a project is loaded or in
        /// Clear.
        /// </summary>
        private History_Explorer Win_History_Explorer;

        /// <summary>
        /// Wires the custom window chrome commands, the window and grid events, the menu and option
        /// buttons, and the recenter timer. It also loads the saved editor settings into the tool
        /// bars and sets the initial canvas size and theme. The tool buttons receive their saved
        /// colors and sizes before ZeichnenBeenden puts the window into its idle state.
        /// </summary>
        public Editor_Window()
        {

            // Scale values are loaded before the XAML is built; the DpiChanged handler at the end
            // of the constructor loads them again when the window's DPI changes.
            Einstellungen.Load_Scale_and_Effects();
            InitializeComponent();

            // Routes the system window commands to the handlers at the end of this class. Maximize
            // and restore share OnCanResizeWindow, while minimize uses the looser
            // OnCanMinimizeWindow.
            CommandBindings.Add(
                new CommandBinding(
                    SystemCommands.CloseWindowCommand,
                    OnCloseWindow));
            CommandBindings.Add(
                new CommandBinding(
                    SystemCommands.MaximizeWindowCommand,
                    OnMaximizeWindow,
                    OnCanResizeWindow));
            CommandBindings.Add(
                new CommandBinding(
                    SystemCommands.MinimizeWindowCommand,
                    OnMinimizeWindow,
                    OnCanMinimizeWindow));
            CommandBindings.Add(
                new CommandBinding(
                    SystemCommands.RestoreWindowCommand,
                    OnRestoreWindow,
                    OnCanResizeWindow));

            Title = Einstellungen.Title;
            // Pixel snapping and layout rounding are set on both the window and BG_Grid. The grid
            // gets low quality bitmap scaling, while the rest of the window scales in high
            // quality.
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
            BG_Grid.SnapsToDevicePixels = true;
            BG_Grid.UseLayoutRounding = true;
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
            RenderOptions.SetBitmapScalingMode(BG_Grid, BitmapScalingMode.LowQuality);
            RenderOptions.SetEdgeMode(BG_Grid, EdgeMode.Unspecified);

            Closing += Editor_Window_Closing;
            KeyDown += Editor_Window_KeyDown;
            Loaded += Editor_Window_Loaded;
            MouseRightButtonDown += Editor_Window_MouseRightButtonDown;
            SizeChanged += Editor_Window_SizeChanged;
            LayoutUpdated += Editor_Window_LayoutUpdated;

            // Each capture button hands its selection mode to Windows_Helper; the editor does not
            // wait here for a result.
            Menu_Control.BTN_Rect_Select.MouseDown += BTN_Rect_Select_MouseDown;
            Menu_Control.BTN_Free_Select.MouseDown += BTN_Free_Select_MouseDown;
            Menu_Control.BTN_Window_Select.MouseDown += BTN_Window_Select_MouseDown;
            Menu_Control.BTN_Fullscreen_Select.MouseDown += BTN_Fullscreen_Select_MouseDown;
            Menu_Control.BTN_Timer_Select.MouseDown += BTN_Timer_Select_MouseDown;
            Menu_Control.BTN_ADD_IMAGE.MouseDown += BTN_ADD_IMAGE_MouseDown;
            Menu_Control.BTN_LOAD_PROJECT.MouseDown += BTN_LOAD_PROJECT_MouseDown;

            Menu_Control.BTN_ADD_STICKER.MouseDown += BTN_ADD_STICKER_MouseDown;
            Menu_Control.BTN_ADD_TEXT.MouseDown += BTN_ADD_TEXT_MouseDown;
            Menu_Control.BTN_PIXEL_IMAGE.MouseDown += BTN_PIXEL_IMAGE_MouseDown;
            Menu_Control.BTN_BLUR_IMAGE.MouseDown += BTN_BLUR_IMAGE_MouseDown;
            Menu_Control.BTN_OVERLAY_IMAGE.MouseDown += BTN_OVERLAY_IMAGE_MouseDown;
            Menu_Control.BTN_COPYCUT_IMAGE.MouseDown += BTN_COPYCUT_IMAGE_MouseDown;
            Menu_Control.BTN_MOVE_ALL.MouseDown += BTN_MOVE_ALL_MouseDown;

            Menu_Control.BTN_UNDO.MouseDown += BTN_UNDO_MouseDown;
            Menu_Control.BTN_REDO.MouseDown += BTN_REDO_MouseDown;

            // All five export buttons share the same MouseMove, MouseLeave and MouseWheel
            // handlers: hovering shows the export frame, leaving hides it, and the wheel changes
            // the margin around it.
            Menu_Control.BTN_COPY.MouseDown += BTN_COPY_MouseDown;
            Menu_Control.BTN_COPY.MouseMove += BTN_EXPORT_MouseMove;
            Menu_Control.BTN_COPY.MouseLeave += BTN_EXPORT_MouseLeave;
            Menu_Control.BTN_COPY.MouseWheel += BTN_EXPORT_MouseWheel;

            Menu_Control.BTN_SAVE.MouseDown += BTN_SAVE_MouseDown;
            Menu_Control.BTN_SAVE.MouseMove += BTN_EXPORT_MouseMove;
            Menu_Control.BTN_SAVE.MouseLeave += BTN_EXPORT_MouseLeave;
            Menu_Control.BTN_SAVE.MouseWheel += BTN_EXPORT_MouseWheel;

            Menu_Control.BTN_PRINT.MouseDown += BTN_PRINT_MouseDown;
            Menu_Control.BTN_PRINT.MouseMove += BTN_EXPORT_MouseMove;
            Menu_Control.BTN_PRINT.MouseLeave += BTN_EXPORT_MouseLeave;
            Menu_Control.BTN_PRINT.MouseWheel += BTN_EXPORT_MouseWheel;

            Menu_Control.BTN_SHOW_SHARE.MouseDown += BTN_SHOW_SHARE_MouseDown;
            Menu_Control.BTN_SHOW_SHARE.MouseMove += BTN_EXPORT_MouseMove;
            Menu_Control.BTN_SHOW_SHARE.MouseLeave += BTN_EXPORT_MouseLeave;
            Menu_Control.BTN_SHOW_SHARE.MouseWheel += BTN_EXPORT_MouseWheel;

            Menu_Control.BTN_UPLOAD.MouseDown += BTN_UPLOAD_MouseDown;
            Menu_Control.BTN_UPLOAD.MouseMove += BTN_EXPORT_MouseMove;
            Menu_Control.BTN_UPLOAD.MouseLeave += BTN_EXPORT_MouseLeave;
            Menu_Control.BTN_UPLOAD.MouseWheel += BTN_EXPORT_MouseWheel;

            Menu_Control.BTN_DELETE.MouseDown += BTN_DELETE_MouseDown;

            Index_Nav_Control.BTN_TOP.MouseDown += BTN_TOP_MouseDown;
            Index_Nav_Control.BTN_NACH_OBEN.MouseDown += BTN_NACH_OBEN_MouseDown;
            Index_Nav_Control.BTN_NACH_UNTEN.MouseDown += BTN_NACH_UNTEN_MouseDown;
            Index_Nav_Control.BTN_BOTTOM.MouseDown += BTN_BOTTOM_MouseDown;

            // The first instance is replaced by whatever Editor_Settings.Load returns, and every
            // later read of Editor_Settings uses that loaded object.
            Editor_Settings = new Editor_Settings();
            Editor_Settings = Editor_Settings.Load();

            // The saved text settings are loaded before OptionChanged is attached, so any event
            // raised while loading does not reach TextOptionen_OptionChanged.
            Text_Optionen_Control.Load(Editor_Settings.Text_Setting);
            Text_Optionen_Control.OptionChanged += TextOptionen_OptionChanged;

            Pixel_Optionen_Control.OptionChanged += Pixel_Optionen_Control_OptionChanged;
            Pixel_Optionen_Control.Slider_Scale.PreviewMouseDown += Slider_Scale_PreviewMouseDown;

            // Each tool button gets a new Color_Bar, two numbers that differ per tool, and the
            // size and color saved last time. Its ChangeCompleted handler arms that tool through
            // Add_DrawTool.
            DrawTools_Optionen_Control.BTN_MARKER.ChangeCompleted += BTN_MARKER_ChangeCompleted;
            DrawTools_Optionen_Control.BTN_MARKER.Add_Color_Bar(new Color_Bar(), 15, 40, Editor_Settings.Marker.Drawtool_Size, Editor_Settings.Marker.Drawtool_Color);
            DrawTools_Optionen_Control.BTN_TRANSPARENT_RECTANGLE.ChangeCompleted += BTN_TRANSPARENT_RECTANGLE_ChangeCompleted;
            DrawTools_Optionen_Control.BTN_TRANSPARENT_RECTANGLE.Add_Color_Bar(new Color_Bar(), 0, 5, Editor_Settings.Transparent_Rectangle.Drawtool_Size, Editor_Settings.Transparent_Rectangle.Drawtool_Color);

            DrawTools_Optionen_Control.BTN_STIFT.ChangeCompleted += BTN_STIFT_ChangeCompleted;
            DrawTools_Optionen_Control.BTN_STIFT.Add_Color_Bar(new Color_Bar(), 2, 15, Editor_Settings.Pen.Drawtool_Size, Editor_Settings.Pen.Drawtool_Color);

            DrawTools_Optionen_Control.BTN_SPRAY.ChangeCompleted += BTN_SPRAY_ChangeCompleted;
            DrawTools_Optionen_Control.BTN_SPRAY.Add_Color_Bar(new Color_Bar(), 10, 40, Editor_Settings.Spray.Drawtool_Size, Editor_Settings.Spray.Drawtool_Color);

            DrawTools_Optionen_Control.BTN_RECTANGLE.ChangeCompleted += BTN_RECTANGLE_ChangeCompleted;
            DrawTools_Optionen_Control.BTN_RECTANGLE.Add_Color_Bar(new Color_Bar(), 1, 15, Editor_Settings.Rectangle.Drawtool_Size, Editor_Settings.Rectangle.Drawtool_Color);

            DrawTools_Optionen_Control.BTN_FILLRECTANGLE.ChangeCompleted += BTN_FILLRECTANGLE_ChangeCompleted;
            DrawTools_Optionen_Control.BTN_FILLRECTANGLE.Add_Color_Bar(new Color_Bar(), 0, 0, Editor_Settings.Filled_Rectangle.Drawtool_Size, Editor_Settings.Filled_Rectangle.Drawtool_Color);
            // The filled rectangle is given 0 and 0 and has its preview and slider hidden, while
            // the two number tools show an ellipse preview instead.
            DrawTools_Optionen_Control.BTN_FILLRECTANGLE.Show_PreviewAndSlider(false);

            DrawTools_Optionen_Control.BTN_LINE.ChangeCompleted += BTN_LINE_ChangeCompleted;
            DrawTools_Optionen_Control.BTN_LINE.Add_Color_Bar(new Color_Bar(), 2, 15, Editor_Settings.Line.Drawtool_Size, Editor_Settings.Line.Drawtool_Color);

            DrawTools_Optionen_Control.BTN_ELLIPSE.ChangeCompleted += BTN_ELLIPSE_ChangeCompleted;
            DrawTools_Optionen_Control.BTN_ELLIPSE.Add_Color_Bar(new Color_Bar(), 2, 15, Editor_Settings.Ellipse.Drawtool_Size, Editor_Settings.Ellipse.Drawtool_Color);

            DrawTools_Optionen_Control.BTN_ARROW.ChangeCompleted += BTN_ARROW_ChangeCompleted;
            DrawTools_Optionen_Control.BTN_ARROW.Add_Color_Bar(new Color_Bar(), 2, 10, Editor_Settings.Arrow.Drawtool_Size, Editor_Settings.Arrow.Drawtool_Color);

            DrawTools_Optionen_Control.BTN_DOUBLE_ARROW.ChangeCompleted += BTN_DOUBLE_ARROW_ChangeCompleted;
            DrawTools_Optionen_Control.BTN_DOUBLE_ARROW.Add_Color_Bar(new Color_Bar(), 2, 10, Editor_Settings.Double_Arrow.Drawtool_Size, Editor_Settings.Double_Arrow.Drawtool_Color);

            DrawTools_Optionen_Control.BTN_NUMBER.ChangeCompleted += BTN_NUMBER_ChangeCompleted;
            DrawTools_Optionen_Control.BTN_NUMBER.Add_Color_Bar(new Color_Bar(), 4, 10, Editor_Settings.Number.Drawtool_Size, Editor_Settings.Number.Drawtool_Color);
            DrawTools_Optionen_Control.BTN_NUMBER.Show_Ellipse_Preview(true);

            DrawTools_Optionen_Control.BTN_FILL_NUMBER.ChangeCompleted += BTN_FILL_NUMBER_ChangeCompleted;
            DrawTools_Optionen_Control.BTN_FILL_NUMBER.Add_Color_Bar(new Color_Bar(), 4, 10, Editor_Settings.Filled_Number.Drawtool_Size, Editor_Settings.Filled_Number.Drawtool_Color);
            DrawTools_Optionen_Control.BTN_FILL_NUMBER.Show_Ellipse_Preview(true);

            DrawTools_Optionen_Control.BTN_STAMP.MouseDown += new MouseButtonEventHandler(BTN_STAMP_MouseDown);
            DrawTools_Optionen_Control.BTN_STAMP_OPTIONS.MouseDown += new MouseButtonEventHandler(BTN_STAMP_OPTIONS_MouseDown);

            // Both events reach Box_Comment_SelectionChanged. PreviewMouseDown passes null event
            // args, which that handler never reads.
            ImageEdit_Optionen_Control.box_Comment.SelectionChanged += new SelectionChangedEventHandler(Box_Comment_SelectionChanged);
            ImageEdit_Optionen_Control.box_Comment.PreviewMouseDown += new MouseButtonEventHandler(Box_Comment_PreviewMouseDown);

            ImageEdit_Optionen_Control.BTN_CUT_IMAGE.MouseDown += BTN_CUT_IMAGE_MouseDown;
            ImageEdit_Optionen_Control.BTN_SHADOW.MouseDown += BTN_SHADOW_MouseDown;
            ImageEdit_Optionen_Control.BTN_GLOW.MouseDown += BTN_GLOW_MouseDown;
            ImageEdit_Optionen_Control.BTN_ROTATE.MouseDown += BTN_ROTATE_MouseDown;
            ImageEdit_Optionen_Control.BTN_FLIP_X.MouseDown += BTN_FLIP_X_MouseDown;
            ImageEdit_Optionen_Control.BTN_FLIP_Y.MouseDown += BTN_FLIP_Y_MouseDown;
            ImageEdit_Optionen_Control.BTN_ZURÜCKSETZEN.MouseDown += BTN_ZURÜCKSETZEN_MouseDown;

            ImageEdit_Optionen_Control.BTN_FILTER.filter_Bar.BTN_GRAY_FILTER.MouseDown += BTN_GRAY_FILTER_MouseDown;
            ImageEdit_Optionen_Control.BTN_FILTER.filter_Bar.BTN_BLACKWHITE_FILTER.MouseDown += BTN_BLACKWHITE_FILTER_MouseDown;
            ImageEdit_Optionen_Control.BTN_FILTER.filter_Bar.BTN_NEGATIVE_FILTER.MouseDown += BTN_NEGATIVE_FILTER_MouseDown;
            ImageEdit_Optionen_Control.BTN_FILTER.filter_Bar.BTN_NONE_FILTER.MouseDown += BTN_NONE_FILTER_MouseDown;

            ImageEdit_Optionen_Control.BTN_OPACITY.MouseDown += BTN_OPACITY_MouseDown;
            // Slider moves apply the opacity live; only the mouse release records an undo step.
            ImageEdit_Optionen_Control.BTN_OPACITY.opacity_Bar.Slider_Opacity.ValueChanged += Slider_Opacity_ValueChanged;
            ImageEdit_Optionen_Control.BTN_OPACITY.opacity_Bar.Slider_Opacity.PreviewMouseUp += Slider_Opacity_PreviewMouseUp;

            ImageEdit_Optionen_Control.BTN_RESIZE.resize_Bar.BTN_RESIZE_OK.MouseDown += BTN_RESIZE_OK_MouseDown;
            ImageEdit_Optionen_Control.BTN_RESIZE.MouseDown += BTN_RESIZE_MouseDown;
            ImageEdit_Optionen_Control.BTN_RESIZE.resize_Bar.BTN_ORIGINAL_SIZE.MouseDown += BTN_ORIGINAL_SIZE_MouseDown;

            // Files dragged onto the canvas are imported as images by BG_Grid_Drop.
            BG_Grid.DragEnter += BG_Grid_DragEnter;
            BG_Grid.Drop += BG_Grid_Drop;

            // The canvas is made 200 wider and 250 taller than the virtual screen.
            // Move_To_CenterScreen uses the same 200 and 250 as margins against the window size.
            BG_Grid.Width = SystemParameters.VirtualScreenWidth + 200;
            BG_Grid.Height = SystemParameters.VirtualScreenHeight + 250;

            Change_Color_Design(Einstellungen.Theme_BackgroundColor, Einstellungen.ButtonForegroundColor, Einstellungen.ButtonActiveForegroundColor);

            // BTN_BG_CHANGE gets the grid now, but the saved background is applied only on
            // ContentRendered, after the window has rendered once.
            BTN_BG_CHANGE.Load(BG_Grid);
            ContentRendered += new EventHandler(delegate
            {
                BTN_BG_CHANGE.Set_Background(Editor_Settings.Background_Setting.BG_Count);
            });

            // Puts the window into its idle state: no armed tool, nothing selected, and the draw
            // tools panel shown.
            ZeichnenBeenden();

            // The export frame shown by Ctrl+C and Ctrl+S hides again once its flash has ended.
            Save_Rect.ChangeCompleted += new EventHandler(delegate
            {
                ShowPreviewSave(false);
            });

            // UndoRedo_Manager gets the menu's undo and redo buttons.
            UndoRedo_Manager.Undo_Button = Menu_Control.BTN_UNDO;
            UndoRedo_Manager.Redo_Button = Menu_Control.BTN_REDO;

            // Z_Index_Helper works on the same list instances as this window; Clear_DrawArea
            // points it at the new lists it creates.
            Z_Index_Helper.Controls_List = Controls_List;
            Z_Index_Helper.DrawTool_List = DrawTools_List;

            // The window cannot shrink below the width it was built with, and its height cannot
            // drop below 350.
            MinWidth = Width;
            MinHeight = 350;

            change_timer = new DispatcherTimer();
            change_timer.Interval = new TimeSpan(0, 0, 0, 0, 20);
            // Attached once here; Editor_Window_LayoutUpdated only starts the timer.
            change_timer.Tick += new EventHandler(delegate
            {
                // Size changes wait for the mouse. The second byte of the short returned for key 1
                // must be zero before recentering; while it is not, each 20 ms tick tries again.
                // BitConverter gives the bytes in machine order, which on little-endian systems
                // puts the high byte at index 1.
                if (Size_Changed)
                {
                    short state = Win32_Helper.GetAsyncKeyState(1); // MOUSEEVENT
                    if (BitConverter.GetBytes(state)[1] == 0)
                    {
                        Move_To_CenterScreen();
                        Size_Changed = false;
                        State_Changed = false;
                        change_timer.Stop();
                        change_timer.IsEnabled = false;
                    }
                }
                // A window state change recenters on the next tick without waiting for the mouse.
                // Either branch clears both flags and stops the timer; while neither flag is set,
                // a tick does nothing and the timer keeps running.
                if (State_Changed)
                {
                    Move_To_CenterScreen();
                    State_Changed = false;
                    Size_Changed = false;
                    change_timer.Stop();
                    change_timer.IsEnabled = false;
                }
            });

            // Scale values are reloaded whenever the window's DPI changes.
            DpiChanged += new DpiChangedEventHandler(delegate
            {
                Einstellungen.Load_Scale_and_Effects();
            });

        }
        /// <summary>
        /// LayoutUpdated fires after every layout pass, so the timer is restarted often; the tick
        /// itself decides from Size_Changed and State_Changed whether to recenter.
        /// </summary>
        private void Editor_Window_LayoutUpdated(object sender, EventArgs e)
        {

            if (Einstellungen.Auto_Update_CenterPosition)
            {
                change_timer.Start();
                change_timer.IsEnabled = true;
            }

        }
        private void Editor_Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            if (Einstellungen.Auto_Update_CenterPosition)
            {
                // Only a real size difference sets the flag, and the flag is never set while
                // Auto_Update_CenterPosition is off.
                if (e.NewSize != e.PreviousSize)
                    Size_Changed = true;
            }
        }

        /// <summary>
        /// A right click anywhere in the window leaves the current tool or mode.
        /// </summary>
        private void Editor_Window_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ZeichnenBeenden();
        }

        /// <summary>
        /// Restores the bounds and window state recorded by Save_last_position.
        /// Editor_Window_Loaded calls it only when Win_State_Helper reports an earlier run.
        /// </summary>
        private void Set_Last_Position(Last_Win_State _state)
        {
            Left = _state.Window_Position.X;
            Top = _state.Window_Position.Y;
            Width = _state.Window_Position.Width;
            Height = _state.Window_Position.Height;
            WindowState = _state.Window_State;
        }
        /// <summary>
        /// Called from Editor_Window_Closing. The values go to Win_State_Helper.Last_Editor_State,
        /// which Set_Last_Position reads on the next load.
        /// </summary>
        private void Save_last_position()
        {
            Win_State_Helper.Last_Editor_State.Window_Position = new Rect(Left, Top, Width, Height);
            Win_State_Helper.Last_Editor_State.Window_State = WindowState;
        }
        /// <summary>
        /// Runs when the window closes. It saves the project first if Auto_History_Save is on, then
        /// records the window bounds. Next it copies each tool button's current color and size, the
        /// text panel's settings and the background counter into Editor_Settings and writes them
        /// out. The constructor feeds these values back into the same buttons next time.
        /// </summary>
        private void Editor_Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Einstellungen.Auto_History_Save)
            {
                Save_Project();
            }

            Save_last_position();
            Editor_Settings.Marker = new DrawTool_Settings(DrawTools_Optionen_Control.BTN_MARKER.Color, DrawTools_Optionen_Control.BTN_MARKER.DrawSize);
            Editor_Settings.Transparent_Rectangle = new DrawTool_Settings(DrawTools_Optionen_Control.BTN_TRANSPARENT_RECTANGLE.Color, DrawTools_Optionen_Control.BTN_TRANSPARENT_RECTANGLE.DrawSize);
            Editor_Settings.Pen = new DrawTool_Settings(DrawTools_Optionen_Control.BTN_STIFT.Color, DrawTools_Optionen_Control.BTN_STIFT.DrawSize);
            Editor_Settings.Spray = new DrawTool_Settings(DrawTools_Optionen_Control.BTN_SPRAY.Color, DrawTools_Optionen_Control.BTN_SPRAY.DrawSize);
            Editor_Settings.Rectangle = new DrawTool_Settings(DrawTools_Optionen_Control.BTN_RECTANGLE.Color, DrawTools_Optionen_Control.BTN_RECTANGLE.DrawSize);
            Editor_Settings.Filled_Rectangle = new DrawTool_Settings(DrawTools_Optionen_Control.BTN_FILLRECTANGLE.Color, DrawTools_Optionen_Control.BTN_FILLRECTANGLE.DrawSize);
            Editor_Settings.Line = new DrawTool_Settings(DrawTools_Optionen_Control.BTN_LINE.Color, DrawTools_Optionen_Control.BTN_LINE.DrawSize);
            Editor_Settings.Ellipse = new DrawTool_Settings(DrawTools_Optionen_Control.BTN_ELLIPSE.Color, DrawTools_Optionen_Control.BTN_ELLIPSE.DrawSize);
            Editor_Settings.Arrow = new DrawTool_Settings(DrawTools_Optionen_Control.BTN_ARROW.Color, DrawTools_Optionen_Control.BTN_ARROW.DrawSize);
            Editor_Settings.Double_Arrow = new DrawTool_Settings(DrawTools_Optionen_Control.BTN_DOUBLE_ARROW.Color, DrawTools_Optionen_Control.BTN_DOUBLE_ARROW.DrawSize);
            Editor_Settings.Number = new DrawTool_Settings(DrawTools_Optionen_Control.BTN_NUMBER.Color, DrawTools_Optionen_Control.BTN_NUMBER.DrawSize);
            Editor_Settings.Filled_Number = new DrawTool_Settings(DrawTools_Optionen_Control.BTN_FILL_NUMBER.Color, DrawTools_Optionen_Control.BTN_FILL_NUMBER.DrawSize);
            Editor_Settings.Text_Setting = new Text_Settings(Text_Optionen_Control.Aktive_Size, Text_Optionen_Control.Aktive_Font.ToString(), Text_Optionen_Control.Aktive_aligment, Text_Optionen_Control.ForeGroundColor, Text_Optionen_Control.BackGroundColor);
            Editor_Settings.Background_Setting = new Background_Settings(BTN_BG_CHANGE.Counter);
            Editor_Settings.Save_Settings();
        }
        private void BTN_OPEN_FOLDER_MouseDown(object sender, MouseButtonEventArgs e)
        {

            Windows_Helper.Open_Sniptool_Folder();

        }
        /// <summary>
        /// The sender is expected to be a Time_Control. Its count becomes the screenshot delay in
        /// Einstellungen and is mirrored on the menu's timer button.
        /// </summary>
        private void BTN_Timer_Select_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Time_Control _control = sender as Time_Control;
            Einstellungen.Wait_Time_Screenshot = _control.Time_Count;
            Menu_Control.BTN_Timer_Select.Time_Count = _control.Time_Count;
        }

        /// <summary>
        /// Imports the file given as the first command line argument. GetCommandLineArgs puts the
        /// program path at index 0, so a length above 1 means a file was passed. Import errors are
        /// swallowed, and the editor then starts empty.
        /// </summary>
        private void Open_With()
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.GetLength(0) > 1)
            {
                try
                {
                    string Path = args[1];
                    Add_Image_Control(Edit_Images.Import_Image(Path));
                }
                catch (Exception)
                {
                }
            }
        }
        private void BTN_UPLOAD_HISTORY_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.Open_Upload(this);
        }

        /// <summary>
        /// The command line import runs before the last window position is restored; on the first
        /// run the position step is skipped.
        /// </summary>
        private void Editor_Window_Loaded(object sender, RoutedEventArgs e)
        {
            Open_With();
            if (!Win_State_Helper.Last_Editor_State.First_load())
            {
                Set_Last_Position(Win_State_Helper.Last_Editor_State);
            }

        }
        private void BTN_UNDO_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UNDO();
        }

        private void BTN_REDO_MouseDown(object sender, MouseButtonEventArgs e)
        {
            REDO();
        }

        /// <summary>
        /// Leaves any tool or mode before undoing, then rebuilds the effect areas, because the
        /// restored state may have moved, hidden or shown items beneath them. REDO follows the same
        /// steps.
        /// </summary>
        private void UNDO()
        {
            ZeichnenBeenden();
            UndoRedo_Manager.Undo();
            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();
        }

        private void REDO()
        {
            ZeichnenBeenden();
            UndoRedo_Manager.Redo();
            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();
        }

        /// <summary>
        /// Applies the theme to each panel and button bar and stores the foreground and active
        /// brushes back in Einstellungen. It then replaces four application-wide resource brushes,
        /// with the active brush stored under both BlueColorBrush and HighlightColorBrush. It is
        /// called at startup and after the options dialog.
        /// </summary>
        private void Change_Color_Design(Brush Color, Brush ForeGround, Brush Aktivate)
        {
            BTN_LOGO.Set_BackGround(Color, ForeGround);
            Menu_Control.Set_BackGround(Color, ForeGround);

            BTN_OPTIONS.Set_BackGround(Color, ForeGround);
            BTN_UPLOAD_HISTORY.Set_BackGround(Color, ForeGround);
            BTN_OPEN_FOLDER.Set_BackGround(Color, ForeGround);

            DrawTools_Optionen_Control.Set_BackGround(Color, ForeGround);
            ImageEdit_Optionen_Control.Set_BackGround(Color, ForeGround);
            Text_Optionen_Control.Set_BackGround(Color, ForeGround);
            Pixel_Optionen_Control.Set_BackGround(Color, ForeGround);

            BG_Options.Background = Color;
            BG_Options_Shadow_Grid.Background = Color;

            Menu_Control.Set_BackGround(Color, ForeGround);
            Index_Nav_Control.Set_BackGround(Color, ForeGround);

            Einstellungen.ButtonForegroundColor = ForeGround;
            Einstellungen.ButtonActiveForegroundColor = Aktivate;

            Application.Current.Resources["WindowBackgroundColorBrush"] = Color;
            Application.Current.Resources["ForegroundColorBrush"] = ForeGround;

            Application.Current.Resources["BlueColorBrush"] = Aktivate;
            Application.Current.Resources["HighlightColorBrush"] = Aktivate;

            InvalidateVisual();
            UpdateLayout();
        }

        /// <summary>
        /// Filters never change Edit_Image: each filter builds its picture from Edit_Image into
        /// AktiveImage.Source, and this handler copies Edit_Image back. The Filter flag tells the
        /// flip and rotate handlers whether the shown picture differs from Edit_Image.
        /// </summary>
        private void BTN_NONE_FILTER_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Aktive_Control.AktiveImage.Source = Aktive_Control.Edit_Image;
            Aktive_Control.Filter = false;

            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Filter_Image);

        }

        /// <summary>
        /// Like the other filters, this starts from Edit_Image, so choosing two filters in a row
        /// does not stack them; the later one replaces the earlier one.
        /// </summary>
        private void BTN_NEGATIVE_FILTER_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Aktive_Control.AktiveImage.Source = GetFilter.GetFilterImage(GetFilter.NegativeFilter(), Aktive_Control.Edit_Image);
            Aktive_Control.Filter = true;

            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Filter_Image);

        }

        private void BTN_BLACKWHITE_FILTER_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Aktive_Control.AktiveImage.Source = GetFilter.GetFilterImage(GetFilter.BlackWhiteFilter(), Aktive_Control.Edit_Image);
            Aktive_Control.Filter = true;

            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Filter_Image);
        }

        private void BTN_GRAY_FILTER_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Aktive_Control.AktiveImage.Source = GetFilter.GetFilterImage(GetFilter.GrayFilter(), Aktive_Control.Edit_Image);
            Aktive_Control.Filter = true;

            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Filter_Image);

        }

        /// <summary>
        /// Loads the selected control's current transparency into the slider before the user moves
        /// it.
        /// </summary>
        private void BTN_OPACITY_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ImageEdit_Optionen_Control.BTN_OPACITY.opacity_Bar.Set_Opacity(Aktive_Control.Transparent);
        }

        /// <summary>
        /// Applies every slider step to the selected control at once. No undo step is recorded
        /// here, so a whole drag produces a single entry in Slider_Opacity_PreviewMouseUp.
        /// </summary>
        private void Slider_Opacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Aktive_Control.Transparent = ImageEdit_Optionen_Control.BTN_OPACITY.opacity_Bar.Transparent;
            Aktive_Control.Set_Transparent();
        }

        private void Slider_Opacity_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Transparent);

        }

        /// <summary>
        /// Returns the selected control to its reset state through Zurücksetzen, then refreshes the
        /// effect areas and records Reset_Image.
        /// </summary>
        private void BTN_ZURÜCKSETZEN_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Aktive_Control.Zurücksetzen();

            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Reset_Image);

        }

        /// <summary>
        /// Toggles the shadow flag, applies it and then Add_Effect, recording one undo entry per
        /// click. The glow handler below works the same way.
        /// </summary>
        private void BTN_SHADOW_MouseDown(object sender, MouseButtonEventArgs e)
        {

            Aktive_Control.Shadow = !Aktive_Control.Shadow;
            Aktive_Control.Set_Shadow();
            Aktive_Control.Add_Effect();

            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Shadow_Image);

        }

        private void BTN_GLOW_MouseDown(object sender, MouseButtonEventArgs e)
        {

            Aktive_Control.Glow = !Aktive_Control.Glow;
            Aktive_Control.Set_Glow();
            Aktive_Control.Add_Effect();

            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Glow_Image);

        }

        private void Box_Comment_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Box_Comment_SelectionChanged(sender, null);
        }

        /// <summary>
        /// Does nothing while no control is selected or no item is chosen. Otherwise the chosen
        /// item's Tag, as a string, becomes the control's comment.
        /// </summary>
        private void Box_Comment_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Aktive_Control == null)
                return;

            if (ImageEdit_Optionen_Control.box_Comment.SelectedItem != null)
            {
                ComboBoxItem comboItem = ImageEdit_Optionen_Control.box_Comment.SelectedItem as ComboBoxItem;
                Aktive_Control.Set_Comment(comboItem.Tag.ToString());
            }
        }

        /// <summary>
        /// Toggles crop mode on the selected control. When Aktivate_Cut_Image produces a
        /// Cut_Control, a handler on its cut button crops the picture, refreshes the effect areas
        /// and records Cropped_Image.
        /// </summary>
        private void BTN_CUT_IMAGE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Aktive_Control.Cropped = !Aktive_Control.Cropped;
            Aktive_Control.Aktivate_Cut_Image();

            if (Aktive_Control.Cut_Control == null)
                return;

            Aktive_Control.Cut_Control.BTN_CUT.MouseDown += new MouseButtonEventHandler(delegate
            {

                Aktive_Control.Cut_AktiveImage();

                Update_PixelBlur_Visible();
                Update_PixelBlur_UpdateImage();

                UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Cropped_Image);

            });

        }

        /// <summary>
        /// Original_Size is passed to Set_Size as it is, while BTN_RESIZE_OK_MouseDown first scales
        /// the typed size by DPI_Down_Scale. Focus moves back to BG_Grid afterwards.
        /// </summary>
        private void BTN_ORIGINAL_SIZE_MouseDown(object sender, MouseButtonEventArgs e)
        {

            double w = ImageEdit_Optionen_Control.BTN_RESIZE.resize_Bar.Original_Size.Width;
            double h = ImageEdit_Optionen_Control.BTN_RESIZE.resize_Bar.Original_Size.Height;

            Aktive_Control.Set_Size(w, h);

            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Resize_Image);

            BG_Grid.Focus();

        }

        /// <summary>
        /// Fills the resize bar with the selected control's current size and its Cut_Rectangle.
        /// </summary>
        private void BTN_RESIZE_MouseDown(object sender, MouseButtonEventArgs e)
        {

            ImageEdit_Optionen_Control.Set_Size(Aktive_Control.Aktive_Rectangle.Width, Aktive_Control.Aktive_Rectangle.Height, Aktive_Control.Cut_Rectangle);

        }

        /// <summary>
        /// The typed size is scaled down before Set_Size. Example: with a DPI_Down_Scale of 0.8, a
        /// typed size of 500 by 250 becomes 400 by 200.
        /// </summary>
        private void BTN_RESIZE_OK_MouseDown(object sender, MouseButtonEventArgs e)
        {

            double W = ImageEdit_Optionen_Control.BTN_RESIZE.resize_Bar.Get_NEW_Size().Width;
            double H = ImageEdit_Optionen_Control.BTN_RESIZE.resize_Bar.Get_NEW_Size().Height;

            double w = W * Win32_Helper.DPI_Down_Scale;
            double h = H * Win32_Helper.DPI_Down_Scale;

            Aktive_Control.Set_Size(w, h);

            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Resize_Image);

            BG_Grid.Focus();

        }

        /// <summary>
        /// The shown picture is flipped first. If a filter is on, Edit_Image is flipped separately
        /// so the unfiltered source keeps the same orientation; otherwise Edit_Image simply takes
        /// the flipped picture, and both fields hold the same image. The Y button passes 1 and -1,
        /// the X button -1 and 1.
        /// </summary>
        private void BTN_FLIP_Y_MouseDown(object sender, MouseButtonEventArgs e)
        {

            Aktive_Control.AktiveImage.Source = Edit_Images.Flip(Aktive_Control.AktiveImage.Source as BitmapImage, 1, -1);

            if (Aktive_Control.Filter)
            {

                Aktive_Control.Edit_Image = Edit_Images.Flip(Aktive_Control.Edit_Image, 1, -1);

            }

            else
            {

                Aktive_Control.Edit_Image = Aktive_Control.AktiveImage.Source as BitmapImage;

            }

            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Flip_Image);

        }

        private void BTN_FLIP_X_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Aktive_Control.AktiveImage.Source = Edit_Images.Flip(Aktive_Control.AktiveImage.Source as BitmapImage, -1, 1);

            if (Aktive_Control.Filter)
            {

                Aktive_Control.Edit_Image = Edit_Images.Flip(Aktive_Control.Edit_Image, -1, 1);

            }

            else
            {

                Aktive_Control.Edit_Image = Aktive_Control.AktiveImage.Source as BitmapImage;

            }

            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Flip_Image);

        }

        /// <summary>
        /// The center is taken before rotating. Example: point_1 at 100, 50 with a 400 by 200
        /// control gives a center of 300, 150. After RotateImage and Set_Size with the new picture
        /// size, Rotate_Center_Position places the control around that same center. Edit_Image
        /// follows the same filter rule as in the flip handlers.
        /// </summary>
        private void BTN_ROTATE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point center = new Point(Aktive_Control.point_1.X + Aktive_Control.Width / 2,
                                            Aktive_Control.point_1.Y + Aktive_Control.Height / 2
                                   );

            Aktive_Control.AktiveImage.Source = Edit_Images.RotateImage(Aktive_Control.AktiveImage.Source as BitmapImage);
            Aktive_Control.Set_Size(Aktive_Control.AktiveImage.Source.Width, Aktive_Control.AktiveImage.Source.Height);

            if (Aktive_Control.Filter)
            {

                Aktive_Control.Edit_Image = Edit_Images.RotateImage(Aktive_Control.Edit_Image);

            }

            else
            {

                Aktive_Control.Edit_Image = Aktive_Control.AktiveImage.Source as BitmapImage;

            }

            Edit_Images.Rotate_Center_Position(Aktive_Control, center);

            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Rotate_Image);

        }

        /// <summary>
        /// Only the first dropped file is imported. GetData returns null when no file list is
        /// present, and import errors are swallowed.
        /// </summary>
        private void BG_Grid_Drop(object sender, System.Windows.DragEventArgs e)
        {

            string[] paths = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop, true);
            if (paths != null)
            {
                try
                {
                    Add_Image_Control(Edit_Images.Import_Image(paths[0]));
                }
                catch (Exception)
                {
                }
            }

        }

        /// <summary>
        /// Accepts the drag only when it carries a file list; other data keeps its default effect.
        /// </summary>
        private void BG_Grid_DragEnter(object sender, System.Windows.DragEventArgs e)
        {

            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop, false) == true)
            {
                e.Effects = System.Windows.DragDropEffects.Move;
            }

        }

        /// <summary>
        /// Applies every text panel setting to the selected text control and records one undo entry
        /// per change. Nothing happens without a selection or for a non-text control.
        /// </summary>
        private void TextOptionen_OptionChanged(object sender, EventArgs e)
        {
            if (Aktive_Control == null || !Aktive_Control.Text_Control)
                return;

            Aktive_Control.Set_Font(Text_Optionen_Control.Aktive_Font);
            Aktive_Control.Set_Font_Size(Text_Optionen_Control.Aktive_Size);
            Aktive_Control.Set_Text_Alignment(Text_Optionen_Control.Aktive_aligment);
            Aktive_Control.Set_Text_BackgroundColor(Text_Optionen_Control.BackGroundColor);
            Aktive_Control.Set_text_ForegroundColor(Text_Optionen_Control.ForeGroundColor);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Change_Text_Options);
        }
        /// <summary>
        /// Stores the new scale on the selected effect control, refreshes the effect areas and
        /// records Change_Pixel_Options.
        /// </summary>
        private void Pixel_Optionen_Control_OptionChanged(object sender, EventArgs e)
        {
            if (Aktive_Control == null)
                return;

            // The area is rebuilt without its frame and the draw tools, as when it is added.
            Aktive_Control.Pixel_Blur_Scale = Pixel_Optionen_Control.Scale;
            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Change_Pixel_Options);
        }
        /// <summary>
        /// Pressing the scale slider clears the selected control's picture and asks the control to
        /// redraw before the value changes.
        /// </summary>
        private void Slider_Scale_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Aktive_Control == null)
                return;

            Aktive_Control.AktiveImage.Source = null;
            Aktive_Control.InvalidateVisual();

        }

        /// <summary>
        /// Only the left Ctrl key counts as Ctrl. Paste is checked first, and a failed paste
        /// returns from the whole handler. Escape and Delete follow, then every key goes to an
        /// armed number tool, and finally Ctrl with Z, Y, H and S is handled.
        /// </summary>
        private void Editor_Window_KeyDown(object sender, KeyEventArgs e)
        {

            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                // The clipboard picture is encoded to PNG, loaded into a System.Drawing bitmap to
                // stamp it with Win32_Helper.DPI, encoded again and loaded into a frozen
                // BitmapImage. CacheOption OnLoad reads the stream completely during EndInit,
                // which is what lets both streams be closed after Add_Image_Control.
                if (e.Key == Key.V)
                {
                    try
                    {

                        BitmapSource img = System.Windows.Clipboard.GetImage();
                        MemoryStream memStream = new MemoryStream();
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(img));
                        encoder.Save(memStream);

                        Bitmap bitmap = new Bitmap(memStream);
                        bitmap.SetResolution(Win32_Helper.DPI, Win32_Helper.DPI);
                        MemoryStream memStreamContainer = new MemoryStream();
                        bitmap.Save(memStreamContainer, System.Drawing.Imaging.ImageFormat.Png);
                        bitmap.Dispose();
                        memStreamContainer.Position = 0;

                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = memStreamContainer;
                        image.EndInit();
                        image.Freeze();
                        Add_Image_Control(image);

                        memStreamContainer.Close();
                        memStreamContainer.Dispose();
                        memStreamContainer = null;

                        memStream.Close();
                        memStream.Dispose();
                        memStream = null;

                        img = null;
                        image = null;
                    }
                    catch (Exception)
                    {
                        // Any failure in the paste ends the handler, so none of the later key
                        // checks run for this key press.
                        return;
                    }
                }
                // Shows the export frame and starts its flash before copying;
                // Save_Rect.ChangeCompleted hides the frame again.
                if (e.Key == Key.C)
                {
                    ZeichnenBeenden();
                    ShowPreviewSave(true);
                    Save_Rect.Start_Animation();
                    Save_To_ClipBoard();
                }
            }

            if (e.Key == Key.Escape)
            {
                ZeichnenBeenden();
            }
            // Delete hides the selected control through Remove_Aktive_Image; without a selection
            // it does nothing.
            if (e.Key == Key.Delete)
            {
                Remove_Aktive_Image();
            }

            // Escape was handled above and cleared Aktive_Drawtool, so it never reaches
            // Set_Number; Delete and every other key do.
            if(Aktive_Drawtool != null)
            {
                if(Aktive_Drawtool.AktiveType == DrawTools.DrawType.Number || Aktive_Drawtool.AktiveType == DrawTools.DrawType.FillNumber)
                {
                    (Aktive_Drawtool as DrawNumber).Set_Number(e.Key); 
                }
            }

            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (e.Key == Key.Z)
                {
                    UNDO();
                }
                if (e.Key == Key.Y)
                {
                    REDO();
                }
                // Ctrl+H does what the move all button does: recenter when auto centering is on,
                // otherwise toggle canvas move mode.
                if (e.Key == Key.H)
                {
                    if (Einstellungen.Auto_Update_CenterPosition)
                    {
                        Move_To_CenterScreen();
                    }
                    else
                    {
                        Move_All();
                    }
                }
                // Unlike Ctrl+C, this writes the project to the history folder. Save_Project does
                // nothing when no visible item exists.
                if (e.Key == Key.S)
                {
                    ShowPreviewSave(true);
                    Save_Rect.Start_Animation();
                    Save_Project();
                }
            }
        }

        /// <summary>
        /// Middle of the window moved 80 up, rounded to two places and then up to whole numbers.
        /// Example: a render size of 1001 by 700 gives 500.5, which becomes 501, and 350 minus 80,
        /// which stays 270.
        /// </summary>
        private Point Get_CenterPoint()
        {
            double x = Math.Round(RenderSize.Width / 2, 2);
            double y = Math.Round(RenderSize.Height / 2 - 80, 2);

            return new Point((int)Math.Ceiling(x), (int)Math.Ceiling(y));

        }

        /// <summary>
        /// Moves all items so their bounding box lands at Get_CenterPoint, and records Move_All for
        /// undo. It does nothing when there are no items, when the box is all zero, when the box's
        /// X or Y is exactly 0, or when the box is not smaller than the window minus 200 in width
        /// and 250 in height. For a 1200 by 800 window the content must be under 1000 by 550.
        /// </summary>
        private void Move_To_CenterScreen()
        {

            if (Controls_List.Count == 0 && DrawTools_List.Count == 0)
                return;

            Move_All move = new Move_All(Controls_List, DrawTools_List);
            // Layout is updated before the box is measured, so it reflects the current positions.
            UpdateLayout();
            Rect rect = move.Get_CenterPoint();

            if (rect == new Rect(0, 0, 0, 0))
                return;

            double Center_X = Get_CenterPoint().X;
            double Center_Y = Get_CenterPoint().Y;

            if (rect.X != 0 && rect.Y != 0)
            {
                if (rect.Width < RenderSize.Width - 200)
                {
                    if (rect.Height < RenderSize.Height - 250)
                    {
                        // Get_Abstand takes the box's top-left corner as the reference before
                        // Move_All_TO_POINT moves everything to the center point.
                        move.Get_Abstand(new Point(rect.X, rect.Y));
                        move.Move_All_TO_POINT(new Point((int)Center_X, (int)Center_Y));
                        UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Move_All);
                    }
                }
            }

            // Zurücksetzen runs whether or not anything moved.
            move.Zurücksetzen();
            move = null;
        }

        /// <summary>
        /// True as soon as one control or one stroke is visible; hidden items alone do not count.
        /// </summary>
        private bool Can_Save_Project()
        {
            for (int i = 0; i < Controls_List.Count; i++)
            {
                if (Controls_List[i].is_Visible)
                    return true;
            }
            for (int i = 0; i < DrawTools_List.Count; i++)
            {
                if (DrawTools_List[i].is_Visible)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the items to History_Folder/editor_files/name.snip and the rendered picture to
        /// History_Folder/name.png. The name is Loadet_Path when a project was loaded or saved
        /// before, so later saves overwrite the same pair; otherwise it is a random file name
        /// without its extension. Load_Project's fallback looks for the PNG in that same place.
        /// </summary>
        private void Save_Project()
        {
            if (!Can_Save_Project())
                return;

            string Path = Einstellungen.History_Folder;
            string Save_Path;

            if (Einstellungen.Loadet_Path != string.Empty)
            {
                Save_Path = Einstellungen.Loadet_Path;
            }
            else
            {
                Save_Path = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName());
            }

            Save_Load_Helper.Save(Controls_List, DrawTools_List, Path + "/editor_files/" + Save_Path + ".snip");

            Save_Final_Image();

            // Save_Final_Image catches its own errors, so _saveBitmap is null here if rendering
            // failed; the project is then kept without its preview.
            if (_saveBitmap != null)
            {
                _saveBitmap.Save(Path + @"/" + Save_Path + ".png", System.Drawing.Imaging.ImageFormat.Png);
                _saveBitmap.Dispose();
                _saveBitmap = null;
            }

            // Remembering the name makes the next save in this session reuse it; Clear_DrawArea
            // resets it to empty.
            Einstellungen.Loadet_Path = Save_Path;
        }
        /// <summary>
        /// Clears the canvas, undo history and Loadet_Path, then recreates each saved control
        /// through the Add_* method for its kind and each saved stroke directly on the grid.
        /// Clear_DrawArea scrolls to the top-left, so the scroll offsets that the effect Add_*
        /// methods add are zero during loading.
        /// </summary>
        private void Load_Project(string Filename)
        {
            Clear_DrawArea();

            Save_Project Save_Project = new Save_Project();
            Save_Project = Save_Project.Load_File(Filename);

            if (Save_Project != null)
            {
                for (int i = 0; i < Save_Project.Save_Controls.Count; i++)
                {
                    MoveControl _control = Save_Load_Helper.Get_Control(Save_Project.Save_Controls[i]);

                    if (_control != null)
                    {
                        // The kind is chosen by the first flag that is set, in the order pixel,
                        // blur, overlay, text; anything else is added as a plain image from its
                        // saved picture. Each control is deselected after it is added.
                        if (_control.Pixel_Control)
                        {
                            Add_Pixel_Control(_control);
                        }
                        else if (_control.Blur_Control)
                        {
                            Add_Blur_Control(_control);
                        }
                        else if (_control.Overlay_Control)
                        {
                            Add_OverLay_Control(_control);
                        }
                        else if (_control.Text_Control)
                        {
                            Add_Text_Control(new Point(0, 0), _control);
                        }
                        else
                        {
                            Add_Image_Control(null, _control);
                        }
                        _control.Set_Aktive(false);
                    }
                }

                for (int i = 0; i < Save_Project.Save_DrawTools.Count; i++)
                {
                    DrawTools _drawtool = Save_Load_Helper.Get_DrawTool(Save_Project.Save_DrawTools[i]);
                    if (_drawtool != null)
                    {
                        // Loaded strokes get the same handlers and Z index 500 as strokes armed in
                        // Add_DrawTool, and Finish_DrawTool is called on each once it is in the
                        // grid.
                        _drawtool.MouseRightButtonDown += AktiveStift_MouseRightButtonDown;
                        _drawtool.MouseDown += NewDraw_MouseDown;
                        DrawTools_List.Add(_drawtool);
                        Panel.SetZIndex(_drawtool, 500);
                        BG_Grid.Children.Add(_drawtool);
                        _drawtool.Finish_DrawTool();
                    }
                }
            }
            else
            {
                // When the .snip file cannot be read, the matching PNG preview, one folder above
                // editor_files, is imported as a single image instead.
                Add_Image_Control(Edit_Images.Import_Image(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(Filename)), System.IO.Path.GetFileNameWithoutExtension(Filename) + ".png")));
            }

            Save_Project = null;
            // The name is taken from the file even when only the PNG fallback was used. Example:
            // H/editor_files/abc.snip gives the fallback H/abc.png and a Loadet_Path of abc, so
            // the next save writes both files under abc again.
            Einstellungen.Loadet_Path = System.IO.Path.GetFileNameWithoutExtension(Filename);
            // Ends in the idle state, which also deselects the last added control.
            ZeichnenBeenden();
        }

        /// <summary>
        /// Hides rather than removes: the control stays in Controls_List and on the grid with
        /// is_Visible false, which Can_Save_Project, Update_ScreenBG_Area and the effect refresh
        /// all skip. The undo entry is recorded after hiding; then the Z order is sorted again and
        /// every control is deselected.
        /// </summary>
        public void Remove_Aktive_Image()
        {
            if (Aktive_Control == null)
                return;

            Aktive_Control.is_Visible = false;
            Aktive_Control.Show_Control(Aktive_Control.is_Visible);
            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Remove_Control);
            Z_Index_Helper.Sort_MoveControl_Index();
            MoveControl_Alle_Zurücksetzen();
        }
        /// <summary>
        /// Adds a picture as a MoveControl, either rebuilding a control read from a project or
        /// creating one for a screenshot, paste, file, sticker or copy. New pictures start at 60,
        /// 60, move to the window center when Auto_Update_CenterPosition is on and they fit, and go
        /// to Copy_position during a copy. The control is then added to grid, list and Z order and
        /// recorded for undo.
        /// </summary>
        public void Add_Image_Control(BitmapImage screenshot_img, MoveControl load_Control = null)
        {

            ZeichnenBeenden();


            double Top, Left;

            Top = 60;
            Left = 60;

            if (load_Control != null)
            {

                // The saved corners are copied before Add_Image and written back after it, so the
                // project positions are the ones Update_Position uses.
                Point saved_point_1 = load_Control.point_1;
                Point saved_point_2 = load_Control.point_2;

                Aktive_Control = load_Control;
                Aktive_Control.Set_Comment(load_Control.Comment_Text);
                Aktive_Control.Add_Image(load_Control.AktiveImage.Source as BitmapImage, load_Control.point_1.X, load_Control.point_1.Y);

                Aktive_Control.MouseDown += new MouseButtonEventHandler(Aktive_Control_MouseDown);

                Aktive_Control.point_1 = saved_point_1;
                Aktive_Control.point_2 = saved_point_2;

                Aktive_Control.Update_Position();

                // Effects and transparency stored in the loaded control are applied again once it
                // has its picture.
                Aktive_Control.Add_Effect();
                Aktive_Control.Set_Transparent();

            }
            else
            {

                Aktive_Control = new MoveControl();

                // Example: for a 1001 by 700 window the center point is 501, 270. A 400 by 300
                // picture passes both tests, since 400 is under 901 and 300 is under 550, and
                // lands at Left 301, Top 120. On an axis where the picture is too large, it keeps
                // 60.
                if (Einstellungen.Auto_Update_CenterPosition)
                {
                    if (screenshot_img.Width < RenderSize.Width - 100)
                        Left = Get_CenterPoint().X - screenshot_img.Width / 2;

                    if (screenshot_img.Height < RenderSize.Height - 150)
                        Top = Get_CenterPoint().Y - screenshot_img.Height / 2;
                }

                // During a copy the position is replaced by Copy_position, rounded to two places.
                if (Copy_Control)
                {
                    Left = Math.Round(Copy_position.X, 2);
                    Top = Math.Round(Copy_position.Y, 2);
                }

                Aktive_Control.Set_Comment("++");

                Aktive_Control.Add_Image(screenshot_img, Left, Top);

                Aktive_Control.MouseDown += new MouseButtonEventHandler(Aktive_Control_MouseDown);

                Aktive_Control.Update_Position();
            }

            // Win_Sticker_Explorer is set only while BTN_ADD_STICKER_MouseDown runs, so pictures
            // from other sources skip this check.
            if(Win_Sticker_Explorer != null)
            {

                // Stickers from the "Watermark" category are placed at 20% opacity, before the steps
                // below record the control.
                if (Win_Sticker_Explorer.Aktive_Kategorie.Kategorie_Name == "Watermark")
                {
                    Aktive_Control.Transparent = 0.2;
                    Aktive_Control.Set_Transparent();

                }

            }

            // The control is hidden while First_Insert and Move_Control are recorded and shown
            // again for Add_Control, so the history gets a hidden state before the shown one.
            BG_Grid.Children.Add(Aktive_Control);
            Controls_List.Add(Aktive_Control);
            Z_Index_Helper.Sort_MoveControl_Index();
            Aktive_Control.Show_Control(false);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.First_Insert);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Move_Control);
            Aktive_Control.Show_Control(true);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Add_Control);

            Aktive_Control.txt_Comment.FocusableChanged += new DependencyPropertyChangedEventHandler(delegate
            {

            });

            // Outside a copy the new control is left unselected; the copy tick keeps it in
            // Aktive_Control and selects it through Aktive_Control_MouseDown.
            if(!Copy_Control)
            {
                Aktive_Control = null;
            }


        }
        /// <summary>
        /// Returns the editor to its idle state and is called before nearly every action. It
        /// removes each stroke that has no size or is not finished, then disarms the drawing tool
        /// and text placement. It also deselects and unlocks all controls, closes an open selection
        /// input, ends a move and restores the arrow cursor. Finished strokes are kept.
        /// </summary>
        private void ZeichnenBeenden()
        {
            for (int i = 0; i < DrawTools_List.Count; i++)
            {

                if (DrawTools_List[i].getSize() == null || !DrawTools_List[i].isFinisched)
                {

                    BG_Grid.Children.Remove(DrawTools_List[i]);
                    DrawTools_List.Remove(DrawTools_List[i]);
                    // The next tool has moved down to index i.
                    i--;

                }

            }

            Aktive_Drawtool = null;
            Set_Text_Control = false;

            MoveControl_Alle_Zurücksetzen();
            MoveControl_Sperren(false);

            BGBackground.Children.Remove(Eingabe_PixelBlur);
            Eingabe_PixelBlur = null;

            if (Verschieben != null)
            {
                Verschieben = null;
            }

            BG_Grid.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Deselects every control, clears Aktive_Control and switches the panels back to the draw
        /// tools while hiding the Z order buttons. Update_Anzeige then shows "-", because nothing
        /// is selected.
        /// </summary>
        private void MoveControl_Alle_Zurücksetzen()
        {
            foreach (MoveControl _move in Controls_List)
            {
                _move.Set_Aktive(false);

            }

            Aktive_Control = null;

            Show_Text_Options(false);
            Show_Pixel_Options(false);
            Show_ImageEdit_Options(false);
            Show_DrawTools_Options(true);
            Show_Z_Index_Options(false);

            Update_Anzeige();

        }

        private void BTN_Rect_Select_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.Rectangle_ScreenShot();
        }

        private void BTN_Free_Select_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.Free_ScreenShot();
        }

        private void BTN_Window_Select_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.Window_ScreenShot();
        }

        private void BTN_Fullscreen_Select_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Windows_Helper.FullScreen_ScreenShot();

        }

        /// <summary>
        /// Shows the modal download window when Record_Helper reports no recorder, then checks
        /// again; the method returns in every case.
        /// </summary>
        private void BTN_RECORD_QUICK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!Record_Helper.Record_Exists())
            {
                Download_FFMPEG_Window win = new Download_FFMPEG_Window
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                win.ShowDialog();

                if (!Record_Helper.Record_Exists())
                    return;
            }

            return;

        }

        /// <summary>
        /// Tests the keyboard state rather than e.Key, so any key pressed while Escape is held
        /// leaves the current tool.
        /// </summary>
        private void Win_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                ZeichnenBeenden();
            }
        }

        /// <summary>
        /// Position comes from Aktive_Rectangle truncated to integers, while width and height come
        /// from the rendered picture scaled by DPI_Up_Scale and rounded up. Example: a rendered
        /// width of 200.2 at a scale of 1.5 gives 300.3, shown as 301.
        /// </summary>
        private void Update_Anzeige()
        {

            if (Aktive_Control != null)
            {

                int w = (int)Math.Ceiling(Aktive_Control.AktiveImage.RenderSize.Width * Win32_Helper.DPI_Up_Scale);
                int h = (int)Math.Ceiling(Aktive_Control.AktiveImage.RenderSize.Height * Win32_Helper.DPI_Up_Scale);

                lbl_Anzeige.Content = " " + "X: " + ((int)Aktive_Control.Aktive_Rectangle.X).ToString() +
                    " " + "Y: " + ((int)Aktive_Control.Aktive_Rectangle.Y).ToString() + "   " + "|" + "    " + "W: " + w + " H: " + h;
                return;
            }
            lbl_Anzeige.Content = "-";
        }
        /// <summary>
        /// Renders the visible content into _saveBitmap. It measures the items, scrolls the viewer
        /// to the origin and calls Move_All.NormalisizeToInt(true), which supplies the size. It
        /// then renders BG_Grid into a RenderTargetBitmap of that size plus the margin and converts
        /// the PNG result to a System.Drawing bitmap. Afterwards it calls NormalisizeToInt(false)
        /// and restores the scroll position; an exception is shown in a message box.
        /// </summary>
        private void Save_Final_Image()
        {
            // The previous render is released first, so a failed render leaves null behind.
            if (_saveBitmap != null)
            {
                _saveBitmap.Dispose();
                _saveBitmap = null;
            }

            try
            {
                ZeichnenBeenden();

                Update_ScreenBG_Area();
                // The scroll position is remembered here and set back at the end, since rendering
                // happens at offset 0.
                double offset_x = Scroll_Bar.HorizontalOffset;
                double offset_y = Scroll_Bar.VerticalOffset;

                Scroll_Bar.ScrollToHorizontalOffset(0);
                Scroll_Bar.ScrollToVerticalOffset(0);

                Move_All move = new Move_All(Controls_List, DrawTools_List);
                Finish_Image_Size = move.NormalisizeToInt(true);

                BG_Grid.SnapsToDevicePixels = true;
                BG_Grid.UseLayoutRounding = true;
                BG_Grid.ClipToBounds = true;
                BG_Grid.InvalidateVisual();
                BG_Grid.InvalidateMeasure();
                BG_Grid.InvalidateArrange();
                BG_Grid.UpdateLayout();

                // Example: a 400 by 300 box at a DPI_Up_Scale of 1.5 with Abstand 10 gives w 600,
                // h 450 and abstand 15. The bitmap is then 600 plus 15 times 2 times 1.5, which is
                // 645, wide and 450 plus 45, which is 495, tall.
                double w = (int)Math.Floor(Finish_Image_Size.Width * Win32_Helper.DPI_Up_Scale);
                double h = (int)Math.Floor(Finish_Image_Size.Height * Win32_Helper.DPI_Up_Scale);

                int abstand = (int)Math.Floor(Einstellungen.Abstand * Win32_Helper.DPI_Up_Scale);
                double width = w + abstand * 2 * Win32_Helper.DPI_Up_Scale;
                h = h + abstand * 2 * Win32_Helper.DPI_Up_Scale;

                // RenderTargetBitmap draws BG_Grid from its own origin, so only the top-left part
                // of the grid, width by height pixels, ends up in the bitmap.
                RenderTargetBitmap render = new RenderTargetBitmap((int)width, (int)h, Win32_Helper.DPI, Win32_Helper.DPI, System.Windows.Media.PixelFormats.Pbgra32);

                // Measure and Arrange run with the grid's current render size right before Render,
                // after the layout updates above.
                BG_Grid.Measure(BG_Grid.RenderSize);
                BG_Grid.Arrange(new Rect(0, 0, BG_Grid.RenderSize.Width, BG_Grid.RenderSize.Height));
                render.Render(BG_Grid);


                PngBitmapEncoder encoder = new PngBitmapEncoder
                {
                    Interlace = PngInterlaceOption.Off
                };
                encoder.Frames.Add(BitmapFrame.Create(render));

                MemoryStream memoryStream = new MemoryStream();
                encoder.Save(memoryStream);
                // A copy, because a bitmap read from a stream needs that stream for its lifetime.
                using (Bitmap rendered = new Bitmap(memoryStream))
                {
                    _saveBitmap = new Bitmap(rendered);
                }

                memoryStream.Close();
                memoryStream.Dispose();
                memoryStream = null;

                render = null;

                // The encoder's frame is cleared after the bitmap has been copied out of the
                // stream.
                encoder.Frames.Clear();

                // NormalisizeToInt(false) is called on the same Move_All instance that was used
                // with true before the render.
                move.NormalisizeToInt(false);

                Scroll_Bar.ScrollToHorizontalOffset(offset_x);
                Scroll_Bar.ScrollToVerticalOffset(offset_y);

                BG_Grid.InvalidateVisual();
                Scroll_Bar.InvalidateVisual();

                Update_ScreenBG_Area();

                move = null;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets Finish_Image_Size to the box around the points of every visible control and every
        /// visible stroke that has a size. The lower corner is clamped to 0 on each axis; the upper
        /// corner is not. Example: points at -10, 20 and 300, 50 and 120, 400 give a box from 0, 20
        /// to 300, 400, that is 300 wide and 380 tall. With no points, or on any exception, it
        /// becomes all zero.
        /// </summary>
        private void Update_ScreenBG_Area()
        {
            try
            {
                List<Point> points = new List<Point>();
                foreach (MoveControl controls in Controls_List)
                {
                    if (controls.is_Visible)
                    {
                        points.AddRange(controls.Get_Points());
                    }
                }

                foreach (DrawTools drawtools in DrawTools_List)
                {
                    if (drawtools.getSize() != null)
                    {
                        if (drawtools.is_Visible)
                        {
                            points.AddRange(drawtools.getSize());
                        }
                    }
                }

                if (points.Count == 0)
                {
                    Finish_Image_Size = new Rect(0, 0, 0, 0);
                    return;
                }

                points = points.OrderBy(a => a.X).ToList();
                double x1 = points[0].X, x2 = points[points.Count - 1].X;
                points = points.OrderBy(a => a.Y).ToList();
                double y1 = points[0].Y, y2 = points[points.Count - 1].Y;

                x1 = x1 < 0 ? 0 : x1;
                y1 = y1 < 0 ? 0 : y1;

                Point p1 = new Point(x1, y1), p2 = new Point(x2, y2);

                Finish_Image_Size = new Rect(p1, p2);
            }
            catch (Exception)
            {
                Finish_Image_Size = new Rect(0, 0, 0, 0);
            }
        }
        /// <summary>
        /// The all-zero check passes once hovering has measured the items: BTN_EXPORT_MouseMove
        /// calls ShowPreviewSave, which measures when Finish_Image_Size is zero, and leaving the
        /// button resets it to zero.
        /// </summary>
        private void BTN_COPY_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Finish_Image_Size == new Rect(0, 0, 0, 0)) return;

            Save_Rect.Start_Animation();
            Save_To_ClipBoard();
        }

        /// <summary>
        /// Used by Ctrl+C and the copy button. It returns without copying when the grid has no
        /// children or Save_Final_Image left _saveBitmap null.
        /// </summary>
        private void Save_To_ClipBoard()
        {
            ZeichnenBeenden();
            if (BG_Grid.Children.Count == 0)
                return;
            Save_Final_Image();
            if (_saveBitmap == null)
                return;

            Save_Image_Helper.Save_Image_To_Clipboard(_saveBitmap);

        }
        /// <summary>
        /// Arms the marker in the same way as its ChangeCompleted handler below.
        /// </summary>
        private void BTN_MARKER_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ZeichnenBeenden();
            Add_DrawTool(DrawTools.DrawType.TextMarker, DrawTools_Optionen_Control.BTN_MARKER.Color, DrawTools_Optionen_Control.BTN_MARKER.DrawSize);
        }
        /// <summary>
        /// Each ChangeCompleted handler below leaves the current tool and arms its own tool with
        /// the color and size chosen on its button.
        /// </summary>
        private void BTN_MARKER_ChangeCompleted(object sender, EventArgs e)
        {
            ZeichnenBeenden();
            Add_DrawTool(DrawTools.DrawType.TextMarker, DrawTools_Optionen_Control.BTN_MARKER.Color, DrawTools_Optionen_Control.BTN_MARKER.DrawSize);
        }
        private void BTN_STIFT_ChangeCompleted(object sender, EventArgs e)
        {
            ZeichnenBeenden();
            Add_DrawTool(DrawTools.DrawType.Pen, DrawTools_Optionen_Control.BTN_STIFT.Color, DrawTools_Optionen_Control.BTN_STIFT.DrawSize);
        }
        private void BTN_SPRAY_ChangeCompleted(object sender, EventArgs e)
        {
            ZeichnenBeenden();
            Add_DrawTool(DrawTools.DrawType.Spray, DrawTools_Optionen_Control.BTN_SPRAY.Color, DrawTools_Optionen_Control.BTN_SPRAY.DrawSize);
        }
        private void BTN_RECTANGLE_ChangeCompleted(object sender, EventArgs e)
        {
            ZeichnenBeenden();
            Add_DrawTool(DrawTools.DrawType.Rectangle, DrawTools_Optionen_Control.BTN_RECTANGLE.Color, DrawTools_Optionen_Control.BTN_RECTANGLE.DrawSize);
        }
        private void BTN_DOUBLE_ARROW_ChangeCompleted(object sender, EventArgs e)
        {
            ZeichnenBeenden();
            Add_DrawTool(DrawTools.DrawType.Double_Arrow, DrawTools_Optionen_Control.BTN_DOUBLE_ARROW.Color, DrawTools_Optionen_Control.BTN_DOUBLE_ARROW.DrawSize);
        }
        private void BTN_ARROW_ChangeCompleted(object sender, EventArgs e)
        {
            ZeichnenBeenden();
            Add_DrawTool(DrawTools.DrawType.Arrow, DrawTools_Optionen_Control.BTN_ARROW.Color, DrawTools_Optionen_Control.BTN_ARROW.DrawSize);
        }
        private void BTN_ELLIPSE_ChangeCompleted(object sender, EventArgs e)
        {
            ZeichnenBeenden();
            Add_DrawTool(DrawTools.DrawType.Ellipse, DrawTools_Optionen_Control.BTN_ELLIPSE.Color, DrawTools_Optionen_Control.BTN_ELLIPSE.DrawSize);
        }
        private void BTN_LINE_ChangeCompleted(object sender, EventArgs e)
        {
            ZeichnenBeenden();
            Add_DrawTool(DrawTools.DrawType.Line, DrawTools_Optionen_Control.BTN_LINE.Color, DrawTools_Optionen_Control.BTN_LINE.DrawSize);
        }

        /// <summary>
        /// Toggles the draw tools panel; showing it also hides the other option panels.
        /// </summary>
        private void BTN_SHOW_TOOLS(object sender, MouseButtonEventArgs e)
        {
            bool is_visible = !DrawTools_Optionen_Control.IsVisible;
            Show_DrawTools_Options(is_visible);
        }

        private void BTN_FILLRECTANGLE_ChangeCompleted(object sender, EventArgs e)
        {

            ZeichnenBeenden();
            Add_DrawTool(DrawTools.DrawType.FillRectangle, DrawTools_Optionen_Control.BTN_FILLRECTANGLE.Color, DrawTools_Optionen_Control.BTN_FILLRECTANGLE.DrawSize);

        }

        private void BTN_TRANSPARENT_RECTANGLE_ChangeCompleted(object sender, EventArgs e)
        {

            ZeichnenBeenden();
            Add_DrawTool(DrawTools.DrawType.TransparentRectangle, DrawTools_Optionen_Control.BTN_TRANSPARENT_RECTANGLE.Color, DrawTools_Optionen_Control.BTN_TRANSPARENT_RECTANGLE.DrawSize);

        }

        private void BTN_NUMBER_ChangeCompleted(object sender, EventArgs e)
        {
            ZeichnenBeenden();
            Add_DrawTool(DrawTools.DrawType.Number, DrawTools_Optionen_Control.BTN_NUMBER.Color, DrawTools_Optionen_Control.BTN_NUMBER.DrawSize);
        }

        private void BTN_FILL_NUMBER_ChangeCompleted(object sender, EventArgs e)
        {
            ZeichnenBeenden();
            Add_DrawTool(DrawTools.DrawType.FillNumber, DrawTools_Optionen_Control.BTN_FILL_NUMBER.Color, DrawTools_Optionen_Control.BTN_FILL_NUMBER.DrawSize);
        }

        /// <summary>
        /// The stamp arms only once a stamp picture is set in Einstellungen. Its green brush and
        /// size 0 are only remembered for arming again, since DrawStamp is built without them.
        /// </summary>
        private void BTN_STAMP_MouseDown(object Sender, MouseButtonEventArgs e)
        {
            ZeichnenBeenden();
            if (Einstellungen.Stamp_Image != null)
            {
                Add_DrawTool(DrawTools.DrawType.Stamp, Brushes.Green, 0);
            }
        }

        /// <summary>
        /// Leaves the current tool and opens the watermark options owned by this window.
        /// </summary>
        private void BTN_STAMP_OPTIONS_MouseDown(object Sender, MouseButtonEventArgs e)
        {
            ZeichnenBeenden();
            Windows_Helper.Open_Watermark_Options(this);
        }

        /// <summary>
        /// Arms a drawing tool. It creates a new stroke for the type and remembers type, color and
        /// size, then adds the stroke to DrawTools_List and the grid at Z index 500 with a hidden
        /// cursor and locks the controls. TextMarker serves marker, pen and spray; DrawForms the
        /// rectangle kinds, line, ellipse and both arrows; DrawNumber both number kinds; DrawStamp
        /// the stamp. Each stroke is sized to the whole grid.
        /// </summary>
        private void Add_DrawTool(DrawTools.DrawType type, Brush color, int size)
        {
            Aktive_Drawtool = null;
            DrawTools _drawtool = null;

            if (type == DrawTools.DrawType.TextMarker)
            {
                // Every stroke gets the right-click hide handler and the move handler.
                _drawtool = new TextMarker(DrawTools.DrawType.TextMarker, color, size, new Size(BG_Grid.RenderSize.Width, BG_Grid.RenderSize.Height));
                _drawtool.MouseRightButtonDown += AktiveStift_MouseRightButtonDown;
                _drawtool.MouseDown += NewDraw_MouseDown;
                Aktive_Drawtool_Type = DrawTools.DrawType.TextMarker;
                Aktive_Drawtool_Color = color;
                Aktive_Drawtool_Size = size;
            }
            if (type == DrawTools.DrawType.Pen)
            {
                _drawtool = new TextMarker(DrawTools.DrawType.Pen, color, size, new Size(BG_Grid.RenderSize.Width, BG_Grid.RenderSize.Height));
                _drawtool.MouseRightButtonDown += AktiveStift_MouseRightButtonDown;
                _drawtool.MouseDown += NewDraw_MouseDown;
                Aktive_Drawtool_Type = DrawTools.DrawType.Pen;
                Aktive_Drawtool_Color = color;
                Aktive_Drawtool_Size = size;
            }
            if (type == DrawTools.DrawType.Spray)
            {
                _drawtool = new TextMarker(DrawTools.DrawType.Spray, color, size, new Size(BG_Grid.RenderSize.Width, BG_Grid.RenderSize.Height));
                _drawtool.MouseRightButtonDown += AktiveStift_MouseRightButtonDown;
                _drawtool.MouseDown += NewDraw_MouseDown;
                Aktive_Drawtool_Type = DrawTools.DrawType.Spray;
                Aktive_Drawtool_Color = color;
                Aktive_Drawtool_Size = size;
            }
            if (type == DrawTools.DrawType.Rectangle)
            {
                _drawtool = new DrawForms(DrawTools.DrawType.Rectangle, color, size, new Size(BG_Grid.RenderSize.Width, BG_Grid.RenderSize.Height));
                _drawtool.MouseRightButtonDown += AktiveStift_MouseRightButtonDown;
                _drawtool.MouseDown += NewDraw_MouseDown;
                Aktive_Drawtool_Type = DrawTools.DrawType.Rectangle;
                Aktive_Drawtool_Color = color;
                Aktive_Drawtool_Size = size;
            }
            if (type == DrawTools.DrawType.FillRectangle)
            {
                _drawtool = new DrawForms(DrawTools.DrawType.FillRectangle, color, size, new Size(BG_Grid.RenderSize.Width, BG_Grid.RenderSize.Height));
                _drawtool.MouseRightButtonDown += AktiveStift_MouseRightButtonDown;
                _drawtool.MouseDown += NewDraw_MouseDown;
                Aktive_Drawtool_Type = DrawTools.DrawType.FillRectangle;
                Aktive_Drawtool_Color = color;
                Aktive_Drawtool_Size = size;
            }
            if (type == DrawTools.DrawType.TransparentRectangle)
            {
                _drawtool = new DrawForms(DrawTools.DrawType.TransparentRectangle, color, size, new Size(BG_Grid.RenderSize.Width, BG_Grid.RenderSize.Height));
                _drawtool.MouseRightButtonDown += AktiveStift_MouseRightButtonDown;
                _drawtool.MouseDown += NewDraw_MouseDown;
                Aktive_Drawtool_Type = DrawTools.DrawType.TransparentRectangle;
                Aktive_Drawtool_Color = color;
                Aktive_Drawtool_Size = size;
            }
            if (type == DrawTools.DrawType.Line)
            {
                _drawtool = new DrawForms(DrawTools.DrawType.Line, color, size, new Size(BG_Grid.RenderSize.Width, BG_Grid.RenderSize.Height));
                _drawtool.MouseRightButtonDown += AktiveStift_MouseRightButtonDown;
                _drawtool.MouseDown += NewDraw_MouseDown;
                Aktive_Drawtool_Type = DrawTools.DrawType.Line;
                Aktive_Drawtool_Color = color;
                Aktive_Drawtool_Size = size;
            }
            if (type == DrawTools.DrawType.Ellipse)
            {
                _drawtool = new DrawForms(DrawTools.DrawType.Ellipse, color, size, new Size(BG_Grid.RenderSize.Width, BG_Grid.RenderSize.Height));
                _drawtool.MouseRightButtonDown += AktiveStift_MouseRightButtonDown;
                _drawtool.MouseDown += NewDraw_MouseDown;
                Aktive_Drawtool_Type = DrawTools.DrawType.Ellipse;
                Aktive_Drawtool_Color = color;
                Aktive_Drawtool_Size = size;
            }
            if (type == DrawTools.DrawType.Arrow)
            {
                _drawtool = new DrawForms(DrawTools.DrawType.Arrow, color, size, new Size(BG_Grid.RenderSize.Width, BG_Grid.RenderSize.Height));
                _drawtool.MouseRightButtonDown += AktiveStift_MouseRightButtonDown;
                _drawtool.MouseDown += NewDraw_MouseDown;
                Aktive_Drawtool_Type = DrawTools.DrawType.Arrow;
                Aktive_Drawtool_Color = color;
                Aktive_Drawtool_Size = size;
            }
            if (type == DrawTools.DrawType.Double_Arrow)
            {
                _drawtool = new DrawForms(DrawTools.DrawType.Double_Arrow, color, size, new Size(BG_Grid.RenderSize.Width, BG_Grid.RenderSize.Height));
                _drawtool.MouseRightButtonDown += AktiveStift_MouseRightButtonDown;
                _drawtool.MouseDown += NewDraw_MouseDown;
                Aktive_Drawtool_Type = DrawTools.DrawType.Double_Arrow;
                Aktive_Drawtool_Color = color;
                Aktive_Drawtool_Size = size;
            }

            if (type == DrawTools.DrawType.Number)
            {
                _drawtool = new DrawNumber(DrawTools.DrawType.Number, color, size, new Size(BG_Grid.RenderSize.Width, BG_Grid.RenderSize.Height));
                _drawtool.MouseRightButtonDown += AktiveStift_MouseRightButtonDown;
                _drawtool.MouseDown += NewDraw_MouseDown;
                Aktive_Drawtool_Type = DrawTools.DrawType.Number;
                Aktive_Drawtool_Color = color;
                Aktive_Drawtool_Size = size;
            }
            if (type == DrawTools.DrawType.FillNumber)
            {
                _drawtool = new DrawNumber(DrawTools.DrawType.FillNumber, color, size, new Size(BG_Grid.RenderSize.Width, BG_Grid.RenderSize.Height));

                _drawtool.MouseRightButtonDown += AktiveStift_MouseRightButtonDown;
                _drawtool.MouseDown += NewDraw_MouseDown;
                Aktive_Drawtool_Type = DrawTools.DrawType.FillNumber;
                Aktive_Drawtool_Color = color;
                Aktive_Drawtool_Size = size;
            }
            if(type == DrawTools.DrawType.Stamp)
            {
                _drawtool = new DrawStamp(DrawTools.DrawType.Stamp, new Size(BG_Grid.RenderSize.Width, BG_Grid.RenderSize.Height));
                _drawtool.MouseRightButtonDown += AktiveStift_MouseRightButtonDown;
                _drawtool.MouseDown += NewDraw_MouseDown;
                Aktive_Drawtool_Type = DrawTools.DrawType.Stamp;
                Aktive_Drawtool_Color = color;
                Aktive_Drawtool_Size = size;
            }

            DrawTools_List.Add(_drawtool);
            BG_Grid.Cursor = Cursors.None;
            Panel.SetZIndex(_drawtool, 500);
            BG_Grid.Children.Add(_drawtool);
            // Locking also deselects every control; see MoveControl_Sperren.
            MoveControl_Sperren(true);

            Aktive_Drawtool = _drawtool;
        }

        /// <summary>
        /// Starts moving a single stroke, but only when MoveDrawTools is on, no move is running and
        /// the clicked stroke is finished; clicking an unfinished stroke still deselects all
        /// controls. BG_Grid_MouseUp clears Verschieben when the move reports Single_Move.
        /// </summary>
        private void NewDraw_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!Einstellungen.MoveDrawTools)
            {
                return;
            }

            if (Verschieben != null)
                return;

            DrawTools _drawtools = sender as DrawTools;
            MoveControl_Alle_Zurücksetzen();

            if (_drawtools.isFinisched)
            {
                Verschieben = new Move_All(_drawtools);
            }
        }

        /// <summary>
        /// Turns hit testing off for every control while a tool, text placement or move is active,
        /// and back on otherwise; either way each control is deselected.
        /// </summary>
        private void MoveControl_Sperren(bool sperren)
        {

            foreach (MoveControl _move in Controls_List)
            {
                if (sperren)
                {
                    _move.IsHitTestVisible = false;
                }
                else
                {
                    _move.IsHitTestVisible = true;
                }
                _move.Set_Aktive(false);

            }

        }

        /// <summary>
        /// Right-clicking a stroke hides it and records Remove_DrawTool, but only while no tool is
        /// armed. With a tool armed, the window's right-click handler disarms it instead.
        /// </summary>
        private void AktiveStift_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DrawTools draw = sender as DrawTools;
            if(Aktive_Drawtool == null)
            {
                draw.Show_DrawTool(false);
                UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Remove_DrawTool);
            }
        }

        /// <summary>
        /// Opens the history dialog only when its folder exists. A non-empty Load_Source loads that
        /// project, releases the dialog and recenters the content; cancelling leaves the canvas as
        /// it was.
        /// </summary>
        private void BTN_LOAD_PROJECT_MouseDown(object sender, MouseButtonEventArgs e)
        {

            Win_History_Explorer = new History_Explorer();
            Win_History_Explorer.Owner = this;
            Win_History_Explorer.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (Directory.Exists(Win_History_Explorer.History_Path))
            {
                Win_History_Explorer.ShowDialog();
                if (Win_History_Explorer.Load_Source != null && Win_History_Explorer.Load_Source != string.Empty)
                {
                    Load_Project(Win_History_Explorer.Load_Source);
                    Win_History_Explorer.Clear();
                    Win_History_Explorer = null;
                    Move_To_CenterScreen();
                }
                else
                {
                    return;
                }
            }

        }

        /// <summary>
        /// Does nothing without a sticker folder. The chosen category is stored even when no
        /// sticker was picked, and the dialog is then cleared, closed and released, which ends the
        /// watermark check in Add_Image_Control.
        /// </summary>
        private void BTN_ADD_STICKER_MouseDown(object sender, MouseButtonEventArgs e)
        {

            if (!Directory.Exists(Einstellungen.Sticker_Folder))
            {
                return;
            }

            Win_Sticker_Explorer = new Sticker_Explorer();
            Win_Sticker_Explorer.Owner = this;
            Win_Sticker_Explorer.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Win_Sticker_Explorer.ShowDialog();

            if (Win_Sticker_Explorer.Sticker != null)
            {
                Add_Image_Control(Win_Sticker_Explorer.Sticker);
            }
            Einstellungen.Last_Aktive_Kategorie = Win_Sticker_Explorer.Aktive_Kategorie;
            Win_Sticker_Explorer.Clear();
            Win_Sticker_Explorer.Close();
            Win_Sticker_Explorer.Owner = null;
            Win_Sticker_Explorer = null;
        }

        /// <summary>
        /// A cancelled dialog leaves FileName empty; that value goes through the same try block,
        /// and a null result or an exception adds nothing.
        /// </summary>
        private void BTN_ADD_IMAGE_MouseDown(object sender, MouseButtonEventArgs e)
        {

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Image files (*.*)|*.png; *.jpg; *.gif; *.bmp; *.tiff; ";
            openFileDialog.ShowDialog();
            string pfad = openFileDialog.FileName;

            try
            {
                BitmapImage image = Edit_Images.Import_Image(pfad);
                if (image != null)
                {
                    Add_Image_Control(image);
                }

            }
            catch (Exception) { return; }
        }

        /// <summary>
        /// A second click while the selection input is open closes it. Otherwise the editor returns
        /// to idle, a new selection input is put on BGBackground, and finishing the selection adds
        /// a pixel area. The overlay, blur and copy buttons below follow the same pattern.
        /// </summary>
        private void BTN_PIXEL_IMAGE_MouseDown(object sender, MouseButtonEventArgs e)
        {

            if (Eingabe_PixelBlur != null)
            {
                BGBackground.Children.Remove(Eingabe_PixelBlur);
                Eingabe_PixelBlur = null;
                return;
            }

            ZeichnenBeenden();

            Eingabe_PixelBlur = new Eingabe_Control();
            BGBackground.Children.Add(Eingabe_PixelBlur);
            Eingabe_PixelBlur.IsFinished += new EventHandler(delegate
            {
                Add_Pixel_Control();
            });
        }

        /// <summary>
        /// Adds a pixel area, either from a loaded control or from the finished selection. The
        /// selection is turned from view into grid coordinates by adding the scroll offsets;
        /// example: a selection at 50, 40 with the view scrolled by 300 and 100 covers 350, 140 on
        /// the grid. It then closes the selection, applies the scale, rebuilds every effect area,
        /// shows the pixel panel and records the insertion.
        /// </summary>
        private void Add_Pixel_Control(MoveControl load_Control = null)
        {

            if (load_Control != null)
            {

                Aktive_Control = load_Control;

                // point_1 and point_2 give position and size. The scroll offsets are zero here
                // while Load_Project runs, since it scrolls to the origin first.
                Rect area = new Rect(load_Control.point_1.X + Scroll_Bar.HorizontalOffset, load_Control.point_1.Y + Scroll_Bar.VerticalOffset, load_Control.point_2.X - load_Control.point_1.X, load_Control.point_2.Y - load_Control.point_1.Y);

                Aktive_Control.Add_Effect_Image(true, false, false, area);

                Aktive_Control.MouseDown += new MouseButtonEventHandler(Aktive_Control_MouseDown);

                // The panel takes the saved scale, which Set_Pixel_Blur_Scale_Value applies back
                // to the control below.
                Pixel_Optionen_Control.Scale = load_Control.Pixel_Blur_Scale;

            }
            else
            {

                Aktive_Control = new MoveControl();

                Rect area = new Rect(Eingabe_PixelBlur.PositionSize.X + Scroll_Bar.HorizontalOffset, Eingabe_PixelBlur.PositionSize.Y + Scroll_Bar.VerticalOffset,
                    Eingabe_PixelBlur.PositionSize.Width, Eingabe_PixelBlur.PositionSize.Height);
                Aktive_Control.Add_Effect_Image(true, false, false, area);

                Aktive_Control.MouseDown += new MouseButtonEventHandler(Aktive_Control_MouseDown);

            }

            BG_Grid.Children.Add(Aktive_Control);
            Controls_List.Add(Aktive_Control);
            Z_Index_Helper.Sort_MoveControl_Index();
            BGBackground.Children.Remove(Eingabe_PixelBlur);
            Eingabe_PixelBlur = null;
            // The new control is laid out before its scale is set and the effect areas are
            // rebuilt.
            Aktive_Control.UpdateLayout();
            Aktive_Control.Set_Pixel_Blur_Scale_Value(Pixel_Optionen_Control.Scale);
            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();
            Show_Pixel_Options(true);

            // Same undo sequence as Add_Image_Control, without the Move_Control entry:
            // First_Insert while hidden, Add_Control once shown.
            Aktive_Control.Show_Control(false);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.First_Insert);
            Aktive_Control.Show_Control(true);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Add_Control);
        }

        private void BTN_OVERLAY_IMAGE_MouseDown(object sender, MouseButtonEventArgs e)
        {

            if (Eingabe_PixelBlur != null)
            {
                BGBackground.Children.Remove(Eingabe_PixelBlur);
                Eingabe_PixelBlur = null;
                return;
            }

            ZeichnenBeenden();

            Eingabe_PixelBlur = new Eingabe_Control();
            BGBackground.Children.Add(Eingabe_PixelBlur);
            Eingabe_PixelBlur.IsFinished += new EventHandler(delegate
            {
                Add_OverLay_Control();
            });
        }

        private void BTN_BLUR_IMAGE_MouseDown(object sender, MouseButtonEventArgs e)
        {

            if (Eingabe_PixelBlur != null)
            {
                BGBackground.Children.Remove(Eingabe_PixelBlur);
                Eingabe_PixelBlur = null;
                return;
            }

            ZeichnenBeenden();

            Eingabe_PixelBlur = new Eingabe_Control();
            BGBackground.Children.Add(Eingabe_PixelBlur);
            Eingabe_PixelBlur.IsFinished += new EventHandler(delegate
            {
                Add_Blur_Control();
            });
        }

        private void BTN_COPYCUT_IMAGE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Eingabe_PixelBlur != null)
            {
                BGBackground.Children.Remove(Eingabe_PixelBlur);
                Eingabe_PixelBlur = null;
                return;
            }

            ZeichnenBeenden();

            Eingabe_PixelBlur = new Eingabe_Control();
            BGBackground.Children.Add(Eingabe_PixelBlur);
            Eingabe_PixelBlur.IsFinished += new EventHandler(delegate
            {
                Add_Copy_Control();
            });
        }

        /// <summary>
        /// Same steps as Add_Pixel_Control, with the blur flag set in Add_Effect_Image instead of
        /// the pixel flag.
        /// </summary>
        private void Add_Blur_Control(MoveControl load_Control = null)
        {

            if (load_Control != null)
            {

                Aktive_Control = load_Control;

                Rect area = new Rect(load_Control.point_1.X + Scroll_Bar.HorizontalOffset, load_Control.point_1.Y + Scroll_Bar.VerticalOffset, load_Control.point_2.X - load_Control.point_1.X, load_Control.point_2.Y - load_Control.point_1.Y);
                Aktive_Control.Add_Effect_Image(false, true, false, area);

                Aktive_Control.MouseDown += new MouseButtonEventHandler(Aktive_Control_MouseDown);

                Pixel_Optionen_Control.Scale = load_Control.Pixel_Blur_Scale;

            }
            else
            {

                Aktive_Control = new MoveControl();

                Rect area = new Rect(Eingabe_PixelBlur.PositionSize.X + Scroll_Bar.HorizontalOffset, Eingabe_PixelBlur.PositionSize.Y + Scroll_Bar.VerticalOffset,
                    Eingabe_PixelBlur.PositionSize.Width, Eingabe_PixelBlur.PositionSize.Height);

                Aktive_Control.Add_Effect_Image(false, true, false, area);

                Aktive_Control.MouseDown += new MouseButtonEventHandler(Aktive_Control_MouseDown);

            }

            BG_Grid.Children.Add(Aktive_Control);
            Controls_List.Add(Aktive_Control);
            Z_Index_Helper.Sort_MoveControl_Index();
            BGBackground.Children.Remove(Eingabe_PixelBlur);
            Eingabe_PixelBlur = null;
            Aktive_Control.UpdateLayout();
            Aktive_Control.Set_Pixel_Blur_Scale_Value(Pixel_Optionen_Control.Scale);
            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();
            Show_Pixel_Options(true);

            Aktive_Control.Show_Control(false);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.First_Insert);
            Aktive_Control.Show_Control(true);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Add_Control);

        }
        /// <summary>
        /// Turns the finished selection into a new picture taken from the screen. With no
        /// selection, or one under 5 by 5, it just returns to idle. Otherwise a 30 ms timer
        /// captures the selected screen rectangle on its first tick, stops itself and adds the
        /// picture at the selection's grid position as the selected control.
        /// </summary>
        private void Add_Copy_Control()
        {
            DispatcherTimer timer_copy = new DispatcherTimer();
            timer_copy.Interval = new TimeSpan(0, 0, 0, 0, 30);

            if (Eingabe_PixelBlur == null || (Eingabe_PixelBlur.PositionSize.Width < 5 || Eingabe_PixelBlur.PositionSize.Height < 5))
            {
                ZeichnenBeenden();
                timer_copy.Stop();
                timer_copy.IsEnabled = false;
                timer_copy = null;
                return;
            }

            timer_copy.Start();
            timer_copy.Tick += new EventHandler(delegate
            {
            Copy_Control = true;

                // The selection's grid point is converted with PointToScreen, the scroll offsets
                // scaled by DPI_Up_Scale are added, and the result is scaled by DPI_Down_Scale for
                // Generate_Rect_Screenshot; width and height are passed unscaled.
                var posi_x = Eingabe_PixelBlur.PositionSize.X;
                var posi_y = Eingabe_PixelBlur.PositionSize.Y;
                double offset_x = Scroll_Bar.HorizontalOffset * Win32_Helper.DPI_Up_Scale;
                double offset_y = Scroll_Bar.VerticalOffset * Win32_Helper.DPI_Up_Scale;
                double w = Eingabe_PixelBlur.PositionSize.Width;
                double h = Eingabe_PixelBlur.PositionSize.Height;

                Point real_position = BG_Grid.PointToScreen(new Point(posi_x, posi_y));
                double x = real_position.X + offset_x;
                double y = real_position.Y + offset_y;

                double x_new = Math.Round(x * Win32_Helper.DPI_Down_Scale, 2);
                y = Math.Round(y * Win32_Helper.DPI_Down_Scale, 2);

                Make_ScreenShot_Helper.Generate_Rect_Screenshot(new Rect(x_new, y, w, h));

                timer_copy.Stop();
                timer_copy.IsEnabled = false;
                timer_copy = null;

                // Copy_position is the same screen point, offsets included, converted back to grid
                // coordinates; Add_Image_Control places the copy there because Copy_Control is
                // true.
                Copy_position = BG_Grid.PointFromScreen(new Point(real_position.X + offset_x, real_position.Y + offset_y));

                Add_Image_Control(Make_ScreenShot_Helper.Rect_ScreenShot_image);

                if (Aktive_Control != null)
                {
                    Aktive_Control_MouseDown(Aktive_Control, null);
                }

                // The helper's shared picture is cleared once the copy holds it, and Copy_Control
                // goes back to false so later additions use normal placement.
                Make_ScreenShot_Helper.Rect_ScreenShot_image = null;

                Copy_Control = false;

            });
        }

        /// <summary>
        /// Same steps as Add_Pixel_Control with the overlay flag; Show_Pixel_Options keeps the
        /// pixel panel collapsed for overlay controls.
        /// </summary>
        private void Add_OverLay_Control(MoveControl load_Control = null)
        {

            if (load_Control != null)
            {

                Aktive_Control = load_Control;

                Rect area = new Rect(load_Control.point_1.X + Scroll_Bar.HorizontalOffset, load_Control.point_1.Y + Scroll_Bar.VerticalOffset, load_Control.point_2.X - load_Control.point_1.X, load_Control.point_2.Y - load_Control.point_1.Y);

                Aktive_Control.Add_Effect_Image(false, false, true, area);

                Aktive_Control.MouseDown += new MouseButtonEventHandler(Aktive_Control_MouseDown);

                Pixel_Optionen_Control.Scale = load_Control.Pixel_Blur_Scale;
            }
            else
            {
                Aktive_Control = new MoveControl();

                Rect area = new Rect(Eingabe_PixelBlur.PositionSize.X + Scroll_Bar.HorizontalOffset, Eingabe_PixelBlur.PositionSize.Y + Scroll_Bar.VerticalOffset,
                    Eingabe_PixelBlur.PositionSize.Width, Eingabe_PixelBlur.PositionSize.Height);
                Aktive_Control.Add_Effect_Image(false, false, true, area);

                Aktive_Control.MouseDown += new MouseButtonEventHandler(Aktive_Control_MouseDown);

            }

            BG_Grid.Children.Add(Aktive_Control);
            Controls_List.Add(Aktive_Control);
            Z_Index_Helper.Sort_MoveControl_Index();
            BGBackground.Children.Remove(Eingabe_PixelBlur);
            Eingabe_PixelBlur = null;
            Aktive_Control.UpdateLayout();
            Aktive_Control.Set_Pixel_Blur_Scale_Value(Pixel_Optionen_Control.Scale);
            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();
            Show_Pixel_Options(true);

            Aktive_Control.Show_Control(false);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.First_Insert);
            Aktive_Control.Show_Control(true);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Add_Control);
        }

        /// <summary>
        /// Selects the clicked control and shows the panel for its kind. Plain images get image
        /// edit, text gets the text panel loaded with the control's settings, and pixel, blur and
        /// overlay areas get pixel options loaded with their scale. The Z order buttons appear, and
        /// every other control, matched by Control_ID, is deselected. Clicking an already selected
        /// control only updates Aktive_Control.
        /// </summary>
        private void Aktive_Control_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Aktive_Control = sender as MoveControl;
            if (Aktive_Control.isAktive)
                return;
            Aktive_Control.Set_Aktive(true);

            if (!Aktive_Control.Text_Control
                && !Aktive_Control.Pixel_Control
                && !Aktive_Control.Blur_Control
                && !Aktive_Control.Overlay_Control)
            {
                Show_ImageEdit_Options(true);
            }
            else
            {
                Show_ImageEdit_Options(false);
            }

            if (Aktive_Control.Text_Control
                && !Aktive_Control.Pixel_Control
                && !Aktive_Control.Blur_Control
                && !Aktive_Control.Overlay_Control)
            {
                Show_Text_Options(true);
            }
            else
            {
                Show_Text_Options(false);
            }

            if (Aktive_Control.Text_Control && Aktive_Control.isAktive)
            {
                Text_Optionen_Control.Set_Text_Options(Aktive_Control.Aktive_Font, Aktive_Control.Font_Size, Aktive_Control.Text_ForeGroundColor, Aktive_Control.Text_BackGroundColor, Aktive_Control.Aktive_aligment);

            }

            if (Aktive_Control.Pixel_Control || Aktive_Control.Blur_Control || Aktive_Control.Overlay_Control)
            {
                Show_Pixel_Options(true);
            }
            else
            {
                Show_Pixel_Options(false);
            }

            if ((Aktive_Control.Pixel_Control && Aktive_Control.isAktive) || (Aktive_Control.Blur_Control && Aktive_Control.isAktive) || (Aktive_Control.Overlay_Control && Aktive_Control.isAktive))
            {
                Pixel_Optionen_Control.Scale = Aktive_Control.Pixel_Blur_Scale;
            }

            Show_Z_Index_Options(true);

            foreach (MoveControl _move in Controls_List)
            {
                if (_move.Control_ID != Aktive_Control.Control_ID)
                {
                    _move.Set_Aktive(false);
                }
            }
        }

        /// <summary>
        /// The four Show_*_Options methods keep one panel at a time: showing one hides the other
        /// three, while hiding touches only its own, so the calls go at most one level deep.
        /// Show_Z_Index_Options is independent of them.
        /// </summary>
        private void Show_Text_Options(bool show)
        {
            if (show)
            {
                Text_Optionen_Control.Show_Control(true);
                Show_DrawTools_Options(false);
                Show_ImageEdit_Options(false);
                Show_Pixel_Options(false);
                return;
            }
            Text_Optionen_Control.Show_Control(false);
        }

        /// <summary>
        /// Reads Aktive_Control when showing, so this path needs a selection. For an overlay
        /// control the panel stays collapsed, but the other panels are still hidden.
        /// </summary>
        private void Show_Pixel_Options(bool show)
        {
            if (show)
            {
                Pixel_Optionen_Control.Visibility = Visibility.Visible;
                if (Aktive_Control.Overlay_Control)
                {
                    Pixel_Optionen_Control.Visibility = Visibility.Collapsed;
                }
                Show_DrawTools_Options(false);
                Show_ImageEdit_Options(false);
                Show_Text_Options(false);
                return;
            }
            Pixel_Optionen_Control.Visibility = Visibility.Collapsed;
        }

        private void Show_DrawTools_Options(bool show)
        {
            if (show)
            {
                DrawTools_Optionen_Control.Show_Control(true);
                Show_Text_Options(false);
                Show_ImageEdit_Options(false);
                Show_Pixel_Options(false);
                return;
            }
            DrawTools_Optionen_Control.Show_Control(false);
        }

        private void Show_ImageEdit_Options(bool show)
        {
            if (show)
            {
                ImageEdit_Optionen_Control.Show_Control(true);
                Show_DrawTools_Options(false);
                Show_Text_Options(false);
                Show_Pixel_Options(false);

                return;
            }
            ImageEdit_Optionen_Control.Show_Control(false);
        }
        private void Show_Z_Index_Options(bool show)
        {
            if (show)
            {
                Index_Nav_Control.Visibility = Visibility.Visible;
                return;
            }
            Index_Nav_Control.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Enters text placement: controls stop taking clicks, so the next click lands on BG_Grid,
        /// whose MouseDown handler places the text there.
        /// </summary>
        private void BTN_ADD_TEXT_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ZeichnenBeenden();
            Set_Text_Control = true;
            BG_Grid.Cursor = Cursors.IBeam;
            MoveControl_Sperren(true);
        }

        /// <summary>
        /// Adds a text control, either rebuilt from a project with its saved text and style, or new
        /// at the clicked point with placeholder text fully selected and the text panel's current
        /// style. It then leaves placement mode, selects the control, shows the text panel and adds
        /// the control to grid, list and Z order. First_Insert is recorded while the control is
        /// hidden.
        /// </summary>
        private void Add_Text_Control(Point pos, MoveControl load_Control = null)
        {

            MoveControl_Sperren(false);

            if (load_Control != null)
            {
                Aktive_Control = load_Control;
                Aktive_Control.Add_Text(load_Control.point_1);

                Aktive_Control.MouseDown += new MouseButtonEventHandler(Aktive_Control_MouseDown);

                Aktive_Control.Set_Text(load_Control.Aktive_Text);
                Aktive_Control.Set_Font(load_Control.Aktive_Font);
                Aktive_Control.Set_Font_Size(load_Control.Font_Size);
                Aktive_Control.Set_Text_Alignment(load_Control.Aktive_aligment);
                Aktive_Control.Set_Text_BackgroundColor(load_Control.Text_BackGroundColor);
                Aktive_Control.Set_text_ForegroundColor(load_Control.Text_ForeGroundColor);
            }
            else
            {
                Aktive_Control = new MoveControl();
                Aktive_Control.Add_Text(pos);

                Aktive_Control.MouseDown += new MouseButtonEventHandler(Aktive_Control_MouseDown);

                Aktive_Control.Set_Text("New Text...");
                Aktive_Control.Set_Font(Text_Optionen_Control.Aktive_Font);
                Aktive_Control.Set_Font_Size(Text_Optionen_Control.Aktive_Size);
                Aktive_Control.Set_Text_Alignment(Text_Optionen_Control.Aktive_aligment);
                Aktive_Control.Set_Text_BackgroundColor(Text_Optionen_Control.BackGroundColor);
                Aktive_Control.Set_text_ForegroundColor(Text_Optionen_Control.ForeGroundColor);
                Aktive_Control.Gr_Text.SelectAll();
            }

            Set_Text_Control = false;
            BG_Grid.Cursor = Cursors.Arrow;
            Aktive_Control.Set_Aktive(true);
            Show_Text_Options(true);
            BG_Grid.Children.Add(Aktive_Control);
            Controls_List.Add(Aktive_Control);
            Z_Index_Helper.Sort_MoveControl_Index();

            Aktive_Control.Show_Control(false);
            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.First_Insert);
            Aktive_Control.Show_Control(true);

            // From now on each FocusableChanged on the text box records a Change_Text step.
            Aktive_Control.Gr_Text.FocusableChanged += new DependencyPropertyChangedEventHandler(delegate
            {
                UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Change_Text);
            });
        }

        /// <summary>
        /// The four Z order buttons need a selection. Each moves it one step or to an end through
        /// Z_Index_Helper, rebuilds the effect areas because what lies under them may change, and
        /// records Change_Z_Index.
        /// </summary>
        private void BTN_NACH_OBEN_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Aktive_Control == null)
                return;

            Z_Index_Helper.Set_Up_Z_Index(Aktive_Control);
            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Change_Z_Index);
        }

        private void BTN_NACH_UNTEN_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Aktive_Control == null)
                return;

            Z_Index_Helper.Set_Down_Z_Index(Aktive_Control);
            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Change_Z_Index);
        }

        private void BTN_BOTTOM_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Aktive_Control == null)
                return;

            Z_Index_Helper.Set_Bottom_Z_Index(Aktive_Control);
            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Change_Z_Index);
        }

        private void BTN_TOP_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Aktive_Control == null)
                return;

            Z_Index_Helper.Set_Top_Z_Index(Aktive_Control);
            Update_PixelBlur_Visible();
            Update_PixelBlur_UpdateImage();

            UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Change_Z_Index);
        }

        /// <summary>
        /// First half of the effect refresh; every caller in this class runs
        /// Update_PixelBlur_UpdateImage directly after it. It deselects a non-text selection,
        /// clears the picture of each visible pixel, blur or overlay area and collapses each
        /// visible stroke.
        /// </summary>
        private void Update_PixelBlur_Visible()
        {
            if (Aktive_Control != null)
            {
                if (!Aktive_Control.Text_Control)
                    Aktive_Control.Set_Aktive(false);
            }
            for (int i = 0; i < Controls_List.Count; i++)
            {
                if (Controls_List[i].Pixel_Control || Controls_List[i].Blur_Control || Controls_List[i].Overlay_Control)
                {
                    if (Controls_List[i].is_Visible)
                    {
                        Controls_List[i].AktiveImage.Source = null;
                    }
                }
            }
            for (int i = 0; i < DrawTools_List.Count; i++)
            {
                if (DrawTools_List[i].is_Visible)
                {
                    DrawTools_List[i].Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Second half of the refresh. It lays out the grid, rebuilds each visible effect area from
        /// its canvas position and its Aktive_Rectangle size truncated to integers, and makes the
        /// visible strokes visible again. Finally it reselects Aktive_Control.
        /// </summary>
        private void Update_PixelBlur_UpdateImage()
        {

            BG_Grid.UpdateLayout();

            for (int i = 0; i < Controls_List.Count; i++)
            {
                if (Controls_List[i].Pixel_Control || Controls_List[i].Blur_Control || Controls_List[i].Overlay_Control)
                {
                    if (Controls_List[i].is_Visible)
                    {
                        Controls_List[i].Update_Pixel_Image((int)Canvas.GetLeft(Controls_List[i]), (int)Canvas.GetTop(Controls_List[i]), (int)Controls_List[i].Aktive_Rectangle.Width, (int)Controls_List[i].Aktive_Rectangle.Height);
                    }
                }
            }
            for (int i = 0; i < DrawTools_List.Count; i++)
            {
                if (DrawTools_List[i].is_Visible)
                {
                    DrawTools_List[i].Visibility = Visibility.Visible;
                }
            }
            if (Aktive_Control != null)
            {
                Aktive_Control.Set_Aktive(true);
            }
        }

        /// <summary>
        /// Forwards mouse moves to a running move and to the selected control, whose position and
        /// size then refresh the label.
        /// </summary>
        private void BG_Grid_MouseMove(object sender, MouseEventArgs e)
        {

            if (Verschieben != null)
                Verschieben.Mouse_Move_ALL(BG_Grid, e);
            if (Aktive_Control != null)
            {
                Aktive_Control.Mouse_Move(BG_Grid, e);
                Update_Anzeige();
            }
        }

        /// <summary>
        /// Gives the window focus and activation and forwards the press to a running move and the
        /// selected control. It deselects everything when that control is no longer active after
        /// the press, and in text placement mode it adds a text control 20 up and 20 left of the
        /// click.
        /// </summary>
        private void BG_Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsFocused)
            {
                Focus();
            }

            if (Verschieben != null)
                Verschieben.Mouse_Down_ALL(BG_Grid, e);
            if (Aktive_Control != null)
                Aktive_Control.Mouse_Down(BG_Grid, e);
            if (Aktive_Control != null)
            {
                if (!Aktive_Control.isAktive)
                {
                    MoveControl_Alle_Zurücksetzen();
                }
            }
            if (Set_Text_Control)
            {
                Add_Text_Control(new Point(e.GetPosition(BG_Grid).X - 20, e.GetPosition(BG_Grid).Y - 20));
            }
            if (!IsActive)
            {
                Activate();
            }

        }

        /// <summary>
        /// Ends the mouse gesture. A canvas move records Move_All when its Verschieben flag is
        /// false, and a single stroke move records Move_DrawTool and ends. A selected control gets
        /// Mouse_Up and a Move_Control record, with the effect areas rebuilt first unless crop mode
        /// is open. When the armed stroke is finished, a new stroke with the same type, color and
        /// size is armed, so each drag becomes its own stroke.
        /// </summary>
        private void BG_Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Verschieben != null)
            {
                Verschieben.Mouse_Up_ALL(BG_Grid, e);
                if (!Verschieben.Verschieben)
                {
                    UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Move_All);
                }
                if (Verschieben.Single_Move)
                {
                    UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Move_DrawTool);
                    Verschieben = null;

                    Update_PixelBlur_Visible();
                    Update_PixelBlur_UpdateImage();
                }
            }
            if (Aktive_Control != null)
            {
                if (Aktive_Control.Cut_Control == null)
                {
                    Update_PixelBlur_Visible();
                    Update_PixelBlur_UpdateImage();
                }
                Aktive_Control.Mouse_Up(BG_Grid, e);
                UndoRedo_Manager.Add_Changes(UndoRedo.Change_Type.Move_Control);
            }

            if (Aktive_Drawtool == null)
                return;
            if (!Aktive_Drawtool.isFinisched)
                return;

            Add_DrawTool(Aktive_Drawtool_Type, Aktive_Drawtool_Color, Aktive_Drawtool_Size);
        }
        /// <summary>
        /// Save, print and share each leave any tool first, need a box measured by hovering,
        /// render, and pass _saveBitmap to Save_Image_Helper.
        /// </summary>
        private void BTN_SAVE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ZeichnenBeenden();
            if (Finish_Image_Size == new Rect(0, 0, 0, 0)) return;
            Save_Final_Image();
            Save_Image_Helper.Save_Image_Dialog(_saveBitmap);
        }
        private void BTN_PRINT_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ZeichnenBeenden();
            if (Finish_Image_Size == new Rect(0, 0, 0, 0)) return;
            Save_Final_Image();
            Save_Image_Helper.ShowPrintPreview(_saveBitmap);
        }

        private void BTN_SHOW_SHARE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ZeichnenBeenden();
            if (Finish_Image_Size == new Rect(0, 0, 0, 0)) return;
            Save_Final_Image();
            Save_Image_Helper.ShowEditorPreview(_saveBitmap);

        }

        /// <summary>
        /// Upload also returns when the render left _saveBitmap null.
        /// </summary>
        private void BTN_UPLOAD_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ZeichnenBeenden();
            if (Finish_Image_Size == new Rect(0, 0, 0, 0)) return;
            Save_Final_Image();
            if (_saveBitmap == null)
                return;
            Save_Image_Helper.ShareImage(_saveBitmap, null, this);
        }

        /// <summary>
        /// Clears the canvas either directly or after a confirmation dialog. Ticking the dialog's
        /// checkbox turns the dialog off for later clicks, whatever the answer.
        /// </summary>
        private void BTN_DELETE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Einstellungen.Show_Dialog_Clean_Up)
            {
                NEW_Window win = new NEW_Window("clean up ?", NEW_Window.IconType.Delete)
                {
                    Show_Dialog_Box = true,

                    Owner = this
                };
                win.ShowDialog();

                if (win.Yes)
                {
                    Clear_DrawArea();
                }
                if (win.Show_Dialog_Checked)
                {
                    Einstellungen.Show_Dialog_Clean_Up = false;
                }
            }
            else
            {
                Clear_DrawArea();
            }
        }

        /// <summary>
        /// Tears the window down for release. It empties the canvas, detaches the window events,
        /// stops the timer, drops the lists and the helper's references, removes the content,
        /// shrinks the window to 0 and forces a full blocking garbage collection.
        /// </summary>
        public void Clear()
        {
            Clear_DrawArea();

            Closing -= Editor_Window_Closing;
            KeyDown -= Editor_Window_KeyDown;
            Loaded -= Editor_Window_Loaded;
            MouseRightButtonDown -= Editor_Window_MouseRightButtonDown;
            SizeChanged -= Editor_Window_SizeChanged;
            LayoutUpdated -= Editor_Window_LayoutUpdated;

            change_timer.IsEnabled = false;
            change_timer.Stop();
            change_timer = null;

            Win_Sticker_Explorer = null;
            Win_History_Explorer = null;
            Controls_List = null;
            DrawTools_List = null;
            Z_Index_Helper.Controls_List = null;
            Z_Index_Helper.DrawTool_List = null;

            BGBackground.Children.Clear();
            BGBackground = null;
            Content = null;

            Width = 0;
            Height = 0;
            UpdateLayout();

            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);
        }

        /// <summary>
        /// Removes everything from the canvas and starts over with new empty lists and a
        /// Z_Index_Helper pointed at them. It also clears the undo history, scrolls the view to the
        /// top-left and sets Last_Number back to 0. The measured box and the loaded project name
        /// are cleared too, so the next save gets a new file name.
        /// </summary>
        public void Clear_DrawArea()
        {
            ZeichnenBeenden();
            BG_Grid.Children.Clear();
            BG_Grid.UpdateLayout();
            Controls_List.Clear();
            Controls_List = new List<MoveControl>();
            DrawTools_List.Clear();
            DrawTools_List = new List<DrawTools>();

            if (Aktive_Control != null)
            {
                Aktive_Control.Clear();
                Aktive_Control = null;
            }

            if(Aktive_Drawtool != null)
            {
                Aktive_Drawtool = null;
            }

            UndoRedo_Manager.Clear_Undo_Redo();
            Scroll_Bar.ScrollToLeftEnd();
            Scroll_Bar.ScrollToTop();
            Einstellungen.Last_Number = 0;

            Z_Index_Helper.Controls_List = Controls_List;
            Z_Index_Helper.DrawTool_List = DrawTools_List;

            Finish_Image_Size = new Rect(0, 0, 0, 0);
            Einstellungen.Loadet_Path = string.Empty;
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }
        private void BTN_LOGO_MouseDown(object sender, MouseButtonEventArgs e)
        {
            INFO_Window win = new INFO_Window
            {
                Owner = this
            };
            win.ShowDialog();
        }

        /// <summary>
        /// Theme colors are reapplied after the options dialog returns, and Set_Main_StartWindow is
        /// given the main window type stored in Einstellungen.
        /// </summary>
        private void BTN_OPTIONS_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ZeichnenBeenden();

            Windows_Helper.Open_Options();
            Change_Color_Design(Einstellungen.Theme_BackgroundColor, Einstellungen.ButtonForegroundColor, Einstellungen.ButtonActiveForegroundColor);
      
            ZeichnenBeenden();
            Windows_Helper.Set_Main_StartWindow(Einstellungen.Aktive_MainWindow_Type);

        }

        /// <summary>
        /// Shows the export frame while the pointer moves over any export button, but only while
        /// the frame is still hidden.
        /// </summary>
        private void BTN_EXPORT_MouseMove(object sender, MouseEventArgs e)
        {
            if (Save_Rect.Visibility == Visibility.Visible) return;
            ShowPreviewSave(true);
        }

        private void BTN_EXPORT_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Save_Rect.Visibility == Visibility.Visible)
                ShowPreviewSave(false);
        }

        /// <summary>
        /// Scrolling over an export button changes the margin by 5 per notch: up while it is below
        /// 80, down while it is above 0, so starting from 0 it stays within 0 to 80. The frame is
        /// redrawn with the new margin.
        /// </summary>
        private void BTN_EXPORT_MouseWheel(object sender, MouseWheelEventArgs e)
        {

            int value = 5;
            if (e.Delta > 0)
            {
                if (Einstellungen.Abstand < 80)
                {
                    Einstellungen.Abstand += value;
                }
            }
            else if (Einstellungen.Abstand > 0)
            {
                Einstellungen.Abstand -= value;
            }

            ShowPreviewSave(true);
        }

        /// <summary>
        /// Positions the Save_Rect frame around the measured box plus the margin, in view
        /// coordinates; it measures first when the box is zero and shows an empty frame when there
        /// is still nothing. Hovering copy, save or print forces showing. Example: a box at 100,
        /// 200 of 400 by 300 with Abstand 10 and DPI_Up_Scale 1.25 gives a frame at 87.5, 237.5
        /// sized 425 by 325, minus the scroll offsets. Hiding resets the box to zero.
        /// </summary>
        private void ShowPreviewSave(bool show)
        {
            if (Finish_Image_Size == new Rect(0, 0, 0, 0))
            {
                Update_ScreenBG_Area();
            }

            if (Finish_Image_Size == new Rect(0, 0, 0, 0))
            {
                Save_Rect.Update_Position(new Rect(0, 0, 0, 0));
                return;
            }

            if (Menu_Control.BTN_COPY.IsMouseOver || Menu_Control.BTN_SAVE.IsMouseOver || Menu_Control.BTN_PRINT.IsMouseOver)
            {
                show = true;
            }
            try
            {
                if (show)
                {
                    double width = Finish_Image_Size.Width + (Einstellungen.Abstand * 2) * Win32_Helper.DPI_Up_Scale;
                    double height = Finish_Image_Size.Height + (Einstellungen.Abstand * 2) * Win32_Helper.DPI_Up_Scale;
                    double left = Finish_Image_Size.Left - (Einstellungen.Abstand * Win32_Helper.DPI_Up_Scale);
                    double top = Finish_Image_Size.Top - (Einstellungen.Abstand * Win32_Helper.DPI_Up_Scale) + 50;

                    Save_Rect.Update_Position(new Rect(left - Scroll_Bar.HorizontalOffset, top - Scroll_Bar.VerticalOffset, width, height));
                }
                else
                {
                    Save_Rect.Update_Position(new Rect(0, 0, 0, 0));
                    Finish_Image_Size = new Rect(0, 0, 0, 0);
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Same choice as Ctrl+H: recenter when auto centering is on, otherwise toggle canvas move
        /// mode.
        /// </summary>
        private void BTN_MOVE_ALL_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Einstellungen.Auto_Update_CenterPosition)
            {
                Move_To_CenterScreen();
            }
            else
            {
                Move_All();
            }
        }

        /// <summary>
        /// Toggles canvas move mode: a second call ends it through ZeichnenBeenden. Otherwise the
        /// controls are locked, and a Move_All over all items takes the BG_Grid mouse events.
        /// </summary>
        private void Move_All()
        {
            if (Verschieben != null)
            {
                ZeichnenBeenden();
                return;
            }

            ZeichnenBeenden();
            MoveControl_Sperren(true);
            Verschieben = new Move_All(Controls_List, DrawTools_List);
            BG_Grid.Cursor = Cursors.SizeAll;
        }

        /// <summary>
        /// Maximize and restore are allowed only in the two resizable modes.
        /// </summary>
        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (ResizeMode == ResizeMode.CanResize) || (ResizeMode == ResizeMode.CanResizeWithGrip);

        }

        /// <summary>
        /// Minimizing is allowed in every resize mode except NoResize, so also in CanMinimize,
        /// where maximize and restore are disabled.
        /// </summary>
        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ResizeMode != ResizeMode.NoResize;

        }

        /// <summary>
        /// Handles the title bar close. With Auto_History_Save off, and when something visible
        /// exists and the dialog is enabled, it asks whether to save to history; with the setting
        /// on it saves at once. Editor_Window_Closing then saves again when the setting is on, and
        /// because the first save set Loadet_Path, that second save writes the same file name.
        /// </summary>
        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {

            if (!Einstellungen.Auto_History_Save)
            {
                if (Can_Save_Project())
                {
                    if (Einstellungen.Show_Dialog_History_Save)
                    {
                        NEW_Window win = new NEW_Window("Save to History ?", NEW_Window.IconType.Save)
                        {
                            Show_Dialog_Box = true,

                            Owner = this
                        };
                        win.ShowDialog();

                        if (win.Yes)
                        {
                            Save_Project();
                        }
                        if (win.Show_Dialog_Checked)
                        {
                            Einstellungen.Show_Dialog_History_Save = false;
                        }
                    }
                }
            }
            else
            {
                Save_Project();
            }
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

        /// <summary>
        /// The style is set to SingleBorderWindow and straight back to None. State_Changed is
        /// picked up by change_timer's next tick, which recenters without waiting for the mouse;
        /// the timer runs only after LayoutUpdated has started it with Auto_Update_CenterPosition
        /// on.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {

            WindowStyle = WindowStyle.SingleBorderWindow;
            WindowStyle = WindowStyle.None;

            State_Changed = true;

        }
    }
}
