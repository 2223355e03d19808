/*
 * Defines bit flags for the status of a legacy license check, and a license type enum whose values
 * reuse the same bits. Each invalid reason has its own power of two, so one status can carry
 * several reasons at once, and the named combinations only label common sums. A type flag such as
 * UnlimitedUsers has the value of the status it would otherwise trigger.
 */
using System;

namespace GalviZa.Manager.UI.IdentityServer.Legacy
{
    /// <summary>
    /// No member is 0, so default(LegacyLicenseStatus) matches no name; Valid is its own bit (2),
    /// not the absence of errors.
    /// </summary>
    [Flags]
    public enum LegacyLicenseStatus
    {
        Valid = 2,
        InvalidUserAmount = 4,
        InvalidAuthorityUrl = 8,
        InvalidClientsAmount = 16,
        InvalidExpiryDate = 32,
        InvalidCertificate = 64,
        /// <summary>
        /// Adding distinct powers of two equals OR-ing them: 16 + 4 = 20, the same as
        /// InvalidClientsAmount | InvalidUserAmount.
        /// </summary>
        InvalidClientsAndUsers = InvalidClientsAmount + InvalidUserAmount,
        InvalidClientsAndAuthorityUrl = InvalidClientsAmount + InvalidAuthorityUrl,
        InvalidUsersAndAuthorityUrl = InvalidUserAmount + InvalidAuthorityUrl,
        InvalidClientsUsersAndAuthorityUrl = InvalidClientsAmount + InvalidUserAmount + InvalidAuthorityUrl,
        InvalidExpiryDateAndAuthorityUrl = InvalidExpiryDate + InvalidAuthorityUrl,
        InvalidExpiryDateUsersAndAuthorityUrl = InvalidExpiryDate + InvalidUserAmount + InvalidAuthorityUrl,
        InvalidExpiryDateAndUsers = InvalidExpiryDate + InvalidUserAmount,
        InvalidExpiryDateAndClients = InvalidExpiryDate + InvalidClientsAmount,
        InvalidExpiryDateClientsAndUsers = InvalidExpiryDate + InvalidClientsAmount + InvalidUserAmount,
        /// <summary>
        /// Carries every reason except the certificate: 32 + 16 + 4 + 8 = 60.
        /// </summary>
        InvalidExpiryDateClientsUsersAndAuthorityUrl = InvalidExpiryDate + InvalidClientsAmount + InvalidUserAmount + InvalidAuthorityUrl,
        InvalidExpiryDateClientsAndAuthorityUrl = InvalidExpiryDate + InvalidClientsAmount + InvalidAuthorityUrl
    }

    [Flags]
    public enum LegacyLicenseType
    {
        /// <summary>
        /// Casting through int keeps the two enums on one bit layout, so Standard is 2 and
        /// UnlimitedClientsUsersAndWildcard is 16 + 4 + 8 = 28.
        /// </summary>
        Standard = (int)LegacyLicenseStatus.Valid,
        UnlimitedUsers = (int)LegacyLicenseStatus.InvalidUserAmount,
        WildcardAuthorityUrl = (int)LegacyLicenseStatus.InvalidAuthorityUrl,
        UnlimitedClients = (int)LegacyLicenseStatus.InvalidClientsAmount,
        UnlimitedClientsAndUsers = (int)LegacyLicenseStatus.InvalidClientsAmount + (int)LegacyLicenseStatus.InvalidUserAmount,
        UnlimitedClientsAndWildcard = (int)LegacyLicenseStatus.InvalidClientsAmount + (int)LegacyLicenseStatus.InvalidAuthorityUrl,
        UnlimitedUsersAndWildcard = (int)LegacyLicenseStatus.InvalidUserAmount + (int)LegacyLicenseStatus.InvalidAuthorityUrl,
        UnlimitedClientsUsersAndWildcard = (int)LegacyLicenseStatus.InvalidClientsAmount + (int)LegacyLicenseStatus.InvalidUserAmount + (int)LegacyLicenseStatus.InvalidAuthorityUrl
    }
}
