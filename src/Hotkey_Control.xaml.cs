/*
 * Lets the user record one hotkey for a capture action by clicking the input box and pressing
 * keys, and shows it as text such as "Ctrl + F2". A click starts capture and stops every other
 * control in the shared HotKey_Settings.Hotkey_Controls_List. Key-down events collect at most one
 * modifier, and the first key-up stores the main key, checks the pair against the other controls
 * and ends capture. Every change goes through Update_Anzeige, which rebuilds the shown text,
 * Output_String and Aktive_Item from the current keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Sniptool
{
    /// <summary>
    /// Interaktionslogik für Hotkey_Control.xaml
    /// </summary>
    public partial class Hotkey_Control : UserControl
    {
        private string _hotkey_title;
        /// <summary>
        /// Copied into Aktive_Item. Load_HotKey sets it, Deaktivate_HotKeys clears it and
        /// Reset_HotKeys sets it again; key capture never changes it.
        /// </summary>
        private bool is_enabled { get; set; }
        public string HotKey_Title
        {
            get { return _hotkey_title; }
            // Titles also identify controls, because other controls are skipped by comparing
            // titles, so each title in the list must be unique.
            set { _hotkey_title = value; lbl_Name_Hotkey.Content = _hotkey_title; }
        }
        public KeyModifier Key_Modifier { get; set; }
        public Key Key_Normal { get; set; }
        /// <summary>
        /// These are the defaults that Reset_HotKeys restores, and only Load_HotKey sets them.
        /// </summary>
        public KeyModifier Key_Standard_Modifier { get; set; }
        public Key Key_Standard_Normal { get; set; }
        public string Output_String { get; private set; }
        /// <summary>
        /// Key names are matched by substring, so "LeftCtrl" and "RightCtrl" both count as
        /// modifiers.
        /// </summary>
        List<string> Modifi = new List<string>();
        /// <summary>
        /// Mirrors the current keys after every Update_Anzeige. Load_HotKey copies values into this
        /// item and leaves the item passed to it unchanged.
        /// </summary>
        public Hotkey_Items Aktive_Item = new Hotkey_Items(Key.None, KeyModifier.None);
        /// <summary>
        /// When true, the next key-down starts a fresh combination and clears the old one. It turns
        /// false after a modifier, so the main key that follows keeps that modifier.
        /// </summary>
        bool set_Modifi_hotkey = true;

        public Hotkey_Control()
        {
            InitializeComponent();
            this.PreviewKeyDown += Hotkey_Control_PreviewKeyDown;
            this.PreviewKeyUp += Hotkey_Control_PreviewKeyUp;
            Modifi.Add("Alt");
            Modifi.Add("Ctrl");
            Modifi.Add("NoRepeat");
            Modifi.Add("Shift");
            Modifi.Add("Win");
            Modifi.Add("System");
        }
        void Zurücksetzen()
        {
            Key_Modifier = KeyModifier.None;
            Key_Normal = Key.None;
            Update_Anzeige();
        }

        private void Hotkey_Control_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (is_Active)
            {
                string key = RealKey(e).ToString();
                if (set_Modifi_hotkey == true)
                {
                    Zurücksetzen();
                }
                if (Modifi.Any(key.Contains))
                {
                    Zurücksetzen();
                    // Only one modifier is kept, so pressing Ctrl and then Shift ends with Shift.
                    // The code passes e.Key rather than RealKey: Alt arrives as Key.System, and
                    // the name "System" maps to Alt.
                    Key_Modifier = Get_Modified_Key(e.Key.ToString());
                    Update_Anzeige();
                    set_Modifi_hotkey = false;
                }
            }
        }
        private void Hotkey_Control_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (is_Active)
            {
                // The first key released completes the entry. For example, Ctrl down stores Ctrl,
                // F2 down leaves it, and F2 up stores F2 and shows "Ctrl + F2".
                Key_Normal = RealKey(e);
                // A newly recorded key turns a deactivated hotkey on again.
                is_enabled = true;
                Update_Anzeige();
                Check_Eingabe_HotKey();
                Set_Activate(false);
                set_Modifi_hotkey = true;
            }
        }
        void Check_Eingabe_HotKey()
        {
            // A modifier with no main key is cleared.
            if (Key_Modifier.ToString() != "None")
            {
                if (Key_Normal.ToString() == "None")
                {
                    Zurücksetzen();
                }
            }
            // The entry is also cleared when both parts are modifiers, as when Ctrl is pressed and
            // released alone.
            if (Modifi.Any(Key_Normal.ToString().Contains))
            {
                if (Modifi.Any(Key_Modifier.ToString().Contains))
                {
                    Zurücksetzen();
                }
            }

            // Compares the shown text with every other control. The first match turns the
            // indicator red and clears this entry; otherwise the indicator ends green.
            foreach (Hotkey_Control child in HotKey_Settings.Hotkey_Controls_List.Children)
            {
                if (HotKey_Title != child.HotKey_Title)
                {
                    if (Output_String == child.Output_String)
                    {
                        Icon_Check_Hotkey.Fill = Brushes.Red;
                        Zurücksetzen(); return; // Doppelte Eingaben
                    }
                    else
                    {
                        Icon_Check_Hotkey.Fill = Brushes.LightGreen;
                    }
                }
            }
        }
        public void Load_HotKey(Hotkey_Items _item)
        {
            if (_item != null)
            {
                Key_Normal = _item.Key;
                Key_Modifier = _item.Key_Modifier;
                Key_Standard_Normal = _item.Key_Standard;
                Key_Standard_Modifier = _item.Key_Standard_Modifier;
                is_enabled = _item.is_enabled;
                Update_Anzeige();
            }
        }
        public void Reset_HotKeys()
        {
            Key_Normal = Key_Standard_Normal;
            Key_Modifier = Key_Standard_Modifier;
            is_enabled = true;
            Input_BG.Foreground = Einstellungen.TextForeGroundColor;
            // Restores the defaults without running the duplicate check, so the indicator goes
            // back to neutral grey.
            Icon_Check_Hotkey.Fill = Brushes.LightGray;
            Update_Anzeige();
        }
        public void Deaktivate_HotKeys()
        {
            Key_Normal = Key.None;
            Key_Modifier = KeyModifier.None;
            is_enabled = false;
            Update_Anzeige();
            Input_BG.Foreground = Einstellungen.TextForeGroundColor;
            Icon_Check_Hotkey.Fill = Brushes.LightGray;
        }
        void Update_Anzeige()
        {
            string _key_modifi = Key_Modifier.ToString() != "None" ? Key_Modifier.ToString() : "";
            string _key_normal = Key_Normal.ToString() != "None" ? Key_Normal.ToString() : "";
            // Ctrl with F2 gives "Ctrl + F2", F2 alone gives "F2", and neither key gives "None".
            Input_BG.Text = _key_modifi != string.Empty ? _key_modifi + " + " + _key_normal : _key_normal;
            if (_key_modifi == string.Empty && _key_normal == string.Empty) Input_BG.Text = "None";

            Output_String = Input_BG.Text;
            Aktive_Item.Key = Key_Normal;
            Aktive_Item.Key_Modifier = Key_Modifier;
            Aktive_Item.Key_Standard = Key_Standard_Normal;
            Aktive_Item.Key_Standard_Modifier = Key_Standard_Modifier;
            Aktive_Item.is_enabled = is_enabled;
        }
        /// <summary>
        /// WPF reports Alt combinations, IME input and dead keys with a placeholder in e.Key, and
        /// the real key is in the matching property.
        /// </summary>
        public Key RealKey(System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.System:
                    return e.SystemKey;
                case Key.ImeProcessed:
                    return e.ImeProcessedKey;
                case Key.DeadCharProcessed:
                    return e.DeadCharProcessedKey;
                default:
                    return e.Key;
            }
        }
        public bool is_Active { get; private set; }

        private void btn_Input_HotKey_Click(object sender, MouseButtonEventArgs e)
        {
            Set_Activate(!is_Active);
        }

        public void Set_Activate(bool activate)
        {
            if (activate == true)
            {
                Input_BG.Text = "Set Hotkeys...";
                Input_BG.Background = Brushes.LightGreen;
                is_Active = true;
                // Focus keeps keyboard input passing through this control's preview handlers.
                Input_BG.Focus();

                // Keeps only one control capturing at a time.
                foreach (Hotkey_Control child in HotKey_Settings.Hotkey_Controls_List.Children)
                {
                    if (child.HotKey_Title != HotKey_Title)
                        child.Set_Activate(false);
                }
            }
            else
            {
                Input_BG.Background = Brushes.Transparent;
                // Replaces the prompt with the stored keys, so toggling off cancels without a
                // change.
                Update_Anzeige();
                is_Active = false;
            }
        }
        KeyModifier Get_Modified_Key(string key)
        {
            // Names are checked in this order by substring, and anything unmatched gives None.
            if (key.Contains("Alt")) { return KeyModifier.Alt; }
            else if (key.Contains("System")) { return KeyModifier.Alt; }
            else if (key.Contains("Ctrl")) { return KeyModifier.Ctrl; }
            else if (key.Contains("None")) { return KeyModifier.None; }
            else if (key.Contains("NoRepeat")) { return KeyModifier.NoRepeat; }
            else if (key.Contains("Shift")) { return KeyModifier.Shift; }
            else if (key.Contains("Win")) { return KeyModifier.Win; }
            else return KeyModifier.None;
        }
        private void BTN_RESET_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Reset_HotKeys();
        }

        private void BTN_REMOVE_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Deaktivate_HotKeys();
        }
    }
}
