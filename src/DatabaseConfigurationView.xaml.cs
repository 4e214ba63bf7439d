/*
 * A window whose bindings read the view model passed in, which is set as DataContext right after
 * its XAML loads.
 */
namespace Pegasus.Client.Modules.Settings
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for DatabaseConfigurationView.xaml
    /// </summary>
    public partial class DatabaseConfigurationView : Window
    {
        public DatabaseConfigurationView(DatabaseConfigurationViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
