namespace Sniptool
{
    /// <summary>
    /// Hotkey modifiers with the values RegisterHotKey takes. The names are shown ("Ctrl + F2")
    /// and stored in hotkeys.dat.
    /// </summary>
    public enum KeyModifier
    {
        None = 0,
        Alt = 1,
        Ctrl = 2,
        Shift = 4,
        Win = 8,
        NoRepeat = 0x4000
    }
}
