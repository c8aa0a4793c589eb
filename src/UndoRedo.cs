/*
 * Records editor history as whole snapshots: each UndoRedo copies the state of every control and
 * draw tool that Z_Index_Helper lists, and UndoRedo_Manager keeps the snapshots in a list with an
 * index on the one now shown. Add_Changes drops a snapshot that Same_State finds equal to the
 * current one, and otherwise it discards the redo tail before appending. Undo and Redo move the
 * index and call Restore, which writes positions, visibility and content back onto the live
 * objects and rebuilds the control order. Undo and Redo step past a First_Insert snapshot unless
 * it is the first or last in the list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Sniptool
{
    /// <summary>
    /// One step of the editor's undo history: the kind of change and the state of every control
    /// and draw tool right after it. Nothing is ever deleted from the canvas, only hidden, so
    /// restoring a state is enough to undo or redo any change.
    /// </summary>
    public class UndoRedo
    {
        /// <summary>
        /// Only First_Insert changes behaviour in the shown code; every other value is merely
        /// stored in Type.
        /// </summary>
        public enum Change_Type
        {
            First_Insert,
            Add_DrawTool,
            Remove_DrawTool,
            Move_DrawTool,
            Add_Control,
            Remove_Control,
            Move_Control,
            Move_All,
            Filter_Image,
            Transparent,
            Reset_Image,
            Shadow_Image,
            Glow_Image,
            Cropped_Image,
            Resize_Image,
            Flip_Image,
            Rotate_Image,
            Change_Text_Options,
            Change_Text,
            Change_Pixel_Options,
            Change_Z_Index
        }

        public Change_Type Type { get; }
        public List<Changed_Control> Controls { get; }
        public List<Changed_DrawTool> DrawTools { get; }

        public UndoRedo(Change_Type type)
        {
            Type = type;
            // The list order of the controls is their Z order.
            Controls = new List<Changed_Control>();
            // The lists are captured as they are at construction, and a null list yields an empty
            // snapshot list rather than null.
            if (Z_Index_Helper.Controls_List != null)
            {
                foreach (MoveControl control in Z_Index_Helper.Controls_List)
                {
                    Controls.Add(new Changed_Control(control));
                }
            }
            DrawTools = new List<Changed_DrawTool>();
            if (Z_Index_Helper.DrawTool_List != null)
            {
                foreach (DrawTools tool in Z_Index_Helper.DrawTool_List)
                {
                    DrawTools.Add(new Changed_DrawTool(tool));
                }
            }
        }

        /// <summary>
        /// Whether other, recorded later, looks the same. Objects that only other holds and that
        /// are hidden, as an undo past their add leaves them, count as unchanged.
        /// </summary>
        public bool Same_State(UndoRedo other)
        {
            // Hidden objects present only in other are dropped first. If this step holds A and B
            // and other holds A, B and a hidden C, then C is skipped and the pairs compared are A
            // with A and B with B.
            List<Changed_Control> other_controls = new List<Changed_Control>();
            foreach (Changed_Control state in other.Controls)
            {
                if (state.is_Visible || Holds(state.Control))
                {
                    other_controls.Add(state);
                }
            }
            List<Changed_DrawTool> other_tools = new List<Changed_DrawTool>();
            foreach (Changed_DrawTool state in other.DrawTools)
            {
                if (state.is_Visible || Holds(state.DrawTool_ID))
                {
                    other_tools.Add(state);
                }
            }
            // Pairs are compared by index, so the same objects in a different Z order count as a
            // change.
            if (Controls.Count != other_controls.Count || DrawTools.Count != other_tools.Count)
            {
                return false;
            }
            for (int i = 0; i < Controls.Count; i++)
            {
                if (!Controls[i].Same_State(other_controls[i]))
                {
                    return false;
                }
            }
            for (int i = 0; i < DrawTools.Count; i++)
            {
                Changed_DrawTool a = DrawTools[i];
                Changed_DrawTool b = other_tools[i];
                // Draw tools compare only ID, position and visibility, the same three things
                // Restore writes back.
                if (a.DrawTool_ID != b.DrawTool_ID || a.pos_X != b.pos_X || a.pos_Y != b.pos_Y || a.is_Visible != b.is_Visible)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Controls are matched by reference, draw tools by DrawTool_ID.
        /// </summary>
        private bool Holds(MoveControl control)
        {
            foreach (Changed_Control state in Controls)
            {
                if (state.Control == control)
                {
                    return true;
                }
            }
            return false;
        }

        private bool Holds(int drawTool_ID)
        {
            foreach (Changed_DrawTool state in DrawTools)
            {
                if (state.DrawTool_ID == drawTool_ID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Puts every recorded object back into its recorded state. Objects added after this
        /// state was recorded are left as they are. The editor then rebuilds the pixel, blur and
        /// overlay areas from what now lies under them.
        /// </summary>
        public void Restore()
        {
            // Matching is a nested scan, so restoring costs live tools times recorded tools
            // comparisons; the inner break stops at the first match.
            foreach (DrawTools tool in Z_Index_Helper.DrawTool_List)
            {
                foreach (Changed_DrawTool state in DrawTools)
                {
                    if (state.DrawTool_ID == tool.DrawTool_ID)
                    {
                        tool.Update_Position(state.pos_X, state.pos_Y);
                        tool.Show_DrawTool(state.is_Visible);
                        break;
                    }
                }
            }
            // This is the live list, changed in place below, not a copy.
            List<MoveControl> controls = Z_Index_Helper.Controls_List;
            // Recorded controls take their recorded order; later ones keep their place at the top.
            List<MoveControl> ordered = new List<MoveControl>();
            foreach (Changed_Control state in Controls)
            {
                state.Restore();
                // A recorded control that is no longer in the live list is still restored, but it
                // takes no place in the order.
                if (controls.Contains(state.Control))
                {
                    ordered.Add(state.Control);
                }
            }
            foreach (MoveControl control in controls)
            {
                if (!ordered.Contains(control))
                {
                    ordered.Add(control);
                }
            }
            // Refilling the same list object keeps every holder of Controls_List in step. Recorded
            // [B, A] with live [A, B, C] gives [B, A, C], and Sort_MoveControl_Index is called
            // only once the list holds that order.
            controls.Clear();
            controls.AddRange(ordered);
            Z_Index_Helper.Sort_MoveControl_Index();
        }
    }

    /// <summary>
    /// The state of one move control (image, text or effect area) at one step.
    /// </summary>
    public class Changed_Control
    {
        public MoveControl Control { get; }
        private readonly Point point_1, point_2, left_arrow, top_arrow, right_arrow, bottom_arrow;
        /// <summary>
        /// Public because UndoRedo.Same_State filters on it.
        /// </summary>
        public readonly bool is_Visible;
        private readonly bool filter, shadow, glow;
        /// <summary>
        /// Compared only for image controls in Same_State, so a text control's source never makes
        /// two states differ.
        /// </summary>
        private readonly ImageSource source;
        private readonly System.Windows.Media.Imaging.BitmapImage edit_image;
        private readonly Size cut_rectangle;
        private readonly double transparent;
        private readonly string comment, text;
        private readonly FontFamily font;
        private readonly int font_size, pixel_blur_scale;
        private readonly TextAlignment alignment;
        private readonly Brush text_background, text_foreground;

        public Changed_Control(MoveControl control)
        {
            Control = control;
            point_1 = control.point_1;
            point_2 = control.point_2;
            left_arrow = control.Left_Arrow_Point;
            top_arrow = control.Top_Arrow_Point;
            right_arrow = control.Right_Arrow_Point;
            bottom_arrow = control.Bottom_Arrow_Point;
            is_Visible = control.is_Visible;
            source = control.AktiveImage?.Source;
            edit_image = control.Edit_Image;
            cut_rectangle = control.Cut_Rectangle;
            filter = control.Filter;
            shadow = control.Shadow;
            glow = control.Glow;
            transparent = control.Transparent;
            comment = control.Comment_Text;
            text = control.Aktive_Text;
            font = control.Aktive_Font;
            font_size = control.Font_Size;
            alignment = control.Aktive_aligment;
            text_background = control.Text_BackGroundColor;
            text_foreground = control.Text_ForeGroundColor;
            pixel_blur_scale = control.Pixel_Blur_Scale;
        }

        public bool Same_State(Changed_Control other)
        {
            // Fonts compare by Source name and brushes by ToString, so two solid colour brushes of
            // one colour count as equal; the image source and the edit image compare by reference.
            return Control == other.Control && point_1 == other.point_1 && point_2 == other.point_2
                && left_arrow == other.left_arrow && top_arrow == other.top_arrow && right_arrow == other.right_arrow && bottom_arrow == other.bottom_arrow
                && is_Visible == other.is_Visible && (!Control.Image_Control || source == other.source) && edit_image == other.edit_image && cut_rectangle == other.cut_rectangle
                && filter == other.filter && shadow == other.shadow && glow == other.glow && transparent == other.transparent
                && comment == other.comment && text == other.text && font?.Source == other.font?.Source && font_size == other.font_size
                && alignment == other.alignment && text_background?.ToString() == other.text_background?.ToString()
                && text_foreground?.ToString() == other.text_foreground?.ToString() && pixel_blur_scale == other.pixel_blur_scale;
        }

        public void Restore()
        {
            // Restore mirrors the constructor field for field, with the image and text settings
            // gated by the control's kind.
            Control.point_1 = point_1;
            Control.point_2 = point_2;
            Control.Left_Arrow_Point = left_arrow;
            Control.Top_Arrow_Point = top_arrow;
            Control.Right_Arrow_Point = right_arrow;
            Control.Bottom_Arrow_Point = bottom_arrow;
            // Image settings are written back first and then applied by the Set_ and Add_Effect
            // calls; text controls get theirs through setters instead.
            if (Control.Image_Control)
            {
                Control.AktiveImage.Source = source;
                Control.Edit_Image = edit_image;
                Control.Cut_Rectangle = cut_rectangle;
                Control.Filter = filter;
                Control.Shadow = shadow;
                Control.Glow = glow;
                Control.Transparent = transparent;
                Control.Set_Shadow();
                Control.Set_Glow();
                Control.Add_Effect();
                Control.Set_Transparent();
            }
            if (Control.Text_Control)
            {
                Control.Set_Text(text);
                Control.Set_Font(font);
                Control.Set_Font_Size(font_size);
                Control.Set_Text_Alignment(alignment);
                Control.Set_Text_BackgroundColor(text_background);
                Control.Set_text_ForegroundColor(text_foreground);
            }
            // A null comment leaves the control's current comment untouched.
            if (comment != null)
            {
                Control.Set_Comment(comment);
            }
            Control.Pixel_Blur_Scale = pixel_blur_scale;
            // Update_Position runs after every point above has been written back.
            Control.Update_Position();
            Control.Show_Control(is_Visible);
        }
    }

    /// <summary>
    /// The editor's undo and redo. Add_Changes records the state after each change; one Undo or
    /// Redo click is one visible step.
    /// </summary>
    public static class UndoRedo_Manager
    {
        /// <summary>
        /// These may stay null; Enable_Button then does nothing.
        /// </summary>
        public static Button_GR Undo_Button { get; set; }
        public static Button_GR Redo_Button { get; set; }

        private static readonly List<UndoRedo> steps = new List<UndoRedo>();
        /// <summary>
        /// Index of the shown step; -1 means no step has been recorded yet.
        /// </summary>
        private static int aktive_step = -1;

        public static void Add_Changes(UndoRedo.Change_Type type)
        {
            // The snapshot is taken before the check, so a rejected one is simply discarded.
            UndoRedo step = new UndoRedo(type);
            // A change that changed nothing (a click without a move, say) is no step. A
            // First_Insert always is one: its new object is hidden, and only it hides the object
            // again on undo.
            if (aktive_step >= 0 && type != UndoRedo.Change_Type.First_Insert && steps[aktive_step].Same_State(step))
            {
                return;
            }
            // Discards the redo tail: with five steps and aktive_step 2, steps 3 and 4 go, the new
            // step becomes index 3 and Redo is disabled.
            steps.RemoveRange(aktive_step + 1, steps.Count - aktive_step - 1);
            steps.Add(step);
            aktive_step++;
            Update_Buttons();
        }

        public static void Undo()
        {
            // Step 0 is the oldest state and has nothing before it, so Undo stops there.
            if (aktive_step <= 0)
            {
                return;
            }
            // With [S0, F1, A2] shown at A2, Undo restores F1, finds it is a First_Insert and goes
            // on to S0.
            aktive_step--;
            steps[aktive_step].Restore();
            // A First_Insert is the hidden object before its Add: the state before it looks the
            // same, so the step goes on to it.
            if (steps[aktive_step].Type == UndoRedo.Change_Type.First_Insert && aktive_step > 0)
            {
                aktive_step--;
                steps[aktive_step].Restore();
            }
            Update_Buttons();
        }

        public static void Redo()
        {
            if (aktive_step >= steps.Count - 1)
            {
                return;
            }
            aktive_step++;
            steps[aktive_step].Restore();
            // From S0 in [S0, F1, A2], Redo restores F1 and then A2; a First_Insert at the end of
            // the list stays shown.
            if (steps[aktive_step].Type == UndoRedo.Change_Type.First_Insert && aktive_step < steps.Count - 1)
            {
                aktive_step++;
                steps[aktive_step].Restore();
            }
            Update_Buttons();
        }

        public static void Clear_Undo_Redo()
        {
            // After clearing, the next Add_Changes becomes step 0 and the base state.
            steps.Clear();
            aktive_step = -1;
            Update_Buttons();
        }

        private static void Update_Buttons()
        {
            // These tests mirror the guards in Undo and Redo, so a button is active exactly when
            // its click would change the step.
            Enable_Button(Undo_Button, aktive_step > 0);
            Enable_Button(Redo_Button, aktive_step < steps.Count - 1);
        }

        private static void Enable_Button(Button_GR button, bool enabled)
        {
            if (button != null)
            {
                button.IsEnabled = enabled;
                button.Opacity = enabled ? 1 : 0.3;
            }
        }
    }
}
