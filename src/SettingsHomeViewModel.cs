/*
 * Backs the settings page: it edits the security server name, picks the UI language, and opens the
 * database and auto-export dialogs. The constructor builds the commands, creates one
 * AutoExportConfigurationViewModel that every auto-export dialog reuses, and loads the server name
 * and culture list from GlobalSettings. While the page is the navigation target, it listens for
 * the DialogCloseEvent that the auto-export dialog publishes after a save and refreshes its own
 * copy of the folder from GlobalSettings. Changing the language or the security server stores the
 * new value and restarts the application through ReloadApp.
 */
namespace Pegasus.Client.Modules.Settings
{
    using Microsoft.Extensions.Logging;
    using Pegasus.Backend.Core.Repositories;
    using Pegasus.Client.Core.Controls;
    using Pegasus.Client.Core.Infrastructure;
    using Pegasus.Client.Core.Infrastructure.Events;
    using Pegasus.Client.Core.Infrastructure.Services;
    using Pegasus.Client.Core.Messaging;
    using Pegasus.Client.Core.Resources.Localization;
    using Pegasus.Common.Constants;
    using Pegasus.Common.Contracts.DataEngine;
    using Pegasus.Common.Utilities;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;
    using Prism.Regions;
    using SecurityClient;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using SecurityInterface = SecurityInterfaces;

    public class SettingsHomeViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Obtained from CommonLogger for this type in the constructor.
        /// </summary>
        private ILogger Logger;
        private IDataEngineClient _dataEngineClient;
        private IEventAggregator _eventAggregator;
        private IFolderBrowserDialogService _folderBrowserDialogService;

        private string _autoExportFolder;
        private string _securityServerPath;
        private KeyValuePair<string, string> _selectedLanguage;

        private readonly string CultureTag = "CurrentCulture";

        public SettingsHomeViewModel(IRegionManager regionManager, IDataEngineClient dataEngineClient, IEventAggregator eventAggregator, IFolderBrowserDialogService folderBrowserDialogService)
        {
            _regionManager = regionManager;
            _dataEngineClient = dataEngineClient;
            _eventAggregator = eventAggregator;
            _folderBrowserDialogService = folderBrowserDialogService;
            Logger = CommonLogger.GetCurrent(GetType());
            DatabaseConfigurationCommand = new DelegateCommand(ShowDatabaseConfigurationDialog);
            AutoExportConfigurationCommand = new DelegateCommand(ShowAutoExportConfigurationDialog);
            BackCommand = new DelegateCommand(NavigateBack);
            // The command must exist before LoadSecuritySettings runs, because the
            // SecurityServerPath setter calls RaiseCanExecuteChanged on it.
            SaveSecurityCommand = new DelegateCommand(this.SaveSecuritySettings, this.CanSaveSecuritySettings);
            this.AutoExportConfigurationViewModel = new AutoExportConfigurationViewModel(_dataEngineClient, _eventAggregator, _folderBrowserDialogService);
            this.LoadSecuritySettings();
            this.LoadCultures();
        }

        public DelegateCommand DatabaseConfigurationCommand { get; }

        public DelegateCommand AutoExportConfigurationCommand { get; }

        public DelegateCommand BackCommand { get; }

        public DelegateCommand SaveSecurityCommand { get; }

        public ObservableRangeCollection<KeyValuePair<string, string>> Cultures { get; set; }

        public AutoExportConfigurationViewModel AutoExportConfigurationViewModel { get; set; }

        private void NavigateBack()
        {
            // Navigates ContentRegion to PegasusDashboardView, and the completion callback ignores
            // the result.
            _regionManager.RequestNavigate("ContentRegion", "PegasusDashboardView", (nr) => { });
        }

