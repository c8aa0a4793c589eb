/*
 * Saves and loads editor projects as XML with XmlSerializer. Save turns each visible control and
 * each visible, finished draw tool into a plain Save_Control or Save_DrawTool record, storing
 * images as PNG bytes and brushes and fonts as strings, and writes one Save_Project. Load_File
 * reads a project back. Get_Control and Get_DrawTool then rebuild editor objects one record at a
 * time and return null for a record that cannot be built. A moved tool's offset is folded into its
 * points on save, so rebuilt tools sit at the canvas origin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;

namespace Sniptool
{
    /// <summary>
    /// A project of the editor's history (.snip): its visible controls and draw tools.
    /// XmlSerializer writes it, as Watermark_SaveLoad is written: images as PNG bytes, colours as
    /// strings.
    /// </summary>
    [Serializable]
    public class Save_Project
    {
        public List<Save_Control> Save_Controls { get; set; } = new List<Save_Control>();
        public List<Save_DrawTool> Save_DrawTools { get; set; } = new List<Save_DrawTool>();

        /// <summary>
        /// The project in the file, or null when it cannot be read.
        /// </summary>
        public Save_Project Load_File(string path)
        {
            try
            {
                // With DTDs prohibited and no resolver, documents with entity declarations or
                // external references fail to load.
                XmlReaderSettings reader_settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(path, reader_settings))
                {
                    return (Save_Project)new XmlSerializer(typeof(Save_Project)).Deserialize(reader);
                }
            }
            catch (Exception)
            {
                // Any failure, such as a missing file, bad XML or the wrong root element, gives
                // null, so callers must check the result.
                return null;
            }
        }
    }

    /// <summary>
    /// Flat record of one control. The four flags tell its kind; font and colours are stored as
    /// strings, and null values stay null.
    /// </summary>
    [Serializable]
    public class Save_Control
    {
        public bool Text_Control { get; set; }
        public bool Pixel_Control { get; set; }
        public bool Blur_Control { get; set; }
        public bool Overlay_Control { get; set; }
        /// <summary>
        /// WPF Point, written as X and Y.
        /// </summary>
        public Point point_1 { get; set; }
        public Point point_2 { get; set; }
        public string Comment_Text { get; set; }
        /// <summary>
        /// PNG-encoded image, or null when the control has none.
        /// </summary>
        public byte[] Image { get; set; }
        public bool Shadow { get; set; }
        public bool Glow { get; set; }
        public double Transparent { get; set; }
        public int Pixel_Blur_Scale { get; set; }
        public string Aktive_Text { get; set; }
        public string Aktive_Font { get; set; }
        public int Font_Size { get; set; }
        /// <summary>
        /// Enum values are written by name.
        /// </summary>
        public TextAlignment Aktive_aligment { get; set; }
        public string Text_ForeGroundColor { get; set; }
        public string Text_BackGroundColor { get; set; }
        public Point Left_Arrow_Point { get; set; }
        public Point Top_Arrow_Point { get; set; }
        public Point Right_Arrow_Point { get; set; }
        public Point Bottom_Arrow_Point { get; set; }
    }

    [Serializable]
    public class Save_DrawTool
    {
        /// <summary>
        /// Decides which class Get_DrawTool builds.
        /// </summary>
        public DrawTools.DrawType AktiveType { get; set; }
        public string Pen_Color { get; set; }
        public double Pen_Size { get; set; }
        /// <summary>
        /// Freehand stroke points, with the move offset already added.
        /// </summary>
        public List<Point> pos { get; set; }
        public Point pos_rect_1 { get; set; }
        public Point pos_rect_2 { get; set; }
        public Point Center_Point { get; set; }
        public int Number { get; set; }
        public Size Size { get; set; }
    }

    /// <summary>
    /// Turns the editor's controls and draw tools into a project file and back.
    /// </summary>
    public static class Save_Load_Helper
    {
        /// <summary>
        /// Unlike loading, failures here propagate to the caller.
        /// </summary>
        public static void Save(List<MoveControl> controls, List<DrawTools> drawtools, string path)
        {
            Save_Project project = new Save_Project();
            // Hidden items are only kept for undo; loaded items are always shown.
            project.Save_Controls = controls.Where(c => c.is_Visible).Select(Save_Controls).ToList();
            project.Save_DrawTools = drawtools.Where(d => d.is_Visible && d.isFinisched).Select(Save_DrawTools).ToList();
            // The path needs a directory part: a bare file name yields an empty directory name,
            // which CreateDirectory rejects.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // FileMode.Create replaces an existing project file completely.
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                new XmlSerializer(typeof(Save_Project)).Serialize(fs, project);
            }
        }

        /// <summary>
        /// Copies a control's state field by field; null font and colours stay null.
        /// </summary>
        public static Save_Control Save_Controls(MoveControl control)
        {
            Save_Control saved = new Save_Control()
            {
                Text_Control = control.Text_Control,
                Pixel_Control = control.Pixel_Control,
                Blur_Control = control.Blur_Control,
                Overlay_Control = control.Overlay_Control,
                point_1 = control.point_1,
                point_2 = control.point_2,
                Comment_Text = control.Comment_Text,
                Shadow = control.Shadow,
                Glow = control.Glow,
                Transparent = control.Transparent,
                Pixel_Blur_Scale = control.Pixel_Blur_Scale,
                Aktive_Text = control.Aktive_Text,
                Aktive_Font = control.Aktive_Font?.Source,
                Font_Size = control.Font_Size,
                Aktive_aligment = control.Aktive_aligment,
                Text_ForeGroundColor = control.Text_ForeGroundColor?.ToString(),
                Text_BackGroundColor = control.Text_BackGroundColor?.ToString(),
                Left_Arrow_Point = control.Left_Arrow_Point,
                Top_Arrow_Point = control.Top_Arrow_Point,
                Right_Arrow_Point = control.Right_Arrow_Point,
                Bottom_Arrow_Point = control.Bottom_Arrow_Point
            };
            // The image is kept only for image controls whose source is a BitmapSource.
            if (control.Image_Control && control.AktiveImage?.Source is BitmapSource image)
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using (MemoryStream ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    saved.Image = ms.ToArray();
                }
            }
            return saved;
        }

        /// <summary>
        /// Example: a tool with pos_rect_1 (10,20) moved by pos_X 5 and pos_Y −3 saves pos_rect_1
        /// as (15,17).
        /// </summary>
        public static Save_DrawTool Save_DrawTools(DrawTools tool)
        {
            // A moved tool keeps its offset in pos_X/pos_Y; it is folded into the points.
            Vector offset = new Vector(tool.pos_X, tool.pos_Y);
            // DrawForms and TextMarker scale the size they are given by DPI_Down_Scale.
            bool scaled = tool is DrawForms || tool is TextMarker;
            // For those two kinds the saved Pen_Size is Pen_Size × DPI_Up_Scale, the value
            // Get_DrawTool hands back to their constructors.
            return new Save_DrawTool()
            {
                AktiveType = tool.AktiveType,
                Pen_Color = tool.Pen_Color?.ToString(),
                Pen_Size = scaled ? tool.Pen_Size * Win32_Helper.DPI_Up_Scale : tool.Pen_Size,
                pos = tool.pos.Select(p => p + offset).ToList(),
                pos_rect_1 = tool.pos_rect_1 + offset,
                pos_rect_2 = tool.pos_rect_2 + offset,
                Center_Point = tool.Center_Point + offset,
                Number = tool.Number,
                Size = tool.Size
            };
        }

        /// <summary>
        /// A control with the saved state, for the editor's Add_* method of its kind.
        /// </summary>
        public static MoveControl Get_Control(Save_Control saved)
        {
            // Returns null if any step throws.
            try
            {
                MoveControl control = new MoveControl()
                {
                    Text_Control = saved.Text_Control,
                    Pixel_Control = saved.Pixel_Control,
                    Blur_Control = saved.Blur_Control,
                    Overlay_Control = saved.Overlay_Control,
                    point_1 = saved.point_1,
                    point_2 = saved.point_2,
                    Comment_Text = saved.Comment_Text,
                    Shadow = saved.Shadow,
                    Glow = saved.Glow,
                    Transparent = saved.Transparent,
                    Pixel_Blur_Scale = saved.Pixel_Blur_Scale,
                    Aktive_Text = saved.Aktive_Text,
                    Font_Size = saved.Font_Size,
                    Aktive_aligment = saved.Aktive_aligment,
                    Left_Arrow_Point = saved.Left_Arrow_Point,
                    Top_Arrow_Point = saved.Top_Arrow_Point,
                    Right_Arrow_Point = saved.Right_Arrow_Point,
                    Bottom_Arrow_Point = saved.Bottom_Arrow_Point
                };
                // A text control with no saved font makes FontFamily throw, so the whole control
                // comes back null.
                if (saved.Text_Control)
                {
                    control.Aktive_Font = new FontFamily(saved.Aktive_Font);
                    control.Text_ForeGroundColor = Editor_Settings.To_Brush(saved.Text_ForeGroundColor);
                    control.Text_BackGroundColor = Editor_Settings.To_Brush(saved.Text_BackGroundColor);
                }
                // For a control with an image, Shadow and Glow are applied again after the image
                // is set.
                if (saved.Image != null)
                {
                    // Add_Image puts a new Image of this source into the control.
                    control.AktiveImage = new Image() { Source = Make_ScreenShot_Helper.To_BitmapImage(new MemoryStream(saved.Image), 0, 0) };
                    control.Set_Shadow();
                    control.Set_Glow();
                }
                return control;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A draw tool of the saved kind and shape, ready for Finish_DrawTool; null when it cannot
        /// be built.
        /// </summary>
        public static DrawTools Get_DrawTool(Save_DrawTool saved)
        {
            try
            {
                // A tool saved without a colour, such as a stamp, is rebuilt with a transparent
                // brush.
                Brush color = saved.Pen_Color == null ? Brushes.Transparent : Editor_Settings.To_Brush(saved.Pen_Color);
                DrawTools tool;
                switch (saved.AktiveType)
                {
                    case DrawTools.DrawType.TextMarker:
                    case DrawTools.DrawType.Pen:
                    case DrawTools.DrawType.Spray:
                        // The pen size is rounded half to even: 4.5 becomes 4 and 5.5 becomes 6.
                        tool = new TextMarker(saved.AktiveType, color, (int)Math.Round(saved.Pen_Size), saved.Size);
                        // The points are appended to the list the constructor created.
                        tool.pos.AddRange(saved.pos);
                        break;
                    case DrawTools.DrawType.Number:
                    case DrawTools.DrawType.FillNumber:
                        tool = new DrawNumber(saved.AktiveType, color, saved.Pen_Size, saved.Size);
                        tool.Number = saved.Number;
                        break;
                    case DrawTools.DrawType.Stamp:
                        tool = new DrawStamp(saved.AktiveType, saved.Size);
                        break;
                    default:
                        // Every DrawType not listed above becomes a shape tool.
                        tool = new DrawForms(saved.AktiveType, color, saved.Pen_Size, saved.Size);
                        break;
                }
                // The shape anchors already include the offset from saving.
                tool.pos_rect_1 = saved.pos_rect_1;
                tool.pos_rect_2 = saved.pos_rect_2;
                tool.Center_Point = saved.Center_Point;
                // The offset was folded into the points, so the tool is placed at the canvas
                // origin.
                Canvas.SetLeft(tool, 0);
                Canvas.SetTop(tool, 0);
                return tool;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
