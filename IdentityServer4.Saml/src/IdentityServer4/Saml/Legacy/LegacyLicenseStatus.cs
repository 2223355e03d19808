/*
 * Bit-flag status of a legacy licence, where combined members are the bitwise OR of the single
 * failure flags. No member has the value 0, so a default value prints as "0". Valid is bit 1, so
 * bit 0 is never used.
 */
using System;

namespace IdentityServer4.Saml.Legacy
{
    [Flags]
    public enum LegacyLicenseStatus
    {
        /// <summary>
        /// Valid is 2. The single failure flags are 4, 8, 16, 32 and 64.
        /// </summary>
        Valid = 1 << 1,
        InvalidUserAmount = 1 << 2,
        InvalidAuthorityUrl = 1 << 3,
        InvalidClientsAmount = 1 << 4,
        InvalidExpiryDate = 1 << 5,
        InvalidCertificate = 1 << 6,
        InvalidClientsAndUsers = InvalidUserAmount | InvalidClientsAmount,
        InvalidClientsAndAuthorityUrl = InvalidAuthorityUrl | InvalidClientsAmount,
        /// <summary>
        /// Shift binds tighter than OR, so this is 4 | 8 = 12, the same value as InvalidUserAmount
        /// | InvalidAuthorityUrl.
        /// </summary>
        InvalidUsersAndAuthorityUrl = 1 << 2 | 1 << 3,
        InvalidClientsUsersAndAuthorityUrl = InvalidClientsAmount | InvalidUserAmount | InvalidAuthorityUrl,
        InvalidExpiryDateAndAuthorityUrl = InvalidExpiryDate | InvalidAuthorityUrl,
        InvalidExpiryDateUsersAndAuthorityUrl = InvalidExpiryDate | InvalidUserAmount | InvalidAuthorityUrl,
        InvalidExpiryDateAndUsers = InvalidUserAmount | InvalidExpiryDate,
        InvalidExpiryDateAndClients = InvalidExpiryDate | InvalidClientsAmount,
        InvalidExpiryDateClientsAndUsers = InvalidExpiryDate | InvalidClientsAmount | InvalidUserAmount,
        InvalidExpiryDateClientsUsersAndAuthorityUrl = InvalidExpiryDate | InvalidUserAmount | InvalidClientsAmount | InvalidAuthorityUrl,
        InvalidExpiryDateClientsAndAuthorityUrl = InvalidExpiryDate | InvalidClientsAmount | InvalidAuthorityUrl
    }
}
