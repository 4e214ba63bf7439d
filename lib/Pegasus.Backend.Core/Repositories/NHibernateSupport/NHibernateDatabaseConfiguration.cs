/*
 * Holds a database configuration as settable properties and clones it through the copy
 * constructor. The clone gets its own AccountInfo, so changing the clone's account leaves the
 * source's account as it was.
 */
using System.IO.Abstractions;

namespace Pegasus.Backend.Core.Repositories.NHibernateSupport;

public class NHibernateDatabaseConfiguration : IDatabaseConfiguration
{
    private readonly IFileSystem _fileSystem;

    /// <summary>
    /// This constructor leaves the file system null, and Clone then passes that null on to each
    /// copy.
    /// </summary>
    public NHibernateDatabaseConfiguration()
    {
    }

    /// <summary>
    /// Copies every value of the given configuration, the account into an account of its own.
    /// </summary>
    public NHibernateDatabaseConfiguration(IDatabaseConfiguration configuration, IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
        Address = configuration.Address;
        DatabaseEngine = configuration.DatabaseEngine;
        DatabaseName = configuration.DatabaseName;
        DatabaseVersion = configuration.DatabaseVersion;
        Port = configuration.Port;
        UseIntegratedSecurity = configuration.UseIntegratedSecurity;
        // A null account stays null in the copy rather than becoming an empty account.
        Account = configuration.Account == null
            ? null
            : new AccountInfo { UserName = configuration.Account.UserName, Password = configuration.Account.Password };
    }

    public string Address { get; set; }

    public SupportedDatabaseEngines DatabaseEngine { get; set; }

    public string DatabaseName { get; set; }

    public string DatabaseVersion { get; set; }

    public ushort Port { get; set; }

    public bool UseIntegratedSecurity { get; set; }

    public AccountInfo Account { get; set; }

    public object Clone()
    {
        // The file system reference is passed on as it is, not copied, so the clone and the source
        // share it.
        return new NHibernateDatabaseConfiguration(this, _fileSystem);
    }
}
