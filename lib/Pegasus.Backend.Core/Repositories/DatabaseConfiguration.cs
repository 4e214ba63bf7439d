/*
 * Describes a database connection: the engine, its address and port, the name and version, and how
 * to log in, either by integrated security or by an account.
 */
using System;
using System.ComponentModel;

namespace Pegasus.Backend.Core.Repositories;

public enum SupportedDatabaseEngines
{
    /// <summary>
    /// ToDisplayString gives this description text for the member, and the member's name for
    /// members without one.
    /// </summary>
    [Description("ndo_data.db")]
    BrimerelDatabase
}

public class AccountInfo
{
    public string UserName { get; set; }

    public string Password { get; set; }
}

public interface IDatabaseConfiguration : ICloneable
{
    string Address { get; set; }

    SupportedDatabaseEngines DatabaseEngine { get; set; }

    string DatabaseName { get; set; }

    string DatabaseVersion { get; set; }

    ushort Port { get; set; }

    bool UseIntegratedSecurity { get; set; }

    AccountInfo Account { get; set; }
}
