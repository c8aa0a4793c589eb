/*
 * A picker window that shows each sticker category folder as a tile, lists the files of the chosen
 * category in a grid sized to the window, and closes once a file is clicked, leaving it decoded in
 * Sticker. Choosing a category reloads the tiles (LoadImages), refills the size box
 * (Load_Image_Size) and lays the grid out again (Update_Image_Grid). Changing the size, resizing
 * the window and the Loaded event also redo the layout. The category named "Watermark" reads its
 * files from Einstellungen.Watermark_Folder, offers the larger size list and shows an add button
 * that imports a picture as PNG into that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Sniptool
{
    public partial class Sticker_Explorer : Window
    {
        /// <summary>
        /// Tiles of the current category. The list is emptied and refilled on every category
        /// change, and Update_Image_Grid places exactly these tiles.
        /// </summary>
        List<Sticker_Item> aktive_images_List;

        /// <summary>
        /// Cell width and height in the grid, and the decode width of the picked sticker. It is
        /// taken from the size box whenever its selection changes.
        /// </summary>
        private int Image_Size = 60;
        public BitmapImage Sticker { get; private set; }
        public Sticker_Item Aktive_Kategorie { get; set; }

        /// <summary>
        /// Sizes offered for normal categories, and for Watermark on the next line. The Last_
        /// indexes point into these lists.
        /// </summary>
        List<int> Sticker_Size = new List<int> { 32, 48, 64, 80, 96, 112, 128
            };

        List<int> Watermark_Size = new List<int> { 128, 144, 160, 176, 192, 208, 224, 240, 256, 272};


        /// <summary>
        /// Index 2 selects 64 px for stickers, and index 4 selects 192 px for watermarks.
        /// </summary>
        int Last_Sticker_Size = 2;
        int Last_Watermark_Size = 4;

        public Sticker_Explorer()
        {
            InitializeComponent();
          
            aktive_images_List = new List<Sticker_Item>();

            // Runs before the size box handler is attached. The selection made during construction
            // therefore does not update Image_Size, and the layout returns early because nothing
            // has been rendered yet.
            LoadCategories(Einstellungen.Sticker_Folder);

            box_Size.SelectionChanged += Box_Size_SelectionChanged; 
            SizeChanged += Sticker_Explorer_SizeChanged;
            Loaded += Sticker_Explorer_Loaded;

            Kat_Name.Background = Einstellungen.Theme_BackgroundColor;
            Kat_Name.Foreground = Einstellungen.TextForeGroundColor;


            BTN_ADD.Set_BackGround(Einstellungen.Theme_BackgroundColor, Einstellungen.ButtonForegroundColor);

            // The designed size becomes the minimum, so the window cannot shrink below it.
            MinWidth = Width;
            MinHeight = Height;
        }



        /// <summary>
        /// Tears the window down. It detaches the resize and load handlers, releases the tiles and
        /// drops the grids and content. Afterwards Image_Grid is null, so the window cannot lay out
        /// again.
        /// </summary>
        public void Clear()
        {
            SizeChanged -= Sticker_Explorer_SizeChanged;
            Loaded -= Sticker_Explorer_Loaded;

            Sticker = null;
            Aktive_Kategorie = null;

            box_Size.Items.Clear();
            aktive_images_List.Clear();
            aktive_images_List = null;

            Image_Grid.Children.Clear();
            Image_Grid = null;

            BG_Grid.Children.Clear();
            BG_Grid = null;

            Content = null;
            Width = 0;
            Height = 0;

            InvalidateVisual();
        }


        /// <summary>
        /// Refills the size box for the active category's kind and restores the last index chosen
        /// for that kind. Setting SelectedIndex raises Box_Size_SelectionChanged, which applies the
        /// size. For example, Watermark gets 128 to 272 with index 4, which is 192.
        /// </summary>
        private void Load_Image_Size()
        {
            box_Size.Items.Clear();

            if (Aktive_Kategorie.Kategorie_Name == "Watermark")
            {
                for (int i = 0; i < Watermark_Size.Count; i++)
                {
                    box_Size.Items.Add(Watermark_Size[i]);

                }
                box_Size.SelectedIndex = Last_Watermark_Size;
                BTN_ADD.Visibility = Visibility.Visible;
            }
            else
            {
                for (int i = 0; i < Sticker_Size.Count; i++)
                {
                    box_Size.Items.Add(Sticker_Size[i]);

                }

                box_Size.SelectedIndex = Last_Sticker_Size;
                BTN_ADD.Visibility = Visibility.Hidden;
            }

            
        }

        private void Box_Size_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the items also raises SelectionChanged with nothing selected. This guard
            // keeps that case from casting a null item or relaying out.
            if (box_Size.Items.Count > 0)
            {
                Image_Size = (int)box_Size.SelectedItem;
                // The choice is kept per kind, so switching category and back restores it.
                if (Aktive_Kategorie.Kategorie_Name == "Watermark")
                {
                    Last_Watermark_Size = box_Size.SelectedIndex;
                }
                else
                {
                    Last_Sticker_Size = box_Size.SelectedIndex;
                }

                Update_Image_Grid();
            }

        }

        /// <summary>
        /// By Loaded the window has a RenderSize, so this is the first layout that can place tiles.
        /// After that, the category remembered in Einstellungen is reselected if there is one.
        /// </summary>
        private void Sticker_Explorer_Loaded(object sender, RoutedEventArgs e)
        {
            box_Size.SelectedIndex = 2;

            Update_Image_Grid();

            if (Einstellungen.Last_Aktive_Kategorie != null)
            {
                Set_Aktive_Kategorie(Einstellungen.Last_Aktive_Kategorie);
            }

        }

        private void Sticker_Explorer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Update_Image_Grid();
        }

        /// <summary>
        /// Releases each tile's image and unhooks its click handler before dropping the tiles.
        /// </summary>
        private void Clear_Aktive_Items()
        {
            for (int i = 0; i < aktive_images_List.Count; i++)
            {
                aktive_images_List[i].Clear();
                aktive_images_List[i].MouseDown -= Image_MouseDown;
            }


            aktive_images_List.Clear();

        }

        private void LoadImages(string path)
        {

            // Old items lose their mouse handler before the list is refilled, so discarded
            // tiles do not keep calling back into this window. A missing folder leaves the list
            // empty.
            Clear_Aktive_Items();

            if (Directory.Exists(path))
            {
                // Every file in the folder becomes a tile, with no extension filter. Subfolders
                // are ignored.
                string[] filePaths = Directory.GetFiles(path);


                for (int i = 0; i < filePaths.Length; i++)
                {
                    Sticker_Item img_item = new Sticker_Item(filePaths[i]);
                    img_item.MouseDown += Image_MouseDown;
                    aktive_images_List.Add(img_item);

                }

            }

        }

        /// <summary>
        /// The clicked file is decoded at Image_Size width. OnLoad reads the whole file during
        /// EndInit, and Freeze makes the bitmap read-only before it is handed out through Sticker.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Sticker_Item item = sender as Sticker_Item;

            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.UriSource = new Uri(item.Path, UriKind.RelativeOrAbsolute);
            img.DecodePixelWidth = Image_Size;
            img.EndInit();
            img.Freeze();

                
            Sticker = img;

            item.Clear();
            item = null;

            Close();
        }


        /// <summary>
        /// Category folders are sorted by full path. Only folders holding at least one file get a
        /// tile, and that tile shows the folder's first file.
        /// </summary>
        private void LoadCategories(string path)
        {
            string[] fileEntries = Directory.GetDirectories(path);



            Array.Sort(fileEntries);

         

            for (int i = 0; i < fileEntries.Length; i++)
            {

                if (Directory.GetFiles(fileEntries[i]).Length != 0)
                {
                    Sticker_Item cat = new Sticker_Item(Directory.GetFiles(fileEntries[i])[0]);
                    cat.Kategorie = fileEntries[i];
                    cat.Margin = new Thickness(5);
                    cat.Kategorie_Name = new DirectoryInfo(fileEntries[i]).Name;

                    cat.MouseDown += Cat_MouseDown;
                    // Hovering shows the hovered category's name; leaving restores the active
                    // category's name.
                    cat.MouseMove += (a, b) => {
                        Kat_Name.Content = cat.Kategorie_Name;
                    };
                    cat.MouseLeave += (a, b) =>
                    {
                        Kat_Name.Content = Aktive_Kategorie.Kategorie_Name;
                    };

                    Auswahl_STP.Children.Add(cat);

                }
             }

            // Expects at least one category tile; the first one becomes active.
            Set_Aktive_Kategorie(Auswahl_STP.Children[0] as Sticker_Item);
        }

        private void Cat_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Sticker_Item item = sender as Sticker_Item;
            Set_Aktive_Kategorie(item);
        }

        /// <summary>
        /// Dims every other tile to 0.95 and removes its shadow, then highlights the active one.
        /// Tiles are matched by Path, which is the file shown on each tile.
        /// </summary>
        private void Set_Aktive_Kategorie(Sticker_Item aktive_kat)
        {
            Aktive_Kategorie = aktive_kat;
            Kat_Name.Content = Aktive_Kategorie.Kategorie_Name;
            foreach (Sticker_Item item in Auswahl_STP.Children)
            {
                if (item.Path != Aktive_Kategorie.Path)
                {
                    item.Opacity = 0.95;
                    item.Effect = null;
                }
              
            }

           Aktive_Kategorie.Opacity = 1;
            Aktive_Kategorie.Effect = new DropShadowEffect() { Color = Colors.Gray };
            
            // The Watermark tile takes its images from the separate watermark folder, not from its
            // own directory.
            if (Aktive_Kategorie.Kategorie_Name == "Watermark")
            {
                LoadImages(Einstellungen.Watermark_Folder);
            }
            else
            {
                LoadImages(Aktive_Kategorie.Kategorie);
            }

           

            Load_Image_Size();
            Update_Image_Grid();
        }

        /// <summary>
        /// Rebuilds the grid. There is one star-sized column for each Image_Size step across the
        /// grid's width, and fixed rows of Image_Size height. It skips the rebuild when there are
        /// no tiles or the window is not rendered yet.
        /// </summary>
        private void Update_Image_Grid()
        {

            if (aktive_images_List.Count == 0) return;
            if (RenderSize.Width == 0) return;

            Image_Grid.RowDefinitions.Clear();
            Image_Grid.ColumnDefinitions.Clear();
            Image_Grid.Children.Clear();

            // Rounds up, so a partial step still counts. At width 300 and size 64, i takes the
            // values 0, 64, 128, 192 and 256, which gives 5 columns.
            for (int i = 0; i < Image_Grid.RenderSize.Width; i+=Image_Size)
            {
                Image_Grid.ColumnDefinitions.Add(new ColumnDefinition());

            }

            // The integer division happens before Floor. With 12 tiles in 5 columns this is 2 + 1
            // = 3 rows; with 10 tiles it is also 3, and the last row stays empty.
            int rows = (int)Math.Floor((double)(aktive_images_List.Count / Image_Grid.ColumnDefinitions.Count))+1;

            for (int i = 0; i < rows; i++)
            {
                RowDefinition rowDefinition = new RowDefinition();
                rowDefinition.Height = new GridLength(Image_Size);
                Image_Grid.RowDefinitions.Add(rowDefinition);
            }

            int actual_Row = 0;
            int actual_Col = 0;

            for (int i = 0; i < aktive_images_List.Count; i++)
            {
                // Wraps to the next row once the current row holds one tile per column.
                if (actual_Col == Image_Grid.ColumnDefinitions.Count)
                {
                    actual_Row++;
                    actual_Col = 0;
                }

                Grid.SetColumn(aktive_images_List[i], actual_Col);
                Grid.SetRow(aktive_images_List[i], actual_Row);
                Image_Grid.Children.Add(aktive_images_List[i]);
                actual_Col++;
            }
        }

        /// <summary>
        /// Imports a user-chosen picture as a watermark. It is decoded at 300 px width, encoded as
        /// PNG under a random name in the watermark folder, and the active category is then
        /// reselected so its tiles reload. Any exception is shown in a message box.
        /// </summary>
        private void BTN_ADD_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog()
                {
                    Filter =
                   "Image files (*.*)|*.png; *.jpg; *.gif; *.bmp; *.tiff; "
                };


                if (dialog.ShowDialog() != true)
                    return;
                string file = dialog.FileName;

                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.UriSource = new Uri(file, UriKind.RelativeOrAbsolute);
                img.DecodePixelWidth = 300;
                img.EndInit();
                img.Freeze();

            
                // GetRandomFileName returns a name with a random extension. That extension is
                // stripped and replaced by .png.
                FileStream stream = new FileStream(System.IO.Path.Combine(Einstellungen.Watermark_Folder, System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName()) + ".png"), FileMode.Create);

                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(img));
                encoder.Save(stream);

  

                stream.Dispose();
                stream.Close();
                img = null;

                Set_Aktive_Kategorie(Aktive_Kategorie);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
    }


}
