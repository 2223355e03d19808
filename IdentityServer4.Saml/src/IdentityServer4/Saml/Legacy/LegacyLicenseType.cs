/*
 * Bit-flag legacy licence type: Standard is 2, and the single capabilities are 4, 8 and 16.
 */
using System;

namespace IdentityServer4.Saml.Legacy
{
    [Flags]
    public enum LegacyLicenseType
    {
        Standard = 1 << 1,
        UnlimitedUsers = 1 << 2,
        WildcardAuthorityUrl = 1 << 3,
        UnlimitedClients = 1 << 4,
        /// <summary>
        /// 4 | 16 = 20. Because this exact value has a name, ToString on 20 returns this name
        /// rather than a comma list.
        /// </summary>
        UnlimitedClientsAndUsers = 1 << 2 | 1 << 4,
        UnlimitedClientsAndWildcard = 1 << 3 | 1 << 4,
        UnlimitedUsersAndWildcard = 1 << 2 | 1 << 3,
        UnlimitedClientsUsersAndWildcard = 1 << 2 | 1 << 3 | 1 << 4
    }
}
