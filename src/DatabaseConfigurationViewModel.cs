/*
 * Holds the editable state of a database settings dialog for WPF binding. Each bound property
 * reads and writes the IDatabaseConfiguration in ConfigurationModel, clears ErrorMessage on change
 * and raises notifications through Prism's BindableBase. Assigning ConfigurationModel also stores
 * a clone as the snapshot that cancelling restores. Until ConfigurationModel is assigned or
 * DatabaseEngine is read, the other getters dereference a null model. ErrorMessage drives
 * TestResultMessage and HasError, and the DatabaseEngine setter uses _changingEngine to let
 * DatabaseVersion skip its list check while notifications run.
 */
namespace Pegasus.Client.Modules.Settings;

using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Security;
using System.Windows;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Pegasus.Backend.Core.Repositories;
using Pegasus.Backend.Core.Repositories.NHibernateSupport;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Common.Utilities;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

public class DatabaseConfigurationViewModel : BindableBase, IDisposable
{
    /// <summary>
    /// Json.NET writes members of this enum by name, not by number. It is distinct from the backend
    /// enum of the same name used in the constructor.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SupportedDatabaseEngines
    {
        BrimerelDatabase
    }

    /// <summary>
    /// Set only while the DatabaseEngine setter raises its notifications. While it is set, the
    /// DatabaseVersion setter accepts any value.
    /// </summary>
    private bool _changingEngine;

    private IDatabaseConfiguration _databaseConfigurationModel;
    /// <summary>
    /// This is the snapshot that CancelConfigurationChanges restores from. It is replaced by a
    /// fresh clone whenever ConfigurationModel is assigned.
    /// </summary>
    private IDatabaseConfiguration _initialValues;

    private string _errorMessage = string.Empty;

    private IEnumerable<string> databaseEngineValues = new List<string>
    {
        BrimerelDatabase,Db2
    };

    private string _testResultMessage = string.Empty;
    private const string BrimerelDatabase = "ndo_data.db";
    private const string Db2 = "db2";

    public DatabaseConfigurationViewModel()
    {
        var defaultConfiguration = new NHibernateDatabaseConfiguration()
        {
            Address = "Address",
            DatabaseEngine = Pegasus.Backend.Core.Repositories.SupportedDatabaseEngines.BrimerelDatabase,
            DatabaseName = BrimerelDatabase,
            DatabaseVersion = "1.000",
            Port = 1,
            UseIntegratedSecurity = false,
            Account = null
        };
        // The defaults are only the snapshot at first, and they become the live model when
        // DatabaseEngine is first read.
        _initialValues = new NHibernateDatabaseConfiguration(defaultConfiguration, new FileSystem());

        CancelConfigurationChangesCommand = new DelegateCommand<Window>(CancelConfigurationChanges);
        // Whether this command can run follows IsNotBrimerelDatabase, so an engine change
        // re-queries it.
        EditCredentialsCommand = new DelegateCommand<Window>(EditCredentials, CanEditCredentials);
    }

    /// <summary>
    /// A new list is built on each read, and it always holds two entries. So the null-accepting
    /// branch of the DatabaseVersion setter is never reached.
    /// </summary>
    public IEnumerable<string> DatabaseVersions => new List<string>
    {
        BrimerelDatabase,Db2
    };

    public string DatabaseEngine
    {
        get
        {
            // On first read, the snapshot becomes the live model through the ConfigurationModel
            // setter, which then clones it into a new snapshot.
            ConfigurationModel ??= _initialValues;
            return ConfigurationModel.DatabaseEngine.ToDisplayString();
        }
        // The incoming value is not stored. The setter only clears messages, raises dependent
        // notifications and re-queries the credentials command.
        set
        {
            ErrorMessage = string.Empty;
            TestResultMessage = string.Empty;
            _changingEngine = true;
            RaisePropertyChanged();
            RaisePropertyChanged(nameof(IsNotBrimerelDatabase));
            RaisePropertyChanged(nameof(DatabaseVersions));
            EditCredentialsCommand.RaiseCanExecuteChanged();
            _changingEngine = false;

            // For example, a version of "1.000" is not in the list, so it becomes "db2", the last
            // entry. This runs after _changingEngine is reset, so the value passes the list check.
            if (DatabaseVersions.All(ver => ver != DatabaseVersion))
            {
                DatabaseVersion = DatabaseVersions.LastOrDefault();
            }
        }
    }

