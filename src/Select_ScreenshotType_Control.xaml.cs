using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Sniptool
{
	/// <summary>
	/// Interaction logic for Select_ScreenshotType_Control.xaml
	/// </summary>
	public partial class Select_ScreenshotType_Control : UserControl
	{
		//eigenschaften des Controls
		public Orientation Orientation_stp
		{
			get { return _orientation_stp; }
			set
			{
				//setting der sichtbarkeit für den wert des dragfeldes
				_orientation_stp = value;
				// The outer panel's orientation decides whether the options are stacked or in a
				// row.
				STP_Radio_Select.Orientation = Orientation_stp;
			}
		}
		//backfeldes
		private Orientation _orientation_stp;

		public Select_ScreenshotType_Control()
		{
			InitializeComponent();
			Load_Save_Type(Einstellungen.Aktive_Save_Type);
		}

		public void Set_BackGround(Brush bg_color, Brush fg_color)
		{
			box_Quick_Save.Foreground = Einstellungen.TextForeGroundColor;
			box_Editor_Save.Foreground = Einstellungen.TextForeGroundColor;
			box_Autosave_Save.Foreground = Einstellungen.TextForeGroundColor;
			box_Clipboard_Save.Foreground = Einstellungen.TextForeGroundColor;
		}

		//hier initialisiert sich das Control von den Einstellungen und überschreibt es nach weiter auswahl
		private void Load_Save_Type(string _type)
		{
			// Each child of the outer panel is cast to StackPanel, and each child of those to
			// RadioButton.
			foreach (StackPanel item in STP_Radio_Select.Children)
			{
				foreach (RadioButton item_child in item.Children)
				{
					// Tag is compared with the stored save type. If no Tag matches, no button gets
					// checked.
					if (item_child.Tag.ToString() == _type)
					{
						// Checking raises Checked, so Save_Type_Checked writes the same value
						// straight back to the settings.
						item_child.IsChecked = true;
						return;
					}
				}
			}
		}

		//nach jedem Click auf ein anderes Radiobuttion speichern diese die einstellung ab
		private void Save_Type_Checked(object sender, RoutedEventArgs e)
		{
			// Each check saves right away. The shared GroupName means only the newly checked
			// button fires.
			Einstellungen.Set_Start_Screenshot_Type((sender as RadioButton).Tag.ToString());
		}
	}
}
