/*
 * Flag values for the outcome of checking a legacy license. Valid is 2, and each single failure
 * has its own bit from 4 to 64. Combined members are bitwise ORs of those bits; for example,
 * InvalidClientsAndUsers is 16 | 4 = 20.
 */
using System;

namespace cydetra.tools.licensevalidator.Legacy
{
    [Flags()]
    public enum LegacyLicenseStatus : int
    {
        Valid = 2,
        InvalidUserAmount = 4,
        InvalidAuthorityUrl = 8,
        InvalidClientsAmount = 16,
        InvalidExpiryDate = 32,
        InvalidCertificate = 64,
        InvalidClientsAndUsers = 20,
        InvalidClientsAndAuthorityUrl = 24,
        InvalidUsersAndAuthorityUrl = 12,
        InvalidClientsUsersAndAuthorityUrl = 28,
        InvalidExpiryDateAndAuthorityUrl = 40,
        InvalidExpiryDateUsersAndAuthorityUrl = 44,
        InvalidExpiryDateAndUsers = 36,
        InvalidExpiryDateAndClients = 48,
        InvalidExpiryDateClientsAndUsers = 52,
        InvalidExpiryDateClientsUsersAndAuthorityUrl = 60,
        InvalidExpiryDateClientsAndAuthorityUrl = 56
    }
}
