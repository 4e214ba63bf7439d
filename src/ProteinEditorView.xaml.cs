/*
 * Code-behind for the protein editor view; it only loads the user interface defined in the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pegasus.Client.Modules.Settings
{
    /// <summary>
    /// Interaction logic for ProteinEditorView.xaml
    /// </summary>
    public partial class ProteinEditorView : UserControl
    {
        public ProteinEditorView()
        {
            InitializeComponent();
        }
    }
}
