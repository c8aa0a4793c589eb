/*
 * Holds the program's settings as static fields shared by every window. They fall into three
 * groups: values kept across starts in Properties.Settings, values kept only while the program
 * runs, and values that are fixed or derived at start. The kept fields are filled first by their
 * static initialisers, then overwritten by Einstellungen_LADEN, and written back by
 * Einstellungen_SPEICHERN, which also adds or removes the Windows start entry.
 * Load_Scale_and_Effects puts the screen DPI into Win32_Helper and the scale fields, and
 * Load_Stamp sizes its bitmap from those DPI values. Set_Start_Screenshot_Type turns a
 * start-window tag into the active screenshot mode.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Settings = Sniptool.Properties.Settings;

namespace Sniptool
{
    /// <summary>
    /// The program's settings. The values the user changes are kept in Properties.Settings:
    /// Einstellungen_LADEN reads them at start, Einstellungen_SPEICHERN writes and saves them.
    /// </summary>
    public static partial class Einstellungen
    {
        /// <summary>
        /// Aktive_Mode holds the current one of these and starts at ScreenShotMode; it is not among
        /// the values written to the stored settings.
        /// </summary>
        public enum Mode
        {
            ScreenShotMode,
            EditorMode,
            TrayMode
        }

        // Theme
        public static Brush Theme_BackgroundColor = To_Brush(Settings.Default.Theme_BackgroundColor);
        /// <summary>
        /// These initialisers read Settings.Default when the class is first used, so the theme
        /// brushes exist before Einstellungen_LADEN runs; LADEN then rebuilds them from the same
        /// stored strings.
        /// </summary>
        public static Brush ButtonForegroundColor = To_Brush(Settings.Default.ButtonForegroundColor);
        public static Brush ButtonActiveForegroundColor = To_Brush(Settings.Default.ButtonActiveForegroundColor);
        public static Brush TextForeGroundColor = To_Brush(Settings.Default.TextForeGroundColor);

        // Kept across starts
        public static int Abstand;
        public static int Wait_Time_Screenshot;
        public static string Aktive_MainWindow_Type = "Start_Window";
        /// <summary>
        /// Set_Start_Screenshot_Type sends any tag it does not list, this default "Editor_Save"
        /// included, to the editor mode.
        /// </summary>
        public static string Aktive_Save_Type = "Editor_Save";
        /// <summary>
        /// The values given here only apply until Einstellungen_LADEN copies the stored ones over
        /// them.
        /// </summary>
        public static bool Show_ToolTips = true;
        public static bool ScreenShot_Combine;
        public static bool MoveDrawTools;
        public static bool Show_Lupe;
        public static bool AutoStart;
        public static bool Auto_History_Save;
        public static bool Show_Dialog_History_Save = true;
        public static bool Show_Dialog_Clean_Up = true;
        public static bool DrawToolsShadow;
        public static bool ScreenShot_Border;
        public static bool Auto_Update_CenterPosition;
        public static bool LiveShot;
        public static bool Auto_Detect_Rect;
        public static bool Show_Coordinates;
        public static bool Select_Animation;
        public static bool Watermark_ScreenShot;
        public static bool Close_Sniptool_Dialog;
        public static bool Autosave_Clipboard;
        public static double Magnifier_Size = 150;
        public static int FilterIndex = 1;
        public static bool Quick_Start_Dock;
        public static double Last_Position_X;
        public static double Last_Position_Y;

        // Kept while the program runs
        public static string Loadet_Path = string.Empty;
        /// <summary>
        /// None of the fields from here to the magnifier is read by Einstellungen_LADEN or written
        /// by Einstellungen_SPEICHERN, so each starts from its initial value at every program
        /// start.
        /// </summary>
        public static int Last_Number;
        public static Sticker_Item Last_Aktive_Kategorie;
        public static bool First_in_Tray;
        public static Mode Aktive_Mode = Mode.ScreenShotMode;
        public static bool Open_With_Editor;
        public static bool Auto_QuickShot_Save;
        public static bool Screenshot_Start_Animation;
        private static BildschirmLupe lupe;
        /// <summary>
        /// Built on first read, with 8 passed to its constructor; every later read returns that
        /// same instance.
        /// </summary>
        public static BildschirmLupe BildschirmLupe => lupe ?? (lupe = new BildschirmLupe(8));

        // Fixed values
        public static double Select_Size = 2;
        public static string Select_Color = "#FF007ACC";
        public static Size QuickStartSize = new Size(480, 110);
        public static Brush ScreenShotRectColor = Brushes.DodgerBlue;
        /// <summary>
        /// Alpha 40 of 255 (about 16 %) over DodgerBlue's RGB 30, 144, 255, so the area under the
        /// selection stays visible through the fill.
        /// </summary>
        public static Brush ScreenShotFillColor = new SolidColorBrush(Color.FromArgb(40, 30, 144, 255));
        public static Brush BG_kariert = Make_Checkered_Brush();

        // Derived at start
        public static double WinScale_X = 1;
        /// <summary>
        /// All three start at 1 and get the DPI ratio from Load_Scale_and_Effects; at 144 DPI each
        /// becomes 1.5.
        /// </summary>
        public static double WinScale_Y = 1;
        public static double Windows_Scale_Factor = 1;
        /// <summary>
        /// Null until Load_Scale_and_Effects has run.
        /// </summary>
        public static Effect myDropShadowEffect;
        /// <summary>
        /// Einstellungen_LADEN replaces this instance with the result of its own Load().
        /// </summary>
        public static Watermark_SaveLoad Save_Watermark = new Watermark_SaveLoad();
        /// <summary>
        /// Null until Load_Stamp has rendered successfully once.
        /// </summary>
        public static ImageSource Stamp_Image;

        /// <summary>
        /// ColorConverter accepts colour names and hex strings such as "#FF007ACC". A string it
        /// cannot parse throws, and inside the static initialisers above that fails the type's
        /// initialisation. Freezing makes the brush read-only, so one instance can be shared by
        /// every window.
        /// </summary>
        private static Brush To_Brush(string color)
        {
            Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// A 16×16 tile with a white background and light gray 8×8 squares at its top-left and
        /// bottom-right, repeated in absolute units. The checks therefore stay 8 units wide
        /// whatever the size of the area: a 32-unit-wide area shows four squares across,
        /// alternating.
        /// </summary>
        private static Brush Make_Checkered_Brush()
        {
            GeometryGroup dark = new GeometryGroup();
            dark.Children.Add(new RectangleGeometry(new Rect(0, 0, 8, 8)));
            dark.Children.Add(new RectangleGeometry(new Rect(8, 8, 8, 8)));
            DrawingGroup tile = new DrawingGroup();
            tile.Children.Add(new GeometryDrawing(Brushes.White, null, new RectangleGeometry(new Rect(0, 0, 16, 16))));
            tile.Children.Add(new GeometryDrawing(Brushes.LightGray, null, dark));
            DrawingBrush brush = new DrawingBrush(tile)
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 16, 16),
                ViewportUnits = BrushMappingMode.Absolute
            };
            // Frozen because the brush is a shared static used by many elements.
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Reads the kept settings, with their defaults when nothing is stored yet, and creates the
        /// folders that the writers expect.
        /// </summary>
        public static void Einstellungen_LADEN()
        {
            Settings s = Settings.Default;
            Theme_BackgroundColor = To_Brush(s.Theme_BackgroundColor);
            ButtonForegroundColor = To_Brush(s.ButtonForegroundColor);
            ButtonActiveForegroundColor = To_Brush(s.ButtonActiveForegroundColor);
            TextForeGroundColor = To_Brush(s.TextForeGroundColor);
            // Each stored value is copied field by field. A new kept setting needs a line here and
            // the matching line in Einstellungen_SPEICHERN, or it is read but never written back,
            // or written but never read.
            Abstand = s.Abstand;
            Wait_Time_Screenshot = s.Wait_Time_Screenshot;
            Aktive_MainWindow_Type = s.Aktive_MainWindow_Type;
            Aktive_Save_Type = s.Aktive_Save_Type;
            Show_ToolTips = s.Show_ToolTips;
            ScreenShot_Combine = s.ScreenShot_Combine;
            MoveDrawTools = s.MoveDrawTools;
            Show_Lupe = s.Show_Lupe;
            AutoStart = s.AutoStart;
            Auto_History_Save = s.Auto_History_Save;
            Show_Dialog_History_Save = s.Show_Dialog_History_Save;
            Show_Dialog_Clean_Up = s.Show_Dialog_Clean_Up;
            DrawToolsShadow = s.DrawToolsShadow;
            ScreenShot_Border = s.ScreenShot_Border;
            Auto_Update_CenterPosition = s.Auto_Update_CenterPosition;
            LiveShot = s.LiveShot;
            Auto_Detect_Rect = s.Auto_Detect_Rect;
            Show_Coordinates = s.Show_Coordinates;
            Select_Animation = s.Select_Animation;
            Watermark_ScreenShot = s.Watermark_ScreenShot;
            Close_Sniptool_Dialog = s.Close_Sniptool_Dialog;
            Autosave_Clipboard = s.Autosave_Clipboard;
            Magnifier_Size = s.Magnifier_Size;
            FilterIndex = s.FilterIndex;
            Quick_Start_Dock = s.Quick_Start_Dock;
            Last_Position_X = s.Last_Position_X;
            Last_Position_Y = s.Last_Position_Y;

            // CreateDirectory also creates every missing parent, the Sniptool folder included, and
            // does nothing for a folder that already exists.
            Directory.CreateDirectory(Path.Combine(Sniptool_Folder, "Settings"));
            Directory.CreateDirectory(Path.Combine(History_Folder, "editor_files"));
            Directory.CreateDirectory(Watermark_Folder);
            Save_Watermark = Save_Watermark.Load();
        }

        /// <summary>
        /// Writes the kept settings and applies the Windows start entry. It never throws, since it
        /// runs right before the program exits.
        /// </summary>
        public static void Einstellungen_SPEICHERN()
        {
            // One try covers both steps, so a failure skips everything after it; if Save() throws,
            // the start entry is left as it was.
            try
            {
                Settings s = Settings.Default;
                // As long as these fields hold brushes made by To_Brush, ToString gives
                // "#AARRGGBB" (white becomes "#FFFFFFFF"), which To_Brush parses back at the next
                // start.
                s.Theme_BackgroundColor = Theme_BackgroundColor.ToString();
                s.ButtonForegroundColor = ButtonForegroundColor.ToString();
                s.ButtonActiveForegroundColor = ButtonActiveForegroundColor.ToString();
                s.TextForeGroundColor = TextForeGroundColor.ToString();
                s.Abstand = Abstand;
                s.Wait_Time_Screenshot = Wait_Time_Screenshot;
                s.Aktive_MainWindow_Type = Aktive_MainWindow_Type;
                s.Aktive_Save_Type = Aktive_Save_Type;
                s.Show_ToolTips = Show_ToolTips;
                s.ScreenShot_Combine = ScreenShot_Combine;
                s.MoveDrawTools = MoveDrawTools;
                s.Show_Lupe = Show_Lupe;
                s.AutoStart = AutoStart;
                s.Auto_History_Save = Auto_History_Save;
                s.Show_Dialog_History_Save = Show_Dialog_History_Save;
                s.Show_Dialog_Clean_Up = Show_Dialog_Clean_Up;
                s.DrawToolsShadow = DrawToolsShadow;
                s.ScreenShot_Border = ScreenShot_Border;
                s.Auto_Update_CenterPosition = Auto_Update_CenterPosition;
                s.LiveShot = LiveShot;
                s.Auto_Detect_Rect = Auto_Detect_Rect;
                s.Show_Coordinates = Show_Coordinates;
                s.Select_Animation = Select_Animation;
                s.Watermark_ScreenShot = Watermark_ScreenShot;
                s.Close_Sniptool_Dialog = Close_Sniptool_Dialog;
                s.Autosave_Clipboard = Autosave_Clipboard;
                s.Magnifier_Size = Magnifier_Size;
                s.FilterIndex = FilterIndex;
                s.Quick_Start_Dock = Quick_Start_Dock;
                s.Last_Position_X = Last_Position_X;
                s.Last_Position_Y = Last_Position_Y;
                s.Save();

                // Windows runs each value under this key of the current user at that user's logon;
                // the value is named after Title.
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (AutoStart)
                    {
                        // The path is wrapped in quotes so that a folder name with spaces is still
                        // read as one command.
                        run.SetValue(Title, "\"" + System.Reflection.Assembly.GetExecutingAssembly().Location + "\"");
                    }
                    else
                    {
                        // With false, DeleteValue does not throw when the value is missing, so
                        // switching off an entry that never existed does nothing.
                        run.DeleteValue(Title, false);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the screen DPI and builds the shared shadow effect.
        /// </summary>
        public static void Load_Scale_and_Effects()
        {
            // A Graphics for a zero window handle covers the whole screen. Only its horizontal DPI
            // is read and used for both axes.
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                Win32_Helper.DPI = g.DpiX;
            }
            // At 120 DPI the up scale is 1.25 and the down scale 0.8; at the standard 96 DPI both
            // are 1.
            Win32_Helper.DPI_Up_Scale = Win32_Helper.DPI / 96.0;
            Win32_Helper.DPI_Down_Scale = 96.0 / Win32_Helper.DPI;
            WinScale_X = Win32_Helper.DPI_Up_Scale;
            WinScale_Y = Win32_Helper.DPI_Up_Scale;
            Windows_Scale_Factor = Win32_Helper.DPI_Up_Scale;

            // Frozen so that the one effect can be shared by every element that uses it.
            DropShadowEffect shadow = new DropShadowEffect() { Color = Colors.Black, ShadowDepth = 2, BlurRadius = 6, Opacity = 0.5 };
            shadow.Freeze();
            myDropShadowEffect = shadow;
        }

        /// <summary>
        /// Renders the current watermark box into Stamp_Image, the image of the editor's stamp
        /// tool. The previous image stays when rendering fails.
        /// </summary>
        public static void Load_Stamp()
        {
            // A new Watermark_Item writes its own defaults into Save_Watermark, so the current
            // settings are set aside while it is built.
            Watermark_SaveLoad current = Save_Watermark;
            Save_Watermark = new Watermark_SaveLoad();
            try
            {
                Watermark_Item item = new Watermark_Item();
                item.Load(current);
                // An element outside a window has no layout until Measure and Arrange run. An
                // infinite size lets it take its natural size, and without these steps it would
                // render at zero size.
                item.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                item.Arrange(new Rect(item.DesiredSize));
                item.UpdateLayout();
                // Pixel size is the layout size times the DPI scale, rounded up: a 200×50 item at
                // 120 DPI gives 250×63 pixels. Giving the bitmap that same DPI keeps its size at
                // about 200×50 units.
                RenderTargetBitmap stamp = new RenderTargetBitmap((int)Math.Ceiling(item.DesiredSize.Width * Win32_Helper.DPI_Up_Scale), (int)Math.Ceiling(item.DesiredSize.Height * Win32_Helper.DPI_Up_Scale), Win32_Helper.DPI, Win32_Helper.DPI, PixelFormats.Pbgra32);
                stamp.Render(item);
                stamp.Freeze();
                Stamp_Image = stamp;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on success and failure alike, so the watermark settings set aside above are
                // restored in every case.
                Save_Watermark = current;
            }
        }

        /// <summary>
        /// Keeps the capture target chosen in the start window and routes the next captures to it.
        /// </summary>
        public static void Set_Start_Screenshot_Type(string tag)
        {
            // The tag is kept as given, an unknown one included, and Einstellungen_SPEICHERN
            // stores it.
            Aktive_Save_Type = tag;
            switch (tag)
            {
                case "Quick_Save":
                    Windows_Helper.Aktive_Screenshot_Mode = Windows_Helper.ScreenShot_Mode.Quick_Shot;
                    break;
                case "Autosave_Save":
                    Windows_Helper.Aktive_Screenshot_Mode = Windows_Helper.ScreenShot_Mode.Auto_Save;
                    break;
                case "Clipboard_Save":
                    Windows_Helper.Aktive_Screenshot_Mode = Windows_Helper.ScreenShot_Mode.Clipboard;
                    break;
                default:
                    Windows_Helper.Aktive_Screenshot_Mode = Windows_Helper.ScreenShot_Mode.Editor;
                    break;
            }
        }

        /// <summary>
        /// Only sets the flag that Einstellungen_SPEICHERN stores; nothing else happens here.
        /// </summary>
        public static void Select_Line_Animation(bool on)
        {
            Select_Animation = on;
        }
    }
}
