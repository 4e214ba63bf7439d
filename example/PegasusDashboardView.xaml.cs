using System.Windows;
using CommonServiceLocator;
using Prism.Regions;

namespace SettingsExample;

/// <summary>
/// The dashboard: one button per module view, each naming the view in its Tag.
/// </summary>
public partial class PegasusDashboardView
{
    public PegasusDashboardView()
    {
        InitializeComponent();
    }

    private void Navigate(object sender, RoutedEventArgs e)
    {
        var viewName = (string)((FrameworkElement)e.OriginalSource).Tag;
        ServiceLocator.Current.GetInstance<IRegionManager>().RequestNavigate("ContentRegion", viewName, result => { });
    }
}
