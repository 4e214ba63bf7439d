// Stand-in for Prism (not served by the registry): a region is a ContentControl that the host
// names; navigating puts a new view of the registered name into it.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions;

public interface IRegionManager
{
    void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);
}

public interface INavigationAware
{
    void OnNavigatedTo(NavigationContext navigationContext);

    bool IsNavigationTarget(NavigationContext navigationContext);

    void OnNavigatedFrom(NavigationContext navigationContext);
}

public class NavigationContext
{
    public NavigationContext(Uri uri)
    {
        Uri = uri;
    }

    public Uri Uri { get; }
}

public class NavigationResult
{
    public NavigationResult(NavigationContext context, bool? result)
    {
        Context = context;
        Result = result;
    }

    public NavigationContext Context { get; }

    public bool? Result { get; }
}

public class RegionManager : IRegionManager
{
    public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
        "RegionName", typeof(string), typeof(RegionManager),
        new PropertyMetadata(null, (region, e) => Regions[(string)e.NewValue] = (ContentControl)region));

    private static readonly Dictionary<string, ContentControl> Regions = new Dictionary<string, ContentControl>();

    private readonly IContainerProvider _containerProvider;

    public RegionManager(IContainerProvider containerProvider)
    {
        _containerProvider = containerProvider;
    }

    public static void SetRegionName(DependencyObject regionTarget, string regionName)
    {
        regionTarget.SetValue(RegionNameProperty, regionName);
    }

    public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback)
    {
        var region = Regions[regionName];
        var context = new NavigationContext(new Uri(source, UriKind.Relative));
        // Every call resolves a new view and never asks IsNavigationTarget, whereas Prism first
        // looks in the region for an existing view whose view model accepts the navigation and
        // reuses it.
        var view = (FrameworkElement)_containerProvider.Resolve(typeof(object), source);
        ((region.Content as FrameworkElement)?.DataContext as INavigationAware)?.OnNavigatedFrom(context);
        region.Content = view;
        (view.DataContext as INavigationAware)?.OnNavigatedTo(context);
        navigationCallback?.Invoke(new NavigationResult(context, true));
    }
}
