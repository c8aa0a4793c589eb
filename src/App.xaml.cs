/*
 * Application_Startup runs one fixed startup sequence: a Windows_Helper check, the Einstellungen
 * and hotkey load calls, then choosing the main window type.
 */
using System.Windows;

namespace Sniptool {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Windows_Helper.Check_Is_Running();
            Einstellungen.Einstellungen_LADEN();
            Einstellungen.Load_Scale_and_Effects();
            Einstellungen.Load_Stamp();
            Einstellungen.Set_Start_Screenshot_Type(Einstellungen.Aktive_Save_Type);
            HotKey_Settings.Load_HotKeys();
            Windows_Helper.Set_Main_StartWindow(Einstellungen.Aktive_MainWindow_Type);
        }
    }
}
