/*
 * Holds the current text settings in properties that callers read when OptionChanged fires. The
 * combo boxes update them through Option_SelectionChanged and the colour bar through its
 * ChangeCompleted handler. The loading flag makes the selection handler ignore changes that this
 * code makes to the boxes itself.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Sniptool
{
    /// <summary>
    /// The editor's text bar: font, size, alignment and the text colour pair. OptionChanged is
    /// raised on a user change only, not by Load or Set_Text_Options.
    /// </summary>
    public partial class Text_Options : UserControl
    {
        public event EventHandler OptionChanged;

        private bool loading;

        public int Aktive_Size { get; private set; } = 20;
        public FontFamily Aktive_Font { get; private set; } = new FontFamily("Arial");
        public TextAlignment Aktive_aligment { get; private set; }
        public Brush ForeGroundColor { get; private set; } = Brushes.Black;
        public Brush BackGroundColor { get; private set; } = Brushes.White;

        public Text_Options()
        {
            InitializeComponent();
            loading = true;
            // Fonts are listed by their Source name, which Option_SelectionChanged turns back into
            // a FontFamily.
            foreach (FontFamily font in Fonts.SystemFontFamilies.OrderBy(f => f.Source))
            {
                box_Font.Items.Add(font.Source);
            }
            foreach (int size in new[] { 8, 10, 12, 14, 16, 18, 20, 24, 28, 32, 36, 48, 60, 72 })
            {
                box_Size.Items.Add(size);
            }
            loading = false;
            // The colour bar handler is not gated by loading, so every completed colour change
            // raises OptionChanged.
            Text_Color_Bar.ChangeCompleted += (a, b) =>
            {
                ForeGroundColor = Text_Color_Bar.Color;
                BackGroundColor = Text_Color_Bar.Background_Color;
                OptionChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        public void Load(Text_Settings settings)
        {
            Set_Text_Options(new FontFamily(settings.Font), settings.Size, settings.ForeGroundColor, settings.BackGroundColor, settings.Alignment);
        }

        public void Set_Text_Options(FontFamily font, int size, Brush fg, Brush bg, TextAlignment alignment)
        {
            loading = true;
            Aktive_Font = font;
            Aktive_Size = size;
            ForeGroundColor = fg;
            BackGroundColor = bg;
            Aktive_aligment = alignment;
            box_Font.SelectedItem = font.Source;
            // A size missing from the list is appended so the box can select it: 22 would land
            // after 72.
            if (!box_Size.Items.Contains(size))
            {
                box_Size.Items.Add(size);
            }
            box_Size.SelectedItem = size;
            // Center maps to index 1, Right to 2, and every other value, Justify included, to 0.
            box_Alignment.SelectedIndex = alignment == TextAlignment.Center ? 1 : alignment == TextAlignment.Right ? 2 : 0;
            loading = false;
        }

        private void Option_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // All three boxes need a selection for the casts below, so the handler waits until
            // each has one.
            if (loading || box_Font.SelectedItem == null || box_Size.SelectedItem == null || box_Alignment.SelectedItem == null)
            {
                return;
            }
            Aktive_Font = new FontFamily((string)box_Font.SelectedItem);
            Aktive_Size = (int)box_Size.SelectedItem;
            // The alignment comes from the selected item's Tag, which Enum.Parse must find as a
            // TextAlignment name or it throws.
            Aktive_aligment = (TextAlignment)Enum.Parse(typeof(TextAlignment), (string)((ComboBoxItem)box_Alignment.SelectedItem).Tag);
            OptionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Set_BackGround(Brush bg_color, Brush fg_color)
        {
            Background = bg_color;
        }

        public void Show_Control(bool show)
        {
            // Hidden keeps the bar's layout space, unlike Collapsed.
            Visibility = show ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
