using System;
using System.IO;

namespace Sniptool
{
    /// <summary>
    /// The program's name and folders. This part needs no WPF type.
    /// </summary>
    public static partial class Einstellungen
    {
        public const string Title = "Sniptool";

        // Field and static initialisers elsewhere read these, so they hold their value from the start.
        public static string Sniptool_Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Title);
        public static string History_Folder => Sniptool_Folder + "/History_Folder";
        // The sticker library ships beside the program; imported watermark images go to the
        // user's folder, which the explorer shows as the sticker category "Watermark".
        public static string Sticker_Folder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sticker");
        public static string Watermark_Folder => Path.Combine(Sniptool_Folder, "Watermark");
    }
}
