/*
 * Keeps the seven capture hotkeys with their built-in defaults and writes or reads them as
 * hotkeys.dat in a Settings folder under Einstellungen.Sniptool_Folder, using
 * DataContractSerializer. Save_HotKeys serializes the whole instance. Load_HotKeys reads a second
 * instance and copies its items over this one's. On a failed load it sets
 * HotKey_Settings.Hotkey_Load_Error and keeps the current values.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Input;

namespace Sniptool
{
    [Serializable]
    public class HotKey_Manager
    {
        /// <summary>
        /// Each item's constructor also records its pair as that item's default.
        /// </summary>
        public Hotkey_Items Rect_ScreenShot_HotKey = new Hotkey_Items(Key.Snapshot, KeyModifier.None);
        public Hotkey_Items Free_ScreenShot_HotKey = new Hotkey_Items(Key.F2, KeyModifier.Ctrl);
        public Hotkey_Items Window_ScreenShot_HotKey = new Hotkey_Items(Key.F3, KeyModifier.Ctrl);
        public Hotkey_Items Fullscreen_ScreenShot_HotKey = new Hotkey_Items(Key.F4, KeyModifier.Ctrl);
        public Hotkey_Items Record_ScreenShot_HotKey = new Hotkey_Items(Key.F5, KeyModifier.Ctrl);
        public Hotkey_Items Record_GIF_ScreenShot_HotKey = new Hotkey_Items(Key.F6, KeyModifier.Ctrl);
        public Hotkey_Items Quick_Aktive_Mode_HotKey = new Hotkey_Items(Key.Snapshot, KeyModifier.Ctrl);
        private string settings_path = Path.Combine(Einstellungen.Sniptool_Folder, "Settings");

        public HotKey_Manager()
        {
        }

        public void Save_HotKeys()
        {
            try
            {
                // Creates the folder on the first save, and FileMode.Create then overwrites any
                // earlier file.
                if (!Directory.Exists(settings_path))
                    Directory.CreateDirectory(settings_path);

                using (FileStream stream = new FileStream(settings_path + "/hotkeys.dat", FileMode.Create))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(HotKey_Manager));
                    serializer.WriteObject(stream, this);
                }
            }
            catch (Exception ex)
            {
                // The changes are not kept, so the user is told.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        public void Load_HotKeys()
        {
            try
            {
                HotKey_Manager loaded;
                // The stream is closed on a failed read too, so a later save can replace the file.
                using (FileStream stream = new FileStream(settings_path + "/hotkeys.dat", FileMode.Open))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(HotKey_Manager));
                    loaded = (HotKey_Manager)serializer.ReadObject(stream);
                }

                // ReadObject builds the object without running field initializers, so an item
                // missing from the file comes back null. These checks keep the current item in
                // that case.
                if (loaded == null) return;
                if (loaded.Rect_ScreenShot_HotKey != null) Rect_ScreenShot_HotKey = loaded.Rect_ScreenShot_HotKey;
                if (loaded.Free_ScreenShot_HotKey != null) Free_ScreenShot_HotKey = loaded.Free_ScreenShot_HotKey;
                if (loaded.Window_ScreenShot_HotKey != null) Window_ScreenShot_HotKey = loaded.Window_ScreenShot_HotKey;
                if (loaded.Fullscreen_ScreenShot_HotKey != null) Fullscreen_ScreenShot_HotKey = loaded.Fullscreen_ScreenShot_HotKey;
                if (loaded.Record_ScreenShot_HotKey != null) Record_ScreenShot_HotKey = loaded.Record_ScreenShot_HotKey;
                if (loaded.Record_GIF_ScreenShot_HotKey != null) Record_GIF_ScreenShot_HotKey = loaded.Record_GIF_ScreenShot_HotKey;
                if (loaded.Quick_Aktive_Mode_HotKey != null) Quick_Aktive_Mode_HotKey = loaded.Quick_Aktive_Mode_HotKey;
            }
            catch (Exception)
            {
                // A missing file, unreadable data or a root object of the wrong type all end here,
                // with the current values unchanged.
                HotKey_Settings.Hotkey_Load_Error = true;
            }
        }
    }
}