        /// <summary>
        /// Returns true when the language is already current or the user confirms the change, and
        /// false when the user declines. The SelectedLanguage setter uses this result to decide
        /// whether to keep the new pair.
        /// </summary>
        private bool ChangeLanguage(KeyValuePair<string, string> language)
        {
            if (language.Key == GlobalSettings.Language)
            {
                return true;
            }
            else
            {
                if (MessageBoxWPF.Show(string.Format(Strings.ChangeLanguageConfirmation, language.Value), "", MessageBoxButton.OKCancel, false) == MessageBoxWPF.MessageBoxResultWPF.Yes)
                {
                    // The message uses culture keys, so switching from en-US to de-DE gives
                    // "Language was changed from en-US to de-DE.". The audit list holds that text,
                    // an empty entry and the display name.
                    var changeLanguageMessage = "Language was changed from " + GlobalSettings.Language + " to " + language.Key + ".";
                    var auditLogMessage = new List<string>() { changeLanguageMessage, string.Empty, language.Value };

                    GlobalSettings.SecurityService.AddAuditEvent(SecurityInterface.AuditEventId.SessionEnded, SecurityInterface.AuditEventCategory.ServiceAccess, SecurityInterface.AuditEventSeverity.Info, auditLogMessage, changeLanguageMessage, Guid.NewGuid(), "Settings");

                    // The new language is stored in GlobalSettings and through the data engine
                    // before ReloadApp, which starts a new process and shuts this one down.
                    GlobalSettings.Language = language.Key;
                    GlobalSettings.Save();
                    SaveLanguageSetting(language.Key);
                    ReloadApp();
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private void ReloadApp()
        {
            // Starts a fresh copy of the executable from the resource assembly's location, then
            // shuts the running application down.
            System.Diagnostics.Process.Start(System.Windows.Application.ResourceAssembly.Location);
            System.Windows.Application.Current.Shutdown();
        }

        private void ShowDatabaseConfigurationDialog()
        {
            // Each opening gets a new view model and blocks until the modal window closes.
            DatabaseConfigurationView view = new DatabaseConfigurationView(new DatabaseConfigurationViewModel());
            view.ShowDialog();
        }

        private void ShowAutoExportConfigurationDialog()
        {
            // Unlike the database dialog, this one reuses the shared view model, so its folder and
            // result message carry over between openings.
            AutoExportConfigurationView view = new AutoExportConfigurationView(this.AutoExportConfigurationViewModel);
            view.ShowDialog();
        }

        private void HandleDialogCloseEvent(string name)
        {
            // Only the name published by AutoExportConfigurationViewModel.ApplyChanges triggers a
            // refresh, and other dialog names are ignored.
            if (name == "AutoExportConfiguration")
            {
                AutoExportFolder = GlobalSettings.AutoExportFolder;
            }
        }

        #region INavigationAware Interface
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Subscribing here and unsubscribing in OnNavigatedFrom keeps the handler active only
            // while this page is shown. The folder is also reread here to pick up any change made
            // while the page was away.
            _eventAggregator.GetEvent<DialogCloseEvent>().Subscribe(HandleDialogCloseEvent);
            AutoExportFolder = GlobalSettings.AutoExportFolder;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning false tells Prism region navigation not to reuse this instance for a new
            // request to the same view.
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _eventAggregator.GetEvent<DialogCloseEvent>().Unsubscribe(HandleDialogCloseEvent);
        }
        #endregion

        #region Properties
        public bool IsActive { get; set; }

        private void LoadSecuritySettings()
        {
            // Assigning the property rather than the field also raises CanExecuteChanged on
            // SaveSecurityCommand.
            SecurityServerPath = GlobalSettings.DataSecurityServerName;
            Logger.LogTrace("LoadSecuritySettings", GlobalSettings.DataSecurityServerName);
        }

        private void LoadCultures()
        {
            // The thread culture is the fallback both when no supported languages are configured
            // and when no language has been stored.
            CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
            Cultures = new ObservableRangeCollection<KeyValuePair<string, string>>();
            if (GlobalSettings.SupportedLanguages != null && GlobalSettings.SupportedLanguages.Any())
            {
                foreach (var language in GlobalSettings.SupportedLanguages)
                {
                    // Each supported language key is looked up in LanguageCulturePair.Pairs to get
                    // its display text.
                    Cultures.Add(new KeyValuePair<string, string>(language, LanguageCulturePair.Pairs[language]));
                }
            }
            else
            {
                // With no supported languages, the list holds only the current culture, for
                // example en-US, and that culture becomes both the supported group and the stored
                // language.
                Cultures.Add(new KeyValuePair<string, string>(currentCulture.Name, LanguageCulturePair.Pairs[currentCulture.Name]));
                GlobalSettings.SupportedLanguagesGroup = currentCulture.Name;
                GlobalSettings.Language = currentCulture.Name;
            }

            // The field is set so that loading the stored language never runs ChangeLanguage.
            this._selectedLanguage = GlobalSettings.Language == null ? LanguageCulturePair.Pairs.SingleOrDefault(r => r.Key == currentCulture.Name) : LanguageCulturePair.Pairs.SingleOrDefault(r => r.Key == GlobalSettings.Language);
        }

        private void SaveLanguageSetting(string language)
        {
            try
            {
                SystemSettingData data = new SystemSettingData()
                {
                    Key = this.CultureTag,
                    Value = language
                };

                // Errors are only logged, so a failed save does not stop ChangeLanguage from
                // restarting the application.
                this._dataEngineClient.SaveSystemSetting(data);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Three cases decide whether to restart. A non-empty name that is not equivalent to the
        /// stored one is verified first, and it is flagged only if verification does not throw. An
        /// emptied name that differs from the stored one is flagged without verification. An
        /// equivalent name is stored but causes no restart.
        /// </summary>
        private void SaveSecuritySettings()
        {
            bool hasSecurityChanged = false;
            try
            {
                SecurityClient securityClient = new SecurityClient();
                if (!string.IsNullOrEmpty(this.SecurityServerPath) && !securityClient.EquivalentServerName(GlobalSettings.DataSecurityServerName, this.SecurityServerPath))
                {
                    securityClient.VerifySecurityServerName(this.SecurityServerPath);
                    hasSecurityChanged = true;
                }
                else if (!GlobalSettings.DataSecurityServerName.Equals(this.SecurityServerPath) && string.IsNullOrEmpty(this.SecurityServerPath))
                {
                    hasSecurityChanged = true;
                }

                GlobalSettings.DataSecurityServerName = this.SecurityServerPath;
                GlobalSettings.Save();
                Logger.LogTrace("LoadSecuritySettings", GlobalSettings.DataSecurityServerName);
                // Once the stored name equals the edited one, HaveSecuritySettingsChanged is false
                // and the save command disables.
                SaveSecurityCommand.RaiseCanExecuteChanged();
            }
            catch (Exception)
            {
                // If VerifySecurityServerName throws, the name is not stored and the flag stays
                // false, so no restart follows.
                MessageBoxWPF.Show(Strings.SecurityServerisUnavailable);
            }

            // A restart happens only when a change was flagged inside the try.
            if (hasSecurityChanged)
            {
                ReloadApp();
            }
        }

        private bool CanSaveSecuritySettings()
        {
            bool isAccessAllowed = false;
            try
            {
                // A failing access check is swallowed and treated as no access.
                isAccessAllowed = GlobalSettings.SecurityService.IsAccessAllowed("ConfigureSecurityServer");
            }
            catch
            {
            }

            // The command is enabled only when the edited path differs from the stored one and
            // access is allowed.
            return this.HaveSecuritySettingsChanged & isAccessAllowed;
        }

        public bool IsSecurityPathEnabled
        {
            get
            {
                // The security service is queried on every read, and unlike
                // CanSaveSecuritySettings, no exception from the check is caught here.
                return GlobalSettings.SecurityService.IsAccessAllowed("ConfigureSecurityServer");
            }
        }

        public string AutoExportFolder
        {
            get
            {
                return _autoExportFolder;
            }
            set
            {
                SetProperty(ref _autoExportFolder, value);
                RaisePropertyChanged("AutoExportFolder");
            }
        }

        public bool ServerPathVisibility
        {
            get
            {
                return true;
            }
        }

        public string SecurityServerPath
        {
            get
            {
                this.Logger.LogTrace("LoadSecuritySettings", _securityServerPath);
                return _securityServerPath;
            }

            set
            {
                // Every edit re-evaluates whether the save command can run.
                SetProperty(ref this._securityServerPath, value);
                this.Logger.LogTrace("LoadSecuritySettings", _securityServerPath);
                SaveSecurityCommand.RaiseCanExecuteChanged();
            }
        }

        public KeyValuePair<string, string> SelectedLanguage
        {
            get
            {
                return _selectedLanguage;
            }

            set
            {
                // A declined change leaves the field at its previous pair.
                if (ChangeLanguage(value))
                {
                    _selectedLanguage = value;
                }
            }
        }

        private bool HaveSecuritySettingsChanged
        {
            get
            {
                // This is a plain ordinal string comparison, so any textual difference, including
                // letter case, counts as a change.
                if (this.SecurityServerPath != GlobalSettings.DataSecurityServerName)
                    return true;
                return false;
            }
        }



        #endregion
    }
}
