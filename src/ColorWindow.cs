/*
 * Builds a swatch grid from every public static property of WPF's Brushes class, one colored label
 * per brush, and makes it the window's content. The constructor only loads the XAML, so LoadColors
 * must be called before the swatches appear.
 */
using System.Windows;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Automation;

namespace Sniptool
{
	/// <summary>
	/// Interaction logic for ColorWindow.xaml
	/// </summary>
	public partial class ColorWindow : Window
	{
		public ColorWindow()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Filled fresh by each LoadColors call, in the order reflection returns the Brushes
		/// properties.
		/// </summary>
		List<SolidColorBrush> Farben;
		
		public void LoadColors()
		{
			Farben = new List<SolidColorBrush>();
			PropertyInfo[] Colors = typeof(Brushes).GetProperties(BindingFlags.Static | BindingFlags.Public);
			
			foreach (var prop in Colors)
			{
				// The static properties are read with a null target, and each value is cast to
				// SolidColorBrush.
				SolidColorBrush col = (SolidColorBrush)prop.GetValue(null, null);
				Farben.Add(col);
			}
			
			Grid grid = new Grid();
			// Create 20 rows
			for (int i = 0; i < 20; i++)
			{
				grid.RowDefinitions.Add(new RowDefinition());
			}
			
			// Create 20 columns
			for (int i = 0; i < 20; i++)
			{
				grid.ColumnDefinitions.Add(new ColumnDefinition());
			}
			
			int RowCounter = 0;
			int ColCounter = 0;
			
			for (int i = 0; i < Farben.Count; i++)
			{
				Label lbl = new Label();
				lbl.Background = Farben[i];
				// The tooltip shows the brush's ToString text.
				lbl.ToolTip = Farben[i].ToString();
				
				grid.Children.Add(lbl);
				
				Grid.SetColumn(lbl, ColCounter);
				Grid.SetRow(lbl, RowCounter);
				
				ColCounter++;
				
				// Fills row by row: after 20 labels the column wraps to 0 and the row advances, so
				// label 21 lands at row 1, column 0.
				if(ColCounter >= grid.ColumnDefinitions.Count)
				{
					ColCounter = 0;
					RowCounter ++;
				}
			}
			
			// Replaces whatever content the XAML set.
			Content = grid;
			
			// Reports the number of properties found, not the number of labels placed.
			int anzahl = Colors.Length;
			{			
				MessageBox.Show(anzahl.ToString());
			}
		}
	}
}
