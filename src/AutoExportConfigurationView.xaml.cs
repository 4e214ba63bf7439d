/*
 * Hosts the auto-export folder window and binds its XAML to the view model passed in, which
 * SettingsHomeViewModel reuses on every opening.
 */
namespace Pegasus.Client.Modules.Settings
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for AutoExportConfigurationView.xaml
    /// </summary>
    public partial class AutoExportConfigurationView : Window
    {
        public AutoExportConfigurationView(AutoExportConfigurationViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
