/*
 * Shows a centered info window whose hyperlink opens the maker's website in the default browser.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace Sniptool
{
    /// <summary>
    /// Interaktionslogik für INFO_Window.xaml
    /// </summary>
    public partial class INFO_Window : Window
    {
        public INFO_Window()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On .NET Framework, Process.Start passes a URL to the shell's default handler,
                // and any failure, such as having no browser registered, is ignored.
                Process.Start(new ProcessStartInfo("http://www.maker.example/"));
            }
            catch (Exception) { }
        }

        private void BTN_DONATION_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://www.paypal.me/ExampleUser"));
            }
            catch (Exception) { }
        }
    }
}
