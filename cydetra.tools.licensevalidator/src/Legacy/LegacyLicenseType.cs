/*
 * Flag values for legacy license kinds. Standard is 2, and bits 4, 8 and 16 combine by OR; for
 * example, UnlimitedClientsUsersAndWildcard is 4 | 8 | 16 = 28.
 */
using System;

namespace cydetra.tools.licensevalidator.Legacy
{
    [Flags()]
    public enum LegacyLicenseType : int
    {
        Standard = 2,
        UnlimitedUsers = 4,
        WildcardAuthorityUrl = 8,
        UnlimitedClients = 16,
        UnlimitedClientsAndUsers = 20,
        UnlimitedClientsAndWildcard = 24,
        UnlimitedUsersAndWildcard = 12,
        UnlimitedClientsUsersAndWildcard = 28
    }
}
