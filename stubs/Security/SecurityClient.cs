// Stand-in for the security server's client: checks a server name without a server behind it.
using System;
using System.Net;

namespace SecurityClient;

public class SecurityClient
{
    public bool EquivalentServerName(string serverName, string otherServerName)
    {
        return string.Equals(serverName?.Trim(), otherServerName?.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Throws when the name does not resolve to an address on the network.
    /// </summary>
    public void VerifySecurityServerName(string serverName)
    {
        if (Dns.GetHostAddresses(serverName.Trim()).Length == 0)
        {
            throw new ArgumentException("The security server name does not resolve.", nameof(serverName));
        }
    }
}
