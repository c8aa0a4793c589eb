/*
 * Holds one action's hotkey: the current key and modifier, the defaults they reset to, and whether
 * it is enabled. HotKey_Manager stores these items, and Hotkey_Control copies them.
 */
using System;
using System.Windows.Input;

namespace Sniptool
{
    [Serializable]
    public class Hotkey_Items
    {
        public KeyModifier Key_Modifier { get; set; }
        public Key Key { get; set; }
        public Key Key_Standard { get; set; }
        public KeyModifier Key_Standard_Modifier { get; set; }
        public bool is_enabled { get; set; }

        /// <summary>
        /// The given pair becomes both the current hotkey and its default, and a new item starts
        /// enabled.
        /// </summary>
        public Hotkey_Items(Key _key, KeyModifier _mod)
        {
            Key = _key;
            Key_Modifier = _mod;
            Key_Standard = _key;
            Key_Standard_Modifier = _mod;
            is_enabled = true;
        }

        public string Get_Hotkeys_toString()
        {
            // Gives "F2" with no modifier; otherwise it gives, for example, "Ctrl + F2".
            if (Key_Modifier == KeyModifier.None)
                return Key.ToString();
            return Key_Modifier.ToString() + " + " + Key.ToString();
        }

        public void Set_Hot_Key(Hotkey_Items _hotkey_item)
        {
            Key = _hotkey_item.Key;
            Key_Modifier = _hotkey_item.Key_Modifier;
            Key_Standard = _hotkey_item.Key_Standard;
            Key_Standard_Modifier = _hotkey_item.Key_Standard_Modifier;
            is_enabled = _hotkey_item.is_enabled;
        }
    }
}