    public string DatabaseVersion
    {
        get => ConfigurationModel.DatabaseVersion;
        set
        {
            ErrorMessage = string.Empty;
            TestResultMessage = string.Empty;

            if (!_changingEngine)
            {
                // if there are no choices but you specify a value, the value is rejected
                if (!DatabaseVersions.Any())
                {
                    if (value != null)
                    {
                        throw new ArgumentOutOfRangeException(nameof(DatabaseVersion));
                    }
                }
                else // if there are any choices, then the one chosen must be in the list
                {
                    // For example, setting "1.000" throws ArgumentOutOfRangeException, while "db2"
                    // is stored.
                    if (DatabaseVersions.Any() && !DatabaseVersions.Contains(value))
                    {
                        throw new ArgumentOutOfRangeException(nameof(DatabaseVersion));
                    }
                }
            }

            ConfigurationModel.DatabaseVersion = value;
            RaisePropertyChanged();
        }
    }

    public string DatabaseName
    {
        get => ConfigurationModel.DatabaseName;
        set
        {
            ErrorMessage = string.Empty;
            ConfigurationModel.DatabaseName = value;
            RaisePropertyChanged();
        }
    }

    public bool UseIntegratedSecurity
    {
        get => ConfigurationModel.UseIntegratedSecurity;
        set
        {
            ErrorMessage = string.Empty;
            ConfigurationModel.UseIntegratedSecurity = value;
            RaisePropertyChanged();
        }
    }

    public ushort Port
    {
        get => ConfigurationModel.Port;
        set
        {
            ErrorMessage = string.Empty;
            ConfigurationModel.Port = value;
            RaisePropertyChanged();
        }
    }

    public string Address
    {
        get => ConfigurationModel.Address;
        set
        {
            ErrorMessage = string.Empty;
            TestResultMessage = string.Empty;
            ConfigurationModel.Address = value;
            RaisePropertyChanged();
        }
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        set
        {
            SetProperty(ref _errorMessage, value);

            // Test result message should match whatever the error message state is
            if (string.IsNullOrWhiteSpace(_errorMessage))
            {
                TestResultMessage = Strings.ValidConnection;
            }
            else
            {
                TestResultMessage = string.Empty;
            }

            RaisePropertyChanged(nameof(HasError));
            RaisePropertyChanged(nameof(TestResultMessage));
        }
    }

    public string TestResultMessage
    {
        get => _testResultMessage;
        set
        {
            // Other database engines don't get this message
            if (IsNotBrimerelDatabase)
            {
                value = string.Empty;
            }

            SetProperty(ref _testResultMessage, value);
            RaisePropertyChanged();
        }
    }

    public bool HasError => !string.IsNullOrWhiteSpace(_errorMessage);

    public DelegateCommand<Window> ApplyConfigurationChangesCommand { get; }

    public DelegateCommand<Window> CancelConfigurationChangesCommand { get; }

    public DelegateCommand<Window> EditCredentialsCommand { get; }

    public DelegateCommand<Window> ApplyTestConfigurationChangesCommand { get; }

    protected internal IDatabaseConfiguration ConfigurationModel
    {
        get
        {
            return _databaseConfigurationModel;
        }
        set
        {
            _databaseConfigurationModel = value;
            // Assigning null throws at Clone. Later edits to the live model do not reach the
            // snapshot taken here.
            _initialValues = value.Clone() as IDatabaseConfiguration;
        }
    }

    /// <summary>
    /// This is constant false, so CanEditCredentials returns false and EditCredentialsCommand stays
    /// disabled.
    /// </summary>
    public bool IsNotBrimerelDatabase => false;

    public IEnumerable<string> DatabaseEngineValues
    {
        get => databaseEngineValues;
        set => databaseEngineValues = value;
    }

    /// <summary>
    /// Both the live model and the snapshot are released, but only when they implement IDisposable.
    /// </summary>
    public void Dispose()
    {
        (_databaseConfigurationModel as IDisposable)?.Dispose();
        (_initialValues as IDisposable)?.Dispose();
    }

    private bool CanEditCredentials(Window arg)
    {
        return IsNotBrimerelDatabase;
    }

    private void EditCredentials(Window owner)
    {
        // An AccountInfo is created on demand. The username and password are then written back
        // unchanged around clearing ErrorMessage, which also sets TestResultMessage to the
        // valid-connection text.
        ConfigurationModel.Account ??= new AccountInfo();

        var username = ConfigurationModel.Account.UserName;
        var password = ConfigurationModel.Account.Password;

        ErrorMessage = String.Empty;

        ConfigurationModel.Account.UserName = username;
        ConfigurationModel.Account.Password = password;
    }

    private void CancelConfigurationChanges(Window view)
    {
        // A clone is restored rather than the snapshot itself, so repeated cancels start from the
        // same values. Writing the field directly bypasses the setter, so the snapshot is not
        // replaced, and no property-changed notification is raised.
        _databaseConfigurationModel = _initialValues.Clone() as IDatabaseConfiguration;
        view?.Close();
    }
} 
