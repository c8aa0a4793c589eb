using System.Windows;

namespace Snipping {
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application {

    }
}
