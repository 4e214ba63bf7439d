namespace Pegasus.Client.Modules.Settings
{
    using Prism.Ioc;
    using Prism.Modularity;

    /// <summary>
    /// Registers the settings page and the two editors for navigation under their view names.
    /// </summary>
    public class SettingsModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<SettingsHome, SettingsHomeViewModel>();
            containerRegistry.RegisterForNavigation<DyeEditorView>();
            containerRegistry.RegisterForNavigation<ProteinEditorView>();
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
