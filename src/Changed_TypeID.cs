/*
 * Describes one recorded change: an ID, a control type name, the kind of change and the ID of the
 * changed item.
 */
namespace Sniptool
{
    class Changed_TypeID
    {
        public enum Change_Type
        {
            First_Insert, 
        }

        public int ID { get; set; }
        public string Control_Type { get; set; }
        public int Index { get; set; }
        public Change_Type Changed_Type { get; set; }
        public int Changed_ID { get; set; }

        /// <summary>
        /// Index is not a parameter here, so it stays 0 until set directly.
        /// </summary>
        public Changed_TypeID(int id, string control_type, Change_Type change_type, int changed_id)
        {
            ID = id;
            Control_Type = control_type;
            Changed_Type = change_type;
            Changed_ID = changed_id;
        }
    }
}
