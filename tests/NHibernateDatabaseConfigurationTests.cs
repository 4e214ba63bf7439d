/*
 * Checks that a cloned database configuration keeps all of its values, the account included, after
 * the original is changed.
 */
using System.IO.Abstractions;
using Pegasus.Backend.Core.Repositories;
using Pegasus.Backend.Core.Repositories.NHibernateSupport;
using Xunit;

namespace Pegasus.Client.Modules.Settings.Tests;

public class NHibernateDatabaseConfigurationTests
{
    /// <summary>
    /// Cancel in the database configuration restores from such a clone.
    /// </summary>
    [Fact]
    public void CloneIsNotChangedByLaterEditsOfTheOriginal()
    {
        var original = new NHibernateDatabaseConfiguration(new NHibernateDatabaseConfiguration
        {
            Address = "db-host",
            DatabaseName = "ndo_data.db",
            DatabaseVersion = "1.000",
            Port = 1,
            Account = new AccountInfo { UserName = "operator", Password = "first" }
        }, new FileSystem());

        // Clone returns object, so the copy is cast back to the interface before it is read.
        var clone = (IDatabaseConfiguration)original.Clone();
        original.Address = "other-host";
        original.DatabaseVersion = "db2";
        original.Port = 2;
        original.UseIntegratedSecurity = true;
        // The account is changed in place, so this part of the test fails if the clone shares the
        // same AccountInfo object with the original.
        original.Account.UserName = "someone";
        original.Account.Password = "second";

        Assert.Equal("db-host", clone.Address);
        Assert.Equal("ndo_data.db", clone.DatabaseName);
        Assert.Equal("1.000", clone.DatabaseVersion);
        Assert.Equal(1, clone.Port);
        // UseIntegratedSecurity was not set before cloning, so the clone keeps its default of
        // false.
        Assert.False(clone.UseIntegratedSecurity);
        Assert.Equal("operator", clone.Account.UserName);
        Assert.Equal("first", clone.Account.Password);
    }
}
