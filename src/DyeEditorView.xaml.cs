using System.Windows;
using System.Windows.Controls;

namespace Pegasus.Client.Modules.Settings
{
    /// <summary>
    /// Interaction logic for DyeEditorView.xaml
    /// </summary>
    public partial class DyeEditorView : UserControl
    {
        /// <summary>
        /// Code-behind for DyeEditorView that only loads its XAML.
        /// </summary>
        public DyeEditorView()
        {
            InitializeComponent();
        }
    }
}
