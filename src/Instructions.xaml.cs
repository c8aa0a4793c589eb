using System.Windows.Controls;
using Sniptool;

namespace Sniptool
{
    /// <summary>
    /// Interaction logic for Instructions.xaml
    /// </summary>
    public partial class Instructions
    {
        public Instructions()
        {
            InitializeComponent();
        }
    }
}
