/*
 * Legacy license types as bit flags: Standard plus unlimited and wildcard bits and their OR
 * combinations, for example UnlimitedClientsAndUsers = 16 | 4 = 20.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Legacy
{
    [Flags]
    public enum LegacyLicenseType
    {
        Standard = 1 << 1,
        UnlimitedUsers = 1 << 2,
        WildcardAuthorityUrl = 1 << 3,
        UnlimitedClients = 1 << 4,
        UnlimitedClientsAndUsers = UnlimitedClients | UnlimitedUsers,
        UnlimitedClientsAndWildcard = UnlimitedClients | WildcardAuthorityUrl,
        UnlimitedUsersAndWildcard = UnlimitedUsers | WildcardAuthorityUrl,
        UnlimitedClientsUsersAndWildcard = UnlimitedClients | UnlimitedUsers | WildcardAuthorityUrl
    }
}
