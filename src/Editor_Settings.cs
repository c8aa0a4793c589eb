/*
 * Holds per-tool colour and size defaults, text defaults and a background counter, and round-trips
 * them through XmlSerializer. Load returns either a fresh deserialized object or the instance it
 * was called on, so callers must keep the return value. Brushes are marked XmlIgnore and carried
 * instead through string properties: ToString when saving, and ColorConverter through To_Brush
 * when loading. Save_Settings overwrites the whole file each time.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;

namespace Sniptool
{
    /// <summary>
    /// The editor's remembered colour and size per draw tool, its text defaults and its
    /// background. XmlSerializer writes it to Settings/Editor.dat, as Watermark_SaveLoad does.
    /// </summary>
    [Serializable]
    public class Editor_Settings
    {
        /// <summary>
        /// These initializers are the defaults used when no file can be read. Since XmlSerializer
        /// builds objects through parameterless constructors, they also fill any element missing
        /// from an older file.
        /// </summary>
        public DrawTool_Settings Pen { get; set; } = new DrawTool_Settings(Brushes.Black, 3);
        public DrawTool_Settings Marker { get; set; } = new DrawTool_Settings(Brushes.Yellow, 20);
        public DrawTool_Settings Line { get; set; } = new DrawTool_Settings(Brushes.Red, 3);
        public DrawTool_Settings Arrow { get; set; } = new DrawTool_Settings(Brushes.Red, 3);
        public DrawTool_Settings Double_Arrow { get; set; } = new DrawTool_Settings(Brushes.Red, 3);
        public DrawTool_Settings Rectangle { get; set; } = new DrawTool_Settings(Brushes.Red, 3);
        public DrawTool_Settings Filled_Rectangle { get; set; } = new DrawTool_Settings(Brushes.Red, 0);
        public DrawTool_Settings Transparent_Rectangle { get; set; } = new DrawTool_Settings(Brushes.Red, 2);
        public DrawTool_Settings Ellipse { get; set; } = new DrawTool_Settings(Brushes.Red, 3);
        public DrawTool_Settings Number { get; set; } = new DrawTool_Settings(Brushes.Red, 6);
        public DrawTool_Settings Filled_Number { get; set; } = new DrawTool_Settings(Brushes.Red, 6);
        public DrawTool_Settings Spray { get; set; } = new DrawTool_Settings(Brushes.Red, 20);
        public Text_Settings Text_Setting { get; set; } = new Text_Settings(20, "Arial", TextAlignment.Left, Brushes.Black, Brushes.White);
        public Background_Settings Background_Setting { get; set; } = new Background_Settings(0);

        /// <summary>
        /// Path.GetDirectoryName accepts the '/' separator, so Save_Settings can derive the
        /// Settings folder from this path.
        /// </summary>
        private static string Settings_File => Einstellungen.Sniptool_Folder + "/Settings/Editor.dat";

        /// <summary>
        /// The stored settings, or this instance with its defaults when none can be read.
        /// </summary>
        public Editor_Settings Load()
        {
            try
            {
                // DTD processing is prohibited and no resolver is set, so the file cannot pull in
                // external entities.
                XmlReaderSettings reader_settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(Settings_File, reader_settings))
                {
                    // Returns a new object; the instance Load was called on stays unchanged.
                    return (Editor_Settings)new XmlSerializer(typeof(Editor_Settings)).Deserialize(reader);
                }
            }
            catch (Exception)
            {
                // Any failure, such as a missing file, malformed XML or a colour string To_Brush
                // cannot parse, yields the current defaults.
                return this;
            }
        }

        /// <summary>
        /// Runs while the editor closes, so it never throws.
        /// </summary>
        public void Save_Settings()
        {
            try
            {
                // Creates the Settings folder on first save; FileMode.Create then truncates any
                // existing file.
                Directory.CreateDirectory(Path.GetDirectoryName(Settings_File));
                using (FileStream fs = new FileStream(Settings_File, FileMode.Create))
                {
                    new XmlSerializer(typeof(Editor_Settings)).Serialize(fs, this);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Accepts strings such as "#FFFF0000" or colour names, and throws on text it cannot parse.
        /// </summary>
        internal static Brush To_Brush(string color)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        }
    }

    [Serializable]
    public class DrawTool_Settings
    {
        /// <summary>
        /// Required by XmlSerializer, which then fills the public properties.
        /// </summary>
        public DrawTool_Settings()
        {
        }

        public DrawTool_Settings(Brush color, int size)
        {
            Drawtool_Color = color;
            Drawtool_Size = size;
        }

        public int Drawtool_Size { get; set; }
        /// <summary>
        /// Brush itself is not serialized. Color carries it instead: Brushes.Red is saved as
        /// "#FFFF0000" and parsed back through To_Brush.
        /// </summary>
        [XmlIgnore]
        public Brush Drawtool_Color { get; set; } = Brushes.Red;
        public string Color
        {
            get => Drawtool_Color.ToString();
            set => Drawtool_Color = Editor_Settings.To_Brush(value);
        }
    }

    [Serializable]
    public class Text_Settings
    {
        public Text_Settings()
        {
        }

        public Text_Settings(int size, string font, TextAlignment alignment, Brush fg, Brush bg)
        {
            Size = size;
            Font = font;
            Alignment = alignment;
            ForeGroundColor = fg;
            BackGroundColor = bg;
        }

        /// <summary>
        /// These defaults repeat the constructor's values for the deserialization path, which uses
        /// the parameterless constructor.
        /// </summary>
        public int Size { get; set; } = 20;
        public string Font { get; set; } = "Arial";
        /// <summary>
        /// Serialized by its enum name.
        /// </summary>
        public TextAlignment Alignment { get; set; }
        [XmlIgnore]
        public Brush ForeGroundColor { get; set; } = Brushes.Black;
        [XmlIgnore]
        public Brush BackGroundColor { get; set; } = Brushes.White;
        public string Fore_Color
        {
            get => ForeGroundColor.ToString();
            set => ForeGroundColor = Editor_Settings.To_Brush(value);
        }
        public string Back_Color
        {
            get => BackGroundColor.ToString();
            set => BackGroundColor = Editor_Settings.To_Brush(value);
        }
    }

    [Serializable]
    public class Background_Settings
    {
        public Background_Settings()
        {
        }

        public Background_Settings(int counter)
        {
            BG_Count = counter;
        }

        /// <summary>
        /// A plain int with no range check here.
        /// </summary>
        public int BG_Count { get; set; }
    }
}
