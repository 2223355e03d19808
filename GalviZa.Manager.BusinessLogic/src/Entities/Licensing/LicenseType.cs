/*
 * A set of flags for the limits a license lifts. An empty user, client or authority field each
 * adds one flag, and Standard (2) is used only when none apply.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Entities.Licensing
{
    [Flags]
    public enum LicenseType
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
