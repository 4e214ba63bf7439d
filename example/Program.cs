// The host's part: what the client shell does for the settings module, and no more.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using DataEngine;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Modules.Settings;
using Pegasus.Common.Contracts.DataEngine;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Prism.Unity;
using SecurityInterfaces;
using Unity;

namespace SettingsExample;

/// <summary>
/// Builds the client's shell by hand. It sets the culture, fills one Unity container with the
/// services and dialogs the settings module resolves, loads the module into that container and
/// shows a window holding a single navigation region.
/// </summary>
public static class Program
{
    /// <summary>
    /// WPF needs its UI thread to be a single-threaded apartment, and this attribute gives Main's
    /// thread one.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        // The culture is set before any window or resource is created, so later lookups on this
        // thread use it. An unset or empty language keeps the system's UI culture.
        if (!string.IsNullOrEmpty(GlobalSettings.Language))
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(GlobalSettings.Language);
        }

        // Creating the Application sets Application.Current, which DispatcherService reads when it
        // queues work.
        var application = new Application();
        var container = new UnityContainer();
        var containerRegistry = new UnityContainerExtension(container);
        var eventAggregator = new EventAggregator();
        // One client object serves both engine interfaces and publishes its replies through the
        // same aggregator that subscribers resolve.
        var dataEngine = new DataEngineClient(eventAggregator);
        containerRegistry
            .RegisterInstance<IEventAggregator>(eventAggregator)
            .RegisterInstance<IDataEngineClient>(dataEngine)
            .RegisterInstance<ISignatureEngineClient>(dataEngine)
            .RegisterSingleton<IDispatcherService, DispatcherService>()
            .RegisterSingleton<IFolderBrowserDialogService, FolderBrowserDialogService>()
            .RegisterSingleton<IDialogService, DialogService>()
            .RegisterSingleton<IRegionManager, RegionManager>()
            .RegisterDialog<DyeCreateEditDialog, DyeCreateEditDialogViewModel>()
            .RegisterDialog<ProteinCreateEditDialog, ProteinCreateEditDialogViewModel>()
            .RegisterDialog<SignDialog, SignDialogViewModel>()
            .RegisterDialog<SignatureOverviewDialog, SignatureOverviewDialogViewModel>()
            .RegisterDialog<NotificationDialog, NotificationDialogViewModel>()
            .RegisterForNavigation<PegasusDashboardView>();
        // The locator is set after the registrations and before anything that uses
        // ServiceLocator.Current, such as the dashboard's Navigate or RunOnUI.
        ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));

        // The security stand-in allows what the module asks for, forces signatures, and knows no users.
        GlobalSettings.SecurityService = new SecurityService(
            new[] { "ConfigureSecurityServer", "ManageDyeEditor", "ManageProteinEditor" },
            new[] { "options ForceSignDyeMethod", "options ForceSignProteinMethod" },
            new Dictionary<string, string>());

        // The module registers its views into the same container after the host's services.
        // OnInitialized receives the registry, which also acts as the container provider.
        var module = new SettingsModule();
        module.RegisterTypes(containerRegistry);
        module.OnInitialized(containerRegistry);

        var contentRegion = new ContentControl();
        // The name must match the "ContentRegion" that every RequestNavigate call in the host
        // uses.
        RegionManager.SetRegionName(contentRegion, "ContentRegion");
        var shell = new Window { Title = "Settings example", Content = contentRegion, Width = 800, Height = 600 };
        // Navigation waits until the window has loaded, when the region control is in the visual
        // tree. The callback ignores the navigation result.
        shell.Loaded += (sender, e) => containerRegistry.Resolve<IRegionManager>().RequestNavigate("ContentRegion", nameof(PegasusDashboardView), result => { });
        // Run blocks until the shell window closes.
        application.Run(shell);
    }
}
