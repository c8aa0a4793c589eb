using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Sniptool
{
    /// <summary>
    /// Shows the previews of the projects saved in the history; choosing one sets Load_Source to
    /// its project file and closes the window.
    /// </summary>
    public class History_Explorer : Window
    {
        public string History_Path { get; } = Einstellungen.History_Folder;
        public string Load_Source { get; private set; }

        private WrapPanel Image_Panel = new WrapPanel() { Margin = new Thickness(5) };

        public History_Explorer()
        {
            Title = Einstellungen.Title + " - History";
            Width = 800;
            Height = 600;
            ShowInTaskbar = false;
            Background = Einstellungen.Theme_BackgroundColor;
            Content = new ScrollViewer() { Content = Image_Panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            if (!Directory.Exists(History_Path))
            {
                return;
            }
            foreach (string preview in Directory.GetFiles(History_Path, "*.png").OrderByDescending(File.GetLastWriteTime))
            {
                // Read fully into memory, so the preview file is free to be overwritten when the
                // loaded project is saved again.
                BitmapImage img = Make_ScreenShot_Helper.To_BitmapImage(new MemoryStream(File.ReadAllBytes(preview)), 180, 0);
                Image item = new Image() { Source = img, Width = 180, Height = 140, Margin = new Thickness(5), Cursor = Cursors.Hand };
                item.MouseDown += (a, b) =>
                {
                    Load_Source = Path.Combine(History_Path, "editor_files", Path.GetFileNameWithoutExtension(preview) + ".snip");
                    Close();
                };
                Image_Panel.Children.Add(item);
            }
        }

        public void Clear()
        {
            Image_Panel.Children.Clear();
        }
    }
}
