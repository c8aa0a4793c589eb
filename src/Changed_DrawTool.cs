/*
 * Records a drawing tool's ID, position and visibility as plain copied values, taken from a
 * DrawTools instance at construction.
 */
namespace Sniptool
{
    public class Changed_DrawTool
    {
        public int DrawTool_ID { get; private set; }
        public double pos_X { get; set; }
        public double pos_Y { get; set; }
        public bool is_Visible { get; set; }

        /// <summary>
        /// Leaves DrawTool_ID at 0, since only this class can set it.
        /// </summary>
        public Changed_DrawTool()
        {
        }

        public Changed_DrawTool(DrawTools aktive_drawtool)
        {
            DrawTool_ID = aktive_drawtool.DrawTool_ID;
            pos_X = aktive_drawtool.pos_X;
            pos_Y = aktive_drawtool.pos_Y;
            is_Visible = aktive_drawtool.is_Visible;
        }
    }
}
