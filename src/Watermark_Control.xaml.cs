using System.Windows.Controls;

namespace Sniptool
{
    /// <summary>
    /// One watermark box over an image, placed by the item's own alignment and margin.
    /// </summary>
    public partial class Watermark_Control : UserControl
    {
        public Watermark_Control()
        {
            InitializeComponent();
        }
    }
}
