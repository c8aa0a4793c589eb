using System.Collections.Generic;
using System.Windows.Controls;

namespace Sniptool
{
    public static class Z_Index_Helper
    {
        /// <summary>
        /// Each control's Z_Index must equal its position in this list, because Set_Z_Index removes
        /// by Z_Index. Sort_MoveControl_Index restores this after every move.
        /// </summary>
        public static List<MoveControl> Controls_List { get; set; }
        public static List<DrawTools> DrawTool_List { get; set; }

        //nach vorne setzen
        public static void Set_Up_Z_Index(MoveControl aktive_control)
        {
            //wenn der zindex schon der vorderste ist, hier return
            if (aktive_control.Z_Index == Controls_List.Count - 1)
                return;

            //var für neuen zindex, leerste stelle ist der jetzige zindex
            int new_z_index = aktive_control.Z_Index;

            //suche nach sichtbare element über 
            for (int i = 0; i < Controls_List.Count; i++)
            {
                //wenn dort ein sichtbares eleemtn höheren zindex hat, kann die var auf seinem wert setzen und die schleife wird beendet
                if (Controls_List[i].Z_Index > aktive_control.Z_Index && Controls_List[i].is_Visible)
                {
                    // The list order matches Z_Index, so the first higher visible hit in an
                    // ascending scan is the nearest one above. Hidden controls in between are
                    // jumped over.
                    new_z_index = Controls_List[i].Z_Index;
                    break;
                }
            }
            //wenn kein passendes element gefunden wurde, bleibt new_zindex == aktive_control.Z_index => so wird nix gemacht
            //ansonsten wird hier set_z_index mit den daten aufgerufen
            Set_Z_Index(aktive_control, new_z_index);

        }

        public static void Set_Down_Z_Index(MoveControl aktive_control)
        {
            //wenn der zindex schon der hinterste ist, hier return
            if (aktive_control.Z_Index == 0)
                return;

            //var für neuen zindex, leerste stelle ist der jetzige zindex
            int new_z_index = aktive_control.Z_Index;

            //suche nach sichtbare element unter 
            for (int i = Controls_List.Count - 1; i >= 0; i--)
            {
                //wenn dort ein sichtbares eleemtn niedrigeren zindex hat, kann die var auf seinem wert setzen und die schleife wird beendet
                if (Controls_List[i].Z_Index < aktive_control.Z_Index && Controls_List[i].is_Visible)
                {
                    // The scan runs downward, so the first hit is the nearest visible control
                    // below.
                    new_z_index = Controls_List[i].Z_Index;
                    break;
                }
            }
            //wenn kein passendes element gefunden wurde, bleibt new_zindex == aktive_control.Z_index => so wird nix gemacht
            //ansonsten wird hier set_z_index mit den daten aufgerufen
            Set_Z_Index(aktive_control, new_z_index);
        }

        public static void Set_Top_Z_Index(MoveControl aktive_control)
        {
            //wenn der zindex schon der vorderste ist, hier return
            if (aktive_control.Z_Index == Controls_List.Count - 1)
                return;
            //else setzt man den index einfach an den höchsten punkt
            int new_z_index = Controls_List.Count - 1;
            // The last position is the front even when hidden controls sit there.
            Set_Z_Index(aktive_control, new_z_index);
        }

        public static void Set_Bottom_Z_Index(MoveControl aktive_control)
        {
            //wenn der zindex schon der hintste ist, hier return
            if (aktive_control.Z_Index == 0)
                return;
            //else setzt man den index einfach an den niedrigsten punkt
            int new_z_index = 0;
            // Position 0 is the back even when hidden controls sit there.
            Set_Z_Index(aktive_control, new_z_index);
        }

        /// <summary>
        /// Removing first shifts later items down, so inserting at the target's index lands just
        /// past it. Example: [A,B,C], move A up to 1: remove gives [B,C], insert gives [B,A,C].
        /// </summary>
        public static void Set_Z_Index(MoveControl aktive_control, int new_index)
        {
            //aktiven control item aus der lsite entfernen
            Controls_List.RemoveAt(aktive_control.Z_Index);
            //aktiven control item an den neuen index schieben
            Controls_List.Insert(new_index, aktive_control);
            //control liste sortieren
            Sort_MoveControl_Index();
        }

        // MovecControl List neu sortieren, index müssen angepasst werden.
        public static void Sort_MoveControl_Index()
        {
            // Visible controls get consecutive canvas z-values from 0 in list order. Hidden ones
            // are skipped, so they leave no gaps.
            int visible_counter = 0;
            //hier lauter wiederrgaben von elementen der liste mit den jeweils vorhandenen indexen
            for (int i = 0; i < Controls_List.Count; i++)
            {
                //index zuweisungen für das move epositionierungssystem true-false
                Controls_List[i].Z_Index = i;

                //hier codierung für das canvas positionierungssystem true-false-top
                if (Controls_List[i].is_Visible)
                {
                    Canvas.SetZIndex(Controls_List[i], visible_counter);
                    visible_counter++;
                }
                else
                {
                    // Hidden controls all share -1, which keeps them behind every visible control.
                    Canvas.SetZIndex(Controls_List[i], -1);
                }
            }
        }
    }
}
