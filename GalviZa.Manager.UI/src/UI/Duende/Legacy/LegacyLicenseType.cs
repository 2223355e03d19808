/*
 * Legacy license feature flags: Standard 2, users 4, wildcard 8, clients 16.
 */
using System;

namespace GalviZa.Manager.UI.Duende.Legacy;

[Flags]
public enum LegacyLicenseType
{
    Standard = 1 << 1,
    UnlimitedUsers = 1 << 2,
    WildcardAuthorityUrl = 1 << 3,
    UnlimitedClients = 1 << 4,
    UnlimitedClientsAndUsers = UnlimitedUsers | UnlimitedClients,
    UnlimitedClientsAndWildcard = UnlimitedClients | WildcardAuthorityUrl,
    UnlimitedUsersAndWildcard = UnlimitedUsers | WildcardAuthorityUrl,
    /// <summary>
    /// All three feature bits together: 4 | 16 | 8 = 28; Standard is not included in any
    /// combination.
    /// </summary>
    UnlimitedClientsUsersAndWildcard = UnlimitedUsers | UnlimitedClients | WildcardAuthorityUrl,
}
