/*
 * Flag values for legacy license validation results; the first four reuse LegacyLicenseType bits,
 * so Valid is 2, users 4, authority URL 8, clients 16, then expiry 32 and certificate 64.
 */
using System;

namespace GalviZa.Manager.UI.Duende.Legacy;

[Flags]
public enum LegacyLicenseStatus
{
    /// <summary>
    /// Valid equals the Standard bit, not zero, so a status of 0 has no named member.
    /// </summary>
    Valid = LegacyLicenseType.Standard,
    InvalidUserAmount = LegacyLicenseType.UnlimitedUsers,
    InvalidAuthorityUrl = LegacyLicenseType.WildcardAuthorityUrl,
    InvalidClientsAmount = LegacyLicenseType.UnlimitedClients,
    InvalidExpiryDate = 1 << 5,
    InvalidCertificate = 1 << 6,

    InvalidClientsAndUsers = InvalidUserAmount | InvalidClientsAmount,
    InvalidClientsAndAuthorityUrl = InvalidAuthorityUrl | InvalidClientsAmount,
    InvalidUsersAndAuthorityUrl = InvalidUserAmount | InvalidAuthorityUrl,
    InvalidClientsUsersAndAuthorityUrl = InvalidUserAmount | InvalidClientsAmount | InvalidAuthorityUrl,

    InvalidExpiryDateAndAuthorityUrl = InvalidExpiryDate | InvalidAuthorityUrl,
    InvalidExpiryDateUsersAndAuthorityUrl = InvalidExpiryDate | InvalidUserAmount | InvalidAuthorityUrl,
    InvalidExpiryDateAndUsers = InvalidExpiryDate | InvalidUserAmount,
    InvalidExpiryDateAndClients = InvalidExpiryDate | InvalidClientsAmount,
    /// <summary>
    /// Combined members are OR-ed bits; for example this one is 4 | 16 | 32 = 52.
    /// InvalidCertificate appears in none of them.
    /// </summary>
    InvalidExpiryDateClientsAndUsers = InvalidClientsAndUsers | InvalidExpiryDate,
    InvalidExpiryDateClientsUsersAndAuthorityUrl = InvalidClientsUsersAndAuthorityUrl | InvalidExpiryDate,
    InvalidExpiryDateClientsAndAuthorityUrl = InvalidClientsAndAuthorityUrl | InvalidExpiryDate
}
