/*
 * Lets the user pick, check and store the folder that auto-export writes to. The folder starts
 * from GlobalSettings, and browsing replaces it and at once runs TestConfiguration. That test
 * creates the folder if it is missing and probes it by writing and then deleting a throwaway file.
 * ApplyChanges runs the same probe and only saves when it returns true: it stores the path through
 * the data engine, copies it into GlobalSettings and publishes a DialogCloseEvent named
 * "AutoExportConfiguration" so listeners can refresh. ResultMessage holds the latest status or
 * error text shown in message boxes.
 */
namespace Pegasus.Client.Modules.Settings
{
    using Pegasus.Client.Core.Infrastructure;
    using Pegasus.Client.Core.Infrastructure.Events;
    using Pegasus.Client.Core.Infrastructure.Services;
    using Pegasus.Client.Core.Messaging;
    using Pegasus.Client.Core.Resources.Localization;
    using Pegasus.Common.Contracts.DataEngine;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;
    using System;
    using System.IO;
    using System.Windows;

    public class AutoExportConfigurationViewModel : BindableBase
    {
        private IDataEngineClient _dataEngineClient;
        private IEventAggregator _eventAggregator;
        private IFolderBrowserDialogService _folderBrowserDialogService;
        private DelegateCommand _browserCommand;
        private string _resultMessage = string.Empty;
        private string _autoExportFolder;
        private bool _hasNoSecurity;
        private bool _isFailed;
        /// <summary>
        /// Key under which ApplyChanges stores the folder through SaveSystemSetting.
        /// </summary>
        private readonly string AutoExportFolderPathTag = "AutoExportFolderPath";

        /// <summary>
        /// Both HasNoSecurity and AutoExportFolder are copied from GlobalSettings only here, so a
        /// reused instance keeps whatever folder was last browsed, even if it was never applied.
        /// </summary>
        public AutoExportConfigurationViewModel(IDataEngineClient dataEngineClient, IEventAggregator eventAggregator, IFolderBrowserDialogService folderBrowserDialogService)
        {
            _dataEngineClient = dataEngineClient;
            _eventAggregator = eventAggregator;
            _folderBrowserDialogService = folderBrowserDialogService;

            this.CancelCommand = new DelegateCommand<Window>(this.Cancel);
            this.ApplyCommand = new DelegateCommand(this.ApplyChanges);
            HasNoSecurity = GlobalSettings.HasNoSecurity;

            AutoExportFolder = GlobalSettings.AutoExportFolder;
        }

        public DelegateCommand ApplyCommand { get; }

        public DelegateCommand<Window> CancelCommand { get; }

        public DelegateCommand BrowserCommand
        {
            // Created on first read and reused afterwards.
            get { return _browserCommand ?? (_browserCommand = new DelegateCommand(this.BrowserAction)); }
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

        public bool HasNoSecurity
        {
            get
            {
                return _hasNoSecurity;
            }

            set
            {
                SetProperty(ref _hasNoSecurity, value);
            }
        }

        public string ResultMessage
        {
            get
            {
                return _resultMessage;
            }

            set
            {
                SetProperty(ref _resultMessage, value);
                RaisePropertyChanged("_ResultMessage");
            }
        }

        private void BrowserAction()
        {
            // An empty or null result keeps the current folder. The test runs either way and its
            // return value is ignored here, so only its messages reach the user.
            string folder = _folderBrowserDialogService.OpenFolderBrowserDialog();
            AutoExportFolder = string.IsNullOrEmpty(folder) ? AutoExportFolder : folder;
            TestConfiguration();
        }

        private void Cancel(Window view)
        {
            // The window arrives as the command parameter, and a null parameter is ignored.
            view?.Close();
        }

        private void ApplyChanges()
        {
            try
            {
                // Nothing is saved or published unless the folder passes the probe.
                if (TestConfiguration())
                {
                    SystemSettingData data = new SystemSettingData()
                    {
                        Key = AutoExportFolderPathTag,
                        Value = AutoExportFolder
                    };

                    // The save comes before GlobalSettings is updated. If SaveSystemSetting
                    // throws, the catch shows the exception text and GlobalSettings keeps the old
                    // folder.
                    this._dataEngineClient.SaveSystemSetting(data);
                    ResultMessage = Strings.SaveSuccessfully;

                    GlobalSettings.AutoExportFolder = AutoExportFolder;
                    _eventAggregator.GetEvent<DialogCloseEvent>().Publish("AutoExportConfiguration");
                    MessageBoxWPF.Show(ResultMessage, "", MessageBoxButton.OK, true);
                }
            }
            catch (Exception ex)
            {
                ResultMessage = ex.Message;
                MessageBoxWPF.Show(ResultMessage);
            }
        }

        public bool IsFailed
        {
            get
            {
                return _isFailed;
            }

            set
            {
                SetProperty(ref _isFailed, value);
            }
        }

        /// <summary>
        /// Returns false only when a failed step's message box reports Yes. Any other answer falls
        /// through to the next step, and the method then still ends by returning true.
        /// </summary>
        private bool TestConfiguration()
        {
            IsFailed = false;
            try
            {
                if (!Directory.Exists(AutoExportFolder))
                {
                    Directory.CreateDirectory(AutoExportFolder);
                }
            }
            catch
            {
                ResultMessage = Strings.FolderDeleted;
                if (MessageBoxWPF.Show(ResultMessage, "", MessageBoxButton.OK, false) == MessageBoxWPF.MessageBoxResultWPF.Yes)
                {
                    return false;
                }
            }

            // Builds the probe path with a forward slash and a fresh GUID name, so each probe uses
            // a new file. For example, folder C:\Exports gives C:\Exports/<guid>.txt.
            string filePath = string.Format("{0}{1}{2}{3}", AutoExportFolder, "/", Guid.NewGuid().ToString(), ".txt");
            try
            {
                FileStream aFile = new FileStream(filePath, FileMode.OpenOrCreate);
                aFile.Flush();
                aFile.Close();
            }
            catch
            {
                ResultMessage = Strings.NoPermissionToTheFolder;
                if (MessageBoxWPF.Show(ResultMessage, "", MessageBoxButton.OK, false) == MessageBoxWPF.MessageBoxResultWPF.Yes)
                {
                    return false;
                }
            }

            // A failure to delete the probe file is ignored and does not change the result.
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch
            {
            }

            ResultMessage = "The folder is available";
            return true;
        }
    }
}
